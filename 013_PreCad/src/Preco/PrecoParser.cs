/*
 * Turns #preco text into CAD shapes and hands them to an IDocumentListener. Parse pulls token
 * lines from a Tokenizer that shares this parser's PrecoContext. Lines starting with a number add
 * points to a pending polyline, which a blank line, a command or end of input flushes. Command
 * lines either change the drawing state held in the context (layer, origin, paper scale, closing,
 * and line, fill, text and marker style) or build a shape from that state. Every shape goes
 * through AddShape, which puts it into the innermost open group or, outside groups, gives it to
 * the listener with the current layer name; the listener also supplies the current styles for
 * commands given without an argument, and converts document coordinates to paper ones. Hard errors
 * are thrown from context-made exceptions and end the parse, while soft problems are collected as
 * warnings; Token is the small holder of kind, text and number that the parser reads.
 */
using CadMath2D;

using PreCad.Shape;
using PreCad.Shape.Helpers;
using PreCad.Shape.Style;
using PreCad.Utility;

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace PreCad.Preco
{
    /// <summary>
    /// #pre-contextual-description(#preco) parser.<br/>
    /// #preco 解析クラス。<br/>
    /// </summary>
    public class PrecoParser
    {
        /// <summary>
        /// Holds all state of a run: current styles, origin, layer, paper-scale and closing flags,
        /// the group stack and warnings. The same object is given to the tokenizer and to most
        /// listener calls.
        /// </summary>
        PrecoContext mPreCo;
        /// <summary>
        /// Receives shapes and layer changes, and supplies current styles, coordinate conversion
        /// and the draw context; set once in the constructor.
        /// </summary>
        IDocumentListener mListener;

        public readonly string HeaderString = "#preco";

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="documentListener"></param>
        public PrecoParser(IDocumentListener documentListener)
        {
            mListener = documentListener;
            mPreCo = new PrecoContext(documentListener);
        }

        /// <summary>
        /// 警告メッセージリスト。<see cref="Parse"/> のあと、確認できます。
        /// </summary>
        public IReadOnlyList<string> WarningMessageList { get => mPreCo.WarningList; }

        /// <summary>
        /// Parse preco.<br/>
        /// #preco を解析する。<br/>
        /// </summary>
        /// <param name="reader">入力 <see cref="TextReader"/>。</param>
        public void Parse(TextReader reader)
        {
            // Resets the shared context before the tokenizer is built on it and before the
            // listener looks at it in OnPrepareParse.
            mPreCo.Reset();

            // Pending polyline built from consecutive lines whose first token is a number; null
            // while no such run is open.
            PolylineShape? currentPoly = null;

            var t = new Tokenizer(reader, mPreCo);

            // The listener can veto the whole parse; returning false ends it before GetNextTokens
            // is ever called, so no shape is produced.
            if (mListener.OnPrepareParse(mPreCo) == false)
            {
                return;
            }

            for (; ; )
            {
                List<Token>? l = t.GetNextTokens();
                // A null list marks end of input; the pending polyline is flushed so the last run
                // of points is not lost.
                if (l == null) // eof
                {
                    if (currentPoly != null)
                    {
                        AddLines(currentPoly);
                    }
                    return;
                }

                // An empty list is a blank line and ends the current run of points; the next
                // numeric line starts a new polyline with the style current at that time.
                if (l.Count == 0) // blank line
                {
                    if (currentPoly != null)
                    {
                        AddLines(currentPoly);
                        currentPoly = null;
                    }
                    continue;
                }

                // Numeric lines continue the pending polyline. Line and fill style are attached
                // when the run starts, and any command line flushes the run first, so a style
                // command never changes a run halfway.
                if (l[0].Kind == TokenKind.Number)
                {
                    // parameter of line.

                    if (currentPoly == null)
                    {
                        currentPoly = new PolylineShape();
                        SetAttribute(currentPoly);
                    }
                    ParsePolylineValues(currentPoly, l, 0);
                    continue;
                }

                // A string or any other token kind cannot start a line; this throws and ends
                // parsing.
                if (l[0].Kind != TokenKind.Identifier)
                {
                    throw mPreCo.CreateException($"First token must be a number or a command.");
                }

                // Flushing before the switch means every command, lz included, affects only later
                // shapes; AddLines reads IsLineClosed now, before this command runs.
                if (currentPoly != null)
                {
                    AddLines(currentPoly);
                    currentPoly = null;
                }

                // Commands fall in three sets: state setters that only change the context, shape
                // builders that read that state and pass the result to AddShape or AddLines, and
                // group/end, which push and pop the group stack.
                switch (l[0].Value)
                {
                    // plot
                    case "ps":
                        // Paper scale, layer and origin cannot change inside a group, so all
                        // shapes in one group share a layer and a coordinate conversion.
                        if (mPreCo.IsGrouping())
                            throw mPreCo.CreateException($"Cannot use '{l[0].Value}' command while grouping.");
                        // ps 1 makes coordinates and lengths pass through unchanged; ps 0 sends
                        // them through the listener's DocToPaper (see ConvertPoint and
                        // ConvertLength).
                        mPreCo.IsPaperScale = GetBooleanFromOneParameterCommand(l);
                        break;

                    // layer, origin(defines now origin), line, fill, marker, text, font style, text basis.
                    case "layer":
                        if (mPreCo.IsGrouping())
                            throw mPreCo.CreateException($"Cannot use '{l[0].Value}' command while grouping.");
                        SetLayer(l);
                        break;

                    case "p0":
                        if (mPreCo.IsGrouping())
                            throw mPreCo.CreateException($"Cannot use '{l[0].Value}' command while grouping.");
                        SetOrigin(l);
                        break;

                    case "lc":
                        SetLineColor(l);
                        break;

                    case "lt":
                        SetLineType(l);
                        break;

                    case "lw":
                        SetLineWidth(l);
                        break;

                    case "lz":
                        // Stored for later shapes: numeric runs read it when flushed, explicit
                        // shapes when they are built.
                        mPreCo.IsLineClosed = GetBooleanFromOneParameterCommand(l);
                        break;

                    case "fc":
                        SetFillColor(l);
                        break;

                    case "mt":
                        SetMarkerName(l);
                        break;

                    case "ms":
                        SetMarkerSize(l);
                        break;

                    case "tc":
                        SetTextColor(l);
                        break;

                    case "fn":
                        SetFontName(l);
                        break;

                    case "fh":
                        // Height and space are lengths and go through ConvertLength; width scale
                        // and slant angle are stored as given.
                        mPreCo.TextStyle.FontHeight =
                            GetTextStyleFloatValue(l, true, (ts) => ts.FontHeight);
                        break;

                    case "fw":
                        mPreCo.TextStyle.FontWidthScale =
                            GetTextStyleFloatValue(l, false, (ts) => ts.FontWidthScale);
                        break;

                    case "fs":
                        mPreCo.TextStyle.FontSpace =
                            GetTextStyleFloatValue(l, true, (ts) => ts.FontSpace);
                        break;

                    case "fa":
                        mPreCo.TextStyle.FontSlantAngle =
                            GetTextStyleFloatValue(l, false, (ts) => ts.FontSlantAngle);
                        break;

                    case "ff":
                        SetFontStyle(l);
                        break;

                    case "fnt":
                        SetFont(l);
                        break;

                    case "tb":
                        SetTextBasis(l);
                        break;

                    // Shapes
                    case "circle":
                        AddShape(CreateCircle(l));
                        break;

                    case "arc":
                        AddShape(CreateArc(l, false));
                        break;

                    case "fan":
                        AddShape(CreateArc(l, true));
                        break;

                    case "line":
                        // line is split into separate segment shapes by AddLines, while polyline
                        // below keeps all its points in one shape.
                        AddLines(CreatePolyline(l));
                        break;

                    case "polyline":
                        AddShape(CreatePolyline(l));
                        break;

                    case "spline":
                        AddShape(CreateSpline(l));
                        break;

                    case "bezier":
                        AddShape(CreateBezier(l));
                        break;

                    case "text":
                        AddShape(CreateText(l));
                        break;

                    case "marker":
                        AddShape(CreateMarker(l));
                        break;

                    // group
                    case "group":
                        BeginGroup();
                        break;

                    case "end":
                        EndGroup(l);
                        break;

                    default:
                        throw mPreCo.CreateException("Unknown command.");

                }
            }
        }

        /// <summary>
        /// Opens a new empty group on the context's stack; shapes built until the matching end
        /// group are collected into it by AddShape instead of reaching the listener.
        /// </summary>
        private void BeginGroup()
        {
            GroupShape g = new GroupShape();
            mPreCo.GroupStack.Push(g);
        }
        private void EndGroup(IReadOnlyList<Token> tokens)
        {
            // Exactly two tokens, end and the identifier group; a quoted "group" fails because
            // GetIdentifiier returns null for string tokens.
            CheckTokenSize(tokens, 2, 2);
            string? token = GetIdentifiier(tokens[1]);
            if (token != "group") throw mPreCo.CreateException("Invalid parameter.");

            if (mPreCo.GroupStack.Count == 0)
            {
                throw mPreCo.CreateException($"'end' was called outside a group");
            }
            // The popped group goes through AddShape, so a nested group lands in its enclosing
            // group and only an outermost group reaches the listener; a group with no shapes is
            // dropped.
            GroupShape g = mPreCo.GroupStack.Pop();
            // 内容がなければ、追加する必要がない。
            if (g.Shapes.Count > 0)
            {
                AddShape(g);
            }
            return;
        }

        /// <summary>
        /// Every finished shape reaches the listener through here, including segments from AddLines
        /// and closed groups from EndGroup.
        /// </summary>
        private void AddShape(CadShape s)
        {
            GroupShape? g = mPreCo.GetCurrentGroup();
            if (g != null)
            {
                g.Add(s);
                return;
            }
            string? layerName = mPreCo.LayerName;
            // Outside a group a layer name is required; if the context holds none, this throws.
            if (layerName == null) throw mPreCo.CreateException("Layer name is null.");
            mListener.OnAddShape(s, layerName, mPreCo);
        }

        /// <summary>
        /// Splits a polyline into its segments using the listener's draw context and adds each one
        /// as its own shape. The closing flag is copied from the context just before splitting.
        /// </summary>
        private void AddLines(PolylineShape poly)
        {
            List<CadShape> l = new List<CadShape>();
            poly.IsClosed = mPreCo.IsLineClosed;
            poly.GetShapeSegment(mListener.DrawContext, l, ShapeSegment.SHAPESEGMENT_NONE);
            AddShapes(l);
        }

        private void AddShapes(IReadOnlyList<CadShape> ss)
        {
            foreach (CadShape s in ss)
            {
                AddShape(s);
            }
        }


        /// <summary>
        /// circle x,y,r[,flatness[,angle]]: the token count includes the command, hence 4 to 6. The
        /// centre goes through ConvertPoint and the radius through ConvertLength; flatness and
        /// angle are stored unconverted.
        /// </summary>
        private CircleShape CreateCircle(IReadOnlyList<Token> tokens)
        {
            // token : "circle" x,y,r,[flatness],[angle]

            CheckTokenSize(tokens, 4, 6);

            // GetValues throws if any token after the command is not a number, so a stray
            // identifier fails the command instead of being skipped.
            List<double> l = GetValues(tokens, 1);
            if (l.Count < 3) throw mPreCo.CreateException("Few parameters.");
            if (l.Count > 5) mPreCo.SetWarning("Too many parameters.");

            CircleShape c = new CircleShape();
            c.P0.Set(ConvertPoint(l, 0));
            c.Radius = ConvertLength(l[2]);
            if (l.Count >= 4)
                c.Flatness = l[3];
            if (l.Count >= 5)
                c.Angle = l[4];
            SetAttribute(c);
            return c;
        }

        /// <summary>
        /// arc and fan share parsing: centre, radius, start and sweep angle, then optional flatness
        /// and angle. Only centre and radius are converted; the angles are stored as given.
        /// </summary>
        private CadShape CreateArc(IReadOnlyList<Token> tokens, bool isFan)
        {
            // token : "arc" x,y,r,start,sweep,[flatness],[angle]

            CheckTokenSize(tokens, 6, 8);

            List<double> l = GetValues(tokens, 1);
            if (l.Count < 5) throw mPreCo.CreateException("Few parameters.");
            if (l.Count > 7) mPreCo.SetWarning("Too many parameters.");
            ArcShape a = new ArcShape();
            a.P0.Set(ConvertPoint(l, 0));
            a.Radius = ConvertLength(l[2]);
            a.StartAngle = l[3];
            a.SweepAngle = l[4];
            if (l.Count >= 6)
                a.Flatness = l[5];
            if (l.Count >= 7)
                a.Angle = l[6];

            SetAttribute(a);

            // A fan becomes a Bezier: the arc curve, then a curve whose control points are the arc
            // end and the centre and which ends at the centre, then one from the centre back to
            // the start. A cubic whose control points lie on its own end points traces a straight
            // line, so this adds the two radii.
            if (isFan) // fan
            {
                BezierShape b = ShapeConverters.CurveToBezierShape(a) ?? throw mPreCo.CreateException("Could not convert arc to beier.");
                b.AddCurve(b.Points[^1], a.P0, a.P0); // close the arc.
                b.AddCurve(a.P0, b.Points[0], b.Points[0]); // return to the start.

                return b;
            }
            // A closed arc likewise becomes a Bezier, with one straight chord from the arc end
            // back to its start. The fan test runs first, so a fan ignores the closing flag.
            if (mPreCo.IsLineClosed) // アーク形状でしかできない、closeを実現するため。
            {
                BezierShape b = ShapeConverters.CurveToBezierShape(a) ?? throw mPreCo.CreateException("Could not convert arc to beier.");
                b.AddCurve(b.Points[^1], b.Points[0], b.Points[0]);
                return b;
            }

            return a;
        }

        private PolylineShape CreatePolyline(IReadOnlyList<Token> tokens)
        {
            // token : "polyline" x0,y0,x1,y1,...

            List<double> lValues = GetValues(tokens, 1);
            // Bit test for an odd count: 5 values throw, 4 values make two points. There is no
            // CheckTokenSize here, so a bare polyline with no values yields an empty shape.
            if ((lValues.Count & 0b1) != 0) throw mPreCo.CreateException("Parameters must be even number of XY pairs.");
            PolylineShape p = new PolylineShape();
            p.IsClosed = mPreCo.IsLineClosed;
            for (int i = 0; i < lValues.Count; i += 2)
            {
                p.AddPoint(ConvertPoint(lValues, i));
            }
            SetAttribute(p);
            return p;
        }

        private SplineShape CreateSpline(IReadOnlyList<Token> tokens)
        {
            // token : "spline" x0,y0,x1,y1,...

            List<double> lValues = GetValues(tokens, 1);
            if ((lValues.Count & 0b1) != 0) throw mPreCo.CreateException("Parameters must be even number of XY pairs.");
            SplineShape s = new SplineShape();
            s.IsClosed = mPreCo.IsLineClosed;
            for (int i = 0; i < lValues.Count; i += 2)
            {
                s.AddPoint(ConvertPoint(lValues, i));
            }
            SetAttribute(s);
            return s;
        }

        /// <summary>
        /// Values are a start point, then six per cubic segment (two control points and an end
        /// point). 8 values give a start and one segment, 2 values give only a start, and 0 values
        /// throw because (0-2)%6 is -2 in C#.
        /// </summary>
        private BezierShape CreateBezier(IReadOnlyList<Token> tokens)
        {
            // token : "bezier" x0,y0, then sets of 6 values x1,y1,x2,y2,x3,y3, ...

            List<double> lValues = GetValues(tokens, 1);
            if ((lValues.Count - 2) % 6 != 0) throw mPreCo.CreateException("Parameters size is invalid.");

            BezierShape b = new BezierShape();
            b.AddPoint(ConvertPoint(lValues, 0));
            for (int i = 2; i < lValues.Count; i += 6)
            {
                b.AddCurve(ConvertPoint(lValues, i), ConvertPoint(lValues, i + 2), ConvertPoint(lValues, i + 4));
            }

            // Closing appends the first point again after all curves.
            if (mPreCo.IsLineClosed)
            {
                b.AddPoint(b.Points[0]);
            }
            SetAttribute(b);
            return b;
        }

        /// <summary>
        /// text "string" x,y[,angle]: token 1 must be a string token and the numbers start at token
        /// 2, hence 4 to 5 tokens.
        /// </summary>
        private TextShape CreateText(IReadOnlyList<Token> tokens)
        {
            // token : "text" "string" x,y,[angle]

            CheckTokenSize(tokens, 4, 5);

            string? str = GetString(tokens[1]);
            if (str == null) throw mPreCo.CreateException("Could not find string.");

            List<double> l = GetValues(tokens, 2);
            if (l.Count < 2) throw mPreCo.CreateException("Few parameters.");
            if (l.Count > 3) mPreCo.SetWarning("Too many parameters.");

            TextShape t = new TextShape();
            t.Text = str;
            t.P0.Set(ConvertPoint(l, 0));
            if (l.Count > 2) t.Angle = l[2];
            SetAttribute(t);
            // The context's text style and basis are copied into the shape, and InitSize runs
            // last, after text, style and basis are all assigned, using the listener's draw
            // context.
            t.TextStyle.Set(mPreCo.TextStyle);
            t.Basis = mPreCo.TextBasis;
            t.InitSize(mListener.DrawContext);

            return t;
        }

        /// <summary>
        /// marker x,y[,angle]: the context's marker style is copied into the shape; the marker size
        /// is not sent through ConvertLength here or in SetMarkerSize.
        /// </summary>
        private MarkerShape CreateMarker(IReadOnlyList<Token> tokens)
        {
            // token : "marker" x,y,[angle]

            CheckTokenSize(tokens, 3, 4);

            List<double> l = GetValues(tokens, 1);
            if (l.Count < 2) throw mPreCo.CreateException("Few parameters.");
            if (l.Count > 3) mPreCo.SetWarning("Too many parameters.");
            MarkerShape m = new MarkerShape();
            m.P0.Set(ConvertPoint(l, 0));
            if (l.Count > 2) m.Angle = l[2];
            m.MarkerStyle.Set(mPreCo.MarkerStyle);
            SetAttribute(m);

            return m;
        }

        /// <summary>
        /// Adds the XY pairs of one numeric line to the pending polyline. An odd count only warns,
        /// and the loop stops before the unpaired value: 5 values give points (v0,v1) and (v2,v3),
        /// and v4 is dropped.
        /// </summary>
        private void ParsePolylineValues(PolylineShape poly, IReadOnlyList<Token> tokens, int start)
        {
            List<double> l = GetValues(tokens, start);
            if ((l.Count & 1) != 0) mPreCo.SetWarning($"Parameters must be even number of XY pairs.");

            for (int i = 0; i < l.Count - 1; i += 2)
            {
                poly.AddPoint(ConvertPoint(l, i));
            }
        }

        /// <summary>
        /// Attaches the context's current line style and fill style to a shape under keys 100 and
        /// 2000; every shape builder calls this, so each shape takes the state in force when it is
        /// built.
        /// </summary>
        private void SetAttribute(CadShape s)
        {
            s.SetAttribute(100, mPreCo.LineStyle);
            s.SetAttribute(2000, mPreCo.FillStyle);
        }


        /// <summary>
        /// p0 alone resets the origin to 0,0, and p0 x,y sets it. The origin is stored in raw input
        /// units and subtracted from every later point before any paper conversion; a single value
        /// throws because fewer than two remain.
        /// </summary>
        private void SetOrigin(IReadOnlyList<Token> tokens)
        {
            CheckTokenSize(tokens, 1, 3);

            // size = 1
            if (tokens.Count == 1)
            {
                mPreCo.Origin.Set(0, 0);
                return;
            }

            List<double> l = GetValues(tokens, 1);
            if (l.Count < 2) throw mPreCo.CreateException("Few parameters.");
            mPreCo.Origin.Set(new CadPoint(l[0], l[1]));
        }

        /// <summary>
        /// layer alone asks the listener for its current layer name; layer "name" needs a string
        /// token, and an identifier throws. Either way the listener is told through OnChangeLayer.
        /// </summary>
        private void SetLayer(IReadOnlyList<Token> tokens)
        {
            CheckTokenSize(tokens, 1, 2);

            string? value;
            if (tokens.Count == 1)
            {
                value = mListener.GetCurrentLayerName(mPreCo);
            }
            else
            {
                value = GetString(tokens[1]) ?? throw mPreCo.CreateException("Layer name must be a string.");
            }
            mPreCo.LayerName = value;
            mListener.OnChangeLayer(value, mPreCo);
        }

        /// <summary>
        /// Pattern shared by the style setters below: with no argument the related fields are
        /// copied back from the listener's current style, otherwise they come from the argument.
        /// Only the named fields change, so lc never touches width or type.
        /// </summary>
        private void SetLineColor(IReadOnlyList<Token> tokens)
        {
            CheckTokenSize(tokens, 1, 2);

            // size = 1
            if (tokens.Count == 1)
            {
                LineStyle ls = mListener.GetCurrentLineStyle(mPreCo);
                mPreCo.LineStyle.IsColorByLayer = ls.IsColorByLayer;
                mPreCo.LineStyle.Color = ls.Color;
                return;
            }

            var t = GetColor(tokens[1]);
            mPreCo.LineStyle.Color = t.value;
            mPreCo.LineStyle.IsColorByLayer = t.isByLayer;
        }

        /// <summary>
        /// Accepts bylayer, construction or a quoted line type name. All three fields are set
        /// together, so an earlier bylayer or construction flag is cleared by a named type.
        /// </summary>
        private void SetLineType(IReadOnlyList<Token> tokens)
        {
            CheckTokenSize(tokens, 1, 2);

            // size = 1
            if (tokens.Count == 1)
            {
                LineStyle ls = mListener.GetCurrentLineStyle(mPreCo);
                mPreCo.LineStyle.IsTypeByLayer = ls.IsTypeByLayer;
                mPreCo.LineStyle.IsConstruction = ls.IsConstruction;
                mPreCo.LineStyle.LineType = ls.LineType;
                return;
            }

            var t = GetLineType(tokens[1]);
            mPreCo.LineStyle.LineType = t.lt;
            mPreCo.LineStyle.IsTypeByLayer = t.isByLayer;
            mPreCo.LineStyle.IsConstruction = t.isConstruction;
        }

        /// <summary>
        /// A number width is stored as a float without ConvertLength; bylayer stores width 0
        /// together with the by-layer flag.
        /// </summary>
        private void SetLineWidth(IReadOnlyList<Token> tokens)
        {
            CheckTokenSize(tokens, 1, 2);

            // size = 1
            if (tokens.Count == 1)
            {
                LineStyle ls = mListener.GetCurrentLineStyle(mPreCo);
                mPreCo.LineStyle.IsWidthByLayer = ls.IsWidthByLayer;
                mPreCo.LineStyle.Width = ls.Width;
                return;
            }

            var t = GetLineWidth(tokens[1]);
            mPreCo.LineStyle.Width = t.value;
            mPreCo.LineStyle.IsWidthByLayer = t.isByLayer;
        }

        /// <summary>
        /// Unlike line color, the fill is replaced as a whole through Set, with either a by-layer
        /// fill or a solid fill of the parsed color; transparent is just another color value here.
        /// </summary>
        private void SetFillColor(IReadOnlyList<Token> tokens)
        {
            CheckTokenSize(tokens, 1, 2);

            // size = 1
            if (tokens.Count == 1)
            {
                FillStyle fs = mListener.GetCurrentFillStyle(mPreCo);
                // The listener's fill style is copied into the context's own object, which is
                // never replaced.
                mPreCo.FillStyle.Set(fs);
                return;
            }

            var t = GetColor(tokens[1]);
            if (t.isByLayer)
            {
                mPreCo.FillStyle.Set(FillStyle.CreateByLayerFillStyle());
            }
            else
            {
                mPreCo.FillStyle.Set(FillStyle.CreateSolidFillStyle(t.value));
            }
        }

        private void SetTextColor(IReadOnlyList<Token> tokens)
        {
            CheckTokenSize(tokens, 1, 2);

            // size = 1
            if (tokens.Count == 1)
            {
                TextStyle ts = mListener.GetCurrentTextStyle(mPreCo);
                mPreCo.TextStyle.IsColorByLayer = ts.IsColorByLayer;
                mPreCo.TextStyle.Color = ts.Color;
                return;
            }

            var t = GetColor(tokens[1]);
            mPreCo.TextStyle.Color = t.value;
            mPreCo.TextStyle.IsColorByLayer = t.isByLayer;
        }

        /// <summary>
        /// The name must be a quoted string found in MarkerStyle.MarkerTypeNames; an unknown name
        /// throws instead of warning.
        /// </summary>
        private void SetMarkerName(IReadOnlyList<Token> tokens)
        {
            CheckTokenSize(tokens, 1, 2);

            // size = 1
            if (tokens.Count == 1)
            {
                MarkerStyle ms = mListener.GetCurrentMarkerStyle(mPreCo);
                mPreCo.MarkerStyle.TypeName = ms.TypeName;
                return;
            }

            string? value = GetString(tokens[1]);
            if (value == null) throw mPreCo.CreateException("Marker name must be a string.");

            if (CollectionHelper.IndexOf<string>(MarkerStyle.MarkerTypeNames, value) < 0) throw mPreCo.CreateException("Invalid marker name.");
            mPreCo.MarkerStyle.TypeName = value;
        }

        private void SetMarkerSize(IReadOnlyList<Token> tokens)
        {
            CheckTokenSize(tokens, 1, 2);

            // size = 1
            if (tokens.Count == 1)
            {
                MarkerStyle ms = mListener.GetCurrentMarkerStyle(mPreCo);
                mPreCo.MarkerStyle.Size = ms.Size;
                return;
            }

            double value = GetValue(tokens[1]);
            mPreCo.MarkerStyle.Size = (float)value;
        }

        private void SetFontName(IReadOnlyList<Token> tokens)
        {
            CheckTokenSize(tokens, 1, 2);

            // size = 1
            if (tokens.Count == 1)
            {
                TextStyle ts = mListener.GetCurrentTextStyle(mPreCo);
                mPreCo.TextStyle.FontName = ts.FontName;
                return;
            }

            string? j = GetString(tokens[1]);
            if (j == null) throw mPreCo.CreateException("Invalid parameter.");
            mPreCo.TextStyle.FontName = j;
        }

        /// <summary>
        /// ff alone restores only the font-style bits from the listener's text style; ff n sets
        /// those bits from n.
        /// </summary>
        private void SetFontStyle(IReadOnlyList<Token> tokens)
        {
            CheckTokenSize(tokens, 1, 2);

            if (tokens.Count == 1)
            {
                SetFontStyle();
                return;
            }

            SetFontStyle(tokens[1]);
        }

        /// <summary>
        /// tb takes exactly one number; GetInt truncates it before General.IntToEnum turns it into
        /// a ShapeBasis, with BottomLeft passed as its second argument.
        /// </summary>
        private void SetTextBasis(IReadOnlyList<Token> tokens)
        {
            CheckTokenSize(tokens, 2, 2);
            int t = GetInt(tokens[1]);
            mPreCo.TextBasis = General.IntToEnum(t, ShapeBasis.BottomLeft);
        }

        /// <summary>
        /// Shared by fh, fw, fs and fa: with no argument, func picks the matching field from the
        /// listener's text style; otherwise isLength decides whether the number goes through
        /// ConvertLength.
        /// </summary>
        private float GetTextStyleFloatValue(IReadOnlyList<Token> tokens, bool isLength, Func<TextStyle, float> func)
        {
            CheckTokenSize(tokens, 1, 2);

            if (tokens.Count == 1)
            {
                TextStyle ts = mListener.GetCurrentTextStyle(mPreCo);
                return func(ts);
            }

            if (isLength == false)
            {
                return (float)GetValue(tokens[1]);
            }

            return (float)ConvertLength(GetValue(tokens[1]));
        }

        /// <summary>
        /// fnt h,w,s,a,f sets up to five font fields in that order, and missing trailing values
        /// leave fields unchanged; fnt alone restores all five from the listener. Height and space
        /// are converted as lengths, and the style is read from tokens[5], which GetValues has
        /// already checked is a number.
        /// </summary>
        private void SetFont(IReadOnlyList<Token> tokens)
        {
            CheckTokenSize(tokens, 1, 6);

            if (tokens.Count == 1)
            {
                TextStyle ts = mListener.GetCurrentTextStyle(mPreCo);
                mPreCo.TextStyle.FontHeight = ts.FontHeight;
                mPreCo.TextStyle.FontWidthScale = ts.FontWidthScale;
                mPreCo.TextStyle.FontSpace = ts.FontSpace;
                mPreCo.TextStyle.FontSlantAngle = ts.FontSlantAngle;
                SetFontStyle();
                return;
            }

            List<double> l = GetValues(tokens, 1);
            if (l.Count > 0) mPreCo.TextStyle.FontHeight = (float)ConvertLength(l[0]);
            if (l.Count > 1) mPreCo.TextStyle.FontWidthScale = (float)l[1];
            if (l.Count > 2) mPreCo.TextStyle.FontSpace = (float)ConvertLength(l[2]);
            if (l.Count > 3) mPreCo.TextStyle.FontSlantAngle = (float)l[3];
            if (l.Count > 4) SetFontStyle(tokens[5]);
        }

        /// <summary>
        /// Counts include the command token. Too few throws, too many only warns, and callers then
        /// read just the positions they need. Parse never passes a count of 0, since it treats an
        /// empty list as a blank line.
        /// </summary>
        private void CheckTokenSize(IReadOnlyList<Token> tokens, int min, int max)
        {
            if (tokens.Count == 0) throw mPreCo.CreateException("Unknown error.");
            if (tokens.Count < min) throw mPreCo.CreateException("Few parameters.");
            if (tokens.Count > max) mPreCo.SetWarning("Too many parameters.");
        }

        /// <summary>
        /// Font style lives in bits 18 to 25 of Flag (mask 0x03FC0000). The value must be 0 to 255,
        /// is shifted left by 18 and replaces only those bits: 3 becomes 0xC0000, and every other
        /// bit of Flag is kept.
        /// </summary>
        private void SetFontStyle(Token token)
        {
            int flag = GetInt(token);
            if (flag < 0 || flag > 255) throw mPreCo.CreateException("Invalid parameter.");
            mPreCo.TextStyle.Flag = (mPreCo.TextStyle.Flag & ~0x03FC0000) | (flag << 18);
        }

        /// <summary>
        /// Copies just those eight bits from the listener's current text style, leaving the rest of
        /// the context's Flag as it is.
        /// </summary>
        private void SetFontStyle()
        {
            int flag = mListener.GetCurrentTextStyle(mPreCo).Flag & 0x03FC0000;
            mPreCo.TextStyle.Flag = (mPreCo.TextStyle.Flag & ~0x03FC0000) | flag;
        }

        /// <summary>
        /// Tries identifier first, then string; a number token matches neither and ends in the
        /// general line type error.
        /// </summary>
        private (LineType lt, bool isByLayer, bool isConstruction) GetLineType(Token token)
        {
            // first, check identifier

            string? s = GetIdentifiier(token);
            if (s != null)
            {
                if (s == "bylayer")
                    return (LineTypeManager.LineTypeSolid, true, false);
                if (s == "construction")
                    return (LineTypeManager.LineTypeSolid, false, true);
                throw mPreCo.CreateException($"Unknown line type identifier. ({s})");
            }

            // second, check string

            s = GetString(token);
            if (s != null)
            {
                LineType? l2 = LineTypeManager.GetLineType(s);
                if (l2 == null) throw mPreCo.CreateException($"Unknown line type name. (\"{s}\")");
                return (l2, false, false);
            }

            throw mPreCo.CreateException($"Line type error.");
        }

        private (float value, bool isByLayer) GetLineWidth(Token token)
        {
            // first, check identifier

            string? s = GetIdentifiier(token);
            if (s != null)
            {
                if (s == "bylayer")
                    return (0, true);
                throw mPreCo.CreateException($"Unknown line width identifier. ({s})");
            }

            // second, check number

            double v = GetValue(token);

            return ((float)v, false);
        }

        /// <summary>
        /// The origin is subtracted before conversion: with origin (10,5), input 12,7 becomes
        /// (2,2), which then goes through DocToPaper unless paper scale is on. Reads values[start]
        /// and values[start+1], so callers must pass a full pair.
        /// </summary>
        private CadPoint ConvertPoint(IReadOnlyList<double> values, int start)
        {
            CadPoint p = new CadPoint(values[start], values[start + 1]) - mPreCo.Origin;
            return mPreCo.IsPaperScale ? p : mListener.DocToPaper(p);
        }

        /// <summary>
        /// Lengths are not shifted by the origin; they are only scaled by DocToPaper when paper
        /// scale is off.
        /// </summary>
        private double ConvertLength(double value)
        {
            return mPreCo.IsPaperScale ? value : mListener.DocToPaper(value);
        }

        /// <summary>
        /// Returns null instead of throwing, so callers can try another token kind next.
        /// </summary>
        private string? GetIdentifiier(Token t)
        {
            if (t.Kind == TokenKind.Identifier)
            {
                return t.Value;
            }
            return null;
        }

        private string? GetString(Token t)
        {
            if (t.Kind == TokenKind.String)
            {
                return t.Value;
            }
            return null;
        }

        /// <summary>
        /// Any token that is not a number throws here; since GetValues uses this, one bad token
        /// fails the whole command.
        /// </summary>
        private double GetValue(Token t)
        {
            if (t.Kind != TokenKind.Number) throw mPreCo.CreateException("Value must be number.");
            return t.Number;
        }

        /// <summary>
        /// The cast truncates toward zero: 1.9 gives 1 and -0.5 gives 0, so ps 1.9 is accepted as
        /// 1.
        /// </summary>
        private int GetInt(Token t)
        {
            return (int)GetValue(t);
        }

        /// <summary>
        /// Exactly the command plus one number; after truncation only 0 and 1 pass.
        /// </summary>
        private bool GetBooleanFromOneParameterCommand(IReadOnlyList<Token> tokens)
        {
            // (command) (1 or 0)
            CheckTokenSize(tokens, 2, 2);
            int flag = GetInt(tokens[1]);
            if (flag == 0) return false;
            if (flag == 1) return true;
            throw mPreCo.CreateException("Value must be 0 or 1.");
        }

        private List<double> GetValues(IReadOnlyList<Token> tokens, int start)
        {
            List<double> values = new List<double>();
            for (int i = start; i < tokens.Count; ++i)
            {
                values.Add(GetValue(tokens[i]));
            }
            return values;
        }

        /// <summary>
        /// Named colors map to 32-bit ARGB values with alpha in the top byte; unchecked is needed
        /// because values such as 0xFF000000 exceed int.MaxValue. bylayer returns the black value
        /// together with the by-layer flag, and any other identifier throws. A number token is used
        /// as the color integer after truncation, and a string token throws in GetValue.
        /// </summary>
        private (int value, bool isByLayer) GetColor(Token token)
        {
            // first, check identifier

            string? s = GetIdentifiier(token);
            if (s != null)
            {
                return (s) switch
                {
                    "bylayer" => (unchecked((int)0xFF000000), true),
                    "transparent" => (0x00FFFFFF, false),
                    "black" => (unchecked((int)0xFF000000), false),
                    "blue" => (unchecked((int)0xFF0000FF), false),
                    "red" => (unchecked((int)0xFFFF0000), false),
                    "magenta" => (unchecked((int)0xFFFF00FF), false),
                    "green" => (unchecked((int)0xFF00FF00), false),
                    "cyan" => (unchecked((int)0xFF00FFFF), false),
                    "yellow" => (unchecked((int)0xFFFFFF00), false),
                    "white" => (unchecked((int)0xFFFFFFFF), false),
                    "darkgray" => (unchecked((int)0xFFA9A9A9), false),
                    "lightgray" => (unchecked((int)0xFFD3D3D3), false),
                    "gray" => (unchecked((int)0xFF808080), false),
                    _ => throw mPreCo.CreateException($"Invalid color value. ({s})"),
                };
            }

            // second, check number

            return (GetInt(token), false);
        }

        /// <summary>
        /// 結果を受け取るリスナインターフェース
        /// </summary>
        public interface IDocumentListener
        {
            /// <summary>
            /// 実行時に使う <see cref="DrawContext"/>。
            /// </summary>
            DrawContext DrawContext { get; }
            /// <summary>
            /// Convert from document to paper coordinates.<br/>
            /// Included in conversion <see cref="DrawContext.DocToPlotMatrix"/>.
            /// </summary>
            /// <param name="p">Parameter in document coordinate.</param>
            /// <returns>Converted paper coordinates.</returns>
            CadPoint DocToPaper(CadPoint p);
            /// <summary>
            /// Convert from document to paper parameters.<br/>
            /// Included in conversion <see cref="DrawContext.DocToPlotMatrix"/>.
            /// </summary>
            /// <param name="p">Parameter in document coordinate.</param>
            /// <returns>Converted paper parameter.</returns>
            double DocToPaper(double p);
            /// <summary>
            /// Interface method to check the target Preco.
            /// </summary>
            /// <param name="pc">Preco context.</param>
            /// <returns>
            /// Returns true if the parsing process is to be executed.<br/>
            /// 解析処理を実行する場合は、true を返す。<br/>
            /// </returns>
            bool OnPrepareParse(PrecoContext pc);
            /// <summary>
            /// Return current layer name.<br/>
            /// Used in #preco commands that do not take arguments.<br/>
            /// 現在のレイヤ名を返すインターフェースメソッド<br/>
            /// 引数をとらない #preco コマンドで使用される。<br/>
            /// </summary>
            /// <param name="pc">Preco context.</param>
            /// <returns></returns>
            string? GetCurrentLayerName(PrecoContext pc);
            /// <summary>
            /// Return the current <see cref="LineStyle"/>.<br/>
            /// Used in #preco commands that do not take arguments.<br/>
            /// 現在の <see cref="LineStyle"/> を返すインターフェースメソッド<br/>
            /// 引数をとらない #preco コマンドで使用される。<br/>
            /// </summary>
            /// <param name="pc">Preco context.</param>
            /// <returns></returns>
            LineStyle GetCurrentLineStyle(PrecoContext pc);
            /// <summary>
            /// Return the current <see cref="FillStyle"/>.<br/>
            /// Used in #preco commands that do not take arguments.<br/>
            /// 現在の <see cref="FillStyle"/> を返すインターフェースメソッド<br/>
            /// 引数をとらない #preco コマンドで使用される。<br/>
            /// </summary>
            /// <param name="pc">Preco context.</param>
            /// <returns></returns>
            FillStyle GetCurrentFillStyle(PrecoContext pc);
            /// <summary>
            /// Return the current <see cref="TextStyle"/>.<br/>
            /// Used in #preco commands that do not take arguments.<br/>
            /// 現在の <see cref="TextStyle"/> を返すインターフェースメソッド<br/>
            /// 引数をとらない #preco コマンドで使用される。<br/>
            /// </summary>
            /// <param name="pc">Preco context.</param>
            /// <returns></returns>
            TextStyle GetCurrentTextStyle(PrecoContext pc);
            /// <summary>
            /// Return the current <see cref="MarkerStyle"/>.<br/>
            /// Used in #preco commands that do not take arguments.<br/>
            /// 現在の <see cref="MarkerStyle"/> を返すインターフェースメソッド<br/>
            /// 引数をとらない #preco コマンドで使用される。<br/>
            /// </summary>
            /// <param name="pc">Preco context.</param>
            /// <returns></returns>
            MarkerStyle GetCurrentMarkerStyle(PrecoContext pc);
            /// <summary>
            /// Add the generated <see cref="CadShape"/>.<br/>
            ///生成された <see cref="CadShape"/> を追加するインターフェースメソッド
            /// </summary>
            /// <param name="shape">Generated <see cref="CadShape"/>.</param>
            /// <param name="layerName">Layer name.</param>
            /// <param name="pc">Preco context.</param>
            void OnAddShape(CadShape shape, string layerName, PrecoContext pc);
            /// <summary>
            /// Called when the layer change command is parsed.<br/>
            /// #preco の layer コマンドが解析された時に呼ばれるインターフェースメソッド
            /// </summary>
            /// <param name="layerName"></param>
            /// <param name="pc"></param>
            void OnChangeLayer(string layerName, PrecoContext pc);
        }
    }

    /// <summary>
    /// The token.
    /// </summary>
    class Token
    {
        /// <summary>
        /// Kind decides which field matters: Number is set only for number tokens and stays 0
        /// otherwise, while Value keeps the token text in every case.
        /// </summary>
        public TokenKind Kind;
        public string Value;
        public double Number;


        /// <summary>
        /// Number token: keeps both the source text and its parsed value.
        /// </summary>
        public Token(string s, double d)
           : this(TokenKind.Number, s, d)
        { }
        /// <summary>
        /// A lone string makes an identifier; strings and any other kind go through the general
        /// constructor.
        /// </summary>
        public Token(string s)
           : this(TokenKind.Identifier, s, 0)
        { }
        public Token(TokenKind kind, string value, double d = 0)
        {
            Kind = kind;
            Value = value;
            Number = d;
        }

        /// <summary>
        /// Debug text made of kind and source text, without the number.
        /// </summary>
        public override string ToString()
        {
            return $"{Kind}::{Value}";
        }
    }
}
