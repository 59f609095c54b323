/*
 * Provides a fill that takes its colour from the layer. It is kept as one shared instance created
 * here. Copy, Create and the factories in FillColorManager all hand back that instance. Equality
 * only tests the type, so any two by-layer fills compare equal and hash alike.
 */
using CadMath2D;
using PreCad.Document.Serialize.ParSerialize;
using PreCad.Utility;

namespace PreCad.Shape.Style {
	public class FillByLayer : FillColor {
		private FillByLayer() { }

		/// <summary>
		/// The only instance, since the constructor is private; Copy can therefore return it
		/// without cloning.
		/// </summary>
		internal static readonly FillByLayer FillByLayerColor = new FillByLayer();

		public override bool IsTransparent(DrawContext d) {
			int color = ShapeStyle.GetDrawSolidColor(d, unchecked((int)0xFF000000), 1);
			return ColorHelper.IsTransparent(color);
		}

		public override string ToString() {
			return "ByLayer";
		}

		public override bool Equals(object? obj) {
			return obj is FillByLayer;
		}

		public override int GetHashCode() {
			return 0;
		}

		//-----------------------------------
		public override FillColor Copy() {
			return FillByLayerColor;
		}

		internal static FillByLayer Create(ParSerializeReader r) {
			// Consumes the empty body that Write produces with WriteVoid, keeping the reader in
			// step.
			r.ReadVoid();
			return FillByLayerColor;
		}

		internal override void Preview(System.Drawing.Graphics g, int width, int height) {
			// Glyph height is five pixels less than the shorter side, so a 20 by 16 preview draws
			// an 11-pixel L.
			int minSize = Math.Min(width, height) - 5;
			g.FillRectangle(System.Drawing.Brushes.LightBlue, 0, 0, width, height);
			using(var font = new System.Drawing.Font(System.Drawing.SystemFonts.DefaultFont.Name, minSize, System.Drawing.GraphicsUnit.Pixel)) {
				var sf = new System.Drawing.StringFormat();
				sf.LineAlignment = System.Drawing.StringAlignment.Center;
				sf.Alignment = System.Drawing.StringAlignment.Center;
				g.DrawString("L", font, System.Drawing.Brushes.Black, (System.Drawing.RectangleF)new System.Drawing.Rectangle(0, 0, width, height), sf);
			}
		}

		internal override void Fill(System.Drawing.Graphics g, DrawContext d, CadRect extent, float transformAngle, Action<System.Drawing.Brush> action) {
			int color = ShapeStyle.GetDrawSolidColor(d, 0xFFFFFF, 1);
			// The brush belongs to the DrawContext and is reused, so it is not disposed here and
			// action must finish with it before another fill recolours it.
			d.SolidBrush.Color = color.ToFormsColor();
			action(d.SolidBrush);
		}

		internal override void Write(ParSerializeWriter w) {
			w.WriteVoid(SerializeName);
		}

		internal override void Read(ParSerializeReader r) {
			r.SkipTag();
		}

		//---------------------------
		internal const string SerializeName = "byLayer";
	}
}
