using CadMath2D;
using CadMath2D.Curves;
using CadMath2D.Parameters;
using CadMath2D.Path;
using EmfHelper;
using PreCad.Shape;
using PreCad.Shape.Style;
using System.Drawing.Imaging;
using System.Text;

namespace ExchangeEmf;

/// <summary>
/// The record half of EmfReader: the records are played as a GDI device context plays them
/// (mapping mode, window and viewport, world transform, selected pen, brush and font, text colour
/// and alignment, current position, path brackets, SaveDC/RestoreDC), and what they draw becomes
/// shapes in paper millimetres. The device origin (the picture's top left) lies at (PaperOffsetX,
/// PaperOffsetY), X to the right and Y upwards, one reference-device pixel being 1/mDpm mm.
/// Bitmaps, regions, clipping and raster operations are not read.
/// </summary>
internal partial class EmfReader
{
    private delegate void RecordHandler(int dataSize, ReadOnlySpan<byte> data);

    // Mapping modes (SETMAPMODE) and the millimetres per logical unit of the fixed ones.
    private const uint MM_TEXT = 1;
    private const uint MM_ISOTROPIC = 7;
    private const uint MM_ANISOTROPIC = 8;
    private static readonly Dictionary<uint, double> FixedMapModeMillimeters = new()
    {
        [2] = 0.1,              // MM_LOMETRIC
        [3] = 0.01,             // MM_HIMETRIC
        [4] = 0.254,            // MM_LOENGLISH
        [5] = 0.0254,           // MM_HIENGLISH
        [6] = 25.4 / 1440,      // MM_TWIPS
    };

    // Text alignment (SETTEXTALIGN).
    private const uint TA_UPDATECP = 0x01;
    private const uint TA_HORIZONTAL_MASK = 0x06;
    private const uint TA_RIGHT = 0x02;
    private const uint TA_CENTER = 0x06;
    private const uint TA_VERTICAL_MASK = 0x18;
    private const uint TA_TOP = 0x00;

    private const uint AD_CLOCKWISE = 2;

    // MODIFYWORLDTRANSFORM modes.
    private const uint MWT_IDENTITY = 1;
    private const uint MWT_LEFTMULTIPLY = 2;
    private const uint MWT_RIGHTMULTIPLY = 3;

    // A handle with this bit names a stock object by the rest of its bits.
    private const uint STOCK_OBJECT = 0x80000000;

    /// <summary>
    /// Height of a font whose LogFont gives none (0) or of a stock font, in logical units.
    /// </summary>
    private const int DefaultFontHeight = 12;

    /// <summary>
    /// Transparent outline of a shape that is filled only.
    /// </summary>
    private const int NoLineColor = 0x00FFFFFF;

    private static readonly ColorRef Black = new(0, 0, 0);
    private static readonly ColorRef White = new(255, 255, 255);

    /// <summary>
    /// Reference device size (from the header), in millimetres.
    /// </summary>
    private double mWidth;
    private double mHeight;
    /// <summary>
    /// Reference device pixels per millimetre.
    /// </summary>
    private double mDpm_X;
    private double mDpm_Y;
    /// <summary>
    /// The header's picture frame as ReadFromStream converts it (with the pixel conversions, though
    /// rclFrame is in 0.01 mm); the records do not use it.
    /// </summary>
    private CadRect mFrameRect = new();
    /// <summary>
    /// The records after the header, and how many of their bytes the file holds.
    /// </summary>
    private byte[] mEmfBuf = Array.Empty<byte>();
    private int mEmfSize;

    private readonly List<CadShape> mShapes = new();
    /// <summary>
    /// World transforms (logical to page units); the top is the one in force, SaveDC pushes a copy.
    /// </summary>
    private readonly Stack<GraphicsState> mGraphicsStack = new();
    /// <summary>
    /// The object table: LogPen, LogBrush or LogFont by the handle index the records give them.
    /// </summary>
    private readonly Dictionary<uint, object> mObjects = new();
    /// <summary>
    /// The device context's other attributes, and the ones SaveDC kept.
    /// </summary>
    private DeviceContext mDc = new();
    private readonly Stack<DeviceContext> mDcStack = new();
    /// <summary>
    /// The path of the current bracket, in paper millimetres: built between BEGINPATH and ENDPATH,
    /// then kept until a path record paints or drops it. Null when there is none.
    /// </summary>
    private PathRecorder? mPath;
    private bool mIsPathOpen;

    private Dictionary<EmfPlusRecordType, RecordHandler>? mRecordMap;

    static EmfReader()
    {
        // The 8-bit texts of EXTTEXTOUTA are in the code page of their font's character set.
        Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
    }

    /// <summary>
    /// The handler of each record type that is read; OnFrame skips the others.
    /// </summary>
    private Dictionary<EmfPlusRecordType, RecordHandler> RecordMap => mRecordMap ??= new()
    {
        [EmfPlusRecordType.EmfSetMapMode] = (_, d) => mDc.MapMode = new EmfDataReader(d).ReadUInt32(),
        [EmfPlusRecordType.EmfSetWindowOrgEx] = (_, d) => mDc.WindowOrg = ReadPoint(d),
        [EmfPlusRecordType.EmfSetWindowExtEx] = (_, d) => mDc.WindowExt = new EmfDataReader(d).ReadSizeL(),
        [EmfPlusRecordType.EmfSetViewportOrgEx] = (_, d) => mDc.ViewportOrg = ReadPoint(d),
        [EmfPlusRecordType.EmfSetViewportExtEx] = (_, d) => mDc.ViewportExt = new EmfDataReader(d).ReadSizeL(),
        [EmfPlusRecordType.EmfScaleWindowExtEx] = (_, d) => mDc.WindowExt = ScaleExtent(mDc.WindowExt, d),
        [EmfPlusRecordType.EmfScaleViewportExtEx] = (_, d) => mDc.ViewportExt = ScaleExtent(mDc.ViewportExt, d),
        [EmfPlusRecordType.EmfSetTextAlign] = (_, d) => mDc.TextAlign = new EmfDataReader(d).ReadUInt32(),
        [EmfPlusRecordType.EmfSetTextColor] = (_, d) => mDc.TextColor = new EmfDataReader(d).ReadColorRef(),
        [EmfPlusRecordType.EmfSetArcDirection] = (_, d) => mDc.IsArcClockwise = new EmfDataReader(d).ReadUInt32() == AD_CLOCKWISE,
        [EmfPlusRecordType.EmfSaveDC] = (_, _) => OnSaveDC(),
        [EmfPlusRecordType.EmfRestoreDC] = (_, d) => OnRestoreDC(new EmfDataReader(d).ReadInt32()),
        [EmfPlusRecordType.EmfSetWorldTransform] = (_, d) => OnSetWorldTransform(d),
        [EmfPlusRecordType.EmfModifyWorldTransform] = (_, d) => OnModifyWorldTransform(d),
        [EmfPlusRecordType.EmfCreatePen] = (_, d) => OnCreateObject(d, (ref EmfDataReader r) => LogPen.Read(ref r)),
        [EmfPlusRecordType.EmfExtCreatePen] = (_, d) => OnCreateObject(d, ReadExtPen),
        [EmfPlusRecordType.EmfCreateBrushIndirect] = (_, d) => OnCreateObject(d, (ref EmfDataReader r) => LogBrush.Read(ref r)),
        [EmfPlusRecordType.EmfExtCreateFontIndirect] = (_, d) => OnCreateObject(d, (ref EmfDataReader r) => LogFont.Read(ref r)),
        [EmfPlusRecordType.EmfSelectObject] = (_, d) => OnSelectObject(new EmfDataReader(d).ReadUInt32()),
        [EmfPlusRecordType.EmfDeleteObject] = (_, d) => mObjects.Remove(new EmfDataReader(d).ReadUInt32()),
        [EmfPlusRecordType.EmfMoveToEx] = (_, d) => OnMoveTo(ReadPoint(d)),
        [EmfPlusRecordType.EmfLineTo] = (_, d) => OnPolylineTo(new[] { ReadPoint(d) }),
        [EmfPlusRecordType.EmfPolyline] = (_, d) => OnPolyline(ReadPoly(d, false), false),
        [EmfPlusRecordType.EmfPolyline16] = (_, d) => OnPolyline(ReadPoly(d, true), false),
        [EmfPlusRecordType.EmfPolygon] = (_, d) => OnPolyline(ReadPoly(d, false), true),
        [EmfPlusRecordType.EmfPolygon16] = (_, d) => OnPolyline(ReadPoly(d, true), true),
        [EmfPlusRecordType.EmfPolyLineTo] = (_, d) => OnPolylineTo(ReadPoly(d, false)),
        [EmfPlusRecordType.EmfPolylineTo16] = (_, d) => OnPolylineTo(ReadPoly(d, true)),
        [EmfPlusRecordType.EmfPolyBezier] = (_, d) => OnPolyBezier(ReadPoly(d, false), false),
        [EmfPlusRecordType.EmfPolyBezier16] = (_, d) => OnPolyBezier(ReadPoly(d, true), false),
        [EmfPlusRecordType.EmfPolyBezierTo] = (_, d) => OnPolyBezier(ReadPoly(d, false), true),
        [EmfPlusRecordType.EmfPolyBezierTo16] = (_, d) => OnPolyBezier(ReadPoly(d, true), true),
        [EmfPlusRecordType.EmfPolyPolyline] = (_, d) => OnPolyPolyline(d, false, false),
        [EmfPlusRecordType.EmfPolyPolyline16] = (_, d) => OnPolyPolyline(d, true, false),
        [EmfPlusRecordType.EmfPolyPolygon] = (_, d) => OnPolyPolyline(d, false, true),
        [EmfPlusRecordType.EmfPolyPolygon16] = (_, d) => OnPolyPolyline(d, true, true),
        [EmfPlusRecordType.EmfRectangle] = (_, d) => OnRectangle(new EmfDataReader(d).ReadRectL()),
        [EmfPlusRecordType.EmfRoundRect] = (_, d) => OnRoundRect(d),
        [EmfPlusRecordType.EmfEllipse] = (_, d) => OnEllipse(new EmfDataReader(d).ReadRectL()),
        [EmfPlusRecordType.EmfRoundArc] = (_, d) => OnArc(d, ArcKind.Arc),
        [EmfPlusRecordType.EmfArcTo] = (_, d) => OnArc(d, ArcKind.ArcTo),
        [EmfPlusRecordType.EmfChord] = (_, d) => OnArc(d, ArcKind.Chord),
        [EmfPlusRecordType.EmfPie] = (_, d) => OnArc(d, ArcKind.Pie),
        [EmfPlusRecordType.EmfAngleArc] = (_, d) => OnAngleArc(d),
        [EmfPlusRecordType.EmfBeginPath] = (_, _) => OnBeginPath(),
        [EmfPlusRecordType.EmfEndPath] = (_, _) => mIsPathOpen = false,
        [EmfPlusRecordType.EmfAbortPath] = (_, _) => { mPath = null; mIsPathOpen = false; },
        [EmfPlusRecordType.EmfCloseFigure] = (_, _) => { if (mIsPathOpen) mPath!.EndFigure(true); },
        [EmfPlusRecordType.EmfStrokePath] = (_, _) => OnPaintPath(true, false),
        [EmfPlusRecordType.EmfFillPath] = (_, _) => OnPaintPath(false, true),
        [EmfPlusRecordType.EmfStrokeAndFillPath] = (_, _) => OnPaintPath(true, true),
        [EmfPlusRecordType.EmfExtTextOutW] = (_, d) => OnExtTextOut(d, true),
        [EmfPlusRecordType.EmfExtTextOutA] = (_, d) => OnExtTextOut(d, false),
    };

    /// <summary>
    /// The bytes after the header record: as many as the header says the file has, or what is
    /// left of a file cut off.
    /// </summary>
    private static byte[] ReadRecordBytes(BinaryReader br, EnhMetafileHeader emh)
    {
        long count = (long)emh.nBytes - emh.nSize;
        if (br.BaseStream.CanSeek)
        {
            count = Math.Min(count, br.BaseStream.Length - br.BaseStream.Position);
        }
        return br.ReadBytes((int)Math.Max(0, count));
    }

    /// <summary>
    /// Hands the records (mEmfBuf) to onFrame in file order, starting from a device context in GDI's
    /// default state.
    /// </summary>
    private void EnumerateRecords(EnumerateMetafileProc onFrame)
    {
        mDc = new DeviceContext();
        mDcStack.Clear();
        mPath = null;
        mIsPathOpen = false;
        EmfRecords.Enumerate(mEmfBuf.AsSpan(0, mEmfSize), onFrame);
    }

    #region device context

    /// <summary>
    /// What a device context holds besides the world transform.
    /// </summary>
    private sealed class DeviceContext
    {
        public uint MapMode = MM_TEXT;
        public PointL WindowOrg;
        public SizeL WindowExt = new(1, 1);
        public PointL ViewportOrg;
        public SizeL ViewportExt = new(1, 1);
        public LogPen? Pen = new() { ColorRef = Black };
        public LogBrush? Brush = new() { Color = White };
        public LogFont Font = new();
        public ColorRef TextColor = Black;
        public uint TextAlign;
        public bool IsArcClockwise;
        /// <summary>
        /// Current position, logical units.
        /// </summary>
        public CadPoint Position = new();

        public DeviceContext Copy()
        {
            var c = (DeviceContext)MemberwiseClone();
            c.Position = Position.Copy();
            return c;
        }
    }

    private void OnSaveDC()
    {
        mGraphicsStack.Push(mGraphicsStack.Peek().Copy());
        mDcStack.Push(mDc.Copy());
    }

    /// <summary>
    /// A negative level counts back from the last SaveDC (-1 = the last one); a positive one is the
    /// number SaveDC returned. A level that was never saved is ignored.
    /// </summary>
    private void OnRestoreDC(int level)
    {
        int saved = mDcStack.Count;
        int target = level < 0 ? saved + level + 1 : level;
        if (target < 1 || target > saved)
        {
            return;
        }
        for (int i = saved; i >= target; i--)
        {
            mGraphicsStack.Pop();
            mDc = mDcStack.Pop();
        }
    }

    private void OnSetWorldTransform(ReadOnlySpan<byte> data)
    {
        mGraphicsStack.Peek().TransformMatrix = ToMatrix(new EmfDataReader(data).ReadXForm());
    }

    /// <summary>
    /// Left multiplication applies the given transform before the one in force, right
    /// multiplication after it.
    /// </summary>
    private void OnModifyWorldTransform(ReadOnlySpan<byte> data)
    {
        var r = new EmfDataReader(data);
        var m = ToMatrix(r.ReadXForm());
        uint mode = r.ReadUInt32();
        var state = mGraphicsStack.Peek();
        state.TransformMatrix = mode switch
        {
            MWT_IDENTITY => new TransformMatrix(),
            MWT_LEFTMULTIPLY => Then(m, state.TransformMatrix),
            MWT_RIGHTMULTIPLY => Then(state.TransformMatrix, m),
            _ => m,
        };
    }

    private delegate object ObjectReader(ref EmfDataReader r);

    /// <summary>
    /// The object's handle index comes first; the object is stored under it.
    /// </summary>
    private void OnCreateObject(ReadOnlySpan<byte> data, ObjectReader read)
    {
        var r = new EmfDataReader(data);
        uint index = r.ReadUInt32();
        mObjects[index] = read(ref r);
    }

    /// <summary>
    /// EXTCREATEPEN: the pen follows the bitmap offsets and sizes of a pattern brush.
    /// </summary>
    private static object ReadExtPen(ref EmfDataReader r)
    {
        r.ReadBytes(16);
        return LogPen.ReadEx(ref r);
    }

    private void OnSelectObject(uint index)
    {
        object? o = (index & STOCK_OBJECT) != 0 ? GetStockObject(index & ~STOCK_OBJECT) : mObjects.GetValueOrDefault(index);
        switch (o)
        {
            case LogPen pen:
                mDc.Pen = pen.LineStyle == LogPen.PS_NULL ? null : pen;
                break;
            case LogBrush brush:
                mDc.Brush = brush.BrushStyle == LogBrush.BS_NULL ? null : brush;
                break;
            case LogFont font:
                mDc.Font = font;
                break;
        }
    }

    /// <summary>
    /// The stock brushes, pens and fonts; the fonts are all the default font here.
    /// </summary>
    private static object? GetStockObject(uint id) => id switch
    {
        0 or 18 => new LogBrush { Color = White },                  // WHITE_BRUSH, DC_BRUSH
        1 => new LogBrush { Color = new ColorRef(192, 192, 192) },  // LTGRAY_BRUSH
        2 => new LogBrush { Color = new ColorRef(128, 128, 128) },  // GRAY_BRUSH
        3 => new LogBrush { Color = new ColorRef(64, 64, 64) },     // DKGRAY_BRUSH
        4 => new LogBrush { Color = Black },                        // BLACK_BRUSH
        5 => new LogBrush { BrushStyle = LogBrush.BS_NULL },        // NULL_BRUSH
        6 => new LogPen { ColorRef = White },                       // WHITE_PEN
        7 or 19 => new LogPen { ColorRef = Black },                 // BLACK_PEN, DC_PEN
        8 => new LogPen { PenStyle = LogPen.PS_NULL },              // NULL_PEN
        >= 10 and <= 17 and not 15 => new LogFont(),                // the stock fonts
        _ => null,
    };

    #endregion

    #region coordinates

    private static PointL ReadPoint(ReadOnlySpan<byte> data) => new EmfDataReader(data).ReadPointL();

    /// <summary>
    /// SCALE...EXTEX: each extent multiplied by its numerator and divided by its denominator.
    /// </summary>
    private static SizeL ScaleExtent(SizeL ext, ReadOnlySpan<byte> data)
    {
        var r = new EmfDataReader(data);
        int xNum = r.ReadInt32(), xDenom = r.ReadInt32(), yNum = r.ReadInt32(), yDenom = r.ReadInt32();
        if (xDenom == 0 || yDenom == 0)
        {
            return ext;
        }
        return new SizeL(ext.cx * xNum / xDenom, ext.cy * yNum / yDenom);
    }

    private static TransformMatrix ToMatrix(XForm x) => new(x.M11, x.M12, x.M21, x.M22, x.Dx, x.Dy);

    /// <summary>
    /// The transform that applies a, then b.
    /// </summary>
    private static TransformMatrix Then(TransformMatrix a, TransformMatrix b) => new(
        b.A * a.A + b.C * a.B, b.B * a.A + b.D * a.B,
        b.A * a.C + b.C * a.D, b.B * a.C + b.D * a.D,
        b.A * a.Tx + b.C * a.Ty + b.Tx, b.B * a.Tx + b.D * a.Ty + b.Ty);

    /// <summary>
    /// Page units to device pixels by the mapping mode: (page - window origin) · scale + viewport
    /// origin. The metric and English modes have Y upwards.
    /// </summary>
    private TransformMatrix PageToDevice()
    {
        double sx = 1, sy = 1;
        if (FixedMapModeMillimeters.TryGetValue(mDc.MapMode, out double mm))
        {
            sx = mm * mDpm_X;
            sy = -mm * mDpm_Y;
        }
        else if (mDc.MapMode == MM_ISOTROPIC || mDc.MapMode == MM_ANISOTROPIC)
        {
            if (mDc.WindowExt.cx != 0) sx = (double)mDc.ViewportExt.cx / mDc.WindowExt.cx;
            if (mDc.WindowExt.cy != 0) sy = (double)mDc.ViewportExt.cy / mDc.WindowExt.cy;
            if (mDc.MapMode == MM_ISOTROPIC)
            {
                // Isotropic: one unit is as long on both axes, the smaller of the two scales.
                double s = Math.Min(Math.Abs(sx), Math.Abs(sy));
                sx = Math.CopySign(s, sx);
                sy = Math.CopySign(s, sy);
            }
        }
        return new TransformMatrix(sx, 0, 0, sy,
            mDc.ViewportOrg.x - mDc.WindowOrg.x * sx, mDc.ViewportOrg.y - mDc.WindowOrg.y * sy);
    }

    /// <summary>
    /// Logical units to device pixels: the world transform, then the mapping mode.
    /// </summary>
    private TransformMatrix LogicalToDevice() => Then(mGraphicsStack.Peek().TransformMatrix, PageToDevice());

    /// <summary>
    /// Logical units to paper millimetres: device pixels to millimetres with Y turned upwards
    /// (as PixelConvertX/Y), the device origin moved to (PaperOffsetX, PaperOffsetY).
    /// </summary>
    private TransformMatrix LogicalToPaper()
        => Then(LogicalToDevice(), new TransformMatrix(1 / mDpm_X, 0, 0, -1 / mDpm_Y, PaperOffsetX, PaperOffsetY));

    private static double Det(TransformMatrix m) => m.A * m.D - m.B * m.C;

    /// <summary>
    /// Whether a turn that looks counter-clockwise on the device is counter-clockwise in logical
    /// coordinates too: the device has Y downwards, so it is when logical Y runs upwards there.
    /// </summary>
    private bool IsLogicalUpwards() => Det(LogicalToDevice()) < 0;

    private static CadPoint ToCad(PointL p) => new(p.x, p.y);

    private CadPoint ToPaper(CadPoint logical) => LogicalToPaper() * logical;

    #endregion

    #region styles

    /// <summary>
    /// The selected pen as a line style in logical units; null for the null pen. A width of 0 and a
    /// cosmetic pen are one pixel wide: a hairline.
    /// </summary>
    private LineStyle? CreateLineStyle()
    {
        var pen = mDc.Pen;
        if (pen == null)
        {
            return null;
        }
        var type = pen.LineStyle switch
        {
            LogPen.PS_DASH => LineTypeManager.LineTypeDashed,
            LogPen.PS_DOT => LineTypeManager.LineTypeDot,
            LogPen.PS_DASHDOT => LineTypeManager.LineTypeDashDot,
            LogPen.PS_DASHDOTDOT => LineTypeManager.LineTypeDash2Dot,
            _ => LineTypeManager.LineTypeSolid,
        };
        float width = pen.IsCosmetic || pen.Width <= 0 ? 0f : pen.Width;
        return new LineStyle(pen.ColorRef.ToIntColor(), width, type, 0);
    }

    /// <summary>
    /// The selected brush as a solid fill; null for the null brush. A hatched brush fills in its
    /// colour.
    /// </summary>
    private FillStyle? CreateFillStyle()
    {
        var brush = mDc.Brush;
        return brush == null ? null : new FillStyle(brush.Color.ToIntColor());
    }

    /// <summary>
    /// Gives shape the selected pen (and brush when fill), brings it from logical units onto the
    /// paper (line width with it) and adds it; nothing when neither pen nor brush draws.
    /// </summary>
    private void AddShape(CadShape shape, bool fill)
    {
        if (ApplyStyles(shape, CreateLineStyle(), fill ? CreateFillStyle() : null))
        {
            shape.TransformWithParameter(LogicalToPaper(), true);
            mShapes.Add(shape);
        }
    }

    /// <summary>
    /// Sets the styles on shape; a shape that is only filled gets a transparent outline. False when
    /// there is neither.
    /// </summary>
    private static bool ApplyStyles(CadShape shape, LineStyle? line, FillStyle? fill)
    {
        if (line == null && fill == null)
        {
            return false;
        }
        line ??= new LineStyle { Color = NoLineColor };
        switch (shape)
        {
            case LineShape l:
                if (fill != null && line.Color == NoLineColor)
                {
                    return false;
                }
                l.LineStyle = line;
                break;
            case PolylineShape p:
                p.LineStyle = line;
                if (fill != null) p.FillStyle = fill;
                break;
            case BezierShape b:
                b.LineStyle = line;
                if (fill != null) b.FillStyle = fill;
                break;
            case CircleShape c:
                c.LineStyle = line;
                if (fill != null) c.FillStyle = fill;
                break;
            case PathShape p:
                p.LineStyle = line;
                if (fill != null) p.FillStyle = fill;
                break;
        }
        return true;
    }

    #endregion

    #region drawing

    private static PointL[] ReadPoly(ReadOnlySpan<byte> data, bool is16)
    {
        var r = new EmfDataReader(data);
        r.ReadRectL();  // bounds
        int count = (int)r.ReadUInt32();
        return r.ReadPoints(count, is16);
    }

    private void OnBeginPath()
    {
        mPath = new PathRecorder();
        mPath.MoveTo(ToPaper(mDc.Position));
        mIsPathOpen = true;
    }

    private void OnMoveTo(PointL p)
    {
        mDc.Position = ToCad(p);
        if (mIsPathOpen)
        {
            mPath!.MoveTo(ToPaper(mDc.Position));
        }
    }

    /// <summary>
    /// POLYLINE / POLYGON: neither uses nor moves the current position. Two open points make a
    /// line; a polygon is filled with the brush.
    /// </summary>
    private void OnPolyline(PointL[] pts, bool closed)
    {
        if (pts.Length < 2)
        {
            return;
        }
        if (mIsPathOpen)
        {
            mPath!.MoveTo(ToPaper(ToCad(pts[0])));
            foreach (var p in pts.Skip(1))
            {
                mPath.LineTo(ToPaper(ToCad(p)));
            }
            if (closed)
            {
                mPath.EndFigure(true);
            }
            return;
        }
        AddShape(CreateLineShape(pts.Select(ToCad).ToList(), closed), closed);
    }

    /// <summary>
    /// LINETO / POLYLINETO: lines on from the current position, which moves to the last point.
    /// </summary>
    private void OnPolylineTo(PointL[] pts) => LinesTo(pts.Select(ToCad).ToList());

    private void LinesTo(List<CadPoint> pts)
    {
        if (pts.Count == 0)
        {
            return;
        }
        var points = new List<CadPoint> { mDc.Position.Copy() };
        points.AddRange(pts);
        if (mIsPathOpen)
        {
            mPath!.Continue(ToPaper(mDc.Position));
            foreach (var p in pts)
            {
                mPath.LineTo(ToPaper(p));
            }
        }
        else
        {
            AddShape(CreateLineShape(points, false), false);
        }
        mDc.Position = pts[^1].Copy();
    }

    /// <summary>
    /// POLYBEZIER: a start point and three points per curve; POLYBEZIERTO starts at the current
    /// position and moves it to the last point.
    /// </summary>
    private void OnPolyBezier(PointL[] pts, bool fromCurrent)
    {
        var points = new List<CadPoint>();
        if (fromCurrent)
        {
            points.Add(mDc.Position.Copy());
        }
        points.AddRange(pts.Select(ToCad));
        int curves = (points.Count - 1) / 3;
        if (curves < 1)
        {
            return;
        }
        if (fromCurrent)
        {
            mDc.Position = points[curves * 3].Copy();
        }
        if (mIsPathOpen)
        {
            if (fromCurrent)
            {
                mPath!.Continue(ToPaper(points[0]));
            }
            else
            {
                mPath!.MoveTo(ToPaper(points[0]));
            }
            for (int i = 0; i < curves; i++)
            {
                mPath.BezierTo(ToPaper(points[i * 3 + 1]), ToPaper(points[i * 3 + 2]), ToPaper(points[i * 3 + 3]));
            }
            return;
        }
        var bezier = new BezierShape();
        bezier.AddPoint(points[0]);
        for (int i = 0; i < curves; i++)
        {
            bezier.AddCurve(points[i * 3 + 1], points[i * 3 + 2], points[i * 3 + 3]);
        }
        AddShape(bezier, false);
    }

    /// <summary>
    /// POLYPOLYLINE / POLYPOLYGON: the number of polygons, of points, the count of each polygon,
    /// then all points. Filled polygons make one path shape, so that holes stay holes.
    /// </summary>
    private void OnPolyPolyline(ReadOnlySpan<byte> data, bool is16, bool closed)
    {
        var r = new EmfDataReader(data);
        r.ReadRectL();  // bounds
        int polys = (int)r.ReadUInt32();
        int total = (int)r.ReadUInt32();
        if (polys < 0 || (long)polys * 4 > r.Remaining)
        {
            throw new InvalidDataException("EMF record is shorter than its polygon counts.");
        }
        var counts = new int[polys];
        for (int i = 0; i < polys; i++)
        {
            counts[i] = (int)r.ReadUInt32();
        }
        var all = r.ReadPoints(total, is16);
        var lists = new List<List<CadPoint>>();
        int pos = 0;
        foreach (int count in counts)
        {
            if (count < 0 || pos + count > all.Length)
            {
                break;
            }
            if (count >= 2)
            {
                lists.Add(all.Skip(pos).Take(count).Select(ToCad).ToList());
            }
            pos += count;
        }
        if (mIsPathOpen)
        {
            foreach (var list in lists)
            {
                mPath!.MoveTo(ToPaper(list[0]));
                list.Skip(1).ToList().ForEach(p => mPath.LineTo(ToPaper(p)));
                if (closed)
                {
                    mPath.EndFigure(true);
                }
            }
            return;
        }
        if (closed && lists.Count > 1)
        {
            var path = new PathShape();
            path.AddPath(PathMaker.CreatePathList(pm => lists.ForEach(l => pm.AddPolyline(l, true))));
            AddShape(path, true);
            return;
        }
        foreach (var list in lists)
        {
            AddShape(CreateLineShape(list, closed), closed);
        }
    }

    /// <summary>
    /// A line for two open points, else a polyline.
    /// </summary>
    private static CadShape CreateLineShape(List<CadPoint> points, bool closed)
    {
        if (!closed && points.Count == 2)
        {
            return new LineShape { P0 = points[0], P1 = points[1] };
        }
        var polyline = new PolylineShape { IsClosed = closed };
        polyline.AddPoints(points);
        return polyline;
    }

    private static CadPoint[] Corners(RectL r) => new[]
    {
        new CadPoint(r.Left, r.Top), new CadPoint(r.Right, r.Top),
        new CadPoint(r.Right, r.Bottom), new CadPoint(r.Left, r.Bottom),
    };

    private void OnRectangle(RectL r)
    {
        var corners = Corners(r);
        if (mIsPathOpen)
        {
            mPath!.MoveTo(ToPaper(corners[0]));
            corners.Skip(1).ToList().ForEach(p => mPath.LineTo(ToPaper(p)));
            mPath.EndFigure(true);
            return;
        }
        AddShape(CreateLineShape(corners.ToList(), true), true);
    }

    /// <summary>
    /// ELLIPSE: the ellipse inside the box, filled with the brush.
    /// </summary>
    private void OnEllipse(RectL r)
    {
        var (c, rx, ry) = Oval(r);
        if (rx == 0 || ry == 0)
        {
            return;
        }
        if (mIsPathOpen)
        {
            AddBezierFigure(CurveConverter.CircleToBezier3(c, rx, ry / rx, 0), true);
            return;
        }
        AddShape(new CircleShape { P0 = c, Radius = rx, Flatness = ry / rx }, true);
    }

    /// <summary>
    /// ROUNDRECT: the box with corners rounded by quarters of an ellipse of the given width and
    /// height, as one closed Bézier outline.
    /// </summary>
    private void OnRoundRect(ReadOnlySpan<byte> data)
    {
        var d = new EmfDataReader(data);
        var box = d.ReadRectL();
        var corner = d.ReadSizeL();
        double l = Math.Min(box.Left, box.Right), r = Math.Max(box.Left, box.Right);
        double t = Math.Min(box.Top, box.Bottom), b = Math.Max(box.Top, box.Bottom);
        double rx = Math.Min(Math.Abs(corner.cx) / 2.0, (r - l) / 2), ry = Math.Min(Math.Abs(corner.cy) / 2.0, (b - t) / 2);
        if (rx == 0 || ry == 0)
        {
            OnRectangle(box);
            return;
        }
        double f = ry / rx;
        // Corner centres and the parameter angles of their quarters, going round the box.
        var quarters = new (CadPoint c, double start)[]
        {
            (new CadPoint(r - rx, t + ry), 270), (new CadPoint(r - rx, b - ry), 0),
            (new CadPoint(l + rx, b - ry), 90), (new CadPoint(l + rx, t + ry), 180),
        };
        var pts = new List<CadPoint>();
        foreach (var (c, start) in quarters)
        {
            var arc = CurveConverter.ArcToBezier3(c, rx, f, 0, start, 90);
            if (pts.Count == 0)
            {
                pts.AddRange(arc);
            }
            else
            {
                // The straight edge to the next corner.
                AppendLine(pts, arc[0]);
                pts.AddRange(arc.Skip(1));
            }
        }
        AppendLine(pts, pts[0]);
        if (mIsPathOpen)
        {
            AddBezierFigure(pts.ToArray(), true);
            return;
        }
        var bezier = new BezierShape();
        bezier.SetBezierParameter(new BezierParameter(pts));
        AddShape(bezier, true);
    }

    private enum ArcKind { Arc, ArcTo, Chord, Pie }

    /// <summary>
    /// ARC, ARCTO, CHORD, PIE: the part of the box's ellipse from the ray through the start point
    /// to the ray through the end point, turning in the arc direction (a full ellipse when the two
    /// rays meet). ARCTO draws a line from the current position to the arc first and moves the
    /// position to the arc's end; a chord is closed by a straight line, a pie through the centre,
    /// both filled with the brush.
    /// </summary>
    private void OnArc(ReadOnlySpan<byte> data, ArcKind kind)
    {
        var r = new EmfDataReader(data);
        var box = r.ReadRectL();
        var start = ToCad(r.ReadPointL());
        var end = ToCad(r.ReadPointL());
        var (c, rx, ry) = Oval(box);
        if (rx == 0 || ry == 0)
        {
            return;
        }
        double a0 = RadialAngle(c, rx, ry, start);
        double a1 = RadialAngle(c, rx, ry, end);
        // Counter-clockwise as seen on the device, unless the arc direction says otherwise.
        bool ccw = IsLogicalUpwards() != mDc.IsArcClockwise;
        double sweep = ccw ? (a1 - a0).NormalizeAngle360() : -(a0 - a1).NormalizeAngle360();
        if (sweep == 0)
        {
            sweep = ccw ? 360 : -360;
        }
        AddArc(c, rx, ry, a0, sweep, kind);
    }

    /// <summary>
    /// ANGLEARC: a line from the current position to the start of the circle's arc (start and sweep
    /// in degrees, counter-clockwise as seen), then the arc; the position moves to its end.
    /// </summary>
    private void OnAngleArc(ReadOnlySpan<byte> data)
    {
        var r = new EmfDataReader(data);
        var c = ToCad(r.ReadPointL());
        double radius = r.ReadUInt32();
        double start = r.ReadSingle();
        double sweep = r.ReadSingle();
        if (radius == 0 || sweep == 0)
        {
            return;
        }
        // Seen counter-clockwise on a device with Y down is clockwise in logical units with Y down.
        double k = IsLogicalUpwards() ? 1 : -1;
        AddArc(c, radius, radius, start * k, sweep * k, ArcKind.ArcTo);
    }

    private void AddArc(CadPoint c, double rx, double ry, double startDeg, double sweepDeg, ArcKind kind)
    {
        var bz = CurveConverter.ArcToBezier3(c, rx, ry / rx, 0, startDeg, sweepDeg);
        if (bz.Length == 0)
        {
            return;
        }
        if (kind == ArcKind.ArcTo && !CadPoint.PointEQ(mDc.Position, bz[0]))
        {
            // The line from the current position to the arc.
            LinesTo(new List<CadPoint> { bz[0] });
        }
        bool closed = kind == ArcKind.Chord || kind == ArcKind.Pie;
        if (mIsPathOpen)
        {
            var pts = bz.ToList();
            if (kind == ArcKind.Pie)
            {
                AppendLine(pts, c);
            }
            if (kind == ArcKind.ArcTo)
            {
                mPath!.Continue(ToPaper(mDc.Position));
                for (int i = 1; i + 2 < pts.Count; i += 3)
                {
                    mPath.BezierTo(ToPaper(pts[i]), ToPaper(pts[i + 1]), ToPaper(pts[i + 2]));
                }
                mDc.Position = bz[^1].Copy();
                return;
            }
            AddBezierFigure(pts.ToArray(), closed);
            return;
        }
        if (kind == ArcKind.ArcTo)
        {
            mDc.Position = bz[^1].Copy();
        }
        if (!closed)
        {
            AddShape(new ArcShape { P0 = c, Radius = rx, Flatness = ry / rx, StartAngle = startDeg, SweepAngle = sweepDeg }, false);
            return;
        }
        var outline = bz.ToList();
        if (kind == ArcKind.Pie)
        {
            AppendLine(outline, c);
        }
        AppendLine(outline, outline[0]);
        var bezier = new BezierShape();
        bezier.SetBezierParameter(new BezierParameter(outline));
        AddShape(bezier, true);
    }

    /// <summary>
    /// Adds a straight segment to p to a Bézier chain, its handles at its ends.
    /// </summary>
    private static void AppendLine(List<CadPoint> chain, CadPoint p)
    {
        var last = chain[^1];
        chain.Add(last.Copy());
        chain.Add(p.Copy());
        chain.Add(p.Copy());
    }

    private static (CadPoint c, double rx, double ry) Oval(RectL r)
        => (new CadPoint((r.Left + r.Right) / 2.0, (r.Top + r.Bottom) / 2.0), Math.Abs(r.Right - r.Left) / 2.0, Math.Abs(r.Bottom - r.Top) / 2.0);

    /// <summary>
    /// Parameter angle (degrees) of the point where the ray from the centre through p meets the
    /// ellipse.
    /// </summary>
    private static double RadialAngle(CadPoint c, double rx, double ry, CadPoint p)
        => CadMath.RadToDeg(Math.Atan2((p.Y - c.Y) / ry, (p.X - c.X) / rx));

    /// <summary>
    /// A Bézier chain (logical units) as a figure of the path.
    /// </summary>
    private void AddBezierFigure(CadPoint[] chain, bool closed)
    {
        mPath!.MoveTo(ToPaper(chain[0]));
        for (int i = 1; i + 2 < chain.Length; i += 3)
        {
            mPath.BezierTo(ToPaper(chain[i]), ToPaper(chain[i + 1]), ToPaper(chain[i + 2]));
        }
        mPath.EndFigure(closed);
    }

    #endregion

    #region paths

    /// <summary>
    /// Records the figures of a path bracket in paper millimetres. A figure starts at the current
    /// point with its first segment and ends when it is closed or a new one moves away.
    /// </summary>
    private sealed class PathRecorder
    {
        public List<IPathElement> Elements { get; } = new();
        private CadPoint mCurrent = new();
        private bool mIsFigureOpen;

        public void MoveTo(CadPoint p)
        {
            EndFigure(false);
            mCurrent = p;
        }

        /// <summary>
        /// Goes on from p: the open figure when it ends there, else a new figure from p.
        /// </summary>
        public void Continue(CadPoint p)
        {
            if (!CadPoint.PointEQ(mCurrent, p))
            {
                MoveTo(p);
            }
        }

        public void LineTo(CadPoint p)
        {
            Segment<LinePathElement>().Points.Add(p);
            mCurrent = p;
        }

        public void BezierTo(CadPoint c1, CadPoint c2, CadPoint p)
        {
            Segment<BezierPathElement>().Points.AddRange(new[] { c1, c2, p });
            mCurrent = p;
        }

        public void EndFigure(bool close)
        {
            if (mIsFigureOpen)
            {
                Elements.Add(new EndPathElement(close));
                mIsFigureOpen = false;
            }
        }

        /// <summary>
        /// The element the next segment goes into: the last one when it is of the same kind.
        /// </summary>
        private T Segment<T>() where T : IPathElement, new()
        {
            if (!mIsFigureOpen)
            {
                Elements.Add(new StartPathElement(mCurrent.Copy()));
                mIsFigureOpen = true;
            }
            if (Elements[^1] is T same)
            {
                return same;
            }
            var e = new T();
            Elements.Add(e);
            return e;
        }
    }

    /// <summary>
    /// STROKEPATH, FILLPATH, STROKEANDFILLPATH: paints the path with the pen (its width brought to
    /// the paper) and/or the brush, then drops it. A filled path closes its figures; a filled path
    /// of several figures is one path shape, so that holes stay holes; other figures become a
    /// line, polyline or Bézier shape each.
    /// </summary>
    private void OnPaintPath(bool stroke, bool fill)
    {
        var path = mPath;
        mPath = null;
        mIsPathOpen = false;
        if (path == null)
        {
            return;
        }
        path.EndFigure(false);
        var line = stroke ? CreateLineStyle() : null;
        line?.TransformWithParameter(LogicalToPaper());
        var fillStyle = fill ? CreateFillStyle() : null;
        var figures = SplitFigures(path.Elements);
        if (fill && figures.Count > 1)
        {
            var shape = new PathShape();
            shape.AddPath(figures.SelectMany(f => f).ToList());
            if (ApplyStyles(shape, line, fillStyle))
            {
                mShapes.Add(shape);
            }
            return;
        }
        foreach (var figure in figures)
        {
            var shape = CreateFigureShape(figure, fill);
            if (shape != null && ApplyStyles(shape, line, fillStyle))
            {
                mShapes.Add(shape);
            }
        }
    }

    private static List<List<IPathElement>> SplitFigures(List<IPathElement> elements)
    {
        var figures = new List<List<IPathElement>>();
        foreach (var e in elements)
        {
            if (e is StartPathElement)
            {
                figures.Add(new List<IPathElement>());
            }
            figures[^1].Add(e);
        }
        return figures;
    }

    /// <summary>
    /// One figure (paper millimetres) as a shape: a polyline when it has only straight segments (a
    /// line for one open segment), else a Bézier chain, its straight segments as curves with their
    /// handles at their ends.
    /// </summary>
    private static CadShape? CreateFigureShape(List<IPathElement> figure, bool fill)
    {
        var start = ((StartPathElement)figure[0]).P;
        bool closed = fill || figure[^1] is EndPathElement { IsClosed: true };
        if (figure.All(e => e is not BezierPathElement))
        {
            var points = new List<CadPoint> { start };
            figure.OfType<LinePathElement>().ToList().ForEach(e => points.AddRange(e.Points));
            if (closed && points.Count > 2 && CadPoint.PointEQ(points[0], points[^1]))
            {
                points.RemoveAt(points.Count - 1);
            }
            return points.Count < 2 ? null : CreateLineShape(points, closed && points.Count > 2);
        }
        var chain = new List<CadPoint> { start };
        foreach (var e in figure)
        {
            switch (e)
            {
                case LinePathElement l:
                    l.Points.ForEach(p => AppendLine(chain, p));
                    break;
                case BezierPathElement b:
                    chain.AddRange(b.Points);
                    break;
            }
        }
        if (closed && !CadPoint.PointEQ(chain[0], chain[^1]))
        {
            AppendLine(chain, chain[0]);
        }
        var bezier = new BezierShape();
        bezier.SetBezierParameter(new BezierParameter(chain));
        return bezier;
    }

    #endregion

    #region text

    /// <summary>
    /// EXTTEXTOUTW / EXTTEXTOUTA: the text at its reference point (or at the current position with
    /// TA_UPDATECP), placed by the text alignment (the baseline taken as the bottom of the text), in
    /// the selected font and the text colour, its angle the font's escapement. Height, width and
    /// angle follow the transform in force.
    /// </summary>
    private void OnExtTextOut(ReadOnlySpan<byte> data, bool isUnicode)
    {
        var r = new EmfDataReader(data);
        r.ReadRectL();      // bounds
        r.ReadUInt32();     // graphics mode
        r.ReadSingle();     // X scale
        r.ReadSingle();     // Y scale
        var font = mDc.Font;
        var text = EmrText.Read(data, ref r, isUnicode, isUnicode ? Encoding.Unicode : GetAnsiEncoding(font.CharSet));
        if (text.Text.Length == 0)
        {
            return;
        }
        var reference = (mDc.TextAlign & TA_UPDATECP) != 0 ? mDc.Position : ToCad(text.Reference);

        // Baseline direction and the up direction, as seen on the device, in logical units.
        double esc = CadMath.DegToRad(font.Escapement / 10.0);
        double ySign = IsLogicalUpwards() ? 1 : -1;
        var dir = new CadPoint(Math.Cos(esc), ySign * Math.Sin(esc));
        var up = new CadPoint(-Math.Sin(esc), ySign * Math.Cos(esc));
        var m = LogicalToPaper();
        var linear = m.ToMatrix2D();
        var u = linear * dir;
        var v = linear * up;
        double height = Math.Abs(font.Height == 0 ? DefaultFontHeight : font.Height) * v.Hypot();

        var shape = new TextShape
        {
            Text = text.Text,
            P0 = m * reference,
            Angle = CadMath.RadToDeg(Math.Atan2(u.Y, u.X)),
            Basis = GetTextBasis(mDc.TextAlign),
        };
        var style = shape.TextStyle;
        if (font.FaceName.Length > 0)
        {
            style.FontName = font.FaceName;
        }
        style.FontHeight = (float)height;
        style.FontWidthScale = (float)(u.Hypot() / v.Hypot());
        style.Color = mDc.TextColor.ToIntColor();
        style.IsFontBold = font.Weight >= LogFont.FW_SEMIBOLD;
        style.IsFontItalic = font.Italic;
        style.IsFontUnderline = font.Underline;
        style.IsFontStrikeout = font.StrikeOut;
        mShapes.Add(shape);
    }

    /// <summary>
    /// Left/centre/right and top/bottom (the baseline counted as the bottom) of the alignment.
    /// </summary>
    private static ShapeBasis GetTextBasis(uint align)
    {
        int column = (align & TA_HORIZONTAL_MASK) switch
        {
            TA_CENTER => 1,
            TA_RIGHT => 2,
            _ => 0,
        };
        int row = (align & TA_VERTICAL_MASK) == TA_TOP ? 2 : 0;
        return (ShapeBasis)(row * 3 + column);
    }

    /// <summary>
    /// The code page of a font character set (Windows ANSI for the others).
    /// </summary>
    private static Encoding GetAnsiEncoding(byte charSet) => Encoding.GetEncoding(charSet switch
    {
        128 => 932,     // SHIFTJIS_CHARSET
        129 => 949,     // HANGUL_CHARSET
        134 => 936,     // GB2312_CHARSET
        136 => 950,     // CHINESEBIG5_CHARSET
        204 => 1251,    // RUSSIAN_CHARSET
        238 => 1250,    // EASTEUROPE_CHARSET
        _ => 1252,
    });

    #endregion
}
