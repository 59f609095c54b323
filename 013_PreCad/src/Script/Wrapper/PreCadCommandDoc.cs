/*
 * Wraps CAD points, rectangles, hit results, fills and shapes from the PreCad and CadMath2D layers
 * in classes that scripts and wizards can use. Selection modes become int constants, and the math
 * calls simply forward. Shape holds the underlying CadShape and forwards moves and attribute reads
 * and writes to it. Subclasses add typed access to points, radii, angles and text, and the style
 * setters return the shape so calls can chain. Scripts get wrappers from hit results through
 * SelectedShape.CloneShape and ToScriptShape, or build new ones through the parameterless
 * constructors.
 */
using System;

namespace PreCad.Script.Wrapper
{
	// PreCAD関数の実装

	// PreCad.Point2DをCadMath2D.CadPointのtypealiasにできなかったのでConvert関数を追加
	static public class Extensions
	{
		/// <summary>
		/// Builds a new CadPoint from the two double coordinates, so later changes to the result do
		/// not reach the Point2D.
		/// </summary>
		static public CadMath2D.CadPoint ToCadPoint(this Point2D p)
		{ return new CadMath2D.CadPoint(p.X, p.Y); }

		/// <summary>
		/// Goes through the public Point2D constructor, which constructs its own CadPoint. Rect2D
		/// corners, HitPoint and text corner points all come back through here.
		/// </summary>
		static public Point2D ToPoint2D(this CadMath2D.CadPoint p)
		{ return new Point2D(p.X, p.Y); }

		static public void Set(this CadMath2D.CadPoint p, Point2D src)
		{ p.Set(src.X, src.Y); }

		/// <summary>
		/// Tests LineShape first, then CircleShape, and wraps the match. Any other shape comes back
		/// as null, so callers must check the result.
		/// </summary>
		static public Shape ToScriptShape(this PreCad.Shape.CadShape cadShape)
		{
			var lineShape = cadShape as PreCad.Shape.LineShape;
			if (lineShape != null) return new Line(lineShape);
			var circleShape = cadShape as PreCad.Shape.CircleShape;
			if (circleShape != null) return new Circle(circleShape);
			return null;
	   }
		static public PreCad.Shape.CadShape GetBaseShape(this Shape s)
		{ return s.BaseShape; }


		static public PreCad.Tool.Helper.HitShape GetHitShape(this PreCad.Script.Wrapper.SelectedShape ss)
		{ return ss.HitShape; }

	}

	// PreCad.Shape.Style.FillXXXのラッパー 
	public class FillBrush
	{
		// マクロに公開するのはここまで
		internal PreCad.Shape.Style.FillColor mFillBrush;
		/// <summary>
		/// Internal, so scripts cannot wrap an arbitrary FillColor. They get brushes from Solid, or
		/// read one with Shape.GetFillBrush.
		/// </summary>
		internal FillBrush(PreCad.Shape.Style.FillColor fillBrush) => mFillBrush = fillBrush;

		// Brushの種類をBool値で返すメソッド
		public bool IsBylayer => mFillBrush is PreCad.Shape.Style.FillByLayer;
		public bool IsSolid => mFillBrush is PreCad.Shape.Style.FillSolid;

		// 色を返すメソッド
		public int? GetSolidColor() { var sc = mFillBrush as PreCad.Shape.Style.FillSolid; return (sc != null) ? sc.Color : null; }

		// 作成のメソッド
		static public FillBrush Solid(int color) => new FillBrush(new PreCad.Shape.Style.FillSolid(color));
		/// <summary>
		/// Returns the shared FillByLayerColor instance itself, not wrapped in a FillBrush, unlike
		/// Solid.
		/// </summary>
		static public PreCad.Shape.Style.FillByLayer byLayer => PreCad.Shape.Style.FillByLayer.FillByLayerColor;

	}


	// 3rdパーティーの数学ライブラリの関数ラッパー。
	static internal class MathFunction
	{
		/// <summary>
		/// The trigonometric forwards take and return radians; DegToRad and RadToDeg below convert.
		/// </summary>
		static public double Sin(double x) => Math.Sin(x);
		static public double Cos(double x) => Math.Cos(x);
		static public double Tan(double x) => Math.Tan(x);
		static public double Sqrt(double x) => Math.Sqrt(x);
		/// <summary>
		/// Math.Sign returns -1, 0 or 1 and throws ArithmeticException for NaN.
		/// </summary>
		static public int Sign(double x) => Math.Sign(x);
		static public double Abs(double x) => Math.Abs(x);
		static public double Asin(double x) => Math.Asin(x);
		static public double Acos(double x) => Math.Acos(x);
		static public double Atan(double x) => Math.Atan(x);
		static public double Atan2(double y, double x) => Math.Atan2(y, x);
		static public double DegToRad(double deg) => CadMath2D.CadMath.DegToRad(deg);
		static public double RadToDeg(double rad) => CadMath2D.CadMath.RadToDeg(rad);
		static public double RadToDeg360(double rad) => CadMath2D.CadMath.RadToDeg360(rad);
		static public double NormalizeAngle360(double deg) => CadMath2D.CadMath.NormalizeAngle360(deg);
	}

	// 点2D。構造体だとスクリプトから使えないのでクラスにしてある。
	public class Point2D
	{
		// マクロに公開するのはここまで
		internal readonly CadMath2D.CadPoint mP;
		/// <summary>
		/// Both public constructors construct a new CadPoint. The internal one keeps the CadPoint
		/// it is given, and that is the form the shape wrappers use for their shapes' points.
		/// </summary>
		public Point2D() => mP = new CadMath2D.CadPoint();
		public Point2D(double x, double y) => mP = new CadMath2D.CadPoint(x, y);
		internal Point2D(CadMath2D.CadPoint p) => mP = p;

		public double X { get => mP.X; set => mP.X = value; }
		public double Y { get => mP.Y; set => mP.Y = value; }

		/// <summary>
		/// Builds a new Point2D from the coordinates, so offsetting a copy of (1,2) by (1,0) leaves
		/// the original at (1,2).
		/// </summary>
		public Point2D Copy() => new Point2D(X, Y);

		/// <summary>
		/// Hands p's CadPoint to Set on the held mP, since mP is readonly and cannot be swapped.
		/// The P0 and P1 setters of the shape wrappers go through here.
		/// </summary>
		internal void Set(Point2D p) => mP.Set(p.mP);

		public double Hypot() => mP.Hypot();
		public void Unit() => mP.Unit();
		/// <summary>
		/// Rotate returns nothing and acts on this point. RotatePoint returns its result wrapped in
		/// a new Point2D.
		/// </summary>
		public void Rotate(double a) => mP.Rotate(a);
		public Point2D RotatePoint(double a) => mP.RotatePoint(a).ToPoint2D();
		public void Rotate90() => mP.Rotate90();
		public void RotateM90() => mP.RotateM90();
		public double GetAngle() => mP.GetAngle();      // angle [-180, +180]
		public double GetAngle360() => mP.GetAngle360();    // angle [0, 360]

		public bool IsZero() => mP.IsZero();

		public void Offset(double dx, double dy) => mP.Offset(dx, dy);

		public override string ToString() => mP.ToString();

		// 静的メソッド
		static public double Dot(Point2D p1, Point2D p2) => CadMath2D.CadPoint.Dot(p1.mP, p2.mP);
		static public double Cross(Point2D p1, Point2D p2) => CadMath2D.CadPoint.Cross(p1.mP, p2.mP);
		static public bool PointEQ(Point2D p1, Point2D p2) => CadMath2D.CadPoint.PointEQ(p1.mP, p2.mP);
		/// <summary>
		/// Forwards to CadPoint.Pole with a fixed 1 as its third argument, and keeps the returned
		/// CadPoint without constructing another.
		/// </summary>
		static public Point2D Pole(Point2D p0, double radius, double angleRad) => new Point2D(CadMath2D.CadPoint.Pole(p0.mP, radius, 1, angleRad));
		static public double GetAngle(Point2D p11, Point2D p12, Point2D p21, Point2D p22) => CadMath2D.CadPointHelper.GetAngle(p11.mP, p12.mP, p21.mP, p22.mP);

		/// <summary>
		/// Each operator only reads its operands and builds a new Point2D. For example, (3,4) -
		/// (1,1) gives (2,3) and (3,4) * 2 gives (6,8). Dividing by 0 follows double rules and
		/// gives infinities or NaN.
		/// </summary>
		static public Point2D operator -(Point2D p) => new Point2D(-p.X, -p.Y);
		static public Point2D operator +(Point2D p1, Point2D p2) => new Point2D(p1.X + p2.X, p1.Y + p2.Y);
		static public Point2D operator -(Point2D p1, Point2D p2) => new Point2D(p1.X - p2.X, p1.Y - p2.Y);
		static public Point2D operator *(Point2D p, double a) => new Point2D(p.X * a, p.Y * a);
		static public Point2D operator /(Point2D p, double a) => new Point2D(p.X / a, p.Y / a);
	}

	// CrossPointのラッパー。CrossPointHelperにもラッパー
	static internal class CrossFunction
	{
		/// <summary>
		/// Returns null when CrossPointHelper flags the result NG; otherwise returns the
		/// intersection as a new Point2D.
		/// </summary>
		static public Point2D? GetCrossPoint(Point2D p11, Point2D p12, Point2D p21, Point2D p22)
		{
			var cp = CadMath2D.CrossPointHelper.GetCrossPoint
				(p11.ToCadPoint(), p12.ToCadPoint(), p21.ToCadPoint(), p22.ToCadPoint());
			if (cp.Flag == CadMath2D.CrossPointHelper.CrossPointFlag.NG) return null;
			return cp.P.ToPoint2D();
		}

		/// <summary>
		/// The helper's flag is not looked at here, so unlike GetCrossPoint this never returns
		/// null.
		/// </summary>
		static public Point2D? GetPerpPoint(Point2D p1, Point2D p2, Point2D p)
		{
			return CadMath2D.CrossPointHelper.GetPerpPoint(p1.ToCadPoint(), p2.ToCadPoint(), p.ToCadPoint()).P.ToPoint2D();
		}
	}

	// Rectのラッパー。PreCadでは構造体だがウィザードからクラスで使いたいのでClassにしている
	public class Rect2D
	{
		internal readonly CadMath2D.CadRect mR;
		public Rect2D() => mR = new CadMath2D.CadRect();
		public Rect2D(double left, double bottom, double right, double top) => mR = new CadMath2D.CadRect(left, bottom, right, top);
		public Rect2D(Point2D p1, Point2D p2) => mR = new CadMath2D.CadRect(p1.mP, p2.mP);

		public double Left { get => mR.Left; set => mR.Left = value; }
		public double Bottom { get => mR.Bottom; set => mR.Bottom = value; }
		public double Right { get => mR.Right; set => mR.Right = value; }
		public double Top { get => mR.Top; set => mR.Top = value; }

		/// <summary>
		/// Each corner getter builds a new Point2D, so setting X on TopLeft does not move the
		/// rectangle. Change Left, Top and the other sides instead.
		/// </summary>
		public Point2D BottomLeft { get => mR.BottomLeft().ToPoint2D(); }
		public Point2D BottomRight { get => mR.BottomRight().ToPoint2D(); }
		public Point2D TopLeft { get => mR.TopLeft().ToPoint2D(); }
		public Point2D TopRight { get => mR.TopRight().ToPoint2D(); }


		public void Sort() => mR.Sort();
		public void Offset(Point2D dp) => mR.Offset(dp.mP);
		public void Offset(double dx, double dy) => mR.Offset(dx, dy);
	}

	// PreCad.Tool.Helper.HitShapeのラッパー。構造体だとウィザードから使えないのでクラスにしてある
	public class SelectedShape
	{
		/// <summary>
		/// The hit record this wrapper was built from. Extensions.GetHitShape reads it from
		/// outside, as Shape.Style does.
		/// </summary>
		internal PreCad.Tool.Helper.HitShape HitShape;
		public SelectedShape(PreCad.Tool.Helper.HitShape hitShape) => HitShape = hitShape;
		/// <summary>
		/// Returns a new Point2D on every read, so edits to it leave the hit record unchanged.
		/// </summary>
		public Point2D HitPoint { get => HitShape.P.ToPoint2D(); }
		public Shape CloneShape()
		{
			// Wraps the object returned by Clone rather than the hit shape itself. Returns null
			// for shapes that ToScriptShape does not handle.
			return HitShape.Shape.Clone().ToScriptShape();
		}
	}

	// PreCad.Tool.Helper.SelectTypeと同じ値
	static internal class SelectType
	{
		/// <summary>
		/// Enum values exposed as ints so scripts can pass plain numbers; each one is set once when
		/// the class is first used. Some names differ: RectIntersection carries RectPartMode, and
		/// ToggleSelect carries ToggleOption.
		/// </summary>
		static public readonly int Individual = (int)PreCad.Tool.Helper.SelectType.IndividualMode;
		static public readonly int Rect = (int)PreCad.Tool.Helper.SelectType.RectMode;
		static public readonly int RectWhole = (int)PreCad.Tool.Helper.SelectType.RectWholeMode;
		static public readonly int RectIntersection = (int)PreCad.Tool.Helper.SelectType.RectPartMode;
		static public readonly int ConnectedLine = (int)PreCad.Tool.Helper.SelectType.ConnectedLineMode;
		static public readonly int MissSelectAllClear = (int)PreCad.Tool.Helper.SelectType.MissSelectAllClearOption;
		static public readonly int ToggleSelect = (int)PreCad.Tool.Helper.SelectType.ToggleOption;
		static public readonly int LineIntersection = (int)PreCad.Tool.Helper.SelectType.LineIntersectionMode;
	}

	// CadShapeのラッパー。パラメータはいじれるように
	public abstract class Shape
	{
		/// <summary>
		/// Set once by the constructor. Every member below forwards to this object, and subclasses
		/// cast it back to their own shape type.
		/// </summary>
		internal PreCad.Shape.CadShape BaseShape { get; }
		public abstract Shape Clone();
		public Shape(PreCad.Shape.CadShape baseShape) => BaseShape = baseShape;
		// 移動、拡大縮小、回転、Invalidateのメソッド
		public string Name => BaseShape.Name;
		public void Offset(Point2D dp) => BaseShape.Offset(dp.ToCadPoint());
		public void Scale(Point2D p0, double sx, double sy) => BaseShape.Scale(p0.ToCadPoint(), sx, sy);
		public void Rotate(Point2D p0, double angle) => BaseShape.Rotate(p0.ToCadPoint(), angle);
		public void Invalidate() => BaseShape.Invalidate();

		/// <summary>
		/// Raw access by attribute code. The typed getters below call GetAttribute with fixed codes
		/// and also return object?, which callers must cast.
		/// </summary>
		public object? GetAttribute(int attrCode) => BaseShape.GetAttribute(attrCode);
		public object? SetAttribute(int attrCode, object obj) => BaseShape.SetAttribute(attrCode, obj);
		public void SetLineType(string name) => BaseShape.SetAttribute(PreCad.Shape.Style.ShapeAttribute.ATTR_LINE_STYLE_TYPE_STRING, name);
		public void SetLineColor(int color) => BaseShape.SetAttribute(PreCad.Shape.Style.ShapeAttribute.ATTR_LINE_STYLE_COLOR_INT, color);
		/// <summary>
		/// The width is narrowed to float to match the FLOAT attribute, so 0.1 is stored as the
		/// nearest float, about 0.100000001.
		/// </summary>
		public void SetLineWidth(double w) => BaseShape.SetAttribute(PreCad.Shape.Style.ShapeAttribute.ATTR_LINE_STYLE_WIDTH_FLOAT, (float)w);
		public object? GetLineType() => BaseShape.GetAttribute(PreCad.Shape.Style.ShapeAttribute.ATTR_LINE_STYLE_TYPE_STRING);
		public object? GetLineColor() => BaseShape.GetAttribute(PreCad.Shape.Style.ShapeAttribute.ATTR_LINE_STYLE_COLOR_INT);
		public object? GetLineWidth() => BaseShape.GetAttribute(PreCad.Shape.Style.ShapeAttribute.ATTR_LINE_STYLE_WIDTH_FLOAT);

		/// <summary>
		/// Stores the FillColor held inside the brush, not the FillBrush wrapper.
		/// </summary>
		public void SetFillBrush(FillBrush fillColor) => BaseShape.SetAttribute(PreCad.Shape.Style.ShapeAttribute.ATTR_FILL_STYLE_FILLCOLOR, fillColor.mFillBrush);

		public FillBrush? GetFillBrush()
		{
			// Thanks to the as cast, an attribute that is null or not a FillColor gives null
			// instead of an exception.
			PreCad.Shape.Style.FillColor? fillColor = BaseShape.GetAttribute(PreCad.Shape.Style.ShapeAttribute.ATTR_FILL_STYLE_FILLCOLOR) as PreCad.Shape.Style.FillColor;
			return (fillColor != null) ? new FillBrush(fillColor) : null;
		}
		/// <summary>
		/// Copies the whole line-style attribute from the selected shape onto this one. If the
		/// selected shape has none, this shape is left unchanged. Returns this so calls can chain.
		/// </summary>
		public Shape Style(SelectedShape ss)
		{
			var s = ss.GetHitShape().Shape.GetAttribute(PreCad.Shape.Style.ShapeAttribute.ATTR_LINE_STYLE);
			if (s != null) BaseShape.SetAttribute(PreCad.Shape.Style.ShapeAttribute.ATTR_LINE_STYLE, s);
			return this;
		}
		/// <summary>
		/// Sets the same attributes as SetLineColor, SetLineWidth and SetLineType but returns this,
		/// so line.LineColor(1).LineWidth(0.5) chains.
		/// </summary>
		public Shape LineColor(int c) { BaseShape.SetAttribute(PreCad.Shape.Style.ShapeAttribute.ATTR_LINE_STYLE_COLOR_INT, c); return this; }
		public Shape LineWidth(double w) { BaseShape.SetAttribute(PreCad.Shape.Style.ShapeAttribute.ATTR_LINE_STYLE_WIDTH_FLOAT, (float)w); return this; }
		public Shape LineType(string name) { BaseShape.SetAttribute(PreCad.Shape.Style.ShapeAttribute.ATTR_LINE_STYLE_TYPE_STRING, name); return this; }
		/// <summary>
		/// Sets the start-arrow type and size together, with the size narrowed to float. EA below
		/// does the same for the end arrow.
		/// </summary>
		public Shape SA(int arrowType, double arrowSize)
		{
			BaseShape.SetAttribute(PreCad.Shape.Style.ShapeAttribute.ATTR_STARTARROW_STYLE_TYPE_INT, arrowType);
			BaseShape.SetAttribute(PreCad.Shape.Style.ShapeAttribute.ATTR_STARTARROW_STYLE_SIZE_FLOAT, (float)arrowSize);
			return this;
		}
		public Shape EA(int arrowType, double arrowSize)
		{
			BaseShape.SetAttribute(PreCad.Shape.Style.ShapeAttribute.ATTR_ENDARROW_STYLE_TYPE_INT, arrowType);
			BaseShape.SetAttribute(PreCad.Shape.Style.ShapeAttribute.ATTR_ENDARROW_STYLE_SIZE_FLOAT, (float)arrowSize);
			return this;
		}
		public Shape TextColor(int c) { BaseShape.SetAttribute(PreCad.Shape.Style.ShapeAttribute.ATTR_TEXT_STYLE_COLOR_INT, c); return this; }
		/// <summary>
		/// Builds the fill through FillColorManager with a fixed false second argument, whereas
		/// SetFillBrush stores whatever brush it is given.
		/// </summary>
		public Shape Fill(int c)
		{
			var fc = PreCad.Shape.Style.FillColorManager.CreateFillColor(c, false);
			BaseShape.SetAttribute(PreCad.Shape.Style.ShapeAttribute.ATTR_FILL_STYLE_FILLCOLOR, fc); return this;
		}

		// キャストのラッパー
		public virtual Line? ToLine() => null;
		/// <summary>
		/// The default casts return null, and Line, Circle and Arc each override their own cast to
		/// return this. Since Arc derives from Circle, an Arc answers both ToCircle and ToArc,
		/// while a Circle gives null for ToArc.
		/// </summary>
		public virtual Circle? ToCircle() => null;
        public virtual Arc? ToArc() => null;
	}

	// ShapeのLine化
	static internal class ShapeConverter
	{
		/// <summary>
		/// Only LineShape is recognised here, so every other shape, circles included, gives null,
		/// unlike Extensions.ToScriptShape.
		/// </summary>
		static public Shape? ToShapeBase(PreCad.Shape.CadShape cadShape)
		{
			var lineShape = cadShape as PreCad.Shape.LineShape;
			if (lineShape != null) return new Line(lineShape);
			return null;
		}
	}

	// LineShapeのラッパー。
	public class Line : Shape
	{
		///マクロに公開するのはここまで
		private PreCad.Shape.LineShape Shape { get => (PreCad.Shape.LineShape)BaseShape; }

		/// <summary>
		/// Wraps the shape's P0 and P1 through the internal Point2D constructor, which keeps those
		/// CadPoints rather than constructing new ones.
		/// </summary>
		public Line(PreCad.Shape.LineShape s) : base(s)
		{
			mP0 = new Point2D(s.P0);
			mP1 = new Point2D(s.P1);
		}

		/// <summary>
		/// Starts from a new LineShape, so a script can make a line without a hit result.
		/// </summary>
		public Line() : this(new PreCad.Shape.LineShape()) { }

		Point2D mP0;
		/// <summary>
		/// Assigning P0 or P1 passes the value to Set on the held point rather than replacing the
		/// field. The wrapper therefore keeps the point it was built on, and the assigned Point2D
		/// stays a separate object.
		/// </summary>
		public Point2D P0 { get => mP0; set => mP0.Set(value); }

		Point2D mP1;
		public Point2D P1 { get => mP1; set => mP1.Set(value); }

		/// <summary>
		/// Wraps a clone of the LineShape, so the new Line reads its points from the clone. The
		/// covariant return type gives callers a Line without a cast.
		/// </summary>
		public override Line Clone() => new Line((PreCad.Shape.LineShape)Shape.Clone());

		// キャスト
		public override Line ToLine() => this;
	}

	// CircleShapeのラッパー
	public class Circle : Shape
	{
		///マクロに公開するのはここまで
		private PreCad.Shape.CircleShape Shape { get => (PreCad.Shape.CircleShape)BaseShape; }
		/// <summary>
		/// Wraps the circle's P0 the same way Line wraps its endpoints. Arc relies on this
		/// constructor for its own P0.
		/// </summary>
		public Circle(PreCad.Shape.CircleShape s) : base(s) => mP0 = new Point2D(s.P0);
		public Circle() : this(new PreCad.Shape.CircleShape()) { }
		Point2D mP0;
		public Point2D P0 { get => mP0; set => mP0.Set(value); }
		/// <summary>
		/// Radius, Flatness and Angle read and write the CircleShape directly. The wrapper makes no
		/// check, so a zero or negative radius is passed through unchanged.
		/// </summary>
		public double Radius
		{
			get => Shape.Radius;
			set => Shape.Radius = value;
		}

		public double Flatness
		{
			get => Shape.Flatness;
			set => Shape.Flatness = value;
		}


		public double Angle
		{
			get => Shape.Angle;
			set => Shape.Angle = value;
		}

		public override Circle Clone() => new Circle((PreCad.Shape.CircleShape)Shape.Clone());
		public override Circle ToCircle() => this;
	}

	// ArcShapeのラッパー
	public class Arc : Circle
	{
		///マクロに公開するのはここまで
		private PreCad.Shape.ArcShape Shape { get => (PreCad.Shape.ArcShape)BaseShape; }
		/// <summary>
		/// A Circle whose centre, radius, flatness and angle it shares; the angles are in degrees and a
		/// negative sweep runs clockwise.
		/// </summary>
		public Arc(PreCad.Shape.ArcShape s) : base(s) { }
		/// <summary>
		/// Builds a default ArcShape and passes it up through Circle, which wraps its P0.
		/// </summary>
		public Arc() : this(new PreCad.Shape.ArcShape()) { }

		/// <summary>
		/// StartAngle and SweepAngle exist only on ArcShape. This class's Shape property hides
		/// Circle's and casts BaseShape to ArcShape.
		/// </summary>
		public double StartAngle
		{
			get => Shape.StartAngle;
			set => Shape.StartAngle = value;
		}

		public double SweepAngle
		{
			get => Shape.SweepAngle;
			set => Shape.SweepAngle = value;
		}

		/// <summary>
		/// Overrides Circle.Clone so that cloning an Arc yields an Arc rather than a Circle.
		/// </summary>
		public override Arc Clone() => new Arc((PreCad.Shape.ArcShape)Shape.Clone());
		public override Arc ToArc() => this;
	}

	// PolylineShapeのラッパー
	public class Polyline : Shape
	{
		///マクロに公開するのはここまで
		private PreCad.Shape.PolylineShape Shape { get => (PreCad.Shape.PolylineShape)BaseShape; }
		public Polyline(PreCad.Shape.PolylineShape s) : base(s) { }
		public Polyline() : this(new PreCad.Shape.PolylineShape()) { }
		public bool IsClosed
		{
			get => Shape.IsClosed;
			set => Shape.IsClosed = value;
		}
		// 点を追加する、 Arcは未実装なので
		public void AddPoint(Point2D p) => Shape.AddPoint(p.ToCadPoint());

		/// <summary>
		/// Wraps a clone of the PolylineShape; points added to the clone do not reach the original.
		/// </summary>
		public override Polyline Clone() => new Polyline((PreCad.Shape.PolylineShape)Shape.Clone());
	}

	// GroupShapeのラッパー
	public class Group : Shape
	{
		private PreCad.Shape.GroupShape Shape { get => (PreCad.Shape.GroupShape)BaseShape; }
		/// <summary>
		/// Beyond the members inherited from Shape, this wrapper only offers cloning and gives no
		/// access to the grouped shapes.
		/// </summary>
		public Group(PreCad.Shape.GroupShape s) : base(s) { }
		public Group() : this(new PreCad.Shape.GroupShape()) { }

		public override Group Clone() => new Group((PreCad.Shape.GroupShape)Shape.Clone());
	}

	// TextShapeのラッパー
	public class Text : Shape
	{
		///マクロに公開するのはここまで
		private PreCad.Shape.TextShape Shape { get => (PreCad.Shape.TextShape)BaseShape; }
		/// <summary>
		/// Wraps P0 through the internal Point2D constructor, as Line does.
		/// </summary>
		public Text(PreCad.Shape.TextShape s) : base(s) => mP0 = new Point2D(s.P0);
		public Text() : this(new PreCad.Shape.TextShape()) { }
		Point2D mP0;
		public Point2D P0 { get => mP0; set => mP0.Set(value); }
		public double Angle
		{
			get => Shape.Angle;
			set => Shape.Angle = value;
		}
		// マクロでは日本語を使いたくないので。。
		public string GetText() => Shape.Text;
		/// <summary>
		/// The string goes to the shape as given; no check is made here.
		/// </summary>
		public void SetText(string text) => Shape.Text = text;


		// 基点
		public int Basis
		{
			// Reads the basis as its int value. The setter casts every int from BottomLeft to
			// TopRight unchanged.
			get => (int)Shape.Basis;
			set {
				// Any value outside the BottomLeft to TopRight range (the lowest and highest
				// ShapeBasis values) is stored as BottomLeft. This applies to values on either
				// side of the range.
				if (value < (int)PreCad.Shape.ShapeBasis.BottomLeft) value = (int)PreCad.Shape.ShapeBasis.BottomLeft;
				if (value > (int)PreCad.Shape.ShapeBasis.TopRight) value = (int)PreCad.Shape.ShapeBasis.BottomLeft;
				Shape.Basis = (PreCad.Shape.ShapeBasis)value; }
		}

		// フォントの高さを得る。はみ出し部込みなので、文字外形より大きい
		public double FontHeight() => Shape.TextStyle.FontHeight;
		// フォントサイズを設定する
		public Text FontHeight(double a) { Shape.TextStyle.FontHeight = (float)a; return this; }

		// 読める向きに立てる
		public Text Upwards() { Shape.Angle = PreCad.Shape.Helpers.ShapeHelper.GetUpwardsTextAngle(Shape.Angle); return this; }

		// 文字の外形点を4隅で返す。Offset、Rotate、Scaleが反映される
		public Point2D[] GetCornerPoints()
		{
			// GetTextPoints is called with null, and its first four entries are taken as the
			// corners. Each becomes a new Point2D, so editing the returned points leaves the text
			// in place.
			var ps = Shape.GetTextPoints(null);
			return new Point2D[] { ps[0].ToPoint2D(), ps[1].ToPoint2D(), ps[2].ToPoint2D(), ps[3].ToPoint2D() };
		}

		/// <summary>
		/// Wraps a clone of the TextShape, so the new Text wraps the clone's P0.
		/// </summary>
		public override Text Clone() => new Text((PreCad.Shape.TextShape)Shape.Clone());
	}

}
