using System.Globalization;
using System.Text;

using HpglHelper.Commands;

namespace HpglHelper;

/// <summary>
/// Reads an HP-GL/2 (or HP-GL) plot and turns its drawing commands into shapes in millimetres,
/// measured from the plotter origin at the lower left corner of the paper.
/// Commands understood: IN DF SP PU PD PA PR PE CI AA AR AT RT EA ER RA RR EW WG PM EP FP IP IR SC
/// SI SR DI DR LO ES DT LB. Other commands are skipped with their parameters, as a plotter
/// ignores what it does not support; PCL/PJL escape sequences around the plot are skipped too.
/// </summary>
public class HpglReader
{
    private const char ETX = '\x03';
    private const char ESC = '\x1B';

    // Default label size of HP-GL: a percentage of the P1-P2 distance (SR 0.75,1.5).
    private static readonly double[] DefaultRelativeCharSize = { 0.75, 1.5 };

    /// <summary>
    /// The shapes of the plot in drawing order.
    /// </summary>
    public List<HpglShape> Shapes { get; } = new();

    private string mText = "";
    private int mPos;

    private double mMmPerUnit = 0.025;
    // The paper (hard clip limits) in plotter units.
    private double mPaperWidth;
    private double mPaperHeight;

    // Scaling points P1 and P2 (IP), plotter units.
    private double mP1X, mP1Y, mP2X, mP2Y;
    // The SC parameters, kept so that IP can map the user units again; null = no scaling.
    private double[]? mScale;
    // User units to plotter units: x = mSx * u + mOx, y = mSy * v + mOy.
    private double mSx = 1, mSy = 1, mOx, mOy;

    // Pen position in plotter units, pen state, PA/PR mode and selected pen.
    private double mX, mY;
    private bool mIsPenDown;
    private bool mIsRelative;
    private int mPen = 1;

    // Label state.
    private char mTerminator = ETX;
    private bool mIsTerminatorPrinted;
    private double mCharWidth, mCharHeight;     // mm
    private double[]? mRelativeCharSize;        // SR percentages; null after SI
    private double mRun = 1, mRise;             // DI / DR
    private bool mIsRelativeDirection;
    private int mLabelOrigin = 1;
    private double mExtraSpace;                 // ES, in character cells

    // Polygon mode.
    private bool mIsPolygonMode;
    private readonly List<List<HpglShape>> mPolygonBuffer = new();
    private List<HpglShape>? mSubPolygon;
    private double mSubStartX, mSubStartY;

    /// <summary>
    /// Reads the whole plot. The paper size (mm) gives the default scaling points P1 (0,0) and P2
    /// (the upper right corner), on which SC scaling and relative sizes (SR, DR, IR) depend;
    /// mmPerUnit is the length of one plotter unit (0.025 mm for HP-GL).
    /// A truncated plot gives the shapes of its complete parameters; a file that is not HP-GL
    /// (a character that cannot start a command where one is expected) throws FormatException.
    /// </summary>
    public void Read(TextReader r, double paperWidth, double paperHeight, double mmPerUnit)
    {
        if (!(mmPerUnit > 0))
        {
            throw new ArgumentOutOfRangeException(nameof(mmPerUnit));
        }
        mMmPerUnit = mmPerUnit;
        mPaperWidth = paperWidth / mmPerUnit;
        mPaperHeight = paperHeight / mmPerUnit;

        Shapes.Clear();
        mText = r.ReadToEnd();
        mPos = 0;
        mPen = 1;
        Initialize(true);

        while (true)
        {
            SkipSeparators();
            if (mPos >= mText.Length)
            {
                break;
            }
            char c = mText[mPos];
            if (c == ESC)
            {
                SkipEscape();
                continue;
            }
            if (c == '@' && string.Compare(mText, mPos, "@PJL", 0, 4, StringComparison.OrdinalIgnoreCase) == 0)
            {
                SkipLine();
                continue;
            }
            if (!IsLetter(c))
            {
                throw CreateFormatException();
            }
            if (mPos + 1 >= mText.Length)
            {
                break; // truncated in the mnemonic
            }
            if (!IsLetter(mText[mPos + 1]))
            {
                throw CreateFormatException();
            }
            string mnemonic = mText.Substring(mPos, 2).ToUpperInvariant();
            mPos += 2;
            Execute(mnemonic);
        }
    }

    private void Execute(string mnemonic)
    {
        switch (mnemonic)
        {
            case "IN": SkipParams(); Initialize(true); break;
            case "DF": SkipParams(); Initialize(false); break;
            case "SP":
                {
                    // SP alone is pen 0; a negative pen is no pen and is ignored.
                    var p = ReadParams();
                    int pen = p.Count > 0 ? (int)p[0] : 0;
                    if (pen >= 0)
                    {
                        mPen = pen;
                    }
                    break;
                }
            case "PU": mIsPenDown = false; Moves(ReadParams()); break;
            case "PD": mIsPenDown = true; Moves(ReadParams()); break;
            case "PA": mIsRelative = false; Moves(ReadParams()); break;
            case "PR": mIsRelative = true; Moves(ReadParams()); break;
            case "PE": PolylineEncoded(); break;
            case "CI": Circle(ReadParams()); break;
            case "AA": ArcCenter(ReadParams(), false); break;
            case "AR": ArcCenter(ReadParams(), true); break;
            case "AT": ArcThreePoint(ReadParams(), false); break;
            case "RT": ArcThreePoint(ReadParams(), true); break;
            case "EA": Rectangle(ReadParams(), false, false); break;
            case "ER": Rectangle(ReadParams(), true, false); break;
            case "RA": Rectangle(ReadParams(), false, true); break;
            case "RR": Rectangle(ReadParams(), true, true); break;
            case "EW": Wedge(ReadParams(), false); break;
            case "WG": Wedge(ReadParams(), true); break;
            case "PM": PolygonMode(ReadParams()); break;
            case "EP": SkipParams(); DrawPolygon(false); break;
            case "FP": SkipParams(); DrawPolygon(true); break;
            case "IP": InputP1P2(ReadParams(), false); break;
            case "IR": InputP1P2(ReadParams(), true); break;
            case "SC": Scale(ReadParams()); break;
            case "SI": CharacterSize(ReadParams(), false); break;
            case "SR": CharacterSize(ReadParams(), true); break;
            case "DI": Direction(ReadParams(), false); break;
            case "DR": Direction(ReadParams(), true); break;
            case "LO":
                {
                    var p = ReadParams();
                    int n = p.Count > 0 ? (int)p[0] : 1;
                    if ((n >= 1 && n <= 9) || (n >= 11 && n <= 19) || n == 21)
                    {
                        mLabelOrigin = n;
                    }
                    break;
                }
            case "ES":
                {
                    var p = ReadParams();
                    mExtraSpace = p.Count > 0 ? p[0] : 0;
                    break;
                }
            case "DT": DefineTerminator(); break;
            case "LB": Label(ReadLabelText()); break;
            // Labels kept in the plotter (HP-GL buffered label, display text): read and dropped.
            case "BL":
            case "WD": ReadLabelText(); break;
            // Symbol mode takes one character (or none).
            case "SM":
                if (mPos < mText.Length && mText[mPos] != ';' && mText[mPos] != ESC)
                {
                    mPos++;
                }
                SkipParams();
                break;
            default: SkipParams(); break;
        }
    }

    #region Scanner

    private static bool IsLetter(char c) => (c >= 'A' && c <= 'Z') || (c >= 'a' && c <= 'z');

    private FormatException CreateFormatException()
    {
        int n = Math.Min(16, mText.Length - mPos);
        var near = new StringBuilder();
        foreach (char c in mText.AsSpan(mPos, n))
        {
            near.Append(c < ' ' || c == '\x7F' ? '.' : c);
        }
        return new FormatException($"Not HP-GL data at character {mPos}: \"{near}\".");
    }

    /// <summary>
    /// Skips what may stand between two commands: blanks, control characters, ';' and ','.
    /// </summary>
    private void SkipSeparators()
    {
        while (mPos < mText.Length)
        {
            char c = mText[mPos];
            if (c == ESC || !(c <= ' ' || c == ';' || c == ',' || c == '\x7F'))
            {
                break;
            }
            mPos++;
        }
    }

    private void SkipLine()
    {
        while (mPos < mText.Length && mText[mPos] != '\n')
        {
            mPos++;
        }
    }

    /// <summary>
    /// Skips an escape sequence: ESC % ... A/B/X (PCL/HP-GL switch, UEL), ESC E (reset),
    /// ESC . x ... : (HP-GL device control) and the parameterized PCL ones (ESC * c 100 X).
    /// </summary>
    private void SkipEscape()
    {
        mPos++; // ESC
        if (mPos >= mText.Length)
        {
            return;
        }
        char c = mText[mPos++];
        switch (c)
        {
            case '%':
            case '*':
            case '&':
            case '(':
            case ')':
                // Runs to the upper case letter that ends the sequence.
                while (mPos < mText.Length)
                {
                    char d = mText[mPos++];
                    if (d >= 'A' && d <= 'Z')
                    {
                        break;
                    }
                }
                break;
            case '.':
                // ESC . x with parameters up to ':'; some have neither parameters nor ':'.
                if (mPos < mText.Length)
                {
                    mPos++;
                }
                int p = mPos;
                while (p < mText.Length && (char.IsAsciiDigit(mText[p]) || mText[p] == ';'))
                {
                    p++;
                }
                if (p < mText.Length && mText[p] == ':')
                {
                    mPos = p + 1;
                }
                break;
            default:
                break;
        }
    }

    /// <summary>
    /// Reads the numeric parameters of a command, up to ';', the next command or the end.
    /// Numbers may be separated by ',', blanks or a sign; quoted strings are skipped.
    /// </summary>
    private List<double> ReadParams()
    {
        var list = new List<double>();
        while (mPos < mText.Length)
        {
            char c = mText[mPos];
            if (c == ';')
            {
                mPos++;
                break;
            }
            if (IsLetter(c) || c == ESC)
            {
                break;
            }
            if (char.IsAsciiDigit(c) || c == '+' || c == '-' || c == '.')
            {
                list.Add(ReadNumber());
            }
            else if (c == '"')
            {
                int end = mText.IndexOf('"', mPos + 1);
                mPos = end < 0 ? mText.Length : end + 1;
            }
            else
            {
                mPos++;
            }
        }
        return list;
    }

    private void SkipParams() => ReadParams();

    private double ReadNumber()
    {
        int start = mPos;
        if (mText[mPos] == '+' || mText[mPos] == '-')
        {
            mPos++;
        }
        while (mPos < mText.Length && char.IsAsciiDigit(mText[mPos]))
        {
            mPos++;
        }
        if (mPos < mText.Length && mText[mPos] == '.')
        {
            mPos++;
            while (mPos < mText.Length && char.IsAsciiDigit(mText[mPos]))
            {
                mPos++;
            }
        }
        double.TryParse(mText.AsSpan(start, mPos - start), NumberStyles.Float, CultureInfo.InvariantCulture, out double v);
        return v;
    }

    #endregion

    #region Units and scale

    /// <summary>
    /// IN (full) and DF: the defaults of the plotter. IN also resets P1/P2, lifts the pen and
    /// moves it to the origin; the selected pen is kept.
    /// </summary>
    private void Initialize(bool full)
    {
        if (full)
        {
            mP1X = 0;
            mP1Y = 0;
            mP2X = mPaperWidth;
            mP2Y = mPaperHeight;
            mIsPenDown = false;
            mX = 0;
            mY = 0;
        }
        mIsRelative = false;
        mScale = null;
        UpdateScale();

        mTerminator = ETX;
        mIsTerminatorPrinted = false;
        mRelativeCharSize = DefaultRelativeCharSize;
        UpdateCharSize();
        mRun = 1;
        mRise = 0;
        mIsRelativeDirection = false;
        mLabelOrigin = 1;
        mExtraSpace = 0;

        mIsPolygonMode = false;
        mPolygonBuffer.Clear();
        mSubPolygon = null;
    }

    /// <summary>
    /// IP x1,y1[,x2,y2] in plotter units, IR in percent of the paper. With one point P2 moves
    /// with P1; with none both go back to the corners of the paper.
    /// </summary>
    private void InputP1P2(List<double> p, bool relative)
    {
        double fx = relative ? mPaperWidth / 100 : 1;
        double fy = relative ? mPaperHeight / 100 : 1;
        if (p.Count >= 4)
        {
            mP1X = p[0] * fx;
            mP1Y = p[1] * fy;
            mP2X = p[2] * fx;
            mP2Y = p[3] * fy;
        }
        else if (p.Count >= 2)
        {
            double dx = mP2X - mP1X;
            double dy = mP2Y - mP1Y;
            mP1X = p[0] * fx;
            mP1Y = p[1] * fy;
            mP2X = mP1X + dx;
            mP2Y = mP1Y + dy;
        }
        else
        {
            mP1X = 0;
            mP1Y = 0;
            mP2X = mPaperWidth;
            mP2Y = mPaperHeight;
        }
        UpdateScale();
        UpdateCharSize();
    }

    /// <summary>
    /// SC xmin,xmax,ymin,ymax[,type[,left,bottom]]: user units from xmin..xmax onto P1..P2.
    /// Type 0 anisotropic, 1 isotropic (placed by left/bottom percent, default 50), 2 point
    /// factor (SC xmin,xfactor,ymin,yfactor,2). SC alone turns scaling off.
    /// </summary>
    private void Scale(List<double> p)
    {
        if (p.Count == 0)
        {
            mScale = null;
            UpdateScale();
            return;
        }
        if (p.Count < 4)
        {
            return;
        }
        int type = p.Count >= 5 ? (int)p[4] : 0;
        bool valid = type == 2 ? p[1] != 0 && p[3] != 0 : p[0] != p[1] && p[2] != p[3];
        if (valid)
        {
            mScale = p.ToArray();
            UpdateScale();
        }
    }

    private void UpdateScale()
    {
        if (mScale == null)
        {
            mSx = 1;
            mSy = 1;
            mOx = 0;
            mOy = 0;
            return;
        }
        var s = mScale;
        int type = s.Length >= 5 ? (int)s[4] : 0;
        double sx, sy, ox, oy;
        if (type == 2)
        {
            sx = s[1];
            sy = s[3];
            ox = mP1X - s[0] * sx;
            oy = mP1Y - s[2] * sy;
        }
        else
        {
            sx = (mP2X - mP1X) / (s[1] - s[0]);
            sy = (mP2Y - mP1Y) / (s[3] - s[2]);
            if (sx == 0 || sy == 0)
            {
                return; // P1 and P2 on one line: keep the last mapping
            }
            ox = mP1X - s[0] * sx;
            oy = mP1Y - s[2] * sy;
            if (type == 1)
            {
                // The smaller factor for both axes; the spare room is shared by left/bottom.
                double f = Math.Min(Math.Abs(sx), Math.Abs(sy));
                double left = s.Length >= 6 ? s[5] : 50;
                double bottom = s.Length >= 7 ? s[6] : 50;
                sx = f * Math.Sign(sx);
                sy = f * Math.Sign(sy);
                ox = mP1X - s[0] * sx + (mP2X - mP1X - (s[1] - s[0]) * sx) * left / 100;
                oy = mP1Y - s[2] * sy + (mP2Y - mP1Y - (s[3] - s[2]) * sy) * bottom / 100;
            }
        }
        mSx = sx;
        mSy = sy;
        mOx = ox;
        mOy = oy;
    }

    private (double x, double y) ToPlotter(double u, double v) => (u * mSx + mOx, v * mSy + mOy);

    /// <summary>
    /// The end of a move given in user units: absolute, or relative to the pen.
    /// </summary>
    private (double x, double y) Target(double u, double v, bool relative)
        => relative ? (mX + u * mSx, mY + v * mSy) : ToPlotter(u, v);

    private HpglPoint ToMm(double x, double y) => new HpglPoint(x * mMmPerUnit, y * mMmPerUnit);

    /// <summary>
    /// Y over X of the user units: circles become ellipses with an anisotropic scale.
    /// </summary>
    private double Flatness => Math.Abs(mSy / mSx);

    /// <summary>
    /// A radius in user units (measured along X) in millimetres.
    /// </summary>
    private double RadiusToMm(double r) => Math.Abs(r * mSx) * mMmPerUnit;

    /// <summary>
    /// Angles taken in user units as they lie on the paper: a scale that mirrors an axis
    /// mirrors the start angle and turns the sweep round.
    /// </summary>
    private (double start, double sweep) MapAngles(double startDeg, double sweepDeg)
    {
        double sx = Math.Sign(mSx);
        double sy = Math.Sign(mSy);
        double rad = startDeg * Math.PI / 180;
        double start = Math.Atan2(sy * Math.Sin(rad), sx * Math.Cos(rad)) * 180 / Math.PI;
        return (Normalize(start), sweepDeg * sx * sy);
    }

    private static double Normalize(double deg)
    {
        deg %= 360;
        return deg < 0 ? deg + 360 : deg;
    }

    #endregion

    #region Pen moves

    private void Moves(List<double> p)
    {
        for (int i = 0; i + 1 < p.Count; i += 2)
        {
            var (x, y) = Target(p[i], p[i + 1], mIsRelative);
            MoveTo(x, y);
        }
    }

    /// <summary>
    /// Moves the pen, drawing a line when it is down. In polygon mode a pen-up move closes the
    /// subpolygon and the next stroke starts a new one.
    /// </summary>
    private void MoveTo(double x, double y)
    {
        if (mIsPenDown)
        {
            if (x != mX || y != mY)
            {
                AddFigure(new HpglLineShape() { P0 = ToMm(mX, mY), P1 = ToMm(x, y) });
            }
        }
        else if (mIsPolygonMode)
        {
            CloseSubPolygon();
        }
        mX = x;
        mY = y;
    }

    /// <summary>
    /// A stroke of the pen: to the polygon buffer in polygon mode, else to the plot (pen 0
    /// draws nothing: the pen is put away).
    /// </summary>
    private void AddFigure(HpglShape s)
    {
        s.PenNumber = mPen;
        if (mIsPolygonMode)
        {
            if (mSubPolygon == null)
            {
                mSubPolygon = new List<HpglShape>();
                mSubStartX = mX;
                mSubStartY = mY;
            }
            mSubPolygon.Add(s);
        }
        else
        {
            AddShape(s);
        }
    }

    private void AddShape(HpglShape s)
    {
        s.PenNumber = mPen;
        if (mPen != 0)
        {
            Shapes.Add(s);
        }
    }

    /// <summary>
    /// PE: polyline encoded. Flags ':' pen, '&lt;' pen up for the next point, '&gt;' fraction bits,
    /// '=' absolute next point, '7' 7-bit data; points are relative and drawn unless flagged.
    /// Numbers are base 64 (8-bit: digits 63-126, last digit 191-254) or base 32 (7-bit: 63-94,
    /// last 95-126), least significant digit first, the lowest bit being the sign.
    /// </summary>
    private void PolylineEncoded()
    {
        bool sevenBit = false;
        int fraction = 0;
        bool nextUp = false;
        bool nextAbsolute = false;
        double? x = null;
        while (mPos < mText.Length)
        {
            char c = mText[mPos];
            if (c == ';')
            {
                mPos++;
                break;
            }
            if (c == ESC)
            {
                break;
            }
            switch (c)
            {
                case ':':
                    mPos++;
                    if (ReadEncodedNumber(sevenBit) is long pen && pen >= 0)
                    {
                        mPen = (int)pen;
                    }
                    x = null;
                    break;
                case '<':
                    mPos++;
                    nextUp = true;
                    break;
                case '>':
                    mPos++;
                    if (ReadEncodedNumber(sevenBit) is long bits)
                    {
                        fraction = (int)bits;
                    }
                    break;
                case '=':
                    mPos++;
                    nextAbsolute = true;
                    break;
                case '7':
                    mPos++;
                    sevenBit = true;
                    break;
                default:
                    if (IsEncodedDigit(c, sevenBit))
                    {
                        if (ReadEncodedNumber(sevenBit) is not long n)
                        {
                            break; // truncated number
                        }
                        double v = n / Math.Pow(2, fraction);
                        if (x == null)
                        {
                            x = v;
                        }
                        else
                        {
                            var (tx, ty) = Target(x.Value, v, !nextAbsolute);
                            mIsPenDown = !nextUp;
                            MoveTo(tx, ty);
                            x = null;
                            nextUp = false;
                            nextAbsolute = false;
                        }
                    }
                    else
                    {
                        mPos++;
                    }
                    break;
            }
        }
    }

    private static bool IsEncodedDigit(char c, bool sevenBit)
        => sevenBit ? c >= 63 && c <= 126 : (c >= 63 && c <= 126) || (c >= 191 && c <= 254);

    /// <summary>
    /// One PE number; null when the data ends before its last digit.
    /// </summary>
    private long? ReadEncodedNumber(bool sevenBit)
    {
        long value = 0;
        long weight = 1;
        int radix = sevenBit ? 32 : 64;
        while (mPos < mText.Length)
        {
            char c = mText[mPos];
            if (c == ';' || c == ESC)
            {
                return null;
            }
            mPos++;
            int digit;
            bool last;
            if (sevenBit)
            {
                if (c >= 63 && c <= 94) { digit = c - 63; last = false; }
                else if (c >= 95 && c <= 126) { digit = c - 95; last = true; }
                else continue;
            }
            else
            {
                if (c >= 63 && c <= 126) { digit = c - 63; last = false; }
                else if (c >= 191 && c <= 254) { digit = c - 191; last = true; }
                else continue;
            }
            value += digit * weight;
            weight *= radix;
            if (last)
            {
                return (value & 1) != 0 ? -(value >> 1) : value >> 1;
            }
        }
        return null;
    }

    #endregion

    #region Circles, arcs, rectangles, wedges

    /// <summary>
    /// CI r[,chord]: a circle round the pen, drawn whatever the pen state; the pen stays.
    /// </summary>
    private void Circle(List<double> p)
    {
        if (p.Count < 1 || p[0] == 0)
        {
            return;
        }
        var c = new HpglCircleShape() { Center = ToMm(mX, mY), Radius = RadiusToMm(p[0]), Flatness = Flatness };
        if (mIsPolygonMode)
        {
            // A circle is a subpolygon of its own.
            CloseSubPolygon();
            AddFigure(c);
            CloseSubPolygon();
        }
        else
        {
            AddShape(c);
        }
    }

    /// <summary>
    /// AA x,y,sweep[,chord] / AR dx,dy,sweep[,chord]: an arc from the pen round the centre.
    /// </summary>
    private void ArcCenter(List<double> p, bool relative)
    {
        if (p.Count < 3)
        {
            return;
        }
        var (cx, cy) = Target(p[0], p[1], relative);
        ArcAround(cx, cy, p[2]);
    }

    /// <summary>
    /// Draws (pen down) or moves along (pen up) the arc from the pen round (cx, cy), sweep
    /// degrees counter-clockwise in user units, and leaves the pen at its end.
    /// </summary>
    private void ArcAround(double cx, double cy, double sweep)
    {
        double du = (mX - cx) / mSx;
        double dv = (mY - cy) / mSy;
        double r = Math.Sqrt(du * du + dv * dv);
        if (r == 0 || sweep == 0)
        {
            return;
        }
        double start = Math.Atan2(dv, du) * 180 / Math.PI;
        double end = (start + sweep) * Math.PI / 180;
        double ex = cx + r * Math.Cos(end) * mSx;
        double ey = cy + r * Math.Sin(end) * mSy;
        if (mIsPenDown)
        {
            var (s, sw) = MapAngles(start, sweep);
            AddFigure(new HpglArcShape()
            {
                Center = ToMm(cx, cy),
                Radius = RadiusToMm(r),
                Flatness = Flatness,
                StartAngleDeg = s,
                SweepAngleDeg = sw,
            });
        }
        else if (mIsPolygonMode)
        {
            CloseSubPolygon();
        }
        mX = ex;
        mY = ey;
    }

    /// <summary>
    /// AT xi,yi,xe,ye / RT: the arc from the pen through the middle point to the end point;
    /// a line when the three points are on one line.
    /// </summary>
    private void ArcThreePoint(List<double> p, bool relative)
    {
        if (p.Count < 4)
        {
            return;
        }
        var (ix, iy) = Target(p[0], p[1], relative);
        var (ex, ey) = Target(p[2], p[3], relative);
        // In user units, relative to the pen.
        double bx = (ix - mX) / mSx, by = (iy - mY) / mSy;
        double qx = (ex - mX) / mSx, qy = (ey - mY) / mSy;
        double d = 2 * (bx * qy - by * qx);
        double size = Math.Max(Math.Abs(bx) + Math.Abs(by), Math.Abs(qx) + Math.Abs(qy));
        if (Math.Abs(d) <= 1e-12 * size * size)
        {
            MoveTo(ex, ey);
            return;
        }
        double b2 = bx * bx + by * by;
        double q2 = qx * qx + qy * qy;
        double ux = (qy * b2 - by * q2) / d;
        double uy = (bx * q2 - qx * b2) / d;
        double a0 = Math.Atan2(-uy, -ux) * 180 / Math.PI;
        double ai = Math.Atan2(by - uy, bx - ux) * 180 / Math.PI;
        double ae = Math.Atan2(qy - uy, qx - ux) * 180 / Math.PI;
        double ccw = Normalize(ae - a0);
        double sweep = Normalize(ai - a0) <= ccw ? ccw : ccw - 360;
        ArcAround(mX + ux * mSx, mY + uy * mSy, sweep);
        mX = ex;
        mY = ey;
    }

    /// <summary>
    /// EA/ER (outline) and RA/RR (fill): the rectangle from the pen to the given corner; the pen
    /// does not move.
    /// </summary>
    private void Rectangle(List<double> p, bool relative, bool fill)
    {
        if (p.Count < 2)
        {
            return;
        }
        var (x, y) = Target(p[0], p[1], relative);
        if (fill)
        {
            AddShape(new HpglFillRectangleShape() { P0 = ToMm(mX, mY), P1 = ToMm(x, y) });
        }
        else
        {
            AddShape(new HpglEdgeRectangleShape() { P0 = ToMm(mX, mY), P1 = ToMm(x, y) });
        }
    }

    /// <summary>
    /// EW (outline) and WG (fill) r,start,sweep[,chord]: a pie slice round the pen; a negative
    /// radius starts on the opposite side.
    /// </summary>
    private void Wedge(List<double> p, bool fill)
    {
        if (p.Count < 3 || p[0] == 0)
        {
            return;
        }
        double r = p[0];
        double start = p[1];
        if (r < 0)
        {
            r = -r;
            start += 180;
        }
        var (s, sw) = MapAngles(start, p[2]);
        if (fill)
        {
            AddShape(new HpglFillWedgeShape() { Center = ToMm(mX, mY), Radius = RadiusToMm(r), Flatness = Flatness, StartAngleDeg = s, SweepAngleDeg = sw });
        }
        else
        {
            AddShape(new HpglEdgeWedgeShape() { Center = ToMm(mX, mY), Radius = RadiusToMm(r), Flatness = Flatness, StartAngleDeg = s, SweepAngleDeg = sw });
        }
    }

    #endregion

    #region Polygons

    /// <summary>
    /// PM0 (or PM) starts the polygon buffer at the pen, PM1 closes a subpolygon, PM2 closes it
    /// and leaves polygon mode; EP and FP then draw the buffer.
    /// </summary>
    private void PolygonMode(List<double> p)
    {
        int n = p.Count > 0 ? (int)p[0] : 0;
        switch (n)
        {
            case 0:
                mIsPolygonMode = true;
                mPolygonBuffer.Clear();
                mSubPolygon = null;
                break;
            case 1:
                CloseSubPolygon();
                break;
            case 2:
                CloseSubPolygon();
                mIsPolygonMode = false;
                break;
        }
    }

    /// <summary>
    /// Puts the subpolygon being built into the buffer, closed back to its first point.
    /// </summary>
    private void CloseSubPolygon()
    {
        if (mSubPolygon == null)
        {
            return;
        }
        if (mSubPolygon[^1] is not HpglCircleShape && (mX != mSubStartX || mY != mSubStartY))
        {
            mSubPolygon.Add(new HpglLineShape() { P0 = ToMm(mX, mY), P1 = ToMm(mSubStartX, mSubStartY), PenNumber = mPen });
        }
        mPolygonBuffer.Add(mSubPolygon);
        mSubPolygon = null;
    }

    private void DrawPolygon(bool fill)
    {
        CloseSubPolygon();
        if (mPolygonBuffer.Count == 0)
        {
            return;
        }
        var s = new HpglPolygonShape()
        {
            EdgePen = fill ? -1 : mPen,
            FillPen = fill ? mPen : -1,
        };
        foreach (var b in mPolygonBuffer)
        {
            s.PolygonBufferList.Add(new List<HpglShape>(b));
        }
        AddShape(s);
    }

    #endregion

    #region Labels

    /// <summary>
    /// SI w,h in centimetres, SR w,h in percent of P2-P1; without parameters the default
    /// (SR 0.75,1.5).
    /// </summary>
    private void CharacterSize(List<double> p, bool relative)
    {
        if (p.Count == 0)
        {
            mRelativeCharSize = DefaultRelativeCharSize;
        }
        else if (p.Count < 2)
        {
            return;
        }
        else if (relative)
        {
            mRelativeCharSize = new[] { p[0], p[1] };
        }
        else
        {
            mRelativeCharSize = null;
            mCharWidth = Math.Abs(p[0]) * 10;
            mCharHeight = Math.Abs(p[1]) * 10;
        }
        UpdateCharSize();
    }

    private void UpdateCharSize()
    {
        if (mRelativeCharSize != null)
        {
            mCharWidth = Math.Abs(mRelativeCharSize[0] / 100 * (mP2X - mP1X)) * mMmPerUnit;
            mCharHeight = Math.Abs(mRelativeCharSize[1] / 100 * (mP2Y - mP1Y)) * mMmPerUnit;
        }
    }

    /// <summary>
    /// DI run,rise (absolute) / DR run,rise (percent of P2-P1): the text direction.
    /// </summary>
    private void Direction(List<double> p, bool relative)
    {
        if (p.Count == 0)
        {
            mRun = 1;
            mRise = 0;
            mIsRelativeDirection = false;
        }
        else if (p.Count >= 2 && (p[0] != 0 || p[1] != 0))
        {
            mRun = p[0];
            mRise = p[1];
            mIsRelativeDirection = relative;
        }
    }

    private double LabelAngle()
    {
        double run = mRun;
        double rise = mRise;
        if (mIsRelativeDirection)
        {
            run *= mP2X - mP1X;
            rise *= mP2Y - mP1Y;
        }
        return Normalize(Math.Atan2(rise, run) * 180 / Math.PI);
    }

    /// <summary>
    /// DT t[,mode]: the label terminator (ETX by default) and whether it is printed (mode 0).
    /// </summary>
    private void DefineTerminator()
    {
        if (mPos >= mText.Length)
        {
            return;
        }
        char c = mText[mPos];
        if (c == ';' || c == ESC)
        {
            mTerminator = ETX;
            mIsTerminatorPrinted = false;
            if (c == ';')
            {
                mPos++;
            }
            return;
        }
        mPos++;
        mTerminator = c;
        mIsTerminatorPrinted = false;
        if (mPos < mText.Length && mText[mPos] == ',')
        {
            var p = ReadParams();
            mIsTerminatorPrinted = p.Count > 0 && p[0] == 0;
        }
        else if (mPos < mText.Length && mText[mPos] == ';')
        {
            mPos++;
        }
    }

    /// <summary>
    /// The text of LB up to the terminator; a truncated plot gives the text up to its end.
    /// </summary>
    private string ReadLabelText()
    {
        int end = mText.IndexOf(mTerminator, mPos);
        string text;
        if (end < 0)
        {
            text = mText.Substring(mPos);
            mPos = mText.Length;
        }
        else
        {
            text = mText.Substring(mPos, end - mPos) + (mIsTerminatorPrinted ? mTerminator.ToString() : "");
            mPos = end + 1;
        }
        return text;
    }

    /// <summary>
    /// LB: a label at the pen. CR LF pairs (and single CR or LF) break lines; other control
    /// characters are dropped. With origin 1 (or 21) the pen goes on to the end of a one-line
    /// label, as the next label continues there.
    /// </summary>
    private void Label(string raw)
    {
        var sb = new StringBuilder();
        for (int i = 0; i < raw.Length; i++)
        {
            char c = raw[i];
            if (c == '\r' || c == '\n')
            {
                if (c == '\r' && i + 1 < raw.Length && raw[i + 1] == '\n')
                {
                    i++;
                }
                sb.Append('\n');
            }
            else if (c >= ' ' && c != '\x7F')
            {
                sb.Append(c);
            }
        }
        string text = sb.ToString().TrimEnd('\n');
        if (text.Replace("\n", "").Length == 0)
        {
            return;
        }

        double angle = LabelAngle();
        AddShape(new HpglLabelShape()
        {
            P0 = ToMm(mX, mY),
            Text = text,
            Origin = ToReadingOrderOrigin(mLabelOrigin),
            FontWidth = mCharWidth,
            FontHeight = mCharHeight,
            AngleDeg = angle,
            LetterSpace = mExtraSpace * 1.5 * mCharWidth,
        });

        if ((mLabelOrigin == 1 || mLabelOrigin == 21) && !text.Contains('\n'))
        {
            // A character cell is 1.5 character widths.
            double advance = text.Length * 1.5 * mCharWidth * (1 + mExtraSpace) / mMmPerUnit;
            double rad = angle * Math.PI / 180;
            mX += advance * Math.Cos(rad);
            mY += advance * Math.Sin(rad);
        }
    }

    /// <summary>
    /// HP-GL's LO numbers run up the columns from the left (1 left bottom, 2 left middle, 3 left
    /// top, 4 centre bottom ... 9 right top, 21 as 1); the shapes number the same points in
    /// reading order (1 top left ... 9 bottom right). 11-19 (offset by half a character) keep
    /// their ten.
    /// </summary>
    private static int ToReadingOrderOrigin(int lo)
    {
        int offset = lo >= 11 && lo <= 19 ? 10 : 0;
        int n = lo == 21 ? 1 : lo - offset;
        int column = (n - 1) / 3;       // 0 left, 1 centre, 2 right
        int rowFromBottom = (n - 1) % 3;
        return (2 - rowFromBottom) * 3 + column + 1 + offset;
    }

    #endregion
}
