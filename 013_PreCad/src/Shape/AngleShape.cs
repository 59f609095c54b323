/*
 * Draws and edits an angular dimension, defined by a centre P0, a Radius, a StartAngle and
 * SweepAngle in degrees, and two signed extension line lengths. CreateOutline turns these values
 * into a fixed set of key points. GetHandle, GetSnapPointArray and CreateShapes all read their
 * points from that outline, so what is drawn, dragged and snapped to stays consistent. SetHandle
 * and Transform go the other way: they rebuild the stored parameters from moved or transformed
 * points. Offsets, overshoots and arrow styles are kept in the AngleStyle held by DimensionStyle,
 * not on the shape.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CadMath2D;
using CadMath2D.Parameters;
using PreCad.Document.Serialize.ParSerialize;
using PreCad.Shape.Style;
using PreCad.Snap;

namespace PreCad.Shape
{
	/// <summary>
	/// The sign of SweepAngle gives the direction of the arc, and the edit paths keep it: SetHandle
	/// reapplies the old sign, and GetExtensionAngle flips its result to match.
	/// </summary>
	public class AngleShape : DimensionShapeBase
	{
		public override string Name
		{
			get
			{
				return "Angle";
			}
		}

		public override string ShortName
		{
			get
			{
				return "Ang";
			}
		}

		public CadPoint P0
		{
			get; set;
		} = new CadPoint();

		public double Radius
		{
			get; set;
		}

		public double StartAngle
		{
			get; set;
		}

		public double SweepAngle
		{
			get; set;
		} = 90;

		/// <summary>
		/// Signed length measured from the arc endpoint toward P0, as GetExtensionLinePoint0 shows:
		/// positive values put the far end inside the arc, negative values put it outside.
		/// </summary>
		public double ExtensionLine0
		{
			get;set;
		}

		public double ExtensionLine1
		{
			get;set;
		}

		/// <summary>
		/// Get-only and initialised to an AngleStyle, which is what lets the cast in GetAngleStyle
		/// succeed.
		/// </summary>
		public override DimensionStyleBase DimensionStyle { get; } = new PreCad.Shape.Style.AngleStyle();

		public ArrowStyle StartArrowStyle
		{
			get
			{
				return GetAngleStyle().StartArrowStyle;
			}
			set
			{
				GetAngleStyle().StartArrowStyle.Set(value);
			}
		}

		public ArrowStyle EndArrowStyle
		{
			get
			{
				return GetAngleStyle().EndArrowStyle;
			}
			set
			{
				GetAngleStyle().EndArrowStyle.Set(value);
			}
		}

		public AngleStyle GetAngleStyle()
		{
			return (AngleStyle)DimensionStyle;
		}

		/// <summary>
		/// Angle-style attributes are looked up first, and the base class is asked only when the
		/// style returns null.
		/// </summary>
		public override object? GetAttribute(int id)
		{
			var v = ShapeAttribute.GetAttribute(GetAngleStyle(), id);
			if (v != null) return v;
			return base.GetAttribute(id);
		}

		/// <summary>
		/// A null attr is ignored and returns null, so nothing is changed.
		/// </summary>
		public override object? SetAttribute(int id, object? attr)
		{
			if (attr == null) return null;
			var v = ShapeAttribute.SetAttribute(GetAngleStyle(), id, attr);
			if (v != null) return v;
			return base.SetAttribute(id, attr);
		}


		/// <summary>
		/// Copies the geometry here, and Copy(c) handles the state held by the base class.
		/// </summary>
		public override CadShape Clone()
		{
			var c = new AngleShape();
			c.P0.Set(P0);
			c.Radius = Radius;
			c.StartAngle = StartAngle;
			c.SweepAngle = SweepAngle;
			c.ExtensionLine0 = ExtensionLine0;
			c.ExtensionLine1 = ExtensionLine1;
			Copy(c);
			return c;
		}

		public override CadShape Create()
		{
			return new AngleShape();
		}


		public override int GetShapeSegment(DrawContext d, IList<CadShape> shapes, ShapeSegment flag)
		{
			// With SHAPESEGMENT_ALLOWANGLE set, the dimension is passed on whole as a single clone
			// instead of being split into segments.
			if (flag.HasFlag(ShapeSegment.SHAPESEGMENT_ALLOWANGLE))
			{
				shapes.Add(Clone());
				return 1;
			}
			return base.GetShapeSegment(d, shapes, flag);
		}

		internal override bool ReadParams(ParSerializeReader r, string tag)
		{
			// Accepts both the short and the long tag names, while WriteParams writes only the
			// short ones; unknown tags return false.
			switch (tag)
			{
				case "p0":
					P0 = r.ReadPoint();
					return true;

				case "r":
				case "radius":
					Radius = r.ReadDouble();
					return true;

				case "st":
				case "startAngle":
					StartAngle = r.ReadDouble();
					return true;

				case "sw":
				case "sweepAngle":
					SweepAngle = r.ReadDouble();
					return true;
				case "e0":
				case "extensionLine0":
					ExtensionLine0 = r.ReadDouble();
					return true;
				case "e1":
				case "extensionLine1":
					ExtensionLine1 = r.ReadDouble();
					return true;

				default:
					break;
			}
			return false;
		}

		internal override void WriteParams(ParSerializeWriter w)
		{
			w.WritePoint("p0", P0);
			w.WriteDouble("r", Radius);
			w.WriteDouble("st", StartAngle);
			w.WriteDouble("sw", SweepAngle);
			w.WriteDouble("e0", ExtensionLine0);
			w.WriteDouble("e1", ExtensionLine1);
		}

		public override void Transform(TransformMatrix m)
		{
			// The extension points must be taken before any transform, because they are derived
			// from the current parameters.
			var (p0, p1) = GetExtensionLinePoint0();
			var (p2, p3) = GetExtensionLinePoint1();

			// The arc is transformed only so its sweep sign can show whether m mirrors the shape.
			OvalArcParameter ar = new OvalArcParameter(P0, Radius, 1, 0, StartAngle, SweepAngle);
			ar.Transform(m);

			// Holds the centre, both far ends, the arc start and the arc end; p[0] is P0 itself,
			// so Set moves the centre in place.
			CadPoint[] p= { P0, p1,p3,p0,p2 };
			foreach (var i in p) i.Set(m*i);

			CadPoint q1 = p[3] - p[0];
			CadPoint q2 = p[4] - p[0];
			Radius = (p[3] - p[0]).Hypot();
			StartAngle = q1.GetAngle360();
			// NormalizeAngle360 gives a positive sweep, so a mirror flip is restored below: a 90°
			// sweep mirrored comes out as 270, and 270 − 360 = −90.
			SweepAngle = CadMath.NormalizeAngle360( q2.GetAngle360() - StartAngle);

			if (ar.SweepAngle < 0)
			{
				SweepAngle -= 360d;
			}

			// Extension length is the arc point's distance from the centre minus the far end's
			// distance; for example, radius 10 with the far end at 7 gives 3.
			ExtensionLine0 = (p[3] - p[0]).Hypot() - (p[1] - p[0]).Hypot();
			ExtensionLine1 = (p[4] - p[0]).Hypot() - (p[2] - p[0]).Hypot();
			Invalidate();
		}


		/// <summary>
		/// 移動・回転・拡大变换
		/// </summary>
		public override void TransformWithParameter(TransformMatrix m, bool withLine = false)
		{
			// Style distances and font height are rescaled before Transform(m), because
			// GetTextAngle and the bisector below still need the untransformed angles.
			double a = this.GetTextAngle();
			Matrix2D m2 = new Matrix2D(m.A, m.B, m.C, m.D);
			RectParameter r = CadPointHelper.TransformedRectangle(TextStyle.FontHeight, TextStyle.FontHeight, a, m2);
			TextStyle.FontHeight = (float)r.Height;

			var style = GetAngleStyle();
			// u is the unit bisector of the arc: radial offsets are scaled along u, and
			// DimensionLineExtension along the tangent, which is u turned by 90°.
			CadPoint u = CadPoint.Pole(CadMath.DegToRad(StartAngle + SweepAngle * 0.5));			CadPoint offpt = u * style.ExtensionLineOffset;
			CadPoint txtpt = u * style.TextOffset;
			CadPoint lpt = u.RotatePoint(Math.PI / 2) * style.DimensionLineExtension;
			CadPoint ext = u * style.ExtensionLineOvershoot;

			CadPoint r_offpt = m2 * offpt;
			CadPoint r_txtpt = m2 * txtpt;
			CadPoint r_lpt = m2 * lpt;
			CadPoint r_ext = m2 * ext;

			style.ExtensionLineOffset = (float)r_offpt.Hypot();
			style.TextOffset = (float)r_txtpt.Hypot();
			style.DimensionLineExtension = (float)r_lpt.Hypot();
			style.ExtensionLineOvershoot = (float)r_ext.Hypot();

			Transform(m);
			if (withLine)
			{
				this.LineStyle.TransformWithParameter(m);
				this.StartArrowStyle.TransformWithParameter(m);
				this.EndArrowStyle.TransformWithParameter(m);
				this.FillStyle.TransformWithParameter(m);
			}
		}


		/// <summary>
		/// Only the centre moves, because every other point is derived from it.
		/// </summary>
		public override void Offset(CadPoint dp)
		{
			P0 += dp;
			Invalidate();
		}

		public override void Rotate(CadPoint p0, double rad)
		{
			// The sweep is unchanged; only the start angle turns, and rad is converted to degrees
			// to match.
			P0.Rotate(p0, rad);
			StartAngle = CadMath.NormalizeAngle360(StartAngle + CadMath.RadToDeg(rad));
			Invalidate();
		}


		/// <summary>
		/// Handles are 0 and 1 for the extension line far ends, 2 and 3 for the arc endpoints, 4
		/// for the text and 5 for the centre.
		/// </summary>
		protected override int NumHandle()
		{
			return 6;
		}

		protected override CadPoint GetHandle(int i, DrawContext d)
		{
			var ArcDim = CreateOutline();
			return i switch
			{
				2 => ArcDim.Points[1],
				3 => ArcDim.Points[2],
				4 => ArcDim.TextPoint,
				1 => ArcDim.Points[7],
				0 => ArcDim.Points[4],
				_ => this.P0,
			};
		}

		/// <summary>
		/// Each handle case rewrites the parameters so the points that were not dragged stay where
		/// they were.
		/// </summary>
		protected override int SetHandle(int i, CadPoint p, DrawContext d, bool isIsometric)
		{
			this.Invalidate();
			var ArcDim = CreateOutline();
			switch (i)
			{
				case 0:
					// ES ->
					if (CadPoint.PointEQ(p, P0))
					{
						var pp = CrossPointHelper.GetPerpPoint(ArcDim.Points[1], P0, p).P - ArcDim.Points[1];   //垂线交点-延长線始まりに対する座標
						this.ExtensionLine0 = pp.Hypot() * Math.Sign(CadPoint.Dot(pp, P0 - ArcDim.Points[1]));                  //新ES -> 2つ目の座標-延長線始まり位置の絶対値*sign		
					}
					else
					{
						// The drop point is projected radially onto the circle; for example, P0 at
						// the origin, Radius 10 and p at (6,0) give p1 (10,0), StartAngle 0 and
						// ExtensionLine0 4.
						var p1 = (p - P0).UnitPoint() * Radius + P0;				//向量 * R + P0

						var pex = p - p1;															//延长量	寸法线位置-延长线始位置
						double sa = (p1 - P0).GetAngle360();							//新开始角度
						// The sweep is recomputed from the old end point, so only the start end
						// moves, and the old sweep sign is reapplied.
						double sw = CadMath.SubtractAngleDeg((ArcDim.Points[2] - P0).GetAngle360(), sa);						//SWEEP角度  -重新定义

						StartAngle = sa;
						SweepAngle = SweepAngle < 0 ? -sw : sw;
						this.ExtensionLine0 = pex.Hypot() * Math.Sign(CadPoint.Dot(pex, P0 - p1));					//调整0号延长线长度-长度有方向
					}
					break;
				case 1:
					if (CadPoint.PointEQ(p, P0))
					{
						var pp = CrossPointHelper.GetPerpPoint(ArcDim.Points[2], P0, p).P - ArcDim.Points[2];
						this.ExtensionLine1 = pp.Hypot() * Math.Sign(CadPoint.Dot(pp, P0 - ArcDim.Points[2]));
					}
					else
					{
						var p1 = (p - P0).UnitPoint() * Radius + P0;
						var pex = p - p1;
						// Mirrors case 0, but keeps the start point (Points[1]) fixed and moves
						// the end.
						double ea = (p1 - P0).GetAngle360();

						double sa = (ArcDim.Points[1] - P0).GetAngle360();
						double sw = CadMath.SubtractAngleDeg(ea, sa);

						SweepAngle = SweepAngle < 0 ? -sw : sw;
						this.ExtensionLine1 = pex.Hypot() * Math.Sign(CadPoint.Dot(pex, P0 - p1));
					}
					break;
				case 2:
				case 3:
					// A zero radius is ignored, leaving the old Radius.
					double r = (P0 - p).Hypot();
					if (!CadMath.FloatEQ(r, 0))
					{
						this.Radius = r;
					}

					// The far ends are saved before the outline is rebuilt, so the extension
					// lengths can be recomputed to keep those ends fixed when the radius changes.
					CadPoint ext0 = ArcDim.Points[4].Copy();	//先保管	寸法ライン延長位置
					CadPoint ext1 = ArcDim.Points[7].Copy();

					var ad2 = CreateOutline();
					{
						CadPoint vec0 = ext0 - ad2.Points[1];    //ESポイント
						CadPoint vec1 = ext1 - ad2.Points[2];
						this.ExtensionLine0 = vec0.Hypot() * Math.Sign(CadPoint.Dot(vec0, P0 - ext0));
						this.ExtensionLine1 = vec1.Hypot() * Math.Sign(CadPoint.Dot(vec1, P0 - ext1));
					}
					break;
				case 4:
					DimensionShapeHelper.SetAngleTextPoint(this, p);
					break;
				default:
					this.P0.Set(p);
					break;
			}
			return i;
		}

		protected override SnapPoint[] GetSnapPointArray(DrawContext d)
		{
			// Uses the same points as the handles, with the centre snapping as Center and all
			// others as Vertex.
			var ArcDim = CreateOutline();
			return new SnapPoint[]
			{
					new(ArcDim.Points[4], SnapFlag.Vertex),
					new(ArcDim.Points[7], SnapFlag.Vertex),
					new(ArcDim.Points[1], SnapFlag.Vertex),
					new(ArcDim.Points[2], SnapFlag.Vertex),
					new(ArcDim.TextPoint, SnapFlag.Vertex),
					new(P0, SnapFlag.Center)
			};
		}

		internal override CadRect GetCachedExtentForSnap(DrawContext d)
		{
			// The snap extent is the bounding box of the snap points only.
			return CadRect.GetBounds(GetCachedSnapPoints(d).Select(x=>x.Point).ToList());
		}


		/// <summary>
		/// Points[1] and Points[2] are the arc endpoints, and Points[4] and Points[7] the extension
		/// line far ends. Points[5]–[6] and [8]–[9] are the drawn extension segments. Points[0] and
		/// [3] are the ends of the dimension line, extended when the text or arrows lie outside.
		/// </summary>
		public class Outline
		{
			public CadPoint[] Points = new CadPoint[10];//延長線の始点、延長線の終點、
			public CadPoint TextPoint = new CadPoint();
		}


		protected override CadShapeArray CreateShapes(DrawContext d)
		{
			var ds = DimensionStyle as AngleStyle;
			var outline = CreateOutline();
			CadShapeArray shapes = new CadShapeArray();
			shapes.Clear();
			var ts = CreateTextShape(outline, d);
			shapes.Add(ts);
			AddToleranceShape(d, shapes, ts);
			// a is the measured arc; b and c are tangent extensions before the start and after the
			// end, each spanning the angle from GetExtensionAngle.
			ArcShape a = new ArcShape();
			a.LineStyle.Set(this.LineStyle);
			a.P0.Set(P0);
			a.Radius = this.Radius;
			a.StartAngle = this.StartAngle;
			a.SweepAngle = this.SweepAngle;

			double ang = CadMath.RadToDeg(GetExtensionAngle());
			ArcShape b = new ArcShape();
			b.LineStyle.Set(LineStyle);
			b.P0.Set(P0);
			b.Radius = Radius;
			b.StartAngle = CadMath.NormalizeAngle360(StartAngle - ang);
			b.SweepAngle = ang;

			ArcShape c = new ArcShape();
			c.LineStyle.Set(LineStyle);
			c.P0.Set(P0);
			c.Radius = Radius;
			c.StartAngle = CadMath.NormalizeAngle360(StartAngle + SweepAngle);
			c.SweepAngle = ang;

			if (this.TextPosition < 0)
			{
				// With text before the start, b reaches back to it; for example, start 0, sweep 90
				// and TextPosition −0.2 give b starting at 342 with sweep 18.
				b.StartAngle = CadMath.NormalizeAngle360(StartAngle + SweepAngle * TextPosition);
				b.SweepAngle = -SweepAngle * TextPosition;
				switch (ds.ArrowMode)
				{
					case DimensionArrowMode.Auto:
					case DimensionArrowMode.Outer:
						b.EndArrowStyle.Set(this.StartArrowStyle);     //矢先-両側始点側
						c.StartArrowStyle.Set(this.EndArrowStyle);     //矢先-両側終点側
						break;
					case DimensionArrowMode.Inner:
						c.SweepAngle = 0;
						a.StartArrowStyle.Set(ds.StartArrowStyle);
						a.EndArrowStyle.Set(this.EndArrowStyle);
						break;
				}
			}
			else if (this.TextPosition > 1)
			{
				c.SweepAngle = SweepAngle * (TextPosition - 1d);
				switch (ds.ArrowMode)
				{
					case DimensionArrowMode.Auto:
					case DimensionArrowMode.Outer:
						b.EndArrowStyle.Set(this.StartArrowStyle);     //矢先-両側始点側
						c.StartArrowStyle.Set(this.EndArrowStyle);     //矢先-両側終点側
						break;
					case DimensionArrowMode.Inner:
						b.SweepAngle = 0;
						a.StartArrowStyle.Set(ds.StartArrowStyle);
						a.EndArrowStyle.Set(this.EndArrowStyle);
						break;
				}
			}
			else
			{
				// With text inside the arc, only Outer keeps the outside arcs; Auto and Inner
				// collapse them and put the arrows on a.
				switch (ds.ArrowMode)
				{
					case DimensionArrowMode.Outer:
						b.EndArrowStyle.Set(this.StartArrowStyle);     //矢先-両側始点側
						c.StartArrowStyle.Set(this.EndArrowStyle);     //矢先-両側終点側
						break;
					default:
						b.SweepAngle = 0;
						c.SweepAngle = 0;
						a.StartArrowStyle.Set(ds.StartArrowStyle);
						a.EndArrowStyle.Set(this.EndArrowStyle);
						break;
				}
			}
			// Only parts that pass IsValid are added.
			if (a.IsValid(d)) shapes.Add(a);
			if (b.IsValid(d)) shapes.Add(b);
			if (c.IsValid(d)) shapes.Add(c);

			LineShape e = new LineShape();       //ES
			e.LineStyle.Set(LineStyle);
			e.P0.Set(outline.Points[5]);
			e.P1.Set(outline.Points[6]);
			if (e.IsValid(d)) shapes.Add(e);
			e = new LineShape();                 //Added for leader arrow
			e.LineStyle.Set(LineStyle);
			e.P0.Set(outline.Points[8]);
			e.P1.Set(outline.Points[9]);
			if (e.IsValid(d)) shapes.Add(e);
			return shapes;
		}

		public Outline CreateOutline()
		{
			var d = GetAngleStyle();
			Outline ad = new Outline();
			var esp0 = GetExtensionLinePoint0();
			ad.Points[0] = esp0.Item1;
			ad.Points[1] = esp0.Item1;        //延長線の始点equ角度の開始点
			ad.Points[4] = esp0.Item2;        //延長線の終点角度の開始点
			var esp1 = GetExtensionLinePoint1();
			ad.Points[2] = esp1.Item1;
			ad.Points[3] = esp1.Item1;		 //延長線の始点(終始角度の終点)
			ad.Points[7] = esp1.Item2;		 //延長線の終点(終始角度の終点)

			// ES ( Extension line offset )
			double esl0 = Math.Abs(this.ExtensionLine0) - d.ExtensionLineOffset;        //OptionAngleDim 延長線
			double esl1 = Math.Abs(this.ExtensionLine1) - d.ExtensionLineOffset;

			CadPoint sp = P0 - ad.Points[1];
			CadPoint ep = P0 - ad.Points[2];

			sp.Unit();
			ep.Unit();

			ad.Points[5] = ad.Points[1] + sp * ((esl0 <= 0) ? 0 : esl0 * Math.Sign(ExtensionLine0));                                  //延長線開始-オフセット  0号線
			ad.Points[8] = ad.Points[2] + ep * ((esl1 <= 0) ? 0 : esl1 * Math.Sign(ExtensionLine1));

			// Overshoot runs past the arc point, on the side away from the far end.
			ad.Points[6] = ad.Points[1] - sp * (d.ExtensionLineOvershoot * Math.Sign(this.ExtensionLine0));
			ad.Points[9] = ad.Points[2] - ep * (d.ExtensionLineOvershoot * Math.Sign(this.ExtensionLine1));


			// TextPosition is a fraction of the sweep: 0 is the start, 1 is the end, and values
			// outside that range place the text beyond an end.
			var textpt = P0 + CadPoint.Pole(CadMath.DegToRad(StartAngle + SweepAngle * TextPosition)) * Radius;
			ad.TextPoint.Set(textpt);
			if (this.TextPosition < 0)
			{
				ad.Points[0] = ad.TextPoint;
				if (d.ArrowMode != DimensionArrowMode.Inner)
				{
					double ang = GetExtensionAngle();
					ad.Points[3] = P0 + CadPoint.Pole(CadMath.DegToRad(StartAngle + SweepAngle) + ang) * Radius;
				}
			}
			else if (TextPosition > 1)
			{
				ad.Points[3] = ad.TextPoint;
				if (d.ArrowMode != DimensionArrowMode.Inner)
				{
					double ang = GetExtensionAngle();
					ad.Points[0] = P0 + CadPoint.Pole(CadMath.DegToRad(StartAngle) - ang) * Radius;
				}
			}
			else if (d.ArrowMode == DimensionArrowMode.Outer)
			{
				double ang = GetExtensionAngle();
				ad.Points[0] = P0 + CadPoint.Pole(CadMath.DegToRad(StartAngle) - ang) * Radius;
				ad.Points[3] = P0 + CadPoint.Pole(CadMath.DegToRad(StartAngle + SweepAngle) + ang) * Radius;
			}
			return ad;
		}

		private double GetExtensionAngle()
		{
			// Converts the linear DimensionLineExtension into an angle in radians, as arc length
			// over radius; for example, 5 over radius 50 gives 0.1, and the sign follows the
			// sweep.
			if (SweepAngle < 0)
			{
				return -GetAngleStyle().DimensionLineExtension / Radius;
			}
			else
			{
				return GetAngleStyle().DimensionLineExtension / Radius;
			}
		}

		private (CadPoint, CadPoint) GetExtensionLinePoint0()
		{
			// The arc start point, with the extension far end stepped from it along the unit
			// direction toward P0.
			var p0 = P0 + CadPoint.Pole(CadMath.DegToRad(StartAngle)) * Radius;

			var p = P0 - p0;
			p.Unit();
			return (p0, p0 + p * ExtensionLine0);
		}

		private (CadPoint, CadPoint) GetExtensionLinePoint1()
		{
			var p0 = P0 + CadPoint.Pole(CadMath.DegToRad(StartAngle + SweepAngle)) * Radius;
			var p = P0 - p0;
			p.Unit();
			return (p0, p0 + p * ExtensionLine1);
		}


		/// <summary>
		/// テキストの角度を取得
		/// </summary>
		private double GetTextAngle()
		{
			// Text is turned ±90° from the radial angle at the text point; for example, 45 becomes
			// 315, and 270 becomes 360, which normalises to 0.
			double v2 = CadMath.NormalizeAngle360(StartAngle + SweepAngle * TextPosition);
			return CadMath.NormalizeAngle360((v2 >= 0 && v2 <= 180) ? v2 - 90 : v2 + 90);
		}

		/// <summary>
		///　テキスト作成
		/// </summary>
		private TextShape CreateTextShape(Outline outline, DrawContext d)
		{
			// Anchored bottom-centre, then moved TextOffset perpendicular to its baseline.
			TextShape shape = new TextShape()
			{
				Basis = ShapeBasis.BottomCenter
			};

			double ang = GetTextAngle(); //寸法値の向き
			shape.Angle = ang;

			if (EnableAutoDimension)
			{
				// With auto dimension on, Text is replaced by the absolute sweep, so a negative
				// sweep still displays a positive value.
				Text = this.DimensionStyle.FormatStyle.Convert(Math.Abs(this.SweepAngle));
			}

			CadPoint np = CadPoint.Pole(CadMath.DegToRad(ang)) * DimensionStyle.TextOffset;
			np.Rotate90();
			shape.P0.Set(outline.TextPoint + np);
			shape.Text = Text;
			shape.TextStyle.Set(DimensionStyle.TextStyle);
			shape.FillStyle.Set(FillStyle);
			shape.InitSize(d);
			return shape;
		}
	}
}
