/*
 * Drives an external-transfer process described by a .bat file the user opens. The tool holds the
 * binding state for its option panel (text, file path, message, flags) and forwards clicks, shape
 * selection, cancel, start and finish to a JwExtTransController created for each opened file.
 * Before a file is loaded most forwards see no controller and return false. OnPeriodicUpdate polls
 * the controller to refresh the message and the finish flag, and to restart the process when the
 * controller asks for it. Errors from the controller go to ErrorHandling, which shows a toast and
 * resets both the controller and the host.
 */
using CadMath2D;
using PreCad.Document;
using PreCad.Plugin;
using PreCad.Shape;
using PreCad.Tool;
using PreCad.UI.ToolControl;
using Scripting.JwExtTrans;
using Scripting.Properties;
using Scripting.UI;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Scripting
{
	public class JwExtTransTool : IToolPlugin, INotifyPropertyChanged
	{
		private IToolPluginHost? mTool = null;
		/// <summary>
		/// Replaced on every successful file open and set to null when opening fails.
		/// </summary>
		private Scripting.JwExtTrans.JwExtTransController? mController = null;
		private Scripting.JwExtTrans.JwcTmpParser? mTmpParser = null;

		public Bitmap Icon => Resources.ic_tool_jwext;
		public ToolCategory ToolCategory => ToolCategory.UNCATEGORIZED;
		public string Name => GetType().Name;
		public string DisplayName => Resources.ToolName_JwExtTrans;
		public string ToolTip => Resources.ToolTip_JwExtTransTool;

		private string mText = "";
		public string Text
		{
			get => mText;
			set
			{
				if (mText == value) return;
				mText = value;
				OnPropertyChanged(nameof(Text));
			}
		}

		private bool mIsExtTransFile = false;
		public bool IsExtTransFile
		{
			get => mIsExtTransFile;
			set
			{
				if (mIsExtTransFile == value) return;
				mIsExtTransFile = value;
				OnPropertyChanged(nameof(IsExtTransFile));
			}
		}

		private bool mIsFinishable = false;
		public bool IsFinishable
		{
			get => mIsFinishable;
			set
			{
				if (mIsFinishable == value) return;
				mIsFinishable = value;
				OnPropertyChanged(nameof(IsFinishable));
			}
		}

		private string mFilePath = "";
		public string FilePath
		{
			get => mFilePath;
			set
			{
				if (mFilePath == value) return;
				mFilePath = value;
				OnPropertyChanged(nameof(FilePath));
			}
		}

		private string mMessage = "";
		public string Message
		{
			get => mMessage;
			set
			{
				if (mMessage == value) return;
				mMessage = value;
				OnPropertyChanged(nameof(Message));
			}
		}

		public bool IsCancelable => true;

		public void Initialize(IToolPluginHost host)
		{
			mTool = host;
		}

		public void OnActivating()
		{
			var uc = new ExtTransControl();
			uc.DataContext = this;
			var optionCtrl = new OptionItemControl("CoordinateFileControl", uc, true);
			mTool!.AddOptionItem(optionCtrl, "Option control", 80, "");
			// Loading a file starts the process at once, as Apply does.
			uc.BtnLoad.Click += (sender, e) => { OnReadFile(); OnApply(); };
			uc.BtnApply.Click += (sender, e) => OnApply();
			uc.BtnFinish.Click += (sender, e) => OnFinish();
		}

		public void OnActivated()
		{
			mTmpParser = null;
			mController?.Reset();
			// On the first activation with no file chosen, the open dialog appears straight away.
			if (FilePath == "")
			{
				OnReadFile();
				OnApply();
			}
		}

		public void OnDeactivated()
		{
			mTmpParser = null;
			mController?.Reset();
		}

		public void OnPeriodicUpdate()
		{
			if (mController?.IsExecuting ?? false)
			{
				// While the controller runs, the panel message shows the current command's
				// sub-message; the host status bar is only updated while idle.
				this.Message = Resources.Running + ":" + mController?.CurrentCommand?.SubMessage;
			}
			else
			{
				if (IsExtTransFile)
				{
					this.Message = Resources.Message_JwExtTrans_Stanby;
				}
				else
				{
					this.Message = Resources.Message_JwExtTrans_NoOpen;
				}
				mTool!.SetStatusMessage(this.Message, this.Message);
			}
			IsFinishable = mController?.CurrentCommand?.IsFinishable ?? false;
			// The restart request is polled on each update rather than delivered as an event.
			if (mController?.RequestRestart ?? false)
			{
				try
				{
					mController?.OnStartProcess();
				}
				catch (Exception ex)
				{
					ErrorHandling(ex);
				}
			}
		}

		public bool OnCancel()
		{
			return mController?.OnCancel() ?? false;
		}

		public bool OnSetPoint(CadPoint p, ButtonAction buttonAction, ModifierKey key)
		{

			try
			{

				// A button release while the controller is not executing sets the error message
				// and is not passed on.
				if (
					mController?.IsExecuting != true &&
					buttonAction == ButtonAction.Up
				)
				{
					mTool!.SetErrorMessage("!");
					return false;
				}
				return mController?.OnSetPoint(p, buttonAction) ?? false;
			}
			catch (Exception ex)
			{
				ErrorHandling(ex);
			}
			return false;
		}

		public bool IsShapeSelectable(CadShape s)
		{
			return mController?.IsShapeSelectable(s) ?? false;
		}

		public bool OnSelectSingleShape(ShapePosition shapePosition, CadPoint p)
		{
			return mController?.OnSelectSingleShape(shapePosition, p) ?? false;
		}

		public bool OnShapeSelected(CadPoint p)
		{
			try
			{
				mController?.OnSelected(p);

			}
			catch (Exception ex)
			{
				ErrorHandling(ex);
			}
			// Always false, whatever the controller did with the selection.
			return false;
		}

		private void ErrorHandling(Exception ex)
		{
			mTool!.ShowToast(ex.Message);
			// The controller is reset but kept, so Apply can start the same file again.
			mController?.Reset();
			mTool!.ResetProcess(true);
		}

		public bool OnSelectMultipleShapes(List<ShapePosition> captured)
		{
			mController?.OnSelectMultipleShapes(captured);


			return false;
		}

		private void OnReadFile()
		{
			System.Windows.Forms.OpenFileDialog dlg = new System.Windows.Forms.OpenFileDialog();
			dlg.Filter = "bat(*.bat)|*.bat";
			if (dlg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
			{
				try
				{
					FilePath = dlg.FileName;
					// A new controller per file, so no state carries over from a previously opened
					// file.
					mController = new JwExtTransController(mTool!, FilePath);
					var result = mController.ReadFile();
					// The first item of the result fills the panel text and the second tells
					// whether the file was recognised as an external-transfer file.
					Text = result.Item1;
					IsExtTransFile = result.Item2;
				}
				catch (Exception ex)
				{
					mTool!.ShowErrorDialog(ex);
					mController = null;
					IsExtTransFile = false;
					mTool!.ResetProcess(true);
				}
				finally
				{
					mTmpParser = null;
				}
			}
		}

		private void OnApply()
		{
			try
			{
				mController?.OnStartProcess();

			}
			catch (Exception ex)
			{
				ErrorHandling(ex);
			}
		}

		private void OnFinish()
		{
			try
			{
				mController?.OnFinish();
			}
			catch (Exception ex)
			{
				mTool!.ShowToast(ex.Message);
				mTool!.ResetProcess(true);
			}
		}

		public event PropertyChangedEventHandler? PropertyChanged;

		public void OnPropertyChanged(string propertyName)
		{
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}
	}
}
