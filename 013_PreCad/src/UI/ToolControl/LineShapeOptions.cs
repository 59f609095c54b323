using PreCad.ViewModel;
using System;

namespace PreCad.UI.ToolControl
{
    /// <summary>
    /// Option panel for line tools: a fixed length and a fixed angle for the second point, each
    /// shown only when its flag is passed to the constructor.
    /// </summary>
    public class LineShapeOptions : ShapeOptions
    {
        [Flags]
        public enum Options
        {
            None = 0x00,
            Length = 0x01,
            Angle = 0x02,
        }

        private readonly Options mUseOptions;
        /// <summary>
        /// The length item starts at 100 and the angle item at 0, both unchecked.
        /// </summary>
        private readonly OptionItemDouble mLength = new OptionItemDouble("Length", false, 100, true);
        private readonly OptionItemDouble mAngle = new OptionItemDouble("Angle", false, 0);

        public OptionItemDouble Length => mLength;
        public OptionItemDouble Angle => mAngle;

        public LineShapeOptions(Options useOptions)
        {
            mUseOptions = useOptions;
        }

        internal override void InitOptions(DrawController dc)
        {
            if (mUseOptions.HasFlag(Options.Length))
            {
                dc.AddOptionItem(mLength, Properties.Resources.ToolOption_Length);
            }

            if (mUseOptions.HasFlag(Options.Angle))
            {
                dc.AddOptionItem(mAngle, Properties.Resources.ToolOption_Angle);
            }
        }
    }
}
