using System.Drawing;
using System.Drawing.Drawing2D;
using PreCad.Properties;

namespace PreCad.Shape.Style
{
    /// <summary>
    /// 線種。Name is the key stored in files and looked up by LineTypeManager.GetLineType;
    /// DisplayName is the text shown to the user.
    /// </summary>
    public abstract class LineType
    {
        protected LineType(string name, string displayName)
        {
            Name = name;
            DisplayName = displayName;
        }

        public string Name { get; }

        public string DisplayName { get; }

        /// <summary>
        /// Sets the dash of a pen whose colour and width are already set.
        /// </summary>
        internal virtual void ApplyDash(Pen pen, DrawContext d)
        {
            pen.DashStyle = DashStyle.Solid;
        }
    }

    /// <summary>
    /// 実線
    /// </summary>
    public class SolidLineType : LineType
    {
        public SolidLineType(string name, string displayName) : base(name, displayName)
        {
        }
    }

    /// <summary>
    /// 破線。Pattern alternates dash and gap lengths in paper millimetres, starting with a dash.
    /// </summary>
    public class DashLineType : LineType
    {
        /// <summary>
        /// Below this many pixels the longest dash can no longer be told from a gap.
        /// </summary>
        private const float MinDashPixels = 2f;

        public DashLineType(string name, string displayName, float[] pattern) : base(name, displayName)
        {
            Pattern = pattern;
        }

        public float[] Pattern { get; }

        internal override void ApplyDash(Pen pen, DrawContext d)
        {
            // Hit testing treats the line as solid, so a click on a gap still finds the line.
            if (Pattern.Length < 2 || d.Mode == DrawContext.DrawMode.HitTest)
            {
                pen.DashStyle = DashStyle.Solid;
                return;
            }

            float scale = Settings.Default.DashedLineScale;
            if (!(scale > 0))
            {
                scale = 1;
            }

            // On screen TranslateScale is pixels per paper millimetre. When zoomed out so far that
            // the dashes would melt together, the line is drawn solid unless the user asked to keep
            // the dashes, which are then stretched to stay visible.
            if (d.Mode != DrawContext.DrawMode.Print && d.Mode != DrawContext.DrawMode.File)
            {
                float longest = Pattern.Max() * scale * d.TranslateScale;
                if (longest < MinDashPixels)
                {
                    if (!Settings.Default.DashedLineVisibleInStillZoomOut)
                    {
                        pen.DashStyle = DashStyle.Solid;
                        return;
                    }
                    scale *= MinDashPixels / longest;
                }
            }

            // GDI+ multiplies each entry by the pen width, so the lengths are divided by it. A
            // hairline (width 0) counts as one world unit.
            float unit = pen.Width > 0 ? pen.Width : 1f;
            var pattern = new float[Pattern.Length];
            for (int i = 0; i < pattern.Length; i++)
            {
                // GDI+ rejects zero or negative entries.
                pattern[i] = Math.Max(Pattern[i] * scale / unit, 1e-4f);
            }
            pen.DashStyle = DashStyle.Custom;
            pen.DashPattern = pattern;
        }
    }

    /// <summary>
    /// 補助線。Only an entry of the line type lists for the UI; a LineStyle marks construction
    /// lines with its STYLE_LINETYPE_CONSTRUCTION flag and keeps a real line type.
    /// </summary>
    public class ConstructionLineType : LineType
    {
        public ConstructionLineType() : base("construction", Resources.LineTypeName_Construction)
        {
        }
    }

    /// <summary>
    /// レイヤー線種。Only an entry of the line type lists for the UI; a LineStyle takes the
    /// layer's line type through its STYLE_LINETYPE_BYLAYER flag.
    /// </summary>
    public class ByLayerLineType : LineType
    {
        public ByLayerLineType() : base("bylayer", Resources.LineTypeName_ByLayer)
        {
        }
    }
}
