/*
 * Provides a shared base for multi-colour fills built from an ordered list of gradient stops, each
 * a position and a colour. The base owns the stop list, copying stops on construction and in
 * CopyGradientStopList. It turns the list into a brush in three steps: it maps stop colours for
 * the drawing context, pads the list to span positions 0 to 1, and lets the subclass build the
 * concrete brush in CreateGradientBrush. LinearGradient adds a direction angle, rotated and
 * mirrored by Transform, and reads and writes its own tags.
 */
using CadMath2D;
using PreCad.Document.Serialize.ParSerialize;
using PreCad.Utility;
using System.ComponentModel;

namespace PreCad.Shape.Style {
	public abstract class Gradient : FillColor {
		public class GradientStop : INotifyPropertyChanged {
			private float mPosition;
			private int mColor;

			public GradientStop(float position, int color) {
				mPosition = position;
				mColor = color;
			}

			public float Position {
				get => mPosition;
				set {
					// Assigning an equal value returns early, so PropertyChanged fires only on a
					// real change.
					if(mPosition == value) return;
					mPosition = value;
					NotifyPropertyChanged("Position");
				}
			}

			public int Color {
				get => mColor;
				set {
					if(mColor == value) return;
					mColor = value;
					NotifyPropertyChanged("Color");
				}
			}

			public GradientStop Copy() {
				return new GradientStop(Position, Color);
			}

			public event PropertyChangedEventHandler? PropertyChanged;

			public override string ToString() {
				return $"({Position} #{Color:X8})";
			}

			private void NotifyPropertyChanged(string info) {
				PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(info));
			}

			public override bool Equals(object? obj) {
				// Positions are compared as exact floats, so stops that differ only by rounding
				// are unequal.
				return obj is GradientStop gs && this.mPosition == gs.mPosition && this.mColor == gs.mColor;
			}

			public override int GetHashCode() {
				return HashCode.Combine(mPosition, mColor);
			}
		}

		//---------------------------------
		protected List<GradientStop> mGradientStopList;

		public abstract void Transform(Matrix2D m);

		protected Gradient(IReadOnlyList<GradientStop> gs) {
			mGradientStopList = new List<GradientStop>();
			foreach(var a in gs) {
				// Each stop is copied so that later edits to the source stops do not reach this
				// gradient.
				mGradientStopList.Add(a.Copy());
			}
		}

		public IReadOnlyList<GradientStop> StopList => mGradientStopList;

		public void CopyGradientStopList(IReadOnlyList<GradientStop> gs) {
			mGradientStopList.Clear();
			foreach(var a in gs) {
				mGradientStopList.Add(a.Copy());
			}
		}

		public override bool IsTransparent(DrawContext d) {
			// True only when every stop is transparent, which includes an empty stop list.
			foreach(var g in mGradientStopList) {
				if(!ColorHelper.IsTransparent(g.Color)) {
					return false;
				}
			}
			return true;
		}

		internal override void Fill(System.Drawing.Graphics g, DrawContext d, CadRect extent, float transformAngle, Action<System.Drawing.Brush> action) {
			var cs = new List<(float position, int color)>();

			if(mGradientStopList.Count == 0) return;

			foreach(var gsl in mGradientStopList) {
				// Stop colours are adjusted through the drawing context here, while Preview uses
				// them unchanged.
				int color = ShapeStyle.GetDrawGradientStopColor(d, gsl.Color);
				cs.Add((gsl.Position, color));
			}
			NormalizeGradient(cs);
			// The brush is disposed once action returns, so action must not keep it.
			using var br = CreateGradientBrush(extent, transformAngle, cs);
			if(br == null) return;
			action(br);
		}

		internal override void Preview(System.Drawing.Graphics g, int width, int height) {
			// The rectangle spans width by height, with y running from -height to 0.
			var extent = new CadRect(0, -height, width, 0);
			var cs = new List<(float position, int color)>();

			if(mGradientStopList.Count == 0) return;

			foreach(var gsl in mGradientStopList) {
				int color = gsl.Color;
				cs.Add((gsl.Position, color));
			}
			NormalizeGradient(cs);
			using var br = CreateGradientBrush(extent, 0, cs);
			if(br == null) return;
			g.FillRectangle(br, 0, 0, width, height);
		}

		protected abstract System.Drawing.Brush? CreateGradientBrush(CadRect extent, float angle, IReadOnlyList<(float position, int color)> cs);

		/// <summary>
		/// GDI+ colour blends must begin at position 0 and end at 1, so missing ends are padded
		/// with the nearest colour: stops (0.2, A) and (0.7, B) become (0, A), (0.2, A), (0.7, B),
		/// (1, B).
		/// </summary>
		private void NormalizeGradient(List<(float position, int color)> cs) {
			if(cs.Count == 0) return;
			var first = cs[0];
			var last = cs[cs.Count - 1];
			if(CadMath.FloatGT(first.position, 0)) {
				cs.Insert(0, (0f, first.color));
			}
			if(CadMath.FloatLT(last.position, 1)) {
				cs.Add((1, last.color));
			}
		}
	}

	public class LinearGradient : Gradient {
		public LinearGradient(IReadOnlyList<GradientStop> gs, float angle = 0) : base(gs) {
			Angle = angle;
		}

		public float Angle { get; set; }

		public override string ToString() {
			var cs = string.Join(" ", StopList);
			return $"({cs}), {Angle}°";
		}

		public override bool Equals(object? obj) {
			return obj is LinearGradient ls && StopList.SequenceEqual(ls.StopList) && Angle == ls.Angle;
		}

		public override int GetHashCode() {
			int hash = Angle.GetHashCode();
			foreach(var st in StopList) {
				hash = hash * 31 + st.GetHashCode();
			}
			return hash;
		}

		public override void Transform(Matrix2D m) {
			// A null decomposition leaves the angle unchanged.
			var v = m.Decomposition();
			if(v == null) {
				return;
			}
			// Rotation is added first, then each negative scale axis mirrors the direction: Angle
			// 30 under a 90° rotation with Mx < 0 gives 120, then 180 - 120 = 60.
			double angle = v.AngleRad.RadToDeg() + Angle;
			if(v.Mx.FloatLT(0)) {
				angle = 180 - angle;
			}
			if(v.My.FloatLT(0)) {
				angle = 360 - angle;
			}
			Angle = (float)angle.NormalizeAngle360();
		}

		/// <summary>
		/// Create a linear gradient brush. 
		/// </summary>
		/// <param name="extent">canvas の中に描く extent.</param>
		/// <param name="transformAngle">rotation of the brush, in degree.</param>
		/// <param name="cs">collection of position-color pair.</param>
		protected override System.Drawing.Brush? CreateGradientBrush(CadRect extent, float transformAngle, IReadOnlyList<(float position, int color)> cs) {
			if(extent.IsEmpty() || cs.Count == 0) {
				return null;
			}
			try {
				var rect = DrawContext.PaperToCanvas(extent);
				// InterpolationColors replaces the two-colour blend given to the constructor, so
				// the first and last colours there only serve as placeholders.
				var blend = new System.Drawing.Drawing2D.ColorBlend(cs.Count);
				for(int i = 0; i < cs.Count; ++i) {
					var c = cs[i];
					blend.Positions[i] = c.position;
					blend.Colors[i] = c.color.ToFormsColor();
				}
				var brush = new System.Drawing.Drawing2D.LinearGradientBrush(rect, blend.Colors[0], blend.Colors[blend.Colors.Length - 1], DrawContext.PaperToCanvasAngle(Angle)) {
					InterpolationColors = blend
				};
				// Applied to the brush's transform, on top of the direction taken from Angle.
				brush.RotateTransform(transformAngle);
				return brush;
			} catch(Exception) {
				// RectangleF に変換する時、extent が Extremely Large とかだと overflow で exception.
				return null;
			}
		}

		//---------------------------------
		public override FillColor Copy() {
			return new LinearGradient(StopList, Angle);
		}

		internal static LinearGradient Create(ParSerializeReader r) {
			var gradient = new LinearGradient(emptyList);
			gradient.Read(r);
			return gradient;
		}

		internal override void Read(ParSerializeReader r) {
			// Tags may come in any order. "c" and "s" each replace the whole stop list, so
			// whichever comes later wins, and unknown tags return false.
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

					case "a":
						Angle = r.ReadFloat();
						return true;

					default:
						return false;
				}
			});
		}

		internal override void Write(ParSerializeWriter w) {
			w.WriteBody(SerializeName, _ => {
				w.WriteGradientStopList("s", StopList, 5);
				w.WriteFloat("a", Angle, 0f);
			}, false, false);
		}

		internal const string SerializeName = "lg";

		//--------------------------
		static IReadOnlyList<GradientStop> emptyList = new List<GradientStop>();
	}
}
