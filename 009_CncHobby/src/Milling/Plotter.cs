/*
 * Turns drawing geometry into G-code text written to a TextWriter. Start must run first, because
 * it sets the origin and scale that every later coordinate conversion uses; End closes the
 * program. PointCurrent holds the tool position in drawing units, and mZCurrent holds the last
 * machine Z written. Move, Line, Arc and Circle read and update that shared state.
 */
using CadMath2D;
using System.IO;

namespace CncHobby.Milling {
    internal class Plotter {
        /// <summary>
        /// Holds the tool position in drawing units, before the origin shift and scaling; Line and
        /// Arc store their targets here unconverted.
        /// </summary>
        public CadPoint PointCurrent { get; private set; } = new CadPoint();
        public double ZHover { get; set; }
        /// <summary>
        /// Depth already cut; Down moves rapidly only to FaceGap above this depth before feeding.
        /// </summary>
        public double ZCutted { get; set; }
        public double FaceGap { get; set; } = 0.1; // mm간격 up down
        public double ZFeedRate { get; set; } = 10; // mm/min
        public double FeedRate { get; set; } = 100; // mm/min
        public bool IsPocketEnable;
        public double PocketDelta;
        /// <summary>
        /// Last machine Z written; positive depths give negative values.
        /// </summary>
        private double mZCurrent { get; set; }
        private double mZOrigin { get; set; }
        private double mScale = 1;
        private CadPoint mPointOrigin = new CadPoint();

        //================================================================================
        public void Start(TextWriter tw, CadPoint origin, double zOrigin, double scale, double spindleSpeed) {
            mScale = scale;
            PointCurrent.Set(origin);
            mPointOrigin.Set(origin);
            mZOrigin = zOrigin;
            mZCurrent = 0;
            tw.WriteLine("G61");
            tw.WriteLine("G0 X0.0 Y0.0 Z0.0");
            tw.WriteLine("M3");
            tw.WriteLine($"S{spindleSpeed}");
        }
        //================================================================================
        public void End(TextWriter tw) {
            CadPoint cp = GetCuttingPoint();
            // Lifts to Z0 over the current point before M5 stops the spindle and the tool returns
            // home.
            tw.WriteLine($"G0 X{cp.X:F5} Y{cp.Y:F5} Z0.0");
            tw.WriteLine("M5");
            tw.WriteLine("G0 X0.0 Y0.0 Z0.0");
        }
        //================================================================================
        public void Move(TextWriter tw, CadPoint p, double z) {
            // At the same point only a depth change is needed, so no XY move is written.
            if (CadPoint.PointEQ(p, PointCurrent)) {
                if (!IsCurrentDepthEqual(z))
                    Down(tw, z);
            }
            else if (IsPocketEnable && (p - PointCurrent).Hypot() <= PocketDelta) {
                if (!IsCurrentDepthEqual(z))
                    Down(tw, z);
                Line(tw, p);
            }
            else
                MoveSimple(tw, p, z);
        }
        //================================================================================
        public void Line(TextWriter tw, CadPoint p) {
            PointCurrent.Set(p);
            CadPoint cp = GetCuttingPoint();
            tw.WriteLine($"G1 X{cp.X:F5} Y{cp.Y:F5} F{FeedRate}");
        }
        //================================================================================
        public void Circle(TextWriter tw, CadPoint center) {
            CadPoint c = ConvertPoint(center);
            CadPoint cp = GetCuttingPoint();
            CadPoint ij = c - cp;
            tw.WriteLine($"G2 X{cp.X:F5} Y{cp.Y:F5} I{ij.X:F5} J{ij.Y:F5} F{FeedRate}");
        }
        //================================================================================
        // X,Y 위치는 끝점
        // I,J 위치는 중심점으로부터 상대 거리
        // G2 : CW (-)
        // G3 : CCW (+)
        public void Arc(TextWriter tw, CadPoint center, CadPoint end, bool bLeft) {
            if (bLeft)
                tw.Write("G3 ");
            else
                tw.Write("G2 ");
            CadPoint c = ConvertPoint(center);
            CadPoint e = ConvertPoint(end);
            CadPoint cp = GetCuttingPoint();
            CadPoint ij = c - cp;
            tw.WriteLine($"X{e.X:F5} Y{e.Y:F5} I{ij.X:F5} J{ij.Y:F5} F{FeedRate}");

            // Stores the end in drawing units; GetCuttingPoint converts it at the next output.
            PointCurrent.Set(end);
        }
        //================================================================================
        private void MoveSimple(TextWriter tw, CadPoint p, double z) {
            CadPoint cp = GetCuttingPoint();
            // Hover is passed as a negated depth, so with mZOrigin 0 and ZHover 5 the tool goes to
            // Z 5. The first G0 lifts at the old XY, and the second travels at that height.
            SetZCurrentByDepth(-ZHover);
            tw.WriteLine($"G0 X{cp.X:F5} Y{cp.Y:F5} Z{mZCurrent:F5}");
            PointCurrent.Set(p);
            cp = GetCuttingPoint();
            tw.WriteLine($"G0 X{cp.X:F5} Y{cp.Y:F5} Z{mZCurrent:F5}");
            Down(tw, z);
        }
        //================================================================================
        private void Down(TextWriter tw, double z) {
            CadPoint cp = GetCuttingPoint();
            // Moves rapidly only when the tool is at or above FaceGap over the cut depth. For
            // example, mZOrigin 0, ZCutted 2 and FaceGap 0.1 give Z -1.9, so from Z 5 the tool
            // moves rapidly to -1.9, then feeds to the target at ZFeedRate.
            if (CheckFeedBelow(ZCutted - FaceGap)) {
                SetZCurrentByDepth(ZCutted - FaceGap);
                tw.WriteLine($"G0 X{cp.X:F5} Y{cp.Y:F5} Z{mZCurrent:F5}");
            }
            SetZCurrentByDepth(z);
            tw.WriteLine($"G1 X{cp.X:F5} Y{cp.Y:F5} Z{mZCurrent:F5} F{ZFeedRate}");
        }
        //================================================================================
        private void SetZCurrentByDepth(double z) {
            // For example, depth 1 with mZOrigin 10 gives Z -11.
            mZCurrent = -(mZOrigin + z);
        }
        //================================================================================
        private bool IsCurrentDepthEqual(double z) {
            return CadMath.FloatEQ(mZCurrent, -(mZOrigin + z));
        }
        //================================================================================
        private bool CheckFeedBelow(double z) {
            return mZCurrent >= -(mZOrigin + z);
        }
        //================================================================================
        private CadPoint GetCuttingPoint() {
            return ConvertPoint(PointCurrent);
        }
        //================================================================================
        private CadPoint ConvertPoint(CadPoint p) {
            // For example, origin (10,20), scale 2 and point (14,30) give (2,5).
            return new CadPoint((p.X - mPointOrigin.X) / mScale, (p.Y - mPointOrigin.Y) / mScale);
        }
        //================================================================================
    }
}
