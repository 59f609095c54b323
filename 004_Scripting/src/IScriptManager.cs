/*
 * Defines what a script host offers: the current tool item and title, a select-mode query,
 * handling of clicked points, reading a path and the item list.
 */
using System.Collections.Generic;
using CadMath2D;
using PreCad.Script.Wrapper;
using static System.Windows.Forms.VisualStyles.VisualStyleElement;

namespace Scripting {
    /// <summary>
    /// スクリプトからはこの中だけ参照できる
    /// </summary>
    internal interface IScriptManager {
		IToolItem CurrentItem { get; set; }
		string Title { get; set; }
		bool IsSelectMode();
        ReturnCode OnSetPoint(CadPoint p, PreCad.Tool.ButtonAction buttonAction);
		void Read(string path);
        IReadOnlyList<IToolItem> GetItemList();
    }
}
