/*
 * Reads a DXF text stream as pairs of lines, a numeric group code followed by its value, and
 * rebuilds the drawing in the host on its first sheet: layers and line types come from the TABLES
 * section, reusable shape groups from BLOCKS, and drawable shapes from ENTITIES. Each section
 * parser reads tokens up to its own end marker and returns the token that stopped it, so the
 * caller can test that token without reading again. Every record's codes go into one shared
 * code-to-value map, and the GetDXF helpers read from it, so a record must be read completely
 * before any helper is called, and the map is cleared before the next record. Layers and line
 * types must be read before the entities that name them, while a block may be referenced before
 * its definition through a placeholder shared by name. Once parsing is done, Read centres the
 * shapes on the origin and can fit them to the paper.
 */
using CadMath2D;
using PreCad.Document;
using PreCad.Plugin;
using PreCad.Shape;
using PreCad.Shape.Style;

namespace ExchangeDxf
{
    internal class DxfReader
    {
        /// <summary>
        /// Bit flags returned with each created shape, marking whether its colour, line type or
        /// width is to be taken from the inserting block; GetLineStyleAndFlag starts shapes on
        /// layer 0 with all three bits, 0b111 = 7, and adds single bits for BYBLOCK values.
        /// </summary>
        public static readonly int DXF_BYBLOCK_COLOR = 0b_001;
        public static readonly int DXF_BYBLOCK_LTYPE = 0b_010;
        public static readonly int DXF_BYBLOCK_WIDTH = 0b_100;

        /// <summary>
        /// ホスト
        /// </summary>
        private readonly IImportPluginHost mHost;

        /// <summary>
        /// 点サイズ
        /// </summary>
        private double mDXFPointSize;

        /// <summary>
        /// レイヤー'0'
        /// </summary>
        private DxfLayer? mDxfLayer0;

        /// <summary>
        /// ACADバージョン
        /// </summary>
        private int mAcadVer;

        /// <summary>
        /// 値リスト　Code, 値
        /// </summary>
        private readonly Dictionary<int, string> mValueMap = new();

        /// <summary>
        /// ポイントリスト
        /// </summary>
        private readonly List<CadPoint> mPointList = new();

        /// <summary>
        /// ポイントリスト(LWポリライン用)
        /// </summary>
        private readonly List<CadPoint> mLWPointList = new();

        /// <summary>
        /// 色テーブル
        /// </summary>
        private readonly DxfColorTable mDxfColorTable = new();

        /// <summary>
        /// ヘッダー内の図面エリア矩形
        /// </summary>
        private CadRect mObjectArea = new();

        /// <summary>
        /// DXFビューポート
        /// </summary>
        private DXFVPort mVPort = new(0);

        /// <summary>
        /// 線種長さのリスト
        /// </summary>
        private readonly List<float> mLTypeLengthList = new();

        /// <summary>
        /// 線種マップ　Key名, 線種
        /// </summary>
        private readonly Dictionary<string, LineType> mLineStyle = new();

        /// <summary>
        /// レイヤーリスト
        /// </summary>
        private readonly List<DxfLayer> mDxfLayerList = new();

        /// <summary>
        /// ブロック図形マップ
        /// </summary>
        private readonly Dictionary<string, DxfBlockShapeEntity> mBlockMap = new();

        /// <summary>
        /// ACADバージョン文字列
        /// </summary>
        private string mAcadVerString = "";

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="host">ホスト</param>
        public DxfReader(IImportPluginHost host)
        {
            // Only the host is stored here; every other field starts empty or zero and is filled
            // while Read walks the sections.
            mHost = host;
        }

        /// <summary>
        /// UTF8のDXFかどうかを確認する
        /// </summary>
        /// <param name="reader">システムハンドル</param>
        /// <returns>true/false</returns>
        public bool IsUtf8(TextReader reader)
        {
            // Scans the stream only as far as the header's $ACADVER value and returns true only
            // when its number is at least 1021, for example AC1024 gives 1024 and true, while
            // AC1018 gives false; the reader is left past the tokens consumed by the scan.
            var (Code, Param) = Lex(reader);
            while (Code != -1 && (Code != 0 || Param != "EOF"))
            {
                // Only a SECTION marker followed by a code-2 name is examined; a section other
                // than HEADER is skipped to its ENDSEC, so the scan resumes at the next SECTION
                // marker.
                if (Code == 0 && Param == "SECTION")
                {
                    (Code, Param) = Lex(reader);
                    if (Code == 2)
                    {
                        if (Param == "HEADER")
                        {
                            // ヘッダーセクションが終了するまで繰り返す
                            (Code, Param) = Lex(reader);
                            while (Code != -1 && (Code != 0 || Param != "ENDSEC"))
                            {
                                // 属性：$ACADVER
                                if (Code == 9 && Param.Trim() == "$ACADVER")
                                {
                                    (Code, Param) = Lex(reader);
                                    // The version must arrive as group code 1 directly after the
                                    // variable name; any other code ends the check with false
                                    // rather than scanning further.
                                    if (Code != 1)
                                    {
                                        return false;
                                    }

                                    var str = Param.Trim();
                                    if (!str.StartsWith("AC"))
                                    {
                                        return false;
                                    }

                                    // str[2..] drops the AC prefix; a remainder that does not
                                    // parse as an integer gives false.
                                    if (!int.TryParse(str[2..], out var acadVer))
                                    {
                                        return false;
                                    }

                                    return acadVer >= 1021;
                                }

                                (Code, Param) = Lex(reader);
                            }

                            // A HEADER section without $ACADVER returns false at its ENDSEC
                            // without looking at any later section.
                            return false;
                        }
                        else
                        {
                            ParseUnknownSection(reader);
                        }
                    }
                }

                (Code, Param) = Lex(reader);
            }

            return false;
        }

        /// <summary>
        /// DXFを読み込む
        /// </summary>
        /// <param name="fs">システムハンドル</param>
        /// <param name="useAutoScale">自動スケール機能を使用するか</param>
        /// <exception cref="FileFormatException">読み込みエラー</exception>
        public void Read(TextReader fs, bool useAutoScale)
        {
            // A sheet is added before parsing because ParseEntity and MoveToCenter always place
            // and move shapes on Sheets[0].
            mHost.Sheets.Add(mHost.CreateNewSheet());

            ParseSections(fs);
            // Layers reach the host only at the end of a TABLES section, so a file with no LAYER
            // records is rejected here; every entity would have been dropped too, since each
            // builder needs a known layer.
            if (mHost.Layers.Count == 0)
            {
                throw new FileFormatException("Could not read file.");
            }

            MoveToCenter();
            // Auto scale fits the drawing extents to the paper by taking the smaller of the two
            // ratios so both directions fit: paper 420 x 297 and extents 840 x 297 give x = 0.5
            // and y = 1, so the scale is 0.5. The IsNull check follows MoveToCenter because that
            // method may have filled mObjectArea from the shapes.
            if (useAutoScale && !mObjectArea.IsNull())
            {
                var ps = mHost.PaperSize;
                var x = ps.GetSize().Width / mObjectArea.Width();
                var y = ps.GetSize().Height / mObjectArea.Height();
                mHost.Sheets[0].SetScale(Math.Min(x, y), false);
            }
        }

        /// <summary>
        /// 図形を図面の中央に移動する
        /// </summary>
        private void MoveToCenter()
        {
            var sheet = mHost.Sheets[0];
            // When the header gave no extents, the area is computed from the shapes already added;
            // the stored rectangle then also drives the auto scale in Read.
            if (mObjectArea.IsNull())
            {
                mObjectArea = mHost.GetObjectArea(mHost.DrawContext, false, false);
            }

            if (!mObjectArea.IsEmpty())
            {
                // Every shape on the first sheet is offset by the negated centre so the drawing's
                // centre lands on the origin: extents (10,20)-(30,60) have centre (20,40), and
                // every shape moves by (-20,-40). An empty area leaves the shapes where they are.
                var p = -mObjectArea.Center();
                foreach (var layer in mHost.Layers)
                {
                    foreach (var shape in mHost.GetShapes(sheet, layer))
                    {
                        shape.Offset(p);
                    }
                }
            }
        }

        /// <summary>
        /// セクションを解析する
        /// </summary>
        /// <param name="reader">リーダーハンドル</param>
        /// <returns>EOF:true</returns>
        private bool ParseSections(TextReader reader)
        {
            // Walks top-level tokens until an EOF marker or the end of input (code -1), and
            // dispatches on the section name that follows each SECTION marker. Each section parser
            // stops on its own ENDSEC, and the Lex after the switch moves past it. The method
            // returns false on every path.
            var (Code, Param) = Lex(reader);
            while (Code != -1 && (Code != 0 || Param != "EOF"))
            {
                if (Code == 0 && Param == "SECTION")
                {
                    (Code, Param) = Lex(reader);
                    if (Code == 2)
                    {
                        switch (Param)
                        {
                            case "HEADER":
                                ParseHeaderSection(reader);
                                break;
                            case "TABLES":
                                // ParseLayerTable only collects DxfLayer wrappers; the host
                                // receives the layers in file order once the whole TABLES section
                                // has been read.
                                ParseTablesSection(reader);
                                // 図面にレイヤーを追加する
                                foreach (var layer in mDxfLayerList)
                                {
                                    mHost.Layers.Add(layer.Layer);
                                }

                                break;
                            case "BLOCKS":
                                ParseBlocksSection(reader);
                                break;
                            case "ENTITIES":
                                ParseEntitiesSection(reader);
                                break;
                            default:
                                ParseUnknownSection(reader);
                                break;
                        }
                    }
                }

                (Code, Param) = Lex(reader);
            }

            return false;
        }

        /// <summary>
        /// ヘッダーセクションを解析する
        /// </summary>
        /// <param name="reader">リーダーハンドル</param>
        /// <returns>解析結果</returns>
        private (int Code, string Param) ParseHeaderSection(TextReader reader)
        {
            // A code-9 token names a header variable. ParseVariable reads its values and returns
            // the token that ended them, usually the next variable name, so the loop tests that
            // token instead of calling Lex and skipping a variable.
            var (Code, Param) = Lex(reader);
            while (Code != -1)
            {
                if (Code == 0 && Param == "ENDSEC")
                {
                    break;
                }

                if (Code == 9)
                {
                    (Code, Param) = ParseVariable(reader, Param);
                }
                else
                {
                    (Code, Param) = Lex(reader);
                }
            }

            return (Code, Param);
        }

        /// <summary>
        /// ヘッダーセクションの変数をロードする
        /// </summary>
        /// <param name="reader">リーダーハンドル</param>
        /// <returns>解析結果</returns>
        private (int Code, string Param) ParseVariable(TextReader reader, string varName)
        {
            // The map holds only this variable's codes, collected until the next code 9, ENDSEC or
            // end of input. Header points use codes 10/20 like entities do, so GetDXFPoint(0)
            // reads them, and any variable not listed in the switch is read and discarded.
            mValueMap.Clear();
            var (Code, Param) = Lex(reader);

            // 変数が終了するまで繰り返す.
            while (Code != -1 && (Code != 0 || Param != "ENDSEC") && Code != 9)
            {
                mValueMap[Code] = Param;
                (Code, Param) = Lex(reader);
            }

            // 変数値を変換する
            switch (varName)
            {
                // $EXTMIN and $EXTMAX fill opposite corners of the drawing extents that
                // MoveToCenter and the auto scale use.
                case "$EXTMIN":
                    {
                        mObjectArea.Left = GetDXFPoint(0).X;
                        mObjectArea.Bottom = GetDXFPoint(0).Y;
                        break;
                    }

                case "$EXTMAX":
                    {
                        mObjectArea.Right = GetDXFPoint(0).X;
                        mObjectArea.Top = GetDXFPoint(0).Y;
                        break;
                    }

                // $PDSIZE keeps its sign, because GetDXFPointSize treats a negative value as a
                // percentage of the viewport size.
                case "$PDSIZE":
                    {
                        mDXFPointSize = GetDXFRadius();
                        break;
                    }

                // For example AC1015 sets mAcadVer to 1015, which turns on reading of line-width
                // code 370 in GetLineStyleAndFlag. A number that does not parse leaves mAcadVer at
                // 0, because TryParse writes 0 on failure.
                case "$ACADVER":
                    {
                        mAcadVerString = GetDXFString().Trim();
                        if (mAcadVerString.StartsWith("AC"))
                        {
                            int.TryParse(mAcadVerString[2..], out mAcadVer);
                        }

                        break;
                    }
            }

            return (Code, Param);
        }

        /// <summary>
        /// テーブルセクションを解析する
        /// </summary>
        /// <param name="reader">リーダーハンドル</param>
        /// <returns>解析結果</returns>
        private (int Code, string Param) ParseTablesSection(TextReader reader)
        {
            // Each TABLE marker starts one table, which ParseTable reads through its ENDTAB; the
            // Lex that follows steps past that marker, and tokens outside tables are ignored.
            var (Code, Param) = Lex(reader);
            while (Code != -1)
            {
                if (Code == 0)
                {
                    // テーブルセクション終了
                    if (Param == "ENDSEC")
                    {
                        break;
                    }
                    else if (Param == "TABLE")
                    {
                        ParseTable(reader);
                    }
                }

                (Code, Param) = Lex(reader);
            }

            return (Code, Param);
        }

        /// <summary>
        /// テーブルエンティティを解析する
        /// </summary>
        /// <param name="reader">リーダーハンドル</param>
        /// <returns>解析結果</returns>
        private (int Code, string Param) ParseTable(TextReader reader)
        {
            var (Code, Param) = Lex(reader);
            while (Code != -1)
            {
                // TABLE終了
                if (Code == 0 && Param == "ENDTAB")
                {
                    break;
                }

                // The first code-2 value after TABLE names the table type. Each sub-parser stops
                // on ENDTAB and returns it, so the loop's next check ends this table without
                // another read.
                if (Code == 2)
                {
                    // スタイル設定用レイヤーをセットする
                    if (Param == "LAYER")
                    {
                        (Code, Param) = ParseLayerTable(reader);
                    }
                    else if (Param == "VPORT") // ビューポートセクション
                    {
                        (Code, Param) = ParseVPortTable(reader);
                    }
                    else if (Param == "LTYPE") // 線種テーブル
                    {
                        (Code, Param) = ParseLTypeTable(reader);
                    }
                    else
                    {
                        (Code, Param) = SkipTable(reader);
                    }
                }
                else
                {
                    (Code, Param) = Lex(reader);
                }
            }

            return (Code, Param);
        }

        /// <summary>
        /// テーブルをスキップする
        /// </summary>
        /// <param name="reader">リーダーハンドル</param>
        /// <returns>解析結果</returns>
        private (int Code, string Param) SkipTable(TextReader reader)
        {
            // Discards every token up to ENDTAB, including all records of table types this reader
            // does not convert, and returns the ENDTAB token.
            var (Code, Param) = Lex(reader);
            while (Code != -1)
            {
                if (Code == 0)
                {
                    if (Param == "ENDTAB")
                    {
                        break;
                    }
                }

                (Code, Param) = Lex(reader);
            }

            return (Code, Param);
        }

        /// <summary>
        /// ビューポートを解析する
        /// </summary>
        /// <param name="reader">リーダーハンドル</param>
        /// <returns>解析結果</returns>
        private (int Code, string Param) ParseVPortTable(TextReader reader)
        {
            var (Code, Param) = Lex(reader);
            while (Code != -1)
            {
                if (Code == 0)
                {
                    if (Param == "ENDTAB")
                    {
                        break;
                    }
                    else if (Param == "VPORT")
                    {
                        // Each VPORT record replaces mVPort with its code-40 size, so the last
                        // record in the table wins. ParseValues stops on the next code-0 token,
                        // which the loop then tests without another read.
                        mValueMap.Clear();
                        (Code, Param) = ParseValues(reader);
                        mVPort = new(GetDXFRadius());
                    }
                    else
                    {
                        (Code, Param) = Lex(reader);
                    }
                }
                else
                {
                    (Code, Param) = Lex(reader);
                }
            }

            return (Code, Param);
        }

        /// <summary>
        /// レイヤーテーブルを解析する
        /// </summary>
        /// <param name="reader">リーダーハンドル</param>
        /// <returns>解析結果</returns>
        private (int Code, string Param) ParseLayerTable(TextReader reader)
        {
            var (Code, Param) = Lex(reader);
            while (Code != -1)
            {
                if (Code == 0 && Param == "ENDTAB")
                {
                    break;
                }
                else if (Code == 0 && Param == "LAYER")
                {
                    // The record's codes are collected first and then read back: code 2 gives the
                    // name, and 62, 6 and 370 give the default colour, line type and width through
                    // GetLineStyleAndFlag, which is called with a null layer. The by-block flag it
                    // returns is discarded here.
                    mValueMap.Clear();
                    (Code, Param) = ParseValues(reader);

                    // レイヤー名取得
                    var (lineStyle, _) = GetLineStyleAndFlag(null);
                    var cadLayer = mHost.CreateNewLayer(GetDXFTagString());
                    cadLayer.Color = lineStyle.Color;
                    cadLayer.LineType = lineStyle.LineType;
                    cadLayer.LineWidth = lineStyle.Width;

                    // レイヤーの可視化
                    var color = GetDXFIntValue(62, 7);
                    // A negative colour number makes the layer invisible and replaces its colour
                    // with a fixed value; a missing code 62 defaults to 7, which keeps the layer
                    // visible.
                    if (color < 0)
                    {
                        cadLayer.Visible = false;
                        cadLayer.Color = unchecked((int)0xFF000000);
                    }

                    // レイヤーの印刷可
                    if (GetDXFIntValue(290, 1) == 0)
                    {
                        // Code 290 equal to 0 turns printing off; when code 290 is absent it
                        // defaults to 1 and the layer stays printable. The DxfLayer added next
                        // also keeps the record's line type name from code 6.
                        cadLayer.Printable = false;
                    }

                    // レイヤーのリストに追加
                    mDxfLayerList.Add(new DxfLayer(cadLayer, GetDXFStringValue(6)));
                }
                else
                {
                    (Code, Param) = Lex(reader);
                }
            }

            return (Code, Param);
        }

        /// <summary>
        /// 線種テーブルを解析する
        /// </summary>
        /// <param name="reader">リーダーハンドル</param>
        /// <returns>解析結果</returns>
        private (int Code, string Param) ParseLTypeTable(TextReader reader)
        {
            var (Code, Param) = Lex(reader);
            while (Code != -1)
            {
                if (Code == 0 && Param == "ENDTAB")
                {
                    break;
                }
                else if (Code == 0 && Param == "LTYPE")
                {
                    // The length list is cleared together with the map before each record, because
                    // ParseValues appends the absolute value of every code-49 dash length to it,
                    // so lengths -0.5 and 0.25 become [0.5, 0.25]. Code 73 counts the pattern
                    // elements: 0 gives a continuous line, and any other count maps the lengths to
                    // the nearest predefined type. A repeated name overwrites the earlier entry.
                    mLTypeLengthList.Clear();
                    mValueMap.Clear();
                    (Code, Param) = ParseValues(reader);
                    var type = GetDXFIntValue(73, 0);
                    var name = GetDXFTagString();
                    if (type == 0) // ソリッドライン
                    {
                        mLineStyle[name] = LineTypeManager.LineTypeSolid;
                    }
                    else // パターンライン
                    {
                        mLineStyle[name] = LineTypeManager.GetNearLineType(mLTypeLengthList.ToArray());
                    }
                }
                else
                {
                    (Code, Param) = Lex(reader);
                }
            }

            return (Code, Param);
        }

        /// <summary>
        /// ブロックセクションを解析する
        /// </summary>
        /// <param name="reader">リーダーハンドル</param>
        /// <returns>解析結果</returns>
        private (int Code, string Param) ParseBlocksSection(TextReader reader)
        {
            // Each BLOCK marker is parsed through ENDBLK. ParseBlock returns the ENDBLK token,
            // which falls to the Lex in the inner else branch, and the code values after it are
            // then skipped by the outer else branch.
            var (Code, Param) = Lex(reader);
            while (Code != -1)
            {
                if (Code == 0)
                {
                    if (Param == "ENDSEC")
                    {
                        break;
                    }
                    else if (Param == "BLOCK")
                    {
                        (Code, Param) = ParseBlock(reader);
                    }
                    else
                    {
                        (Code, Param) = Lex(reader);
                    }
                }
                else
                {
                    (Code, Param) = Lex(reader);
                }
            }

            return (Code, Param);
        }

        /// <summary>
        /// ブロックエンティティを解析する
        /// </summary>
        /// <param name="reader">リーダーハンドル</param>
        /// <returns>解析結果</returns>
        private (int Code, string Param) ParseBlock(TextReader reader)
        {
            mValueMap.Clear();
            // mDxfLayer0 is looked up here, after the TABLES section, so shapes on layer 0 get the
            // by-block bits from this point on; before the first BLOCK it is null.
            mDxfLayer0 = GetDxfLayer("0")!;
            var (Code, Param) = ParseValues(reader);

            // The block name comes from the BLOCK record's own code 2, which must be read before
            // entity parsing clears the map.
            var blockName = GetDXFTagString();
            // An INSERT met earlier may already have stored a placeholder under this name. The
            // shapes parsed here then go into that same object, which the earlier DxfBlockShape
            // was built with.
            var be = mBlockMap.GetValueOrDefault(blockName, new DxfBlockShapeEntity()); // BlockMapにブロック名が存在すれば、それを使用する。存在しなければ新規作成したDxfBlockShapeEntityを使用する。
            // Each code-0 token inside the block starts an entity. ParseBlockEntity returns the
            // token that ended it, which is tested here without another read.
            while (Code != -1)
            {
                if (Code == 0)
                {
                    if (Param == "ENDBLK")
                    {
                        break;
                    }
                    else
                    {
                        (Code, Param) = ParseBlockEntity(reader, Param, be);
                    }
                }
                else
                {
                    (Code, Param) = Lex(reader);
                }
            }

            mBlockMap[blockName] = be; // DxfBlockShapeEntityでマップの値を上書き

            return (Code, Param);
        }

        /// <summary>
        /// ブロック図形を解析する
        /// </summary>
        /// <param name="reader">リーダーハンドル</param>
        /// <param name="shapeName">図形名</param>
        /// <param name="be">DXFブロック図形</param>
        /// <returns>解析結果</returns>
        private (int Code, string Param) ParseBlockEntity(TextReader reader, string shapeName, DxfBlockShapeEntity be)
        {
            // Record handling matches ParseEntity, but the shape is created with isBlockSection
            // true, which keeps INSERT and DIMENSION as references, and the shape, its layer and
            // its by-block flag are appended to the block entity instead of a sheet.
            mLWPointList.Clear();
            mValueMap.Clear();
            var (Code, Param) = ParseValues(reader);

            if (shapeName == "POLYLINE") // POLYLINEならばポイントを取得
            {
                mPointList.Clear();
                while (Code != -1)
                {
                    if (Code == 0)
                    {
                        if (Param == "VERTEX")
                        {
                            // The POLYLINE header's codes are saved, each VERTEX record is read on
                            // top of them, and its code 10/20 point is stored before the header
                            // codes are restored. CreatePolyline therefore sees the header's
                            // layer, colour and closed flag rather than the values of the last
                            // vertex.
                            var polylineValues = new Dictionary<int, string>(mValueMap);
                            (Code, Param) = ParseValues(reader);
                            mPointList.Add(GetDXFPoint(0));
                            mValueMap.Clear();
                            foreach (var pair in polylineValues)
                            {
                                mValueMap[pair.Key] = pair.Value;
                            }

                            // continue is needed because ParseValues already returned the next
                            // code-0 token, either another VERTEX or SEQEND, and a further Lex
                            // would skip it.
                            continue;
                        }
                        else if (Param == "SEQEND")
                        {
                            // SEQEND is returned as the stop token, so the calling loop treats it
                            // as the next entity name, which CreateShape maps to null.
                            break;
                        }
                    }

                    (Code, Param) = Lex(reader);
                }
            }

            // 図形作成
            var shape = CreateShape(shapeName, true);
            if (shape is not null)
            {
                be.Add(shape);
            }

            return (Code, Param);
        }

        /// <summary>
        /// エンティティセクションを解析する
        /// </summary>
        /// <param name="reader">リーダーハンドル</param>
        /// <returns>解析結果</returns>
        private (int Code, string Param) ParseEntitiesSection(TextReader reader)
        {
            // Every code-0 token other than ENDSEC is taken as an entity type name. ParseEntity
            // returns the next code-0 token, so entities are read back to back without any being
            // skipped.
            var (Code, Param) = Lex(reader);
            while (Code != -1)
            {
                if (Code == 0)
                {
                    if (Param == "ENDSEC")
                    {
                        break;
                    }
                    else
                    {
                        (Code, Param) = ParseEntity(reader, Param);
                    }
                }
                else
                {
                    (Code, Param) = Lex(reader);
                }


            }

            return (Code, Param);
        }

        /// <summary>
        /// エンティティを解析する
        /// </summary>
        /// <param name="reader">リーダーハンドル</param>
        /// <returns>解析結果</returns>
        private (int Code, string Param) ParseEntity(TextReader reader, string shapeName)
        {
            // The vertex list and the map are cleared so that the GetDXF helpers see only this
            // entity's codes, and the LWPOLYLINE and LEADER vertex list starts empty.
            mLWPointList.Clear();
            mValueMap.Clear();
            var (Code, Param) = ParseValues(reader);

            // POLYLINEならばポイントを取得
            if (shapeName == "POLYLINE")
            {
                mPointList.Clear();
                while (Code != -1)
                {
                    if (Code == 0)
                    {
                        if (Param == "VERTEX")
                        {
                            // This vertex loop matches the one in ParseBlockEntity: header codes
                            // are saved, the vertex is read, its point is stored, and the header
                            // codes are restored.
                            var polylineValues = new Dictionary<int, string>(mValueMap);
                            (Code, Param) = ParseValues(reader);
                            mPointList.Add(GetDXFPoint(0));
                            mValueMap.Clear();
                            foreach (var pair in polylineValues)
                            {
                                mValueMap[pair.Key] = pair.Value;
                            }

                            // The next code-0 token is already in hand from ParseValues, so the
                            // loop must not read again.
                            continue;
                        }
                        else if (Param == "SEQEND")
                        {
                            break;
                        }
                    }

                    (Code, Param) = Lex(reader);
                }
            }

            // 図形作成
            var shape = CreateShape(shapeName, false);
            if (shape is not null)
            {
                // 図面追加
                var sheet = mHost.Sheets[0];
                // Top-level entities go straight onto the first sheet, on the host layer of their
                // DXF layer. The by-block flag is ignored here, and a result whose shape is not a
                // CadShape is not added.
                if (shape.Shape is CadShape cadShape)
                {
                    mHost.AddShape(sheet, shape.Layer.Layer, cadShape);
                }
            }

            return (Code, Param);
        }

        /// <summary>
        /// 線属性を取得する
        /// </summary>
        /// <param name="dxfLayer">DXFレイヤー</param>
        /// <returns>線属性</returns>
        private (LineStyle Lspen, int ByBlockFlag) GetLineStyleAndFlag(DxfLayer? dxfLayer)
        {
            // Reads colour code 62, line type name code 6 and, for AC1015 or later, line width
            // code 370 from the current record. Colour 0, type BYBLOCK and width -2 set bits
            // marking values to come from the inserting block. Colour 256, type BYLAYER or an
            // empty name, and an absent code 370 mark values to come from the layer.
            LineStyle lspen = new();
            var flag = 0;

            // ブロック図形にて未定義図形の場合はフラグをセットする
            if (dxfLayer == mDxfLayer0)
            {
                // Shapes on layer 0 start with all three by-block bits. The test compares
                // references, so when both dxfLayer and mDxfLayer0 are null, as while the LAYER
                // table is read before any BLOCK, it also matches.
                flag = DXF_BYBLOCK_COLOR | DXF_BYBLOCK_LTYPE | DXF_BYBLOCK_WIDTH;
            }

            // 色
            var colorCode = GetDXFColorCode();
            if (colorCode == 0)
            {
                // Colour code 0 assigns only the colour bit, replacing any bits set by the layer-0
                // test; codes other than 0 and 256 are resolved through the colour table, which is
                // also given the layer.
                flag = DXF_BYBLOCK_COLOR;
            }
            else if (colorCode == 256)
            {
                lspen.IsColorByLayer = true;
            }
            else
            {
                // 色コードからインデックスに変換する
                lspen.Color = mDxfColorTable.GetColor(colorCode, dxfLayer);
            }

            // 線種
            var typeName = GetDXFStringValue(6);
            // The comparisons ignore case, so ByLayer and BYLAYER both match. A name that is not
            // in the LTYPE table falls back to a solid line.
            if (string.Compare(typeName, "bylayer", true) == 0 || typeName == "")
            {
                lspen.IsTypeByLayer = true;
            }
            else if (string.Compare(typeName, "byblock", true) == 0)
            {
                flag |= DXF_BYBLOCK_LTYPE;
            }
            else
            {
                var lineType = mLineStyle.GetValueOrDefault(typeName, LineTypeManager.LineTypeSolid);
                lspen.LineType = lineType;
            }

            // DXFver 2004
            if (mAcadVer >= 1015)
            {
                // 線幅
                var code = GetDXFIntValue(370, -10);
                // When code 370 is absent, the default -10 comes back and the width follows the
                // layer. -2 sets the by-block bit, -3 uses DxfDefaultLineWidth, and any other code
                // is converted by DxfWidthTable.
                if (code == -10)
                {
                    lspen.IsWidthByLayer = true;
                }
                else if (code == -2)
                {
                    flag |= DXF_BYBLOCK_WIDTH;
                }
                else if (code == -3)
                {
                    lspen.Width = DxfWidthTable.DxfDefaultLineWidth;
                }
                else
                {
                    lspen.Width = DxfWidthTable.CodeToLineWidth(code);
                }
            }
            else
            {
                // Files whose version is below 1015, including those with no $ACADVER, never have
                // code 370 read, so the width always follows the layer.
                lspen.IsWidthByLayer = true;
            }

            return (lspen, flag);
        }

        /// <summary>
        /// 線図形に線属性を反映する
        /// </summary>
        /// <param name="s">線図形</param>
        /// <param name="dxfLayer">DXFレイヤー</param>
        /// <returns>ブロック線属性フラグ</returns>
        private int SetLineAttribute(CadShape s, DxfLayer dxfLayer)
        {
            // The style is applied through SetAttribute(100, ...), and the by-block flag is
            // returned so the caller can store it in the DxfShapeLayerPair.
            var (lineStyle, flag) = GetLineStyleAndFlag(dxfLayer);
            s.SetAttribute(100, lineStyle);
            return flag;
        }

        /// <summary>
        /// 図形を作成する
        /// </summary>
        /// <param name="name">図形種</param>
        /// <param name="isBlockSection">ブロックフラグ</param>
        /// <returns>true/false</returns>
        private DxfShapeLayerPair? CreateShape(string name, bool isBlockSection)
        {
            // Entity types not listed, including a SEQEND token that reaches here, give null and
            // are dropped. The map must still hold the entity's codes when this runs, and ATTRIB
            // reuses the TEXT builder with its attribute switch on.
            return name switch
            {
                "LINE" => CreateLine(),
                "CIRCLE" => CreateCircle(),
                "ARC" => CreateArc(),
                "ELLIPSE" => CreateEllipse(),
                "TEXT" => CreateText(), // テキスト
                "MTEXT" => CreateMText(),
                "LWPOLYLINE" => CreateLWPolyline(),
                "POLYLINE" => CreatePolyline(),
                "SOLID" => CreateSolid(),
                "POINT" => CreatePoint(),
                "LEADER" => CreateLeader(),
                "DIMENSION" => CreateDimension(isBlockSection),
                "INSERT" => CreateBlock(isBlockSection),
                "ATTRIB" => CreateText(true),
                _ => null,
            };
        }

        /// <summary>
        /// 点図形を作成する
        /// </summary>
        /// <returns>作成可：true</returns>
        private DxfShapeLayerPair? CreatePoint()
        {
            var layer = GetDxfLayer(GetDXFLayerName());
            // An entity whose layer name (code 8) is not in the LAYER table is dropped; every
            // builder below starts with this same check.
            if (layer is null)
            {
                return null;
            }

            // 点図形
            MarkerShape s = new();
            s.P0.Set(GetDXFPoint(0));
            var pointSize = GetDXFPointSize();
            s.MarkerStyle.TypeName = "dot";
            // Points on a layer named DEFPOINTS, matched case-insensitively, become construction
            // geometry.
            if (string.Compare(layer.Name, "DEFPOINTS", true) == 0)
            {
                s.LineStyle.IsConstruction = true; // DEFPOINTSレイヤーは構築線
            }

            // 点サイズ
            if (pointSize > 0)
            {
                // A size of 0 from GetDXFPointSize leaves the marker at its own default size.
                s.MarkerStyle.Size = (float)pointSize;
            }

            // 色
            var code = GetDXFColorCode();
            if (code == 256)
            {
                s.LineStyle.IsColorByLayer = true;
            }
            else
            {
                s.SetLineColor(mDxfColorTable.GetColor(code, layer));
            }

            // ブロック図形用の属性セット
            var flag = 0;
            // Unlike line shapes, points only ever get the colour bit, which is set for layer 0 or
            // colour code 0.
            if (layer == mDxfLayer0 || code == 0)
            {
                flag |= DXF_BYBLOCK_COLOR;
            }

            return new DxfShapeLayerPair(s, layer, flag);
        }

        /// <summary>
        /// 線図形を作成する
        /// </summary>
        /// <returns>作成可：true</returns>
        private DxfShapeLayerPair? CreateLine()
        {
            var layer = GetDxfLayer(GetDXFLayerName());
            if (layer is null)
            {
                return null;
            }

            // 線図形
            LineShape s = new();
            // Codes 10/20 give the start point and codes 11/21 the end point, because
            // GetDXFPoint(i) adds i to the base codes.
            s.P0.Set(GetDXFPoint(0));
            s.P1.Set(GetDXFPoint(1));

            // 属性セット
            int flag = SetLineAttribute(s, layer);
            return new DxfShapeLayerPair(s, layer, flag);
        }

        /// <summary>
        /// 円図形を作成する
        /// </summary>
        /// <returns>作成可：true</returns>
        private DxfShapeLayerPair? CreateCircle()
        {
            var layer = GetDxfLayer(GetDXFLayerName());
            if (layer is null)
            {
                return null;
            }

            // 円図形
            CircleShape s = new();
            s.P0.Set(GetDXFPoint(0));
            s.Radius = GetDXFRadius();

            // 属性セット
            int flag = SetLineAttribute(s, layer);
            return new DxfShapeLayerPair(s, layer, flag);
        }

        /// <summary>
        /// 円弧図形を作成する
        /// </summary>
        /// <returns>作成可：true</returns>
        private DxfShapeLayerPair? CreateArc()
        {
            var layer = GetDxfLayer(GetDXFLayerName());
            if (layer is null)
            {
                return null;
            }

            // 円弧図形
            ArcShape s = new();
            s.P0.Set(GetDXFPoint(0));
            s.Radius = GetDXFRadius();

            double startAngle = GetDXFAngle(0);
            double endAngle = GetDXFAngle(1);
            // Arc angles are read in degrees, and a negative difference wraps through 360: start
            // 350 and end 10 give a sweep of 10 - 350 + 360 = 20.
            if (endAngle - startAngle < 0)
            {
                s.StartAngle = startAngle;
                s.SweepAngle = endAngle - startAngle + 360;
            }
            else
            {
                s.StartAngle = startAngle;
                s.SweepAngle = endAngle - startAngle;
            }

            // 属性セット
            int flag = SetLineAttribute(s, layer);
            return new DxfShapeLayerPair(s, layer, flag);
        }

        /// <summary>
        /// 楕円図形を作成する
        /// </summary>
        /// <returns>作成可：true</returns>
        private DxfShapeLayerPair? CreateEllipse()
        {
            var layer = GetDxfLayer(GetDXFLayerName());
            if (layer is null)
            {
                return null;
            }

            // Code 11/21 is read as the major-axis vector from the centre, so its length becomes
            // the radius and its direction the rotation. Code 40, default 1, is the axis ratio
            // used as Flatness, and codes 41/42 are the start and end parameters in radians.
            var cp = GetDXFPoint(0);
            var longAxisVector = GetDXFPoint(1);
            var ratio = GetDXFFloatValue(40, 1);
            var longAxisAngle = longAxisVector.GetAngle360();
            var startAngle = GetDXFFloatValue(41, 0);
            var endAngle = GetDXFFloatValue(42, 2.0 * Math.PI);

            // A parameter range from exactly 0 to 2π, with the end compared within tolerance, is a
            // closed ellipse and becomes a flattened CircleShape; any other range becomes an
            // elliptical arc.
            if (startAngle == 0 && CadMath.FloatEQ(endAngle, 2.0 * Math.PI))
            {
                CircleShape cs = new();
                cs.P0.Set(cp);
                cs.Radius = longAxisVector.Hypot();
                cs.Angle = longAxisAngle;
                cs.Flatness = ratio;

                // 属性セット
                int flag = SetLineAttribute(cs, layer);
                return new DxfShapeLayerPair(cs, layer, flag);
            }
            else
            {
                ArcShape s = new();
                s.P0.Set(cp);
                s.Radius = longAxisVector.Hypot();
                s.Angle = longAxisAngle;
                s.Flatness = ratio;

                // The parameters are converted to degrees before the same wrap as in CreateArc:
                // 3π/2 and π/2 give 270 and 90, so the sweep is 90 - 270 + 360 = 180.
                startAngle = CadMath.RadToDeg360(startAngle);
                endAngle = CadMath.RadToDeg360(endAngle);
                if (endAngle - startAngle < 0)
                {
                    s.StartAngle = startAngle;
                    s.SweepAngle = endAngle - startAngle + 360;
                }
                else
                {
                    s.StartAngle = startAngle;
                    s.SweepAngle = endAngle - startAngle;
                }

                // 属性セット
                int flag = SetLineAttribute(s, layer);
                return new DxfShapeLayerPair(s, layer, flag);
            }
        }

        /// <summary>
        /// テキストを作成する
        /// </summary>
        /// <param name="isAttrib">ATTRIBか</param>
        /// <returns>テキスト図形</returns>
        private DxfShapeLayerPair? CreateText(bool isAttrib = false)
        {
            // An ATTRIB whose code 70 has bit 1 set is skipped before the layer lookup, so it
            // never produces a shape.
            if (isAttrib && (GetDXFFlag(0) & 1) != 0)
            {
                return null;
            }

            var layer = GetDxfLayer(GetDXFLayerName());
            if (layer is null)
            {
                return null;
            }

            // テキスト図形
            TextShape s = new();
            s.P0.Set(GetDXFPoint(0));
            s.Text = GetDXFString();
            s.Angle = GetDXFAngle(0);
            int flag = SetTextStyle(s, layer, null);
            s.Basis = GetTextBasis(isAttrib);
            // When the alignment is anything other than bottom-left, the position is replaced by
            // the second alignment point from codes 11/21.
            if (s.Basis != ShapeBasis.BottomLeft)
            {
                s.P0.Set(GetDXFPoint(1));
            }

            // InitSize is handed the host's draw context and is called only after the text, style,
            // angle and basis are in place.
            s.InitSize(mHost.DrawContext);
            return new DxfShapeLayerPair(s, layer, flag);
        }

        /// <summary>
        /// MTEXTを作成する
        /// </summary>
        /// <returns>テキスト図形</returns>
        private DxfShapeLayerPair? CreateMText()
        {
            var layer = GetDxfLayer(GetDXFLayerName());
            if (layer is null)
            {
                return null;
            }

            DxfMTextConverter tc = new();
            // The raw code-1 string goes through the converter inside the initializer, before
            // SetTextStyle reads the converter's width scale and skew. The angle comes from the
            // code 11/21 direction vector converted to degrees, and code 41 gives the width.
            TextShape s = new()
            {
                P0 = GetDXFPoint(0),
                Text = tc.Convert(GetDXFString()),
                Angle = CadMath.RadToDeg(GetDXFPoint(1).GetAngle()),
                Basis = GetMTextBasis(), // PreCadのテキストベースセット
                Width = GetDXFFloatValue(41, 0),
            };

            // PreCadの属性セットとフラグを取得
            int flag = SetTextStyle(s, layer, tc);

            s.InitSize(mHost.DrawContext);
            return new DxfShapeLayerPair(s, layer, flag);
        }

        /// <summary>
        /// テキスト属性を設定する
        /// </summary>
        /// <param name="s">PreCadテキスト図形</param>
        /// <param name="layer">DXFレイヤー</param>
        /// <param name="tc">DXFマルチテキストコンバーター</param>
        /// <returns>ブロック属性フラグ</returns>
        private int SetTextStyle(TextShape s, DxfLayer layer, DxfMTextConverter? tc)
        {
            // The height comes from code 40 for both text kinds. Plain TEXT takes its width factor
            // from code 41 (default 1) and its oblique angle from code 51 (default 0); MTEXT takes
            // both from the converter.
            s.TextStyle.FontName = TextStyle.GetDefaultFontName();
            s.TextStyle.FontHeight = (float)GetDXFRadius();
            if (tc is not null)
            {
                s.TextStyle.FontWidthScale = tc.FontWidthScale;
                s.TextStyle.FontSlantAngle = tc.SkewAngle;
            }
            else
            {
                s.TextStyle.FontWidthScale = (float)GetDXFMagnifyX();
                s.TextStyle.FontSlantAngle = (float)GetDXFFloatValue(51, 0);
            }

            // PreCad属性に変換
            var code = GetDXFColorCode();
            // Colour 0 or layer 0 yields only the colour bit, with layer 0 tested by reference
            // against mDxfLayer0.
            var flag = code == 0 || layer == mDxfLayer0 ? DXF_BYBLOCK_COLOR : 0;

            // ブロック図形用の属性セット
            if (code == 0 || layer == mDxfLayer0)
            {
                flag = DXF_BYBLOCK_COLOR;
            }

            // Code 256 leaves the colour to the layer; any other code, including 0, is resolved
            // through the colour table.
            if (code == 256)
            {
                s.TextStyle.IsColorByLayer = true;
            }
            else
            {
                s.TextStyle.Color = mDxfColorTable.GetColor(code, layer);
            }

            return flag;
        }

        /// <summary>
        /// テキストの参照ベースを取得する
        /// </summary>
        /// <returns>PreCadテキスト参照ベース</returns>
        private ShapeBasis GetMTextBasis()
        {
            // Code 71 numbers the nine attachment points row by row from top-left, 1 to 9; a
            // missing or out-of-range value falls back to bottom-left.
            return GetDXFFlag(1) switch
            {
                1 => ShapeBasis.TopLeft,
                2 => ShapeBasis.TopCenter,
                3 => ShapeBasis.TopRight,
                4 => ShapeBasis.CenterLeft,
                5 => ShapeBasis.Center,
                6 => ShapeBasis.CenterRight,
                7 => ShapeBasis.BottomLeft,
                8 => ShapeBasis.BottomCenter,
                9 => ShapeBasis.BottomRight,
                _ => ShapeBasis.BottomLeft,
            };
        }

        /// <summary>
        /// テキストの参照ベースを取得する
        /// </summary>
        /// <param name="isAttrib">ATTRIBか</param>
        /// <returns>PreCadテキスト参照ベース</returns>
        private ShapeBasis GetTextBasis(bool isAttrib)
        {
            // Code 72 selects the left, centre or right column, and the row comes from code 73, or
            // code 74 for ATTRIB. For example 72 = 1 with row value 2 gives Center, and 72 = 4
            // with row value 0 or 1 also gives Center. Unlisted column values fall back to the
            // left column, and row values above 3 give bottom-left.
            var code0 = GetDXFFlag(2);
            var code1 = isAttrib ? GetDXFFlag(4) : GetDXFFlag(3);

            // 文字位置Code1が、ベースライン・下揃えのとき
            if (code1 == 0 || code1 == 1)
            {
                return code0 switch
                {
                    0 => ShapeBasis.BottomLeft,
                    1 => ShapeBasis.BottomCenter,
                    2 => ShapeBasis.BottomRight,
                    4 => ShapeBasis.Center,
                    _ => ShapeBasis.BottomLeft,
                };
            }
            // 文字位置Code1が、中央揃えのとき
            else if (code1 == 2)
            {
                return code0 switch
                {
                    0 => ShapeBasis.CenterLeft,
                    1 => ShapeBasis.Center,
                    2 => ShapeBasis.CenterRight,
                    _ => ShapeBasis.CenterLeft,
                };
            }
            // 文字位置Code1が、上揃えのとき
            else if (code1 == 3)
            {
                return code0 switch
                {
                    0 => ShapeBasis.TopLeft,
                    1 => ShapeBasis.TopCenter,
                    2 => ShapeBasis.TopRight,
                    _ => ShapeBasis.TopLeft,
                };
            }

            return ShapeBasis.BottomLeft;
        }

        /// <summary>
        /// 軽量ポリラインを作成する
        /// </summary>
        /// <returns>作成可：true</returns>
        private DxfShapeLayerPair? CreateLWPolyline()
        {
            var layer = GetDxfLayer(GetDXFLayerName());
            if (layer is null)
            {
                return null;
            }

            // ポリライン図形
            PolylineShape s = new()
            {
                // 図形を閉じるか
                IsClosed = (GetDXFFlag(0) & 1) != 0,
            };

            // ParseValues records a point at each code 10 before storing it, so each entry is the
            // previous vertex. For vertices (1,2), (3,4) and (5,6) the list is [(0,0), (1,2),
            // (3,4)] and the map still holds (5,6). Skipping entry 0 and then appending
            // GetDXFPoint(0) gives the three vertices in order.
            for (var i = 1; i < mLWPointList.Count; i++)
            {
                s.AddPoint(mLWPointList[i]);
            }

            s.AddPoint(GetDXFPoint(0));

            // 属性セット
            int flag = SetLineAttribute(s, layer);
            return new DxfShapeLayerPair(s, layer, flag);
        }

        /// <summary>
        /// ポリラインを作成する
        /// </summary>
        /// <returns>作成可：true</returns>
        private DxfShapeLayerPair? CreatePolyline()
        {
            var layer = GetDxfLayer(GetDXFLayerName());
            if (layer is null)
            {
                return null;
            }

            // ポリライン図形
            PolylineShape s = new()
            {
                // 図形を閉じるか
                IsClosed = (GetDXFFlag(0) & 1) != 0,
            };
            // The points are the VERTEX records gathered by ParseEntity or ParseBlockEntity, and
            // bit 1 of the header's code 70 closes the shape.
            for (var i = 0; i < mPointList.Count; i++)
            {
                s.AddPoint(mPointList[i]);
            }

            // 属性セット
            int flag = SetLineAttribute(s, layer);
            return new DxfShapeLayerPair(s, layer, flag);
        }

        /// <summary>
        /// ソリッドを作成する
        /// </summary>
        /// <returns>作成可：true</returns>
        private DxfShapeLayerPair? CreateSolid()
        {
            var layer = GetDxfLayer(GetDXFLayerName());
            if (layer is null)
            {
                return null;
            }

            PolylineShape s = new()
            {
                IsClosed = true,
            };
            // The corners are added in the order 1, 2, 4, 3 to follow the outline: corners 10
            // (0,0), 11 (1,0), 12 (0,1) and 13 (1,1) give (0,0), (1,0), (1,1), (0,1). When the
            // third and fourth corners coincide, only three points are added and the result is a
            // triangle.
            s.AddPoint(GetDXFPoint(0));
            s.AddPoint(GetDXFPoint(1));
            var p0 = GetDXFPoint(2);
            var p1 = GetDXFPoint(3);
            s.AddPoint(p1);
            if (!CadPoint.PointEQ(p0, p1))
            {
                s.AddPoint(p0);
            }

            // ブロック図形用の属性フラグ推定値
            var flag = 0;

            // 色
            var colorCode = GetDXFColorCode();
            if (colorCode == 0 || layer == mDxfLayer0)
            {
                flag = DXF_BYBLOCK_COLOR;
            }

            // Fill and outline share one colour, a by-layer fill uses FillByLayerColor, and the
            // outline width is then set to 0.
            if (colorCode == 256)
            {
                s.FillStyle.FillColor = FillColorManager.FillByLayerColor;
                s.LineStyle.IsColorByLayer = true;
            }
            else
            {
                var color = mDxfColorTable.GetColor(colorCode, layer);
                s.FillStyle.FillColor = new FillSolid(color);
                s.LineStyle.Color = color;
            }

            s.LineStyle.Width = 0;

            return new DxfShapeLayerPair(s, layer, flag);
        }

        /// <summary>
        /// ブロック図形を作成する
        /// </summary>
        /// <param name="isBlockSection">ブロックセクションか</param>
        /// <returns>作成可：true</returns>
        private DxfShapeLayerPair? CreateBlock(bool isBlockSection)
        {
            var layer = GetDxfLayer(GetDXFLayerName());
            if (layer is null)
            {
                return null;
            }

            // 線属性の取得
            var (lspen, flag) = GetLineStyleAndFlag(layer);

            // DXFブロック図形の作成
            var blockName = GetDXFTagString();
            // Code 2 names the block, codes 41/42 give the scale, code 50 the rotation in degrees
            // and codes 10/20 the insertion point; the line style comes from the INSERT record
            // itself.
            if (mBlockMap.ContainsKey(blockName))
            {
                // Inside a block definition the insert stays a DxfBlockShape that references the
                // shared entity in the map instead of copying its shapes.
                if (isBlockSection)
                {
                    // ブロックセクションか
                    DxfBlockShape child = new(GetDXFPoint(0), GetDXFMagnifyX(), GetDXFMagnifyY(), GetDXFAngle(0), lspen.Color, lspen.LineType, lspen.Width, mBlockMap[blockName]);
                    return new DxfShapeLayerPair(child, layer, flag);
                }
                else
                {
                    // エンティティセクションか
                    var group = mBlockMap[blockName].CreateGroupShape(lspen.Color, lspen.LineType, lspen.Width);
                    // In the ENTITIES section the block is expanded into a group and placed by
                    // scaling about the origin, then rotating about the origin, then moving to the
                    // insertion point; this order keeps scaling along the block's own axes and
                    // puts the block origin on the insertion point.
                    group.ScaleWithParameter(new CadPoint(), GetDXFMagnifyX(), GetDXFMagnifyY(), false);
                    group.Rotate(new CadPoint(), CadMath.DegToRad(GetDXFAngle(0)));
                    group.Offset(GetDXFPoint(0));
                    return new DxfShapeLayerPair(group, layer, flag);
                }
            }
            else
            {
                // ブロック名が存在しなければ仮の座標変換パラメータを作る
                mBlockMap[blockName] = new DxfBlockShapeEntity();
                // An unknown name gets an empty placeholder entity in the map, in either section,
                // and a BLOCK definition read later under that name fills this same object.
                DxfBlockShape child = new(GetDXFPoint(0), GetDXFMagnifyX(), GetDXFMagnifyY(), GetDXFAngle(0), lspen.Color, lspen.LineType, lspen.Width, mBlockMap[blockName]);
                return new DxfShapeLayerPair(child, layer, flag);
            }
        }

        /// <summary>
        /// リーダー図形を作成する
        /// </summary>
        /// <returns>作成可：true</returns>
        private DxfShapeLayerPair? CreateLeader()
        {
            var layer = GetDxfLayer(GetDXFLayerName());
            if (layer is null)
            {
                return null;
            }

            // リーダー図形
            PolylineShape s = new()
            {
                // 図形を閉じるか
                IsClosed = false,
            };

            // This uses the same previous-vertex list as CreateLWPolyline: entry 0 is dropped and
            // the last code 10/20 point in the map is appended. The result is always open.
            for (var i = 1; i < mLWPointList.Count; i++)
            {
                s.AddPoint(mLWPointList[i]);
            }

            s.AddPoint(GetDXFPoint(0));

            // 属性セット
            int flag = SetLineAttribute(s, layer);
            return new DxfShapeLayerPair(s, layer, flag);
        }

        /// <summary>
        /// ディメンション図形を作成する
        /// </summary>
        /// <param name="isBlockSection">ブロックセクションか</param>
        /// <returns>作成可：true</returns>
        private DxfShapeLayerPair? CreateDimension(bool isBlockSection)
        {
            var layer = GetDxfLayer(GetDXFLayerName());
            if (layer is null)
            {
                return null;
            }

            // 線属性の取得
            var (lspen, flag) = GetLineStyleAndFlag(layer);

            // DXFブロック図形の作成
            var blockName = GetDXFTagString();
            // A DIMENSION is drawn from the block named in code 2 and is never scaled or rotated.
            // Outside block definitions an unknown block name drops the dimension, while inside
            // one a placeholder is stored as for INSERT.
            if (mBlockMap.ContainsKey(blockName))
            {
                if (isBlockSection)
                {
                    DxfBlockShape child = new(GetDXFPoint(0), 1, 1, 0, lspen.Color, lspen.LineType, lspen.Width, mBlockMap[GetDXFTagString()]);
                    return new DxfShapeLayerPair(child, layer, flag);
                }
                else
                {
                    var group = mBlockMap[GetDXFTagString()].CreateGroupShape(lspen.Color, lspen.LineType, lspen.Width);
                    return new DxfShapeLayerPair(group, layer, flag);
                }
            }
            else
            {
                if (isBlockSection)
                {
                    // ブロック名が存在しなければ仮の座標変換パラメータを作る
                    mBlockMap[blockName] = new DxfBlockShapeEntity();

                    // DXFブロック図形を作って返却する
                    DxfBlockShape child = new(GetDXFPoint(0), 1, 1, 0, lspen.Color, lspen.LineType, lspen.Width, mBlockMap[GetDXFTagString()]);
                    return new DxfShapeLayerPair(child, layer, flag);
                }
                else
                {
                    // ブロック名未発見、作成しない
                    return null;
                }
            }
        }

        /// <summary>
        /// 不明なセクションをスキップする
        /// </summary>
        /// <returns>Code,値</returns>
        private (int Code, string Param) ParseUnknownSection(TextReader reader)
        {
            // Skips to ENDSEC and returns it. It handles every section name that ParseSections
            // does not handle, and it is also used by IsUtf8.
            var (Code, Param) = Lex(reader);
            while (Code != -1)
            {
                if (Code == 0 && Param == "ENDSEC")
                {
                    break;
                }

                (Code, Param) = Lex(reader);
            }

            return (Code, Param);
        }

        /// <summary>
        /// DXFレイヤーを取得する
        /// </summary>
        /// <param name="name">レイヤー名</param>
        /// <returns>DXFレイヤー</returns>
        private DxfLayer? GetDxfLayer(string name)
        {
            // The name match is exact and case-sensitive, the first match wins, and null makes the
            // calling builder drop the entity.
            return mDxfLayerList.Find(x => x.Name == name);
        }

        /// <summary>
        /// DXFファイルから字句解析する
        /// </summary>
        /// <param name="reader">システムハンドル</param>
        /// <returns>コードと値</returns>
        private (int Code, string Value) Lex(TextReader reader)
        {
            // Each token is two lines: the group code, trimmed and parsed, then the value line as
            // read. End of input gives (-1, ""), and a code line that is not a number also becomes
            // -1, which ends every parsing loop; a missing value line yields an empty value.
            var line = reader.ReadLine();
            if (line == null)
            {
                return (-1, "");
            }

            line = line.Trim();
            if (!int.TryParse(line, out var code))
            {
                code = -1;
            }

            var param = reader.ReadLine() ?? "";
            return (code, param);
        }

        /// <summary>
        /// 値リストを入力する
        /// </summary>
        /// <param name="reader">システムハンドル</param>
        /// <returns>解析結果</returns>
        private (int Code, string Param) ParseValues(TextReader reader)
        {
            // Collects codes into the shared map until the next code 0, which is returned without
            // being stored. A repeated code keeps only its last value, so per-vertex data survives
            // only through the two side lists.
            var (Code, Param) = Lex(reader);
            while (Code != -1 && Code != 0)
            {
                if (Code == 10)
                {
                    // The point is added before the map is updated, so it is the one left by the
                    // previous code 10/20 pair, or (0,0) at the start of a cleared record.
                    mLWPointList.Add(GetDXFPoint(0));
                }

                mValueMap[Code] = Param;

                // 線種は線長配列に線種長を追加する
                if (Code == 49)
                {
                    // The value is stored first, so GetDXFFloatValue reads this same code 49; a
                    // length of -0.25 is added as 0.25.
                    mLTypeLengthList.Add((float)Math.Abs(GetDXFFloatValue(49, 0)));
                }

                (Code, Param) = Lex(reader);
            }

            return (Code, Param);
        }

        /// <summary>
        /// DXF X方向拡大率を返却する
        /// </summary>
        /// <returns>拡大率</returns>
        private double GetDXFMagnifyX()
        {
            // Codes 41 and 42 default to 1, so an INSERT without scale codes keeps the block's
            // size.
            return GetDXFFloatValue(41, 1);
        }

        /// <summary>
        /// DXF Y方向拡大率を返却する
        /// </summary>
        /// <returns>拡大率</returns>
        private double GetDXFMagnifyY()
        {
            return GetDXFFloatValue(42, 1);
        }

        /// <summary>
        /// DXF回転角度を返却する
        /// </summary>
        /// <param name="i">インデックス</param>
        /// <returns>回転角度</returns>
        private double GetDXFAngle(int i)
        {
            // GetDXFAngle(0) reads code 50 and GetDXFAngle(1) reads code 51, both defaulting to 0.
            return GetDXFFloatValue(50 + i, 0);
        }

        /// <summary>
        /// DXF文字列を返却する
        /// </summary>
        /// <returns>文字列</returns>
        private string GetDXFString()
        {
            return mValueMap.GetValueOrDefault(1, "");
        }

        /// <summary>
        /// DXFテーブル状態を返却する
        /// </summary>
        /// <returns>テーブル状態</returns>
        private string GetDXFTagString()
        {
            return mValueMap.GetValueOrDefault(2, "");
        }

        /// <summary>
        /// DXFフラグ値を返却する
        /// </summary>
        /// <param name="i">インデックス</param>
        /// <returns>フラグ値</returns>
        private int GetDXFFlag(int i)
        {
            // GetDXFFlag(i) reads code 70 + i, so GetDXFFlag(2) is code 72; a missing code gives
            // 0.
            return GetDXFIntValue(70 + i, 0);
        }

        /// <summary>
        /// DXF色コードを返却する
        /// </summary>
        /// <returns>色コード</returns>
        private int GetDXFColorCode()
        {
            // A missing code 62 gives 256, which every caller treats as a colour taken from the
            // layer.
            return GetDXFIntValue(62, 256);
        }

        /// <summary>
        /// DXF整数値を返却する
        /// </summary>
        /// <param name="i">インデックス</param>
        /// <param name="defValue">デフォルト値</param>
        /// <returns>整数値</returns>
        private int GetDXFIntValue(int i, int defValue)
        {
            // The default is turned into text and parsed like a stored value, and a value that
            // does not parse also falls back to the default, so bad numbers never throw here.
            if (!int.TryParse(mValueMap.GetValueOrDefault(i, defValue.ToString()), out var ans))
            {
                ans = defValue;
            }

            return ans;
        }

        /// <summary>
        /// DXF倍精度実数値を返却する
        /// </summary>
        /// <param name="i">インデックス</param>
        /// <param name="defValue">デフォルト値</param>
        /// <returns>浮動小数点数</returns>
        private double GetDXFFloatValue(int i, double defValue)
        {
            // Same fallback rule as GetDXFIntValue, applied to real values.
            if (!double.TryParse(mValueMap.GetValueOrDefault(i, defValue.ToString()), out var ans))
            {
                ans = defValue;
            }

            return ans;
        }

        /// <summary>
        /// DXF文字列を返却する
        /// </summary>
        /// <param name="i">インデックス</param>
        /// <returns>文字列</returns>
        private string GetDXFStringValue(int i)
        {
            return mValueMap.GetValueOrDefault(i, "");
        }

        /// <summary>
        /// DXFレイヤー名を返却する
        /// </summary>
        /// <returns>レイヤー名</returns>
        private string GetDXFLayerName()
        {
            return mValueMap.GetValueOrDefault(8, "");
        }

        /// <summary>
        /// DXF座標を返却する
        /// </summary>
        /// <param name="i">インデックス</param>
        /// <returns>座標</returns>
        private CadPoint GetDXFPoint(int i)
        {
            // Point i is read from codes 10 + i and 20 + i, so GetDXFPoint(1) reads codes 11 and
            // 21; a missing coordinate is 0.
            var x = GetDXFFloatValue(10 + i, 0);
            var y = GetDXFFloatValue(20 + i, 0);
            return new CadPoint(x, y);
        }

        /// <summary>
        /// 半径 (サイズ) を取得する
        /// </summary>
        /// <returns>半径</returns>
        private double GetDXFRadius()
        {
            // Code 40 serves as radius, text height, viewport size or $PDSIZE, depending on the
            // record being read; when it is missing the result is 0.
            return GetDXFFloatValue(40, 0);
        }

        /// <summary>
        /// 点サイズを返却する
        /// </summary>
        /// <returns>点サイズ</returns>
        private double GetDXFPointSize()
        {
            // A positive $PDSIZE is an absolute size, and a negative one is a percentage of the
            // viewport size: -5 with a viewport size of 200 gives 5 / 100 * 200 = 10. Zero gives
            // 0, so the marker keeps its default size.
            if (mDXFPointSize > 0)
            {
                return mDXFPointSize;
            }
            else if (mDXFPointSize < 0)
            {
                return -mDXFPointSize / 100 * mVPort.Size;
            }
            else
            {
                return 0;
            }
        }

        /// <summary>
        /// 線種を返却する
        /// </summary>
        /// <param name="i">線種のインデックス</param>
        /// <returns>線種</returns>
        private LineType GetLineType(int i)
        {
            return LineTypeManager.LineTypeList[i];
        }
    }
}
