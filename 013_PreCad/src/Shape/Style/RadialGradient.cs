using CadMath2D;
using PreCad.Document.Serialize.ParSerialize;
using PreCad.Utility;

namespace PreCad.Shape.Style {
	/// <summary>
	/// The centre and radius are fractions of the fill extent, with the default 0.5 centring the
	/// circle in it.
	/// </summary>
	public class RadialGradient : Gradient {
		public float CenterX { get; set; } = 0.5f;

		public float CenterY { get; set; } = 0.5f;

		public float Radius { get; set; } = 0.5f;   // radius of gradient in extent

		public RadialGradient(IReadOnlyList<GradientStop> gs, float centerX = 0.5f, float centerY = 0.5f, float radius = 0.5f) : base(gs) {
			CenterX = centerX;
			CenterY = centerY;
			Radius = radius;
		}

		public override string ToString() {
			var cs = string.Join(" ", StopList);
			return $"({cs}), ({CenterX:F1}, {CenterY:F1}), {Radius:F1}°";
		}

		public override bool Equals(object? obj) {
			return obj is RadialGradient ls &&
				   StopList.SequenceEqual(ls.StopList) &&
				   CenterX == ls.CenterX &&
				   CenterY == ls.CenterY &&
				   Radius == ls.Radius;
		}

		/// <summary>
		/// Only the radius and the stops feed the hash; that is still consistent with Equals, which
		/// compares more fields.
		/// </summary>
		public override int GetHashCode() {
			int hash = Radius.GetHashCode();
			foreach(var st in StopList) {
				hash = hash * 31 + st.GetHashCode();
			}
			return hash;
		}

		/// <summary>
		/// This does nothing, so rotating or mirroring the shape leaves the centre and radius
		/// unchanged.
		/// </summary>
		public override void Transform(Matrix2D m) {
		}

		protected override System.Drawing.Brush? CreateGradientBrush(CadRect extent, float angle, IReadOnlyList<(float position, int color)> cs) {
			if(extent.IsEmpty()) {
				return null;
			}
			var size = Math.Max(extent.Width, extent.Height);
			// make the brush square for keeping form of circle.
			if(CadMath.FloatNE(extent.Width, extent.Height)) {
				var center = extent.GetCenter();
				extent = new CadRect(center.X - (size / 2), center.Y - (size / 2), center.X + (size / 2), center.Y + (size / 2));
			}

			var rect = DrawContext.PaperToCanvas(extent);
			// Unlike the linear brush there is no empty-stop or overflow guard, so cs must hold at
			// least one colour.
			var blend = new System.Drawing.Drawing2D.ColorBlend(cs.Count);
			for(int i = 0; i < cs.Count; ++i) {
				var c = cs[i];
				blend.Positions[i] = c.position;
				blend.Colors[i] = c.color.ToFormsColor();
			}
			var path = new System.Drawing.Drawing2D.GraphicsPath();
			path.AddEllipse(rect);
			var brush = new System.Drawing.Drawing2D.PathGradientBrush(path) {
				CenterColor = blend.Colors[0],
				SurroundColors = new System.Drawing.Color[] { blend.Colors[blend.Colors.Length - 1] },
				InterpolationColors = blend,
				CenterPoint = new System.Drawing.PointF(CenterX, CenterY),
				FocusScales = new System.Drawing.PointF(Radius, Radius),
			};
			return brush;
		}

		//---------------------------------
		public override FillColor Copy() {
			return new RadialGradient(StopList, CenterX, CenterY, Radius);
		}

		internal static RadialGradient Create(ParSerializeReader r) {
			var gradient = new RadialGradient(emptyList);
			gradient.Read(r);
			return gradient;
		}

		internal override void Read(ParSerializeReader r) {
			r.ReadTags2((_, tag) => {
				switch(tag) {
					case "c":          // obsolete.
						mGradientStopList.Clear();
						int color1 = r.ReadInt();
						int color2 = r.ReadInt();
						mGradientStopList.Add(new GradientStop(0f, color1));
						mGradientStopList.Add(new GradientStop(1f, color2));
						return true;

					case "s":
						mGradientStopList.Clear();
						var stops = r.ReadGradientStopList();
						mGradientStopList.AddRange(stops);
						return true;

					case "x":
						CenterX = r.ReadFloat();
						return true;

					case "y":
						CenterY = r.ReadFloat();
						return true;

					case "r":
						Radius = r.ReadFloat();
						return true;

					default:
						return false;
				}
			});
		}

		internal override void Write(ParSerializeWriter w) {
			w.WriteBody(SerializeName, _ => {
				w.WriteGradientStopList("s", StopList, 5);
				w.WriteFloat("x", CenterX, 0.005f);
				w.WriteFloat("y", CenterY, 0.005f);
				// The 0.005f arguments are presumably tolerances the writer uses to decide whether
				// to omit a value.
				w.WriteFloat("r", Radius, 0.005f);
			});
		}

		internal const string SerializeName = "rg";

		//--------------------------
		static IReadOnlyList<GradientStop> emptyList = new List<GradientStop>();
	}
}
