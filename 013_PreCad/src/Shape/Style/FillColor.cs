/*
 * Defines the fill-colour abstraction and a static helper that builds and parses fills. Each
 * FillColor can test transparency against a DrawContext, copy itself, draw a preview, hand a brush
 * to a caller-supplied action and serialize itself. FillColorManager maps plain colour values and
 * a by-layer flag to a FillSolid or the shared FillByLayer instance. It also turns serialized
 * tokens or tags back into the matching subclass.
 */
using CadMath2D;
using PreCad.Document.Serialize.ParSerialize;
using PreCad.Utility;
using static PreCad.Shape.Style.Gradient;

namespace PreCad.Shape.Style {
	public abstract class FillColor {
		public abstract bool IsTransparent(DrawContext d);

		public abstract FillColor Copy();

		internal abstract void Preview(System.Drawing.Graphics g, int width, int height);

		/// <summary>
		/// Implementations pass their brush to action instead of returning it; once action returns
		/// the brush may be disposed or reused, so action must not keep it.
		/// </summary>
		internal abstract void Fill(System.Drawing.Graphics g, DrawContext d, CadRect extent, float transformAngle, Action<System.Drawing.Brush> action);

		internal abstract void Write(ParSerializeWriter w);

		internal abstract void Read(ParSerializeReader r);
	}

	public static class FillColorManager {
		//-----------------------
		public static int GetFillSolidColor(FillColor fillColor, DrawContext d) {
			// Gradients and any other kind fall through to 0xFFFFFF; by-layer fills ask
			// ShapeStyle.GetColor, passing that same value.
			if (fillColor is FillSolid s) {
				return s.Color;
			} else if (fillColor is FillByLayer) {
				return ShapeStyle.GetColor(d, 0xFFFFFF, 1);
			} else {
				return 0xFFFFFF;
			}
		}

		public static FillByLayer FillByLayerColor => FillByLayer.FillByLayerColor;

		public static FillColor CreateFillColor(int color) {
			return new FillSolid(color);
		}

		internal static FillColor CreateFillColor(int color, bool isByLayer) {
			return isByLayer ? FillByLayer.FillByLayerColor : new FillSolid(color);
		}

		internal static FillColor? ReadFillColor(ParSerializeReader r) {
			// Stays null when no callback recognises the input, such as an unknown tag or a
			// first-form token other than "%l"; FillStyle.Read then keeps its current fill.
			FillColor? fill = null;
			// The three callbacks mirror what FillStyle.Write produces: the "%l" marker for
			// by-layer, a bare colour token parsed to an int for FillSolid, and a named tag whose
			// body the matching class's Create reads.
			r.ReadAny(
				x => fill = x == "%l" ? FillByLayer.FillByLayerColor : null,
				x => fill = new FillSolid(ParSerializeReader.TokenToInt(x)),
				(_, tag) => {
					switch(tag) {
						case FillByLayer.SerializeName:
							fill = FillByLayer.Create(r);
							return true;

						case FillSolid.SerializeName:
							fill = FillSolid.Create(r);
							return true;

						case LinearGradient.SerializeName:
							fill = LinearGradient.Create(r);
							return true;

						case RadialGradient.SerializeName:
							fill = RadialGradient.Create(r);
							return true;

						default:
							return false;
					}
				});
			return fill;
		}

		internal static FillColor ReadSolidColor(ParSerializeReader r) {
			int color = 0xFFFFFF;
			int flag = 0;
			r.ReadTags(new Dictionary<string, Action<ParSerializeReader>> {
				{ "color", x => color = x.ReadInt() },
				{ "flag", x => flag = x.ReadInt() },
			});
			// Flag 1 selects the shared by-layer fill and discards color; any other flag,
			// including a missing one left at 0, gives a FillSolid of the read colour, or 0xFFFFFF
			// without a color tag.
			return flag == 1 ? FillByLayer.FillByLayerColor : new FillSolid(color);
		}
	}

	public class FillSolid : FillColor {
		public int Color { get; internal set; } = 0xFFFFFF;

		public FillSolid() { }

		public FillSolid(int color) {
			Color = color;
		}

		public override string ToString() {
			// X8 prints all eight hex digits, so 0xFFFFFF shows as #00FFFFFF.
			return $"#{Color:X8}";
		}

		internal override void Preview(System.Drawing.Graphics g, int width, int height) {
			// The interior uses the colour adjusted by InvertColorByBG against the current
			// background, while the outline uses Color itself.
			using(var brush = new System.Drawing.SolidBrush(ColorHelper.InvertColorByBG(Color, ColorHelper.GetBackgroundColor()).ToFormsColor())) {
				g.FillRectangle(brush, 0, 0, width, height);
				using(var pen = new System.Drawing.Pen(Color.ToFormsColor())) {
					g.DrawRectangle(pen, 0, 0, width, height);
				}
			}
		}

		public override bool IsTransparent(DrawContext d) {
			int color = ShapeStyle.GetDrawSolidColor(d, Color, 0);
			return ColorHelper.IsTransparent(color);
		}

		internal override void Fill(System.Drawing.Graphics g, DrawContext d, CadRect extent, float transformAngle, Action<System.Drawing.Brush> action) {
			int color = ShapeStyle.GetDrawSolidColor(d, Color, 0);
			d.SolidBrush.Color = color.ToFormsColor();
			action(d.SolidBrush);
		}

		//-----------------------------------
		public override FillColor Copy() {
			return new FillSolid(Color);
		}

		internal static FillSolid Create(ParSerializeReader r) {
			var cs = new FillSolid();
			cs.Read(r);
			return cs;
		}

		internal override void Write(ParSerializeWriter w) {
			w.WriteColor(SerializeName, Color);
		}

		internal override void Read(ParSerializeReader r) {
			Color = r.ReadInt();
		}

		public override bool Equals(object? obj) {
			return obj is FillSolid fs && Color == fs.Color;
		}

		public override int GetHashCode() {
			return Color;
		}

		//-----------------------------
		internal const string SerializeName = "solid";
	}
}
