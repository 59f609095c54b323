/*
 * Base for named hatching patterns: each style generates hatch shapes from source shapes into a
 * destination group, previews itself and takes a line style.
 */
using CadMath2D;
using PreCad.UI.UIControl;

namespace PreCad.Shape.Style {
	public abstract class HatchingStyle : IImagePreviewable {
		public string Name { get; }

		protected HatchingStyle(string name) {
			Name = name;
		}

		public abstract void MakeHatching(GroupShape dst, IReadOnlyList<CadShape> src, CadPoint p0, double pitch, double space, double angleDeg, DrawContext d);

		public abstract void Preview(System.Drawing.Graphics g, System.Drawing.Rectangle extent);

		public abstract void SetLineStyle(LineStyle lineStyle);
	}
}
