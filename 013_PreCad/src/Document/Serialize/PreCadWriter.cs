/*
 * Writes a drawing as a tagged text document: a type line, a "fileinfo" block, a "contents" block
 * holding layers, then sheets, then shapes grouped by sheet and layer, and finally a "settings"
 * block naming the current layer and sheet. Shapes serialize through a shared SerializeContext. It
 * keeps a stack of current style sets, so a style tag is emitted and adopted only when a shape's
 * style Write call reports that it wrote something. On load, SerializeContext.Read replays the
 * same short style tags and save/restore/clear markers against its own stack, so it rebuilds the
 * state that each shape was written under. The style tag names written here must therefore match
 * the case labels in Read.
 */
using PreCad.Document.Serialize.ParSerialize;
using PreCad.Shape;
using PreCad.Snap;
using PreCad.Utility;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.IO;

namespace PreCad.Document.Serialize
{
    /// <summary>
    /// Uses the PageManager's layers, sheets, current selections and media manager as the only
    /// source of the data it writes.
    /// </summary>
    internal class PreCadWriter
    {
        private readonly PageManager mPageManager;

        public PreCadWriter(PageManager pageManager)
        {
            mPageManager = pageManager;
        }

        /// <summary>
        /// The output order matters for the reader: fileinfo comes first so the version is known,
        /// and contents come before settings so that the settings names can be resolved against
        /// sheets and layers that have already been loaded.
        /// </summary>
        public void Write(TextWriter tw, string drawingName)
        {
            // The media manager is prepared before the ParSerializeWriter that receives it is
            // built.
            mPageManager.MediaManager.PreparePageSerialize(drawingName);
            var w = new ParSerializeWriter(tw, true, mPageManager.MediaManager); //EX1 システムオブジェクト作成
            w.WriteString("filetype", "precad_document");
            w.Ln();
            w.WriteBody("fileinfo", x =>
            {
                // The reader splits this string on dots, giving major version 2, which sends the
                // file to its version-2 path, and minor version 12.
                x.WriteString("version", "2.12.0");
                x.WriteString("appinfo", "precad for windows version " + SystemUtility.GetAppVersion());
            }, false, true);
            WriteContents(w, "contents");
            w.WriteBody("settings", it =>
            {
                // Names are written, which matches the version-2 reader's lookup by name; an empty
                // string is written when nothing is selected.
                w.WriteString("currentLayer", mPageManager.CurrentLayer?.Name ?? "");
                w.WriteString("currentSheet", mPageManager.CurrentSheet?.Name ?? "");
            }, true, false);
        }

        /// <summary>
        /// Layers and sheets are listed before shapes; the shape section only refers to its sheet
        /// and layer by name string.
        /// </summary>
        public void WriteContents(ParSerializeWriter w, string tag)
        {
            w.WriteBody(tag, x =>
            {
                WriteLayers(x, "layers");
                WriteSheets(x, "sheets");
                WriteShapes(x, "shapes");
            }, true, true);
        }

        /// <summary>
        /// Writes every layer in PageManager order, one "layer" body each, with its name, flags,
        /// color and line width.
        /// </summary>
        private void WriteLayers(ParSerializeWriter w, string tag)
        {
            w.WriteBody(tag, pw =>
            {
                w.WriteList(mPageManager.Layers, (_, lay) =>
                {
                    pw.WriteBody("layer", it =>
                    {
                        it.WriteString("name", lay.Name);
                        it.WriteBoolean("visible", lay.Visible, true);
                        it.WriteBoolean("printable", lay.Printable, true);
                        it.WriteBoolean("editable", lay.Editable, true);
                        it.WriteColor("color", lay.Color);
                        it.WriteFloat("lineWidth", lay.LineWidth);
                        // The line type is left out when it is the first entry of the line type
                        // list, so that entry acts as the implied default.
                        if (lay.LineType != Shape.Style.LineTypeManager.LineTypeList[0])
                        {
                            w.WriteString("lineType", lay.LineType.Name);
                        }
                    }, false, false);
                });
            }, true, true);
        }

        /// <summary>
        /// Writes every sheet, including empty ones, so the sheet list is complete even though
        /// WriteShapes skips sheets without shapes.
        /// </summary>
        private void WriteSheets(ParSerializeWriter w, string tag)
        {
            w.WriteBody(tag, pw =>
            {
                w.WriteList(mPageManager.Sheets, (_, sheet) =>
                {
                    pw.WriteBody("sheet", it =>
                    {
                        it.WriteString("name", sheet.Name);
                        it.WriteBoolean("visible", sheet.Visible, true);
                        it.WriteBoolean("printable", sheet.Printable, true);
                        it.WriteBoolean("editable", sheet.Editable, true);
                        // The scale is stored as a double from GetScale().
                        it.WriteDouble("scale", sheet.GetScale());
                    }, false, false);
                });
            }, true, true);
        }

        /// <summary>
        /// Emits a "sheet" name, then for each non-empty layer a "layer" name followed by its
        /// shapes. For example, with sheet A holding no shapes and sheet B holding 2 shapes on
        /// layer L1, only sheet "B", layer "L1" and those two shapes are written.
        /// </summary>
        private void WriteShapes(ParSerializeWriter w, string tag)
        {
            // One context for the whole section, so the style state carries on across sheets and
            // layers, and a shape only emits the styles that changed since the previous shape.
            SerializeContext ctx = new SerializeContext();//EX1 システムオブジェクト作成
            w.WriteBody(tag, pw =>
            {
                // Despite its name, this flag is true once a sheet has been written, and it adds a
                // line break before every later sheet header.
                var first = false;
                foreach (var sheet in mPageManager.Sheets)
                {
                    var cnt = 0;
                    // This first pass only asks whether the sheet has any shape, so it stops at
                    // the first layer with a nonzero count.
                    foreach (var layer in mPageManager.Layers)
                    {
                        var shapes = sheet.GetShapes(layer);
                        if (shapes == null)
                        {
                            continue;
                        }
                        cnt += shapes.Count;
                        if (cnt > 0)
                        {
                            break;
                        }
                    }
                    // Sheets with no shapes on any layer get no "sheet" tag at all.
                    if (cnt == 0)
                    {
                        continue;
                    }
                    if (first)
                    {
                        pw.Ln();
                    }
                    pw.WriteString("sheet", sheet.Name);
                    first = true;

                    foreach (var layer in mPageManager.Layers)
                    {
                        var shapes = sheet.GetShapes(layer);
                        // A layer with a null or empty shape list on this sheet gets no "layer"
                        // tag.
                        if (shapes == null || shapes.Count == 0)
                        {
                            continue;
                        }
                        pw.Ln();
                        pw.WriteString("layer", layer.Name);
                        pw.Ln();
                        // Each shape writes itself with the shared context, which may first emit
                        // style tags that the reader will apply before creating the next shape.
                        pw.WriteList(shapes, (_, s) => s.Write(pw, ctx));
                    }
                }
            }, true, false);
        }
    }


    /// <summary>
    /// Holds the "current" style of every kind as the top of a stack, and is used both when writing
    /// shapes and when reading them, so that both sides follow the same state changes.
    /// </summary>
    internal class SerializeContext
    {
        /// <summary>
        /// The stack always starts with one default Styles entry, which the style properties read
        /// through Peek.
        /// </summary>
        public SerializeContext()
        {
            _Stack.Push(new Styles());
        }

        /// <summary>
        /// These properties return the live objects on top of the stack, so reading a style tag or
        /// calling Set on them changes the current state in place; after a save, only the pushed
        /// copy is changed.
        /// </summary>
        public Shape.Style.LineStyle LineStyle => _Stack.Peek().LineStyle;
        public Shape.Style.TextStyle TextStyle => _Stack.Peek().TextStyle;
        public Shape.Style.MarkerStyle MarkerStyle => _Stack.Peek().MarkerStyle;
        public Shape.Style.FillStyle FillStyle => _Stack.Peek().FillStyle;
        public Shape.Style.ArrowStyle StartArrowStyle => _Stack.Peek().StartArrowStyle;
        public Shape.Style.ArrowStyle EndArrowStyle => _Stack.Peek().EndArrowStyle;
        public Shape.Style.BalloonStyle BalloonStyle => _Stack.Peek().BalloonStyle;
        public Shape.Style.LeaderStyle LeaderStyle => _Stack.Peek().LeaderStyle;

        public Shape.Style.DimensionStyle DimensionStyle => _Stack.Peek().DimensionStyle;

        public Shape.Style.RadiusStyle RadiusStyle => _Stack.Peek().RadiusStyle;
        public Shape.Style.DiameterStyle DiameterStyle => _Stack.Peek().DiameterStyle;
        public Shape.Style.AngleStyle AngleStyle => _Stack.Peek().AngleStyle;
        public Shape.Style.ArcDimensionStyle ArcDimensionStyle => _Stack.Peek().ArcDimensionStyle;


        /// <summary>
        /// Handles one tag from a shape section. Returns true when the tag was a state marker, a
        /// style update, or a known shape, which is then passed to the action, and false when
        /// CadShapeManager has no shape for the tag.
        /// </summary>
        public bool Read(ParSerializeReader r, string tag, Action<CadShape> action)
        {
            switch (tag)
            {
                // 状態の保存と復旧
                case "save":
                    // The body of the marker is read and ignored, and then a copy of the current
                    // styles is pushed, so later style tags change the copy and leave the saved
                    // state alone.
                    r.ReadTags2((x, _) => true);
                    var s = _Stack.Peek();
                    _Stack.Push(s.Copy());
                    return true;

                // This discards all style changes since the matching save. Each restore must pair
                // with an earlier save, because popping the constructor's base entry leaves
                // nothing for Peek, which throws InvalidOperationException on an empty Stack.
                case "restore":
                    r.ReadTags2((x, _) => true);
                    _Stack.Pop();
                    return true;

                // Resets the top entry to defaults in place instead of pushing, so a later restore
                // still returns to the state before the enclosing save.
                case "clear":
                    r.ReadTags2((x, _) => true);
                    _Stack.Peek().Set(new Styles());
                    return true;

                // 状態の更新
                case "lc":      // 線の色
                    // The lc, lw and lt tags each update only one part of the current line style,
                    // while "ls" reads a whole line style.
                    LineStyle.ReadColor(r);
                    return true;

                case "lw":      // 線の幅
                    LineStyle.ReadWidth(r);
                    return true;

                case "lt":      // 線の種類
                    LineStyle.ReadType(r);
                    return true;

                // Each style has a short tag, which is the one the Write methods emit, and a long
                // alias that is also accepted.
                case "ls":      // 線のスタイル
                case "lineStyle":
                    LineStyle.Read(r);
                    return true;

                case "ts":      // テキストスタイルの設定
                case "textStyle":
                    TextStyle.Read(r);
                    return true;

                case "ms":      // マーカースタイルの設定
                case "markerStyle":
                    MarkerStyle.Read(r);
                    return true;

                case "fs":      // 塗りつぶしスタイルの設定
                case "fillStyle":
                    FillStyle.Read(r);
                    return true;

                // 矢印スタイルの設定
                case "sa":
                case "startArrow":
                    StartArrowStyle.Read(r);
                    return true;
                case "ea":
                case "endArrow":
                    EndArrowStyle.Read(r);
                    return true;

                // 吹き出し
                case "bals":
                case "balloonStyle":
                    BalloonStyle.Read(r);
                    return true;

                // 引出線
                case "leas":
                case "leaderStyle":
                    LeaderStyle.Read(r);
                    return true;

                // 寸法線スタイルの設定
                case "dims":
                case "dimensionStyle":
                    DimensionStyle.Read(r);
                    return true;

                // R 寸法線スタイルの設定
                case "rads":
                case "radiusStyle":
                    RadiusStyle.Read(r);
                    return true;

                // φ 寸法線スタイルの設定
                case "dias":
                case "diameterStyle":
                    DiameterStyle.Read(r);
                    return true;

                // ∠ 寸法線スタイルの設定
                case "angs":
                case "angleStyle":
                    AngleStyle.Read(r);
                    return true;

                // 円弧 寸法線スタイルの設定
                case "arcs":
                case "arcDimensionStyle":
                    ArcDimensionStyle.Read(r);
                    return true;

                default:
                    // A tag that matches no style or marker is taken as a shape type name; the
                    // shape reads its own data with this context, so it can take the current
                    // styles.
                    var shape = Shape.CadShapeManager.CreateShape(tag);
                    if (shape == null)
                    {
                        return false;
                    }
                    shape.Read(r, this);
                    action.Invoke(shape);
                    return true;
            }
        }

        /// <summary>
        /// Copies the context's current style of the same concrete kind into the given dimension
        /// style, so that style tags read earlier take effect on it.
        /// </summary>
        public void Apply(Shape.Style.DimensionStyleBase ds)
        {
            switch (ds)
            {
                case Shape.Style.DimensionStyle when ds is Shape.Style.DimensionStyle d:
                    d.Set(DimensionStyle);
                    break;

                case Shape.Style.DiameterStyle when ds is Shape.Style.DiameterStyle d:
                    d.Set(DiameterStyle);
                    break;

                case Shape.Style.RadiusStyle when ds is Shape.Style.RadiusStyle d:
                    d.Set(RadiusStyle);
                    break;

                case Shape.Style.AngleStyle when ds is Shape.Style.AngleStyle d:
                    d.Set(AngleStyle);
                    break;

                case Shape.Style.ArcDimensionStyle when ds is Shape.Style.ArcDimensionStyle d:
                    d.Set(ArcDimensionStyle);
                    break;

                default:
                    // For an unrecognised subtype, only a log line is written and the given style
                    // stays unchanged.
                    DebugLog.Log(this, "Appply(): DimensionShapeBase unknown type. " + ds.GetType().Name);
                    break;
            }
        }

        /// <summary>
        /// The style's Write call gets the current context style to compare with; only when it
        /// returns true is the line ended and the current style set to match, so the next shape
        /// writes nothing for an unchanged style. The methods that follow use the same pattern with
        /// their own tags.
        /// </summary>
        public void Write(ParSerializeWriter w, Shape.Style.LineStyle ls)
        {
            if (ls.Write(w, "ls", LineStyle, true))
            {
                w.Ln();
                LineStyle.Set(ls);
            }
        }

        public void Write(ParSerializeWriter w, Shape.Style.TextStyle ts)
        {
            if (ts.Write(w, "ts", TextStyle))
            {
                w.Ln();
                TextStyle.Set(ts);
            }
        }

        public void Write(ParSerializeWriter w, Shape.Style.MarkerStyle ms)
        {
            if (ms.Write(w, "ms", MarkerStyle))
            {
                w.Ln();
                MarkerStyle.Set(ms);
            }
        }

        public void Write(ParSerializeWriter w, Shape.Style.FillStyle fs)
        {
            if (fs.Write(w, "fs", FillStyle))
            {
                w.Ln();
                FillStyle.Set(fs);
            }
        }

        public void WriteStartArrow(ParSerializeWriter w, Shape.Style.ArrowStyle a)
        {
            if (a.Write(w, "sa", StartArrowStyle))
            {
                w.Ln();
                StartArrowStyle.Set(a);
            }
        }

        public void WriteEndArrow(ParSerializeWriter w, Shape.Style.ArrowStyle a)
        {
            if (a.Write(w, "ea", EndArrowStyle))
            {
                w.Ln();
                EndArrowStyle.Set(a);
            }
        }

        public void Write(ParSerializeWriter w, Shape.Style.BalloonStyle bs)
        {
            if (bs.Write(w, "bals", BalloonStyle))
            {
                w.Ln();
                BalloonStyle.Set(bs);
            }
        }

        public void Write(ParSerializeWriter w, Shape.Style.LeaderStyle ls)
        {
            if (ls.Write(w, "leas", LeaderStyle))
            {
                w.Ln();
                LeaderStyle.Set(ls);
            }
        }

        /// <summary>
        /// Dispatches on the runtime type to the matching overload below, so the tag written (dims,
        /// dias, rads, angs or arcs) fits the style kind; an unknown subtype is only logged and
        /// writes nothing.
        /// </summary>
        public void Write(ParSerializeWriter w, Shape.Style.DimensionStyleBase ds)
        {
            switch (ds)
            {
                case Shape.Style.DimensionStyle when ds is Shape.Style.DimensionStyle d:
                    Write(w, d);
                    break;

                case Shape.Style.DiameterStyle when ds is Shape.Style.DiameterStyle d:
                    Write(w, d);
                    break;

                case Shape.Style.RadiusStyle when ds is Shape.Style.RadiusStyle d:
                    Write(w, d);
                    break;

                case Shape.Style.AngleStyle when ds is Shape.Style.AngleStyle d:
                    Write(w, d);
                    break;

                case Shape.Style.ArcDimensionStyle when ds is Shape.Style.ArcDimensionStyle d:
                    Write(w, d);
                    break;

                default:
                    DebugLog.Log(this, "Write(): DimensionShapeBase unknown type. " + ds.GetType().Name);
                    break;
            }
        }

        /// <summary>
        /// The "dims" tag and those below match the case labels in Read, which is how the reader
        /// sends each one to the same current style slot.
        /// </summary>
        public void Write(ParSerializeWriter w, Shape.Style.DimensionStyle ds)
        {
            if (ds.Write(w, "dims", DimensionStyle))
            {
                w.Ln();
                DimensionStyle.Set(ds);
            }
        }

        public void Write(ParSerializeWriter w, Shape.Style.RadiusStyle rs)
        {
            if (rs.Write(w, "rads", RadiusStyle))
            {
                w.Ln();
                RadiusStyle.Set(rs);
            }
        }

        public void Write(ParSerializeWriter w, Shape.Style.DiameterStyle ds)
        {
            if (ds.Write(w, "dias", DiameterStyle))
            {
                w.Ln();
                DiameterStyle.Set(ds);
            }
        }

        public void Write(ParSerializeWriter w, Shape.Style.AngleStyle ds)
        {
            if (ds.Write(w, "angs", AngleStyle))
            {
                w.Ln();
                AngleStyle.Set(ds);
            }
        }

        public void Write(ParSerializeWriter w, Shape.Style.ArcDimensionStyle ds)
        {
            if (ds.Write(w, "arcs", ArcDimensionStyle))
            {
                w.Ln();
                ArcDimensionStyle.Set(ds);
            }
        }

        /// <summary>
        /// Writes the marker and pushes a copy, just as Read does for "save", so the writer's stack
        /// stays in step with what the reader will rebuild.
        /// </summary>
        public void WriteSave(ParSerializeWriter w)
        {
            w.WriteVoid("save");
            var s = _Stack.Peek();
            _Stack.Push(s.Copy());
        }

        /// <summary>
        /// Callers must pair this with an earlier WriteSave, for the same empty-stack reason as the
        /// "restore" case in Read.
        /// </summary>
        public void WriteRestore(ParSerializeWriter w)
        {
            w.WriteVoid("restore");
            _Stack.Pop();
        }

        /// <summary>
        /// Writing this resets the current styles to defaults on both sides, so the next shape will
        /// write any style that differs from the defaults.
        /// </summary>
        public void WriteClear(ParSerializeWriter w)
        {
            w.WriteVoid("clear");
            _Stack.Peek().Set(new Styles());
        }


        /// <summary>
        /// Never empty while save and restore are balanced: the constructor pushes the base entry,
        /// and only a restore pops.
        /// </summary>
        private readonly Stack<Styles> _Stack = new Stack<Styles>();


        /// <summary>
        /// One full set of the thirteen style kinds. The fields are readonly references, so state
        /// changes go through each style's Set and never replace the object.
        /// </summary>
        class Styles
        {
            public readonly Shape.Style.LineStyle LineStyle = new Shape.Style.LineStyle();
            public readonly Shape.Style.TextStyle TextStyle = new Shape.Style.TextStyle();
            public readonly Shape.Style.MarkerStyle MarkerStyle = new Shape.Style.MarkerStyle();
            public readonly Shape.Style.FillStyle FillStyle = new Shape.Style.FillStyle();
            /// <summary>
            /// The start and end arrows both default to ArrowType.None, built with the same second
            /// argument.
            /// </summary>
            public readonly Shape.Style.ArrowStyle StartArrowStyle = new Shape.Style.ArrowStyle(Shape.Style.ArrowType.None, 3);
            public readonly Shape.Style.ArrowStyle EndArrowStyle = new Shape.Style.ArrowStyle(Shape.Style.ArrowType.None, 3);
            public readonly Shape.Style.BalloonStyle BalloonStyle = new Shape.Style.BalloonStyle();
            public readonly Shape.Style.LeaderStyle LeaderStyle = new Shape.Style.LeaderStyle();
            public readonly Shape.Style.DimensionStyle DimensionStyle = new Shape.Style.DimensionStyle();

            public readonly Shape.Style.RadiusStyle RadiusStyle = new Shape.Style.RadiusStyle();
            public readonly Shape.Style.DiameterStyle DiameterStyle = new Shape.Style.DiameterStyle();
            public readonly Shape.Style.AngleStyle AngleStyle = new Shape.Style.AngleStyle();
            public readonly Shape.Style.ArcDimensionStyle ArcDimensionStyle = new Shape.Style.ArcDimensionStyle();

            public Styles()
            {
                ;
            }

            /// <summary>
            /// Copies every style from src into this instance's existing objects, one field at a
            /// time, and leaves src unchanged.
            /// </summary>
            public void Set(Styles src)
            {
                LineStyle.Set(src.LineStyle);
                TextStyle.Set(src.TextStyle);
                MarkerStyle.Set(src.MarkerStyle);
                FillStyle.Set(src.FillStyle);
                StartArrowStyle.Set(src.StartArrowStyle);
                EndArrowStyle.Set(src.EndArrowStyle);
                BalloonStyle.Set(src.BalloonStyle);
                LeaderStyle.Set(src.LeaderStyle);
                DimensionStyle.Set(src.DimensionStyle);

                RadiusStyle.Set(src.RadiusStyle);
                DiameterStyle.Set(src.DiameterStyle);
                AngleStyle.Set(src.AngleStyle);
                ArcDimensionStyle.Set(src.ArcDimensionStyle);
            }

            /// <summary>
            /// Builds a new Styles with its own style objects and fills them from this one, which
            /// gives save a separate entry to change.
            /// </summary>
            public Styles Copy()
            {
                var s = new Styles();
                s.Set(this);
                return s;
            }
        }
    }
}
