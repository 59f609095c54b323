/*
 * Wraps a FillColor as a shape style that can be copied, compared, transformed and serialized.
 * Copy and Set clone the inner fill through FillColor.Copy, so two styles do not share one
 * gradient. Writing is skipped when the style equals DefaultStyle. Reading goes through
 * FillColorManager.ReadFillColor, which accepts the same three forms Write produces.
 */
using CadMath2D;
using PreCad.Document.Serialize.ParSerialize;
using PreCad.Utility;

namespace PreCad.Shape.Style {
	public class FillStyle : ShapeStyle {
		public FillStyle() {
			FillColor = new FillSolid(0xFFFFFF);
		}

		/// <summary>Initialize the FillStyle for Fill with <see cref="FillColor"/>.</summary>
		public FillStyle(FillColor fc) {
			FillColor = fc;
		}

		/// <summary>Initialize the FillStyle width solid color.</summary>
		public FillStyle(int color) {
			FillColor = new FillSolid(color);
		}

		/// <summary>The fill color.</summary>
		public FillColor FillColor { get; set; }

		/// <summary>Get a copy of FillStyle</summary>
		public FillStyle Copy() {
			var style = new FillStyle();
			style.Set(this);
			return style;
		}

		public override void Set(ShapeStyle src) {
			// A style of another class leaves this one unchanged apart from a debug log entry.
			if(src is not FillStyle fillStyle) {
				DebugLog.Log(this, "Set() : src is not same class.");
				return;
			}
			FillColor = fillStyle.FillColor.Copy();
		}

		public override string ToString() {
			return FillColor?.ToString() ?? "";
		}

		public override bool Equals(object? obj) {
			return obj is FillStyle fs && FillColor.Equals(fs.FillColor);
		}

		public override int GetHashCode() {
			return FillColor.GetHashCode();
		}

		public void TransformWithParameter(TransformMatrix m) {
			// Only gradients change; solid and by-layer fills have no angle or centre to
			// transform.
			if(FillColor is Gradient g) {
				g.Transform(m.ToMatrix2D());
			}
		}

		//-------------------------
		internal override void Read(ParSerializeReader r) {
			var fillColor = FillColorManager.ReadFillColor(r);
			// A null result from unrecognised input keeps the fill already set.
			if(fillColor != null) FillColor = fillColor;
		}

		internal bool Write(ParSerializeWriter w, string tag, FillStyle defaultStyle) {
			// Returns false and writes nothing when the style matches the default, for example a
			// FillSolid of 0xFFFFFF compared against DefaultStyle.
			if(Equals(defaultStyle)) return false;
			if(FillColor is FillByLayer) {
				w.WriteAny(tag, "%l");
			} else if(FillColor is FillSolid s) {
				w.WriteColor(tag, s.Color);
			} else {
				w.WriteBody(tag, x => FillColor.Write(w), false, false);
			}
			return true;
		}

		internal override void Write(ParSerializeWriter w, string tag) {
			Write(w, tag, DefaultStyle);
		}


		//----------------------------
		public static FillStyle CreateSolidFillStyle(int c) {
			return new FillStyle() { FillColor = new FillSolid(c) };
		}

		public static FillStyle CreateByLayerFillStyle() {
			return new FillStyle() { FillColor = FillColorManager.FillByLayerColor };
		}

		public static FillStyle CreateTransparentFillStyle() {
			return new FillStyle() { FillColor = new FillSolid(0xFFFFFF) };
		}

		internal static readonly FillStyle DefaultStyle = CreateTransparentFillStyle();
	}
}
