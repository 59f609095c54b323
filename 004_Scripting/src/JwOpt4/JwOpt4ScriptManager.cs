/*
 * Loads a list of tool items from an option file and routes the user's clicks to the chosen item.
 * Read parses the header and the items, keeping the declared count in ListSize while still loading
 * any later items. Choosing an item through CurrentItem decides whether the host selects shapes or
 * takes points. OnSetPoint then calls the item's MakeShape, and CheckReturnCode may switch to
 * another item. mTmpCurrentItem is the item in use, while mCurrentItem is the one the user picked
 * and is restored when a return code names no item.
 */
using System;
using CadMath2D;
using PreCad.Document;
using PreCad.Shape;
using PreCad.Shape.Style;
using PreCad.Tool;
using PreCad.Tool.Helper;
using PreCad.UI.Dialog;
using PreCad.Utility;
using Scripting.UI;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;

namespace Scripting.JwOpt4;

internal class JwOpt4ScriptManager : IScriptManager
{
	private ScriptingTool mTool;

	private JwOpt4Item mTmpCurrentItem;

	private JwOpt4Item mCurrentItem;

	/// <summary>
	/// The number of items declared in the file header; GetItemList returns only these, although
	/// Items may hold more.
	/// </summary>
	public int ListSize { get; private set; }

	public readonly System.Collections.ObjectModel.ObservableCollection<JwOpt4Item> Items = new System.Collections.ObjectModel.ObservableCollection<JwOpt4Item>();

	public string Title { get; set; } = "";

	/// <summary>
	/// The point from the first click of a point-only item, passed to later MakeShape calls as the
	/// second point.
	/// </summary>
	private CadPoint mSelectClickPoint = new CadPoint();

	/// <summary>
	/// True when the current item takes points without selecting shapes.
	/// </summary>
	private bool mIsSetPointOnly;

	public JwOpt4ScriptManager(ScriptingTool tool)
	{
		mTool = tool;
	}

	public IToolItem? CurrentItem
	{
		get
		{
			return mCurrentItem;
		}
		set
		{
			// Validation may reject the item, in which case both fields become null.
			SetTmpCurrentItem(value);
			mCurrentItem = mTmpCurrentItem;
		}
	}

	private void SetTmpCurrentItem(IToolItem? value)
	{
		mTmpCurrentItem = value as JwOpt4Item;
		ChangeMode(mTmpCurrentItem);
		if (!(mTmpCurrentItem == null))
		{
			// Items with SelectCount 10 or above 2 are refused, but ChangeMode has already run for
			// them by then.
			if (mTmpCurrentItem.SelectCount == 10 || mTmpCurrentItem.SelectCount > 2)
			{
				System.Windows.MessageBox.Show("This item is not supported.");
				mTmpCurrentItem = null;
			}
		}
	}

	public IReadOnlyList<IToolItem> GetItemList()
	{
		List<IToolItem> list = new List<IToolItem>();
		for (int i = 0; i < ListSize; i++)
		{
			list.Add(Items[i]);
		}
		return list;
	}

	public bool IsSelectMode()
	{
		if (mTmpCurrentItem == null)
		{
			return false;
		}
		// Select mode lasts until enough shapes are picked, with counts above 2 capped at 2; e.g.
		// SelectCount 2 with one shape selected returns true.
		return Math.Min(mTmpCurrentItem.SelectCount, 2) > mTool.Host.SelectedShapes.Count;
	}

	public ReturnCode OnSetPoint(CadPoint p, ButtonAction buttonAction)
	{
		// Commands queued by an earlier click are discarded before new ones are built.
		mTool.Host.ModifyCommands.Clear();
		if (mTmpCurrentItem == null)
		{
			mTool.Host.SelectedShapes.Clear();
			return ReturnCode.None;
		}
		// Selection-only items act at once, using the click as both points.
		if (mTmpCurrentItem.PointCount == 0 && mTmpCurrentItem.SelectCount > 0)
		{
			int returnCode2 = mTmpCurrentItem.MakeShape(mTool.Host, p, p, InputText);
			mTool.Host.UpdateShape();
			mTool.Host.SelectedShapes.Clear();
			CheckReturnCode(returnCode2);
			return ReturnCode.OK;
		}
		// Two selections are treated as lines. When Flag is nonzero, their crossing point and the
		// first selection's hit point go to the item. A selection that is not a line makes the
		// cast throw.
		if (mTool.Host.SelectedShapes.Count >= 2)
		{
			LineShape lineShape = (LineShape)mTool.Host.SelectedShapes[0].Shape;
			LineShape lineShape2 = (LineShape)mTool.Host.SelectedShapes[1].Shape;
			CadMath2D.CrossPointHelper.CrossPoint crossPoint = CadMath2D.CrossPointHelper.GetCrossPoint(lineShape.P0, lineShape.P1, lineShape2.P0, lineShape2.P1);
			if (crossPoint.Flag != 0)
			{
				int num = mTmpCurrentItem.MakeShape(mTool.Host, crossPoint.P, mTool.Host.SelectedShapes[0].P, InputText);
				CheckReturnCode(num);
			}
			mTool.Host.SelectedShapes.Clear();
			return ReturnCode.OK;
		}
		// The first click of a point-only item becomes the reference point; in stretch-scale mode
		// that click does nothing else.
		if (mTool.Host.ProcessCount == 0 && mTmpCurrentItem.SelectCount == 0)
		{
			mSelectClickPoint = p;
			if (mTmpCurrentItem.IsStretchScaleMode)
			{
				return ReturnCode.None;
			}
		}
		// Text input is offered only on right button up, which also ends the operation.
		int retCode = mTmpCurrentItem.MakeShape(mTool.Host, p, mSelectClickPoint, (buttonAction != ButtonAction.RButtonUp) ? ((Func<string, string>?)null) : InputText);
		if (buttonAction == ButtonAction.RButtonUp)
		{
			if (!mIsSetPointOnly)
			{
				mTool.Host.IsSelectMode = true;
				mTool.Host.SelectedShapes.Clear();
			}
			CheckReturnCode(retCode);
			return ReturnCode.OK;
		}
		return ReturnCode.None;
	}

	/// <summary>
	/// Expected layout: an optional '#' title line, a line starting with the item count, a line
	/// starting with 999, then the items. The first line is read without comment skipping so that
	/// the '#' is seen.
	/// </summary>
	public void Read(string path)
	{
		Items.Clear();
		ListSize = 0;
		Title = "";
		if (!File.Exists(path))
		{
			return;
		}
		using JwOptReader jwOptReader = new JwOptReader(path);
		string text = jwOptReader.Read(skipComment: false);
		if (text == null)
		{
			throw new Exception(path + ": empty file.");
		}
		if (text.Length > 0 && text[0] == '#')
		{
			Title = new string(((text.Length > 1) ? text.Substring(1) : "").AsSpan());
			text = jwOptReader.Read();
		}
		else if (string.IsNullOrWhiteSpace(text))
		{
			text = jwOptReader.Read();
		}
		if (text == null)
		{
			throw new Exception($"{path}: unexpected end of file.[{jwOptReader.LineCount}]");
		}
		List<string> list = JwOptHelper.Split(text);
		if (list.Count == 0)
		{
			throw new Exception($"{path}: no item count.[{jwOptReader.LineCount}]");
		}
		int result;
		if (!int.TryParse(list[0], out result))
		{
			throw new Exception($"{path}: no item count.[{jwOptReader.LineCount}]");
		}
		text = jwOptReader.Read();
		if (text == null)
		{
			throw new Exception($"{path}: unexpected end of file.[{jwOptReader.LineCount}]");
		}
		List<string> list2 = JwOptHelper.Split(text);
		if (list2.Count == 0)
		{
			throw new Exception($"{path}: no terminater.[{jwOptReader.LineCount}]");
		}
		int result2;
		if (!int.TryParse(list2[0], out result2) || result2 != 999)
		{
			throw new Exception($"{path}: no terminater.[{jwOptReader.LineCount}]");
		}
		// Declared items must parse: their errors propagate, and end of file stops reading. Extra
		// items after them are read until one fails, and their exceptions are ignored.
		for (int i = 0; i < result; i++)
		{
			if (!ReadItem(jwOptReader, path))
			{
				return;
			}
			ListSize++;
		}
		while (true)
		{
			try
			{
				if (!ReadItem(jwOptReader, path))
				{
					break;
				}
			}
			catch (Exception)
			{
				break;
			}
		}
	}

	/// <summary>
	/// The header line is "number name"; if it does not start with an integer, the whole line is
	/// the name and the number is 0. Parameter lines are added until one accepted by AddParam
	/// starts with a code 990..999, and end of file drops the unfinished item.
	/// </summary>
	private bool ReadItem(JwOptReader sr, string path)
	{
		string text = sr.Read();
		if (text == null)
		{
			return false;
		}
		text = text.Trim();
		int num = text.IndexOf(' ');
		if (!int.TryParse((num > 0) ? text.Substring(0, num) : text, out var result))
		{
			result = 0;
			num = -1;
		}
		JwOpt4Item jwOpt4Item = new JwOpt4Item((num < 0) ? text : text.Substring(num).Trim(), result);
		List<string> paramList;
		int result2;
		while (true)
		{
			text = sr.Read();
			if (text == null)
			{
				return false;
			}
			paramList = JwOptHelper.Split(text);
			if (!jwOpt4Item.AddParam(paramList, sr.LineCount))
			{
				continue;
			}
			if (paramList.Count > 0)
			{
				if (!int.TryParse(paramList[0], out result2))
				{
					throw new Exception($"{path}:'{paramList[0]}': unexpected value.[{sr.LineCount}]");
				}
				if (result2 >= 990 && result2 <= 999)
				{
					break;
				}
			}
		}
		// The terminator code sets the preview scale: 990 gives 0.1 and 999 gives 1.0.
		jwOpt4Item.PreviewScale = (double)(result2 - 990 + 1) * 0.1;
		Items.Add(jwOpt4Item);
		return true;
	}

	private void ChangeMode(JwOpt4Item? item)
	{
		if (item != null && item.SelectCount == 0)
		{
			mTool.Host.IsSelectMode = false;
			mIsSetPointOnly = true;
		}
		else
		{
			mTool.Host.IsSelectMode = true;
			mIsSetPointOnly = false;
		}
	}

	private void CheckReturnCode(int retCode)
	{
		// Return codes are 1-based item numbers, e.g. 3 selects Items[2]; any other value goes
		// back to the user's chosen item.
		if (retCode > 0 && Items.Count > 0 && retCode - 1 >= 0 && retCode - 1 < Items.Count)
		{
			SetTmpCurrentItem(Items[retCode - 1]);
		}
		else if (mTmpCurrentItem != CurrentItem)
		{
			SetTmpCurrentItem(CurrentItem);
		}
	}

	/// <summary>
	/// Returns null when the dialog is cancelled.
	/// </summary>
	private string? InputText(string text)
	{
		SingleTextDialog singleTextDialog = new SingleTextDialog
		{
			Text = text
		};
		if (mTool.Host.OpenDialog(singleTextDialog))
		{
			return singleTextDialog.Text;
		}
		return null;
	}
}
