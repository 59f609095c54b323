/*
 * Measuring tool with three modes picked from a selector: distance between two points, distances
 * from a point to the nearest crossing shapes along the grid axes, and the perpendicular from a
 * point to a selected line, polyline, arc or circle. Each mode builds a temporary UIShape of
 * arrowed lines, and UpdateValue turns that shape's lengths and angle into the Info text in
 * document units. Switching mode, cancelling and a change of length unit reset or refresh that
 * display. The tool adds nothing to the document, and SetPoint returns false in every mode.
 */
using CadMath2D;
using PreCad.Document;
using PreCad.Properties;
using PreCad.Shape;
using PreCad.Shape.Helpers;
using PreCad.Shape.Style;
using PreCad.UI;
using PreCad.UI.PropertyEditor;
using PreCad.UI.ToolControl;
using System.Collections.Generic;

namespace PreCad.Tool
{
	internal class Measure2PTool : DrawTool
	{
		/// <summary>
		/// The Name strings here are the mode keys that SetPoint and ChangeMode compare against.
		/// </summary>
		private static readonly OptionItemSelector.SelectorItem[] modes =
		[
			new("twoPoints", Resources.Measure2P),
			new("cross", Resources.MeasureLineDistance),
			new("perp", Resources.MeasurePerpendicularLine)
		];
		private readonly ArrowStyle mArrow = new(ArrowType.Circle, 1.6f);

		private readonly OptionItemText mInfo = new("Info", "0.0", true, true, true, 2);

		/// <summary>
		/// First point of two-point mode, kept across calls while the second point follows the
		/// cursor.
		/// </summary>
		private CadPoint mP0 = new();
		/// <summary>
		/// True while the button is held in cross mode, so moves after a Down keep updating the
		/// measurement.
		/// </summary>
		private bool mIsDragging;
		private readonly OptionItemSelector mMode;
		public override string StatusMessageSelect => Resources.ToolStatusMessageSel_Measure2P;
		public override string StatusMessageSet => Resources.ToolStatusMessageSet_Measure2P;

		public Measure2PTool()
		{
			// Picking a new mode goes through ChangeMode, which clears any measurement in
			// progress.
			mMode = new OptionItemSelector(Resources.Lbl_Measure2P_Mode, modes, "twoPoints", item => ChangeMode(item.Name));
		}

		protected override void OnActivating()
		{
			base.OnActivating();
			DrawController.AddOptionItem(mMode, "Mode", 80, Resources.ToolTip_Measure2P_Mode);
			DrawController.AddOptionItem(mInfo, Resources.ToolOption_Result, 0, "");
		}

		public override void OnActivated()
		{
			// Applies the current selection so that select mode and the shown value match it
			// before activation completes.
			ChangeMode(mMode.Value);
			base.OnActivated();
		}

		private void ChangeMode(string mode)
		{
			mIsDragging = false;
			ProcessCount = 0;
			UIShape = null;
			// Only perpendicular mode begins by picking a shape; the other modes take points
			// directly.
			IsSelectMode = mode == "perp";
			UpdateValue();
		}

		public override bool IsShapeSelectable(CadShape shape)
		{
			return (shape is LineShape) || (shape is CircleShape) || (shape is PolylineShape);
		}

		protected override bool OnShapeSelected(CadPoint p)
		{
			// Once a shape is picked, the tool switches to taking points so that MeasurePerp can
			// use the selection.
			IsSelectMode = false;
			UIShape = null;
			return false;
		}

		public override bool SetPoint(CadPoint p, ButtonAction buttonAction, ModifierKey key)
		{
			switch (mMode.Value)
			{
			case "twoPoints":
				DrawController.HideAnchorPoint();
				Measure2P(p, buttonAction);
				break;
			case "cross":
				DrawController.HideAnchorPoint();
				MeasureCross(p, buttonAction);
				break;
			case "perp":
				DrawController.HideAnchorPoint();
				MeasurePerp(p, buttonAction);
				break;
			}
			UpdateValue();
			return false;
		}

		public override void OnNotifyChanged(NotifyMessage message, NotifyArgs args)
		{
			base.OnNotifyChanged(message, args);
			// The shown values are converted through PaperToDoc, so a unit change needs a refresh.
			if (message == NotifyMessage.UnitOfLength)
				UpdateValue();
		}

		protected override bool IsCommandCancelable()
		{
			return true;
		}

		protected override bool OnCommandCancel()
		{
			ProcessCount = 0;
			mIsDragging = false;
			UIShape = null;
			UpdateValue();
			DrawController.InvalidateView(false);
			return true;
		}

		private void Measure2P(CadPoint p, ButtonAction buttonAction)
		{
			// A new Down press after a finished measurement (ProcessCount 2 or more) starts over.
			if (ProcessCount >= 2 && buttonAction == ButtonAction.Down)
				ProcessCount = 0;

			// The first point is stored only on the first step. Until two points are set, each
			// call redraws the line from it to the current point, so the last line stays on screen
			// after that.
			if (ProcessCount == 0)
				mP0.Set(p);
			if (ProcessCount < 2)
			{
				var line = CreateLine(mP0, p);
				UIShape = line;
			}
		}

		private void MeasureCross(CadPoint p0, ButtonAction buttonAction)
		{
			// Reacts only to a press and to moves while dragging; an Up ends the drag but is still
			// measured.
			if (mIsDragging == false && buttonAction != ButtonAction.Down)
				return;
			mIsDragging = buttonAction == ButtonAction.Up ? false : true;
			ProcessCount = 0;

			var sheet = DrawController.DocumentViewModel.CurrentSheet;
			if (sheet == null || !DocumentHelper.IsSnappable(sheet))
				return;

			// Probe line from p0; CalcCross sets its other end separately for each shape and
			// direction.
			var line = new LineShape();
			line.P0.Set(p0);

			var es = DrawController.DocumentViewModel.GetHitTestFlag();

			// One slot per direction: 0 toward the extent Left, 1 Right, 2 Bottom, 3 Top, in
			// grid-aligned space. Each slot starts at p0 with MaxValue distance, so any crossing
			// wins, and a direction that finds nothing stays at p0.
			CadPoint[] pp = new CadPoint[4];
			double[] dd = new double[4];

			// 交点を求める
			for (int i = 0; i < 4; i++)
			{
				pp[i] = p0.Copy();
				dd[i] = double.MaxValue;
			}
			// Shapes are turned by minus this angle in CheckShape, so the search runs along plain
			// X and Y axes.
			double gridAngleRad = CadMath.DegToRad(CadMath.NormalizeAngle360(GridAngle));

			// CalcCross reads cached extents through DrawContext, so its sheet and layer are set
			// before each layer is scanned.
			DrawController.DrawContext.Sheet = sheet;

			DrawController.DocumentViewModel.EnumLayer(es, (layer, isCurrent) =>
			{
				if (!DocumentHelper.IsSnappable(layer))
					return true;

				DrawController.DrawContext.Layer = layer;
				var shapes = sheet.GetShapes(layer);
				CalcCross(shapes, p0, pp, dd, line, gridAngleRad);
				return true;
			});

			GroupShape uiShape = new GroupShape();

			// pp[0]–pp[1] form the horizontal line and pp[2]–pp[3] the vertical one. Both are
			// built in rotated space and turned back by the grid angle around p0. For example,
			// with grid angle 0, p0.X=5 and nearest crossings at X=2 and X=7, the horizontal line
			// spans 5.
			for (int i = 0; i < 2; i++)
			{
				var li = CreateLine(pp[i * 2 + 0], pp[i * 2 + 1]);
				li.Rotate(p0, gridAngleRad);
				uiShape.Add(li);
			}

			UIShape = uiShape;
		}

		private void CalcCross(IReadOnlyList<CadShape> shapes, CadPoint p0, CadPoint[] pp, double[] dd, LineShape line, double gridAngleRad)
		{
			// Intersects the probe with the shape and keeps in pMin the crossing nearest p1,
			// skipping crossings at p1 itself. Returns the new best distance, or dMin unchanged.
			double GetMin(LineShape ls, CadShape shape, CadPoint p1, CadPoint pMin, double dMin)
			{
				double d = dMin;
				var cp = ShapeCrossPointHelper.GetCrossPoint(ls, shape, false);
				foreach (var p in cp)
				{
					double dd2 = (p - p1).Hypot();
					if (CadMath.FloatEQ(dd2, 0))
						continue;
					if (dd2 < d)
					{
						d = dd2;
						pMin.Set(p);
					}
				}
				return d;
			}
			foreach (var shape in shapes)
			{
				// Groups are searched recursively, so their members count as separate shapes.
				if (shape is GroupShape g)
				{
					CalcCross(g.Shapes, p0, pp, dd, line, gridAngleRad);
					continue;
				}

				var s = CheckShape(shape, p0, gridAngleRad);
				if (s == null)
					continue;

				var ex = s.GetCachedExtent(DrawController.DrawContext);
				// Horizontal probes run only when p0's Y lies inside the extent, and each reaches
				// only to the side it faces. For example, p0 at or right of Left gets a probe to
				// Left. The vertical pair below works the same way on X.
				if (p0.Y >= ex.Bottom && p0.Y <= ex.Top)
				{
					if (p0.X >= ex.Left)
					{
						line.P1.Set(ex.Left, p0.Y);
						dd[0] = GetMin(line, s, p0, pp[0], dd[0]);
					}
					if (p0.X <= ex.Right)
					{
						line.P1.Set(ex.Right, p0.Y);
						dd[1] = GetMin(line, s, p0, pp[1], dd[1]);
					}
				}
				if (p0.X >= ex.Left && p0.X <= ex.Right)
				{
					if (p0.Y >= ex.Bottom)
					{
						line.P1.Set(p0.X, ex.Bottom);
						dd[2] = GetMin(line, s, p0, pp[2], dd[2]);
					}
					if (p0.Y <= ex.Top)
					{
						line.P1.Set(p0.X, ex.Top);
						dd[3] = GetMin(line, s, p0, pp[3], dd[3]);
					}
				}
			}
		}

		/// <summary>
		/// Returns null for text, form and image shapes, returns the shape itself when the grid is
		/// not rotated, and otherwise returns a clone rotated by minus the grid angle around p0, so
		/// the document shape is not changed.
		/// </summary>
		private CadShape? CheckShape(CadShape shape, CadPoint p0, double gridAngleRad)
		{
			// 外部グリッドなどを除く
			if (shape is TextShape || shape is FormShapeBase || shape is ImageShape)
				return null;
			if (CadMath.FloatEQ(gridAngleRad, 0))
				return shape;
			var s = shape.Clone();
			s.Rotate(p0, -gridAngleRad);
			return s;
		}

		private void MeasurePerp(CadPoint p, ButtonAction buttonAction)
		{
			// Only the first selected shape is used.
			if (SelectedShapes.Count == 0)
				return;

			var shape = SelectedShapes[0].Shape;
			var s = shape switch
			{
				LineShape line => PerpForLine(line, p),
				PolylineShape polyline => PerpForPolyline(polyline, p),
				ArcShape arc => PerpForArc(arc, p),
				CircleShape circle => PerpForCircle(circle, p)
			};
			UIShape = s;
			// On release the selection is cleared and select mode comes back, so the next
			// measurement starts with picking a shape; the drawn line stays until replaced.
			if (buttonAction == ButtonAction.Up)
			{
				IsSelectMode = true;
				SelectedShapes.Clear();
			}
		}

		private LineShape? PerpForLine(LineShape src, in CadPoint p)
		{
			var ret = CrossPointHelper.GetPerpPoint(src.P0, src.P1, p);
			// Null when the foot of the perpendicular is not on the line.
			if (!ret.IsOnLine)
				return null;
			return CreateLine(ret.P, p);
		}

		private LineShape? PerpForPolyline(PolylineShape src, in CadPoint p)
		{
			var ret = PolylineHelper.GetNearPointOnSegment(src.Points, src.IsClosed, p);
			if (ret == null)
				return null;
			return CreateLine(ret.P, p);
		}

		private LineShape? PerpForCircle(CircleShape src, in CadPoint p)
		{
			// The helper gives candidate points from the circle's center, radius, flatness and
			// angle, and the one nearest p is used.
			var pp = CircleHelper.GetCircleOrthogonalPoint(src.P0, src.Radius, src.Flatness, src.Angle, p);
			int index = PolylineHelper.GetNearIndex(pp, p);
			if (index < 0)
				return null;
			return CreateLine(pp[index], p);
		}

		private LineShape? PerpForArc(ArcShape src, in CadPoint p)
		{
			var pp = CircleHelper.GetCircleOrthogonalPoint(src.P0, src.Radius, src.Flatness, src.Angle, p);
			// Like the circle case, but only candidates on the arc's swept part count. The nearest
			// of these wins, and null is returned if there are none.
			int index = -1;
			double d = double.MaxValue;
			for (int i = 0; i < pp.Count; i++)
			{
				if (CircleHelper.IsPointOnArc(src.P0, src.Radius, src.Flatness, src.Angle, src.StartAngle, src.SweepAngle, pp[i]))
				{
					double dd = (p - pp[i]).Hypot();
					if (dd < d)
					{
						d = dd;
						index = i;
					}
				}
			}
			if (index < 0)
				return null;
			return CreateLine(pp[index], p);
		}

		private LineShape CreateLine(CadPoint p0, CadPoint p1)
		{
			LineShape line = new LineShape();
			line.P0.Set(p0);
			line.P1.Set(p1);

			// Both ends get the circle arrow style.
			line.StartArrowStyle.Set(mArrow);
			line.EndArrowStyle.Set(mArrow);
			return line;
		}

		private void UpdateValue()
		{
			// A single line shows its length in document units and its angle relative to the grid,
			// so a 30° line on a 30° grid shows 0. A group whose first two members are lines, as
			// cross mode builds, shows their lengths as X and Y. Anything else, including null,
			// clears the text.
			switch (UIShape)
			{
			case LineShape l:
				{
					double d = DrawController.PaperToDoc(l.Measure(MeasureType.Length));
					double a = l.Measure(MeasureType.Angle) - GridAngle;
					mInfo.Value = $"Length: {d}\nAngle: {a}";
				}
				break;
			case GroupShape g:
				if (g.Shapes.Count >= 2)
				{
					if (g.Shapes[0] is LineShape l1 && g.Shapes[1] is LineShape l2)
					{
						double x = DrawController.PaperToDoc(l1.Measure(MeasureType.Length));
						double y = DrawController.PaperToDoc(l2.Measure(MeasureType.Length));
						mInfo.Value = $"X: {x}\nY: {y}";
						break;
					}
				}
				mInfo.Value = "";
				break;
			default:
				mInfo.Value = "";
				break;
			}
		}
	}
}
