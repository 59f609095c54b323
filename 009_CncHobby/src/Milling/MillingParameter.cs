/*
 * Groups the milling job settings with their defaults: lengths in millimetres, feed rates in
 * mm/min and spindle speed in RPM.
 */
namespace CncHobby.Milling {
    public class MillingParameter
    {
        public double StartHeight { get; set; } = 10; // mm
        public double HoverHeight { get; set; } = 5; // mm
        public double MillingDepth { get; set; } = 1; // mm
        /// <summary>
        /// These flags and IsPocketEnable have no initializer, so they start false.
        /// </summary>
        public bool IsFirstLayerDepthEnable { get; set; }
        public bool IsLastLayerThicknessEnable { get; set; }
        public double LayerDepth { get; set; } = 0.5; // mm
        public double FirstLayerDepth { get; set; } = 0.2; // mm
        public double LastLayerThickness { get; set; } = 0.1; // mm
        public double MillingStartGap { get; set; } = 0.1; // mm
        public double FeedRate { get; set; } = 300; // mm/min
        public double ZFeedRate { get; set; } = 30; // mm/min
        public double SpindleSpeed { get; set; } = 1800; // RPM
        public bool IsPocketEnable { get; set; }
        /// <summary>
        /// Unlike the other lengths, this is marked in points rather than millimetres.
        /// </summary>
        public double PocketDelta { get; set; } = 1.5; // pts
    }
}
