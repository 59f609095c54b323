/*
 * Empty script manager: reports no current item, never selects, ignores points and reads, and
 * lists no items, so callers need no null checks.
 */
using CadMath2D;
using PreCad.Tool;

namespace Scripting
{
	/// <summary>
	/// Null object
	/// </summary>
	internal class NullScriptManager : IScriptManager
	{
		public IToolItem? CurrentItem { get => null; set {; } }
		public string Title { get; set; }

		public bool IsSelectMode() => false;
		public ReturnCode OnSetPoint(CadPoint p, ButtonAction buttonAction) { return ReturnCode.None; }
		public void Read(string path) {; }
		public IReadOnlyList<IToolItem> GetItemList() { return Array.Empty<IToolItem>(); }
	}
}
