/*
 * Turns the Text option into outline polylines placed at the clicked point. OnSetPoint lays the
 * string out in a GDI+ GraphicsPath with the current font attributes and then walks its points.
 * Start points open a new polyline and line points append to it. Bezier points are buffered and
 * flattened at the next line point or at the end of the subpath. Each finished polyline is queued
 * as a NewShapeCommand and its extent is merged into mRect. Finally every queued polyline is moved
 * so the overall extent is centred on the click, then stretched by the width scale and sheared by
 * the slant angle.
 */
using CadMath2D;
using PreCad.Plugin;
using PreCad.Shape;
using PreCad.Shape.Style;
using PreCad.Tool;
using PreCad.UI.ToolControl;
using Standard.Properties;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;

namespace Standard
{
    public class OutlineTextTool : IToolPlugin
    {
        private IToolPluginHost mTool;

        private readonly OptionItemText mText = new OptionItemText("text", "text", false, false, true, 1);
        /// <summary>
        /// Polyline under construction; null between subpaths.
        /// </summary>
        private PolylineShape mPoly;
        /// <summary>
        /// Bezier points of the current subpath not yet flattened, kept in path coordinates.
        /// </summary>
        private List<PointF> mBezierPoint = new List<PointF>();
        /// <summary>
        /// Last point reached, in path coordinates; the next Bezier segment starts here.
        /// </summary>
        private PointF mCcurrentPoint;
        /// <summary>
        /// Union of the extents of all polylines queued so far; null until the first one.
        /// </summary>
        private CadRect mRect;

        public string Name => GetType().Name;

        public string DisplayName => Resources.ToolName_OutlineText;

        public string ToolTip => Resources.ToolTip_OutlineText;

        public ToolCategory ToolCategory => ToolCategory.TEXT;

        public Bitmap Icon => Resources.ic_tool_outlinetext;

        public void Initialize(IToolPluginHost tool)
        {
            mTool = tool;
        }

        public void OnActivating()
        {
            mTool.AddOptionItem(mText, "Text");
        }

        public void OnActivated()
        {
        }

        public bool OnSetPoint(CadPoint p, ButtonAction buttonAction, ModifierKey key)
        {
            // The commands are rebuilt from scratch on every call, so each event replaces whatever
            // the previous call queued.
            mTool.ModifyCommands.Clear();
            if (!string.IsNullOrEmpty(mText.Value))
            {
                var path = new GraphicsPath();
                string fontName = (string)mTool.GetShapeAttribute(ShapeAttribute.ATTR_TEXT_STYLE_FONTNAME_STRING);
                float fontSize = (float)mTool.GetShapeAttribute(ShapeAttribute.ATTR_TEXT_STYLE_HEIGHT_FLOAT);
                int fontStyle = (int)mTool.GetShapeAttribute(ShapeAttribute.ATTR_TEXT_STYLE_FLAG_INT);
                // Only two flag bits are carried over: 0x80000 becomes GDI+ style 1 (Bold) and
                // 0x40000 becomes style 2 (Italic). Other bits are ignored.
                int fs = (fontStyle & 0x80000) != 0 ? 1 : 0;
                fs |= (fontStyle & 0x40000) != 0 ? 2 : 0;
                fontName = TextStyle.GetValidFontName(fontName);
                path.AddString(mText.Value, new FontFamily(fontName), fs,
                    fontSize, new Point(0, 0), StringFormat.GenericDefault);

                var pathData = path.PathData;
                var pts = pathData.Points;
                var types = pathData.Types;

                if (types != null && pts != null)
                {
                    int length = pts.Length;

                    mPoly = null;
                    mBezierPoint.Clear();
                    mRect = null;
                    for (int i = 0; i < length; ++i)
                    {
                        int type = types[i] & 3;
                        if (type == (int)PathPointType.Start)
                        {
                            // A start point flushes any still-open polyline as unclosed before
                            // beginning the next one.
                            AddPolyline();
                            AddPoint(pts[i]);
                        }
                        if (type == (int)PathPointType.Line)
                        {
                            AddPoint(pts[i]);
                        }
                        if (type == (int)PathPointType.Bezier)
                        {
                            AddBezierPoint(pts[i]);
                        }
                        if ((types[i] & (int)PathPointType.CloseSubpath) != 0)
                        {
                            AddPolyline(true);
                        }
                    }
                }

                float widthScale = (float)mTool.GetShapeAttribute(ShapeAttribute.ATTR_TEXT_STYLE_FONTWIDTHSCALE_FLOAT);
                double shear = CadMath.DegToRad((float)mTool.GetShapeAttribute(ShapeAttribute.ATTR_TEXT_STYLE_FONTSLANTANGLE_FLOAT));
                // Moving by the click minus the extent centre puts the text's centre on the click.
                // A null mRect means nothing was queued, so p is only a default.
                var offset = mRect != null ? p - mRect.Center() : p;
                foreach (var shp in mTool.ModifyCommands)
                {
                    if (shp.GetNewShape() is PolylineShape polyline)
                    {
                        polyline.Offset(offset);
                        // Both the width scale and the slant shear use offset as their reference
                        // point.
                        polyline.Scale(offset, widthScale, 1);
                        polyline.Shear(offset, shear, TransformMatrix.ShearType.HorzontalPreserveHeight, false);
                    }
                }
            }
            // Returns true on every call, including when the text is empty.
            return true;
        }

        private void UpdateBezier()
        {
            if (mPoly == null || mBezierPoint.Count == 0)
            {
                return;
            }
            // Points come in threes: two control points and an end. Each cubic segment starts at
            // mCcurrentPoint, and a trailing group of fewer than three is dropped when the buffer
            // is cleared.
            for (int j = 0; j < mBezierPoint.Count; j += 3)
            {
                if (j + 2 >= mBezierPoint.Count)
                {
                    break;
                }

                var p1 = Convert(mCcurrentPoint);
                var p2 = Convert(mBezierPoint[j]);
                var p3 = Convert(mBezierPoint[1 + j]);
                var p4 = Convert(mBezierPoint[2 + j]);
                // Samples t = 0.25, 0.5, 0.75 and 1 with weights (1-t)^3, 3(1-t)^2 t, 3(1-t) t^2
                // and t^3. At t = 0.5 these are 0.125, 0.375, 0.375 and 0.125, and t = 1 lands
                // exactly on the end point, so the start is not added again.
                for (int k = 1; k <= 4; k++)
                {
                    double d = 0.25 * k;
                    double d2 = 1.0 - d;
                    double d3 = d * d;
                    double d4 = d2 * d2;
                    double d5 = d4 * d2;
                    double d6 = 3.0 * d4 * d;
                    double d7 = 3.0 * d2 * d3;
                    double d8 = d * d3;
                    var pt = p1 * d5 + p2 * d6 + p3 * d7 + p4 * d8;
                    mPoly.AddPoint(pt);
                    // The current point moves to the segment end so the next segment continues
                    // from it.
                    mCcurrentPoint = mBezierPoint[2 + j];
                }
            }
            mBezierPoint.Clear();
        }
        private void AddBezierPoint(PointF p)
        {
            mBezierPoint.Add(p);
        }
        private void AddPoint(PointF p)
        {
            if (mPoly == null)
            {
                mPoly = new PolylineShape();
            }
            // Pending Bezier points are flattened first so the vertices stay in path order.
            UpdateBezier();
            mPoly.AddPoint(Convert(p));
            // Stored unconverted, because UpdateBezier converts it again when it uses it.
            mCcurrentPoint = p;
        }
        private CadPoint Convert(PointF p)
        {
            // Negates Y, since GDI+ path coordinates grow downward.
            return new CadPoint(p.X, -p.Y);
        }
        private void AddPolyline(bool isClosed = false)
        {
            if (mPoly != null)
            {
                UpdateBezier();
                mPoly.IsClosed = isClosed;
                mTool.ApplyAttributes(mPoly, ShapeAttribute.ATTR_LINE_STYLE);
                // Queued with a null layer, and only the line style is applied from the host
                // attributes.
                mTool.ModifyCommands.Add(new NewShapeCommand(mPoly, null));
                var rect = mPoly.GetCachedExtent(mTool.DrawContext);
                if (mRect == null)
                {
                    mRect = rect.Copy();
                }
                else
                {
                    mRect.Spread(rect);
                }
            }
            // Cleared in every case, so the next start or line point begins a new polyline.
            mPoly = null;
        }
    }
}
