using CadMath2D;
using PreCad.Plugin;
using PreCad.Shape;
using PreCad.Tool;
using PreCad.UI.ToolControl;
using Scripting.JwOpt4;
using Scripting.Properties;
using Scripting.UI;
using System.ComponentModel;
using System.Drawing;
using System.Text;

namespace Scripting
{
	/// <summary>
	/// Draws with the items of a Jw_opt4 script file. The script manager reads the file; the chosen
	/// item says how many lines it needs picked. Picks go to the selection, then each click places
	/// the item as a preview, and the right button confirms it (asking for the item's text where it
	/// has one). An item that needs only picks is drawn as soon as they are made.
	/// </summary>
	public class ScriptingTool : IToolPlugin, INotifyPropertyChanged
	{
		private IScriptManager mScriptManager = new NullScriptManager();

		/// <summary>
		/// The host the script manager and its items draw through.
		/// </summary>
		public IToolPluginHost Host { get; private set; } = null!;

		public string Name => GetType().Name;

		public string DisplayName => Resources.ToolName_JwOpt4;

		public string ToolTip => Resources.ToolTip_JwOpt4;

		public ToolCategory ToolCategory => ToolCategory.UNCATEGORIZED;

		public Bitmap Icon => Resources.ic_tool_jwopt4;

		public event PropertyChangedEventHandler? PropertyChanged;

		private string mFilePath = "";

		/// <summary>
		/// The script file read last.
		/// </summary>
		public string FilePath
		{
			get => mFilePath;
			private set
			{
				if (mFilePath == value) return;
				mFilePath = value;
				OnPropertyChanged(nameof(FilePath));
			}
		}

		/// <summary>
		/// The script's title (its first line when that starts with '#').
		/// </summary>
		public string Title => mScriptManager.Title;

		/// <summary>
		/// The items the script lists.
		/// </summary>
		public IReadOnlyList<IToolItem> Items => mScriptManager.GetItemList();

		/// <summary>
		/// The item the clicks draw; an item the manager does not support leaves none.
		/// </summary>
		public IToolItem? CurrentItem
		{
			get => mScriptManager.CurrentItem;
			set
			{
				Host.ResetProcess(true);
				mScriptManager.CurrentItem = value;
				ShowMessage();
				OnPropertyChanged(nameof(CurrentItem));
			}
		}

		public void Initialize(IToolPluginHost host)
		{
			Host = host;
		}

		public void OnActivating()
		{
			var uc = new ScriptingControl();
			uc.DataContext = this;
			Host.AddOptionItem(new OptionItemControl("ScriptingControl", uc, true), "Option control", 80, "");
			uc.BtnLoad.Click += (sender, e) => OnReadFile();
		}

		/// <summary>
		/// Activation leaves point mode on: the current item sets the mode it needs again. Items pick
		/// lines only.
		/// </summary>
		public void OnActivated()
		{
			Host.SelectType = SelectType.Line;
			mScriptManager.CurrentItem = mScriptManager.CurrentItem;
			ShowMessage();
		}

		/// <summary>
		/// Reads a Jw_opt4 script file (Shift_JIS) into a new script manager, which has no current
		/// item yet; the work in progress is dropped.
		/// </summary>
		public void ReadFile(string path)
		{
			// JwOptReader reads Shift_JIS, which needs the code-pages provider.
			Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
			var manager = new JwOpt4ScriptManager(this);
			manager.Read(path);
			mScriptManager = manager;
			FilePath = path;
			Host.ResetProcess(true);
			ShowMessage();
			OnPropertyChanged(nameof(Title));
			OnPropertyChanged(nameof(Items));
			OnPropertyChanged(nameof(CurrentItem));
		}

		private void OnReadFile()
		{
			var dlg = new System.Windows.Forms.OpenFileDialog();
			dlg.Filter = "txt(*.txt)|*.txt|All files(*.*)|*.*";
			if (dlg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
			{
				try
				{
					ReadFile(dlg.FileName);
				}
				catch (Exception ex)
				{
					Host.ShowErrorDialog(ex);
				}
			}
		}

		private void ShowMessage()
		{
			if (mScriptManager.CurrentItem == null)
			{
				Host.SetStatusMessage(Resources.ToolStatusMessage_JwOpt4_NoItem, Resources.ToolStatusMessage_JwOpt4_NoItem);
			}
			else
			{
				Host.SetStatusMessage(Resources.ToolStatusMessage_JwOpt4_Set, Resources.ToolStatusMessage_JwOpt4_Sel);
			}
		}

		/// <summary>
		/// Every move and click places the item as a preview at the point (the first click also
		/// fixes its reference point). True when the item has been drawn.
		/// </summary>
		public bool OnSetPoint(CadPoint p, ButtonAction buttonAction, ModifierKey key)
		{
			return mScriptManager.OnSetPoint(p, buttonAction) == ReturnCode.OK;
		}

		/// <summary>
		/// Once the item has its lines, it is drawn at once when it needs no point, else the tool
		/// takes points.
		/// </summary>
		public bool OnShapeSelected(CadPoint p)
		{
			if (mScriptManager.IsSelectMode())
			{
				return false;
			}
			if (mScriptManager.OnSetPoint(p, ButtonAction.Up) == ReturnCode.OK)
			{
				Host.UpdateShape();
			}
			else
			{
				Host.IsSelectMode = false;
			}
			return true;
		}

		public bool IsCancelable => true;

		/// <summary>
		/// Drops the preview and the picks; the current item starts over.
		/// </summary>
		public bool OnCancel()
		{
			Host.ModifyCommands.Clear();
			Host.SelectedShapes.Clear();
			mScriptManager.CurrentItem = mScriptManager.CurrentItem;
			return true;
		}

		protected void OnPropertyChanged(string propertyName)
		{
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}
	}
}
