/*
 * Turns the body of a jwc stream into host sheets, layers and shapes. Read loads the options,
 * registers the code-page provider that Shift_JIS decoding needs, parses the header and fixes the
 * coordinate transform, then ReadData walks the sections in file order. The file's 16 layer groups
 * become sheets and its 256 layers become host layers, and a shape with layer byte l goes to sheet
 * l / 16. Afterwards RemoveUnusedLayers can merge layers that share a name, drops empty sheets and
 * layers, and can fold all sheets into the first.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using PreCad.Document;
using PreCad.Plugin;
using PreCad.Shape;
using CadMath2D;
using PreCad.Setting;
using PreCad.Shape.Style;

namespace ExchangeJwc
{
    internal class JwcReader
    {
        private readonly IImportPluginHost      mHost;
        private JwcReadOptions                  mOpt    = new JwcReadOptions();

        /// <summary>
        /// Scale from file units to paper units, paper width divided by window width; GetJwcPoint
        /// and GetJwcRadius both apply it.
        /// </summary>
        private double                          mA;
        /// <summary>
        /// Subtracted after scaling, half the paper width and height; Read sets it before any
        /// section is parsed.
        /// </summary>
        private CadPoint                        mOffset = new CadPoint();
        private readonly int[]                  mShapeCount = new int[256];
        private class JwcStringInfo
        {
            public int      Pen;
            public float    Width;
            public float    Height;
            public float    Space;
            public JwcStringInfo( int pen, float width, float height, float space )
            {
                Pen    = pen;
                Width  = width;
                Height = height;
                Space  = space;
            }
        }
        /// <summary>
        /// Eleven text size slots selected by the pen byte of a string record; ReadStringAttribute
        /// overwrites all four fields of every slot on each import.
        /// </summary>
        private readonly JwcStringInfo[]   mStringInfoArray    =
                        {   new(  1, 4.0f, 4.0f, 0.0f ),
                            new(  1, 2.0f, 2.2f, 0.0f ),
                            new(  1, 2.5f, 2.5f, 0.0f ),
                            new(  2, 3.0f, 3.0f, 0.5f ),
                            new(  2, 4.0f, 4.0f, 0.5f ),
                            new(  3, 5.0f, 5.0f, 0.5f ),
                            new(  3, 6.0f, 6.0f, 1.0f ),
                            new(  4, 7.0f, 7.0f, 1.0f ),
                            new(  4, 8.0f, 8.0f, 1.0f ),
                            new(  7, 10.0f, 10.0f, 1.0f ),
                            new(  3, 5.0f, 5.0f, 0.5f ) };


        public JwcReader( IImportPluginHost host )
        {
            mHost = host;
        }
        public void Read( Stream fs )
        {
            var ms = mHost.GetModuleSetting();
            mOpt.Read( ms );
            // Must come before header.Read, because the header is decoded as Shift_JIS, which .NET
            // Core offers only after this registration.
            Encoding.RegisterProvider( CodePagesEncodingProvider.Instance );

            var header = new JwcHeader();
            header.Read( fs );
            // For a 420 x 297 paper and the default width 518, mA is about 0.8108 and the offset
            // is (-210, -148.5).
            mA = header.GetPaperSize().Width / header.mWindowWidth;
            mOffset = new CadPoint( -header.GetPaperSize().Width / 2, -header.GetPaperSize().Height / 2 );
            ReadData( fs, header );

            RemoveUnusedLayers();

            // Sheets[0] and Layers[0] exist here because RemoveUnusedLayers keeps at least one of
            // each.
            mHost.SetCurrentSheet( mHost.Sheets[0] );
            mHost.SetCurrentLayer( mHost.Layers[0] );
        }
        private void ReadData( Stream fs, JwcHeader header )
        {
            mHost.SetPaperSize( header.GetPaperSize(), true );
            // The sections must be read in this exact order, because each reader relies on the
            // stream sitting at the start of its own section.
            ReadVPoint( fs );
            ReadStringAttribute( fs );
            ReadLayerInfo( fs, header );
            ReadLineShape( fs, header );
            ReadArcShape( fs, header );
            ReadStringShape( fs, header );
            ReadRMarkShape( fs, header );
            ReadLayerName( fs );
            ReadLayerGroupName( fs );
        }
        private void ReadVPoint( Stream fs )
        {
            // 909 bytes of view data that the import does not use are skipped.
            _ = fs.Seek( 909, SeekOrigin.Current );
        }
        private void ReadStringAttribute( Stream fs )
        {
            // Four arrays of eleven 16-bit values each, holding pen, width, height and spacing;
            // sizes are stored in tenths, so 35 becomes 3.5.
            var data = new byte[22];
            _ = fs.Read( data, 0, 22 );
            for( int i = 0; i < 11; i++ )
                mStringInfoArray[i].Pen = BitConverter.ToInt16( data, i * 2 );
            _ = fs.Read( data, 0, 22 );
            for( int i = 0; i < 11; i++ )
                mStringInfoArray[i].Width = BitConverter.ToInt16( data, i * 2 ) * 0.1f;
            _ = fs.Read( data, 0, 22 );
            for( int i = 0; i < 11; i++ )
                mStringInfoArray[i].Height = BitConverter.ToInt16( data, i * 2 ) * 0.1f;
            _ = fs.Read( data, 0, 22 );
            for( int i = 0; i < 11; i++ )
                mStringInfoArray[i].Space = BitConverter.ToInt16( data, i * 2 ) * 0.1f;
        }

        /// <summary>
        /// Creates all 256 layers and 16 sheets up front, so later records can address them
        /// directly by file number; Layers[i] and Sheets[i] point at these only when both lists
        /// start empty.
        /// </summary>
        private void ReadLayerInfo( Stream fs, JwcHeader header )
        {
            for( int i = 0; i < 256; i++ )
            {
                var newLayer = mHost.CreateNewLayer();
                mHost.Layers.Add( newLayer );
            }
            for( int i = 0;i < 16; i++ )
            {
                var newSheet = mHost.CreateNewSheet();
                mHost.Sheets.Add( newSheet );
            }

            var data = new byte[256];

            // Integer scales take two bytes and float scales four. A zero or negative scale
            // becomes 1, and each sheet scale is set to 1 / s, so a stored 50 gives 0.02.
            if( header.IntScale )
            {
                for( int i = 0; i < 16; i++ )
                {
                    _ = fs.Read( data, 0, 2 );
                    // Assembled low byte first, so the bytes 0xF4 0x01 give 500.
                    int s = data[0] + data[1] * 256;
                    if( s <= 0 ) s = 1;
                    mHost.Sheets[i].SetScale( 1.0 / s, true );
                }
            }
            else
            {
                for( int i = 0; i < 16; i++ )
                {
                    _ = fs.Read( data, 0, 4 );
                    float s = BitConverter.ToSingle( data, 0 );
                    if( s <= 0 ) s = 1;
                    mHost.Sheets[i].SetScale( 1.0 / s, true );
                }

            }
            _ = fs.Seek( 16 + 256, SeekOrigin.Current );

            // One byte per sheet, then one per layer; any non-zero byte means visible.
            _ = fs.Read( data, 0, 16 );
            for( int i = 0; i < 16; i++ )
                mHost.Sheets[i].Visible = data[i] != 0;

            _ = fs.Read( data, 0, 256 );
            for( int i = 0; i < 256; i++ ) 
                mHost.Layers[i].Visible = data[i] != 0;

            // A trailing 16 bytes are skipped so the stream reaches the line records.
            _ = fs.Seek( 16, SeekOrigin.Current );
        }
        private void ReadLineShape( Stream fs, JwcHeader header )
        {
            // Each line record is 22 bytes: four floats for the two ends, then the pen, type and
            // layer bytes, with bytes 19 to 21 not read.
            var data = new byte[5 * 4 + 2];
            // Rejects a negative count, or one whose records would run past the end of the stream,
            // before any shape is added.
            CheckRecordCount( fs, header.NumLine, 18 + 4 );
            for( int i = 0; i < header.NumLine; i++ )
            {
                _ = fs.Read( data, 0, 18 + 4 );
                float x1    = BitConverter.ToSingle( data, 0 );
                float y1    = BitConverter.ToSingle( data, 4 );
                float x2    = BitConverter.ToSingle( data, 8 );
                float y2    = BitConverter.ToSingle( data, 12 );
                int pen = data[16] & 0xFF;
                int typ = data[17] & 0xFF;
                // The layer is a single byte from 0 to 255, so AddShape can always index one of
                // the 256 layers and sheet layer / 16.
                int layer   = data[18] & 0xFF;

                var line = new LineShape();
                line.P0.Set( GetJwcPoint( x1, y1 ) );
                line.P1.Set( GetJwcPoint( x2, y2 ) );

                SetLineStyle( line, header, pen, typ );
                AddShape( line, layer );
            }
        }
        private void ReadArcShape( Stream fs, JwcHeader header )
        {
            // Angles are stored in 16.16 fixed point degrees, so a raw 5898240 is 90.
            double a = 1.0 / 65536.0;
            // 32-byte records: centre, radius, flatness, three angles, then pen, type and layer,
            // with bytes 29 to 31 not read.
            var data = new byte[8 + 24];
            CheckRecordCount( fs, header.NumArc, 32 );
            for( int i = 0; i < header.NumArc; i++ )
            {
                _ = fs.Read( data, 0, 32 );

                float x         = BitConverter.ToSingle( data, 0 );
                float y         = BitConverter.ToSingle( data, 4 );
                float r         = BitConverter.ToSingle( data, 8 );
                // The masks keep the values non-negative: an int16 of -1 becomes 65535, and the
                // 32-bit angles are widened to long before masking.
                int f           = (BitConverter.ToInt16( data, 12 ) & 0xffff);
                long sa         = (BitConverter.ToInt32( data, 14 ) & 0xffffffff);
                long ea         = (BitConverter.ToInt32( data, 18 ) & 0xffffffff);
                long ad         = (BitConverter.ToInt32( data, 22 ) & 0xffffffff);
                int pen         = data[26] & 0xFF;
                int typ         = data[27] & 0xFF;
                int layer       = data[28] & 0xFF;

                // Equal start and end angles mean a full circle, which becomes a CircleShape whose
                // Angle takes ad * a negated, while the arc branch uses it unnegated.
                if( sa == ea )
                {
                    var arc = new CircleShape();
                    arc.P0 = GetJwcPoint( x, y );
                    arc.Radius = GetJwcRadius( r );
                    // Flatness is stored in ten-thousandths, so 5000 becomes 0.5.
                    arc.Flatness = f * 0.0001;
                    arc.Angle = -(ad * a);

                    SetLineStyle( arc, header, pen, typ );
                    AddShape( arc, layer );
                }
                else
                {
                    var startAngle = CadMath.NormalizeAngle360( sa * a );
                    var endAngle    = CadMath.NormalizeAngle360( ea * a );
                    // Sweep is end minus start, plus 360 when negative, so start 300 and end 30
                    // give -270 + 360 = 90.
                    var sweepAngle = endAngle - startAngle < 0 ? (endAngle - startAngle) + 360.0 : (endAngle - startAngle);

                    var arc = new ArcShape();
                    arc.P0 = GetJwcPoint( x, y );
                    arc.Radius = GetJwcRadius( r );
                    arc.Flatness = f * 0.0001;
                    arc.Angle       = ad * a;
                    arc.StartAngle  = startAngle;
                    arc.SweepAngle  = sweepAngle;

                    SetLineStyle( arc, header, pen, typ );
                    AddShape( arc, layer );
                }
            }
        }
        private void ReadStringShape( Stream fs, JwcHeader header )
        {
            // All string records are read as one block and then the whole string area; both sizes
            // are checked against the remaining stream first, and a negative area length fails
            // that check.
            CheckRecordCount( fs, header.NumString, 24 );
            var data = new byte[24 * header.NumString];
            _ = fs.Read( data, 0, 24 * header.NumString );
            // The cast to long happens before subtracting, so the difference cannot overflow int.
            CheckRecordCount( fs, (long)header.StringEnd - header.StringStart, 1 );
            var strbuf = new byte[header.StringEnd - header.StringStart];
            _ = fs.Read( strbuf, 0, header.StringEnd - header.StringStart );

            for( int i = 0;i < header.NumString; i++ )
            {
                float x1    = BitConverter.ToSingle( data, i * 24 + 0 );
                float y1    = BitConverter.ToSingle( data, i * 24 + 4 );
                float x2    = BitConverter.ToSingle( data, i * 24 + 8 );
                float y2    = BitConverter.ToSingle( data, i * 24 + 12 );
                // sa and so locate the text with the same hex-pair rule as the header, so so 26,
                // sa 3 and StringStart 400 give index 19.
                int sa      = BitConverter.ToInt16( data, i * 24 + 16 ) & 0xFFFF;
                int so      = BitConverter.ToInt16( data, i * 24 + 18 ) & 0xFFFF;
                int pen     = data[i * 24 + 20] & 0xFF;
                int layer   = data[i * 24 + 21] & 0xFF;
                int style   = data[i * 24 + 22] & 0xFF;

                var st      = GetJwcPoint( x1, y1 );
                var ed      = GetJwcPoint( x2, y2 );

                var text = new TextShape();
                text.P0.Set( st );
                text.Basis = ShapeBasis.BottomLeft;     // jwcのテキストは常に左下
                // The pen byte selects a size slot, whose own pen number then selects the colour;
                // with width 2.0 and height 2.2, the width scale is about 0.91.
                text.TextStyle.Color = header.ConvertColor( mStringInfoArray[pen].Pen );
                text.TextStyle.FontHeight = mStringInfoArray[pen].Height;
                text.TextStyle.FontWidthScale = mStringInfoArray[pen].Width / mStringInfoArray[pen].Height;
                text.TextStyle.FontSpace = mStringInfoArray[pen].Space;
                text.TextStyle.FontName = "ＭＳ ゴシック";

                // The text angle comes from the vector from start to end, and vertical text styles
                // add 90 degrees.
                var unit = ed - text.P0;
                text.Angle = unit.GetAngle360();
                if( text.TextStyle.IsTextVertical )
                    text.Angle += 90;

                int index = so * 16 + sa - header.StringStart;
                if( index < 0 || index > strbuf.Length )
                    throw new FileFormatException( "error : string data" );
                // The text runs until a zero byte or the end of the area; a zero length leaves
                // Text at its default.
                int len = 0;
                while( index + len < strbuf.Length && strbuf[index + len] != 0 ) len++;
                if( len > 0 )
                {
                    var sbuf = new byte[len];
                    Array.Copy( strbuf, index, sbuf, 0, len );
                    text.Text = Encoding.GetEncoding( "Shift_JIS" ).GetString( sbuf );
                }

                // AddShape must come after all style settings, because it sizes the text with the
                // host's draw context.
                AddShape( text, layer );
            }
        }
        private void ReadRMarkShape( Stream fs, JwcHeader header )
        {
            var data = new byte[12];
            // Point-mark records are 12 bytes: two floats, then the layer byte before the pen
            // byte, the reverse of the line record order.
            CheckRecordCount( fs, header.NumRMark, 12 );
            for( int i = 0; i < header.NumRMark; i++ )
            {
                _ = fs.Read( data, 0, 12 );
                float x1        = BitConverter.ToSingle( data, 0 );
                float y1        = BitConverter.ToSingle( data, 4 );
                int layer       = data[8] & 0xFF;
                int pen         = data[9] & 0xFF;

                var mark = new MarkerShape();
                mark.MarkerStyle.TypeName = "dot";
                mark.P0.Set( GetJwcPoint( x1, y1 ) );
                mark.LineStyle.Color = header.ConvertColor( pen );

                AddShape( mark, layer );
            }
        }

        /// <summary>
        /// 256 names of 8 bytes each, zero-terminated unless all 8 bytes are used; an empty name
        /// becomes LayerN-M from its group and position, so layer 35 is named Layer2-3.
        /// </summary>
        private void ReadLayerName( Stream fs )
        {
            var data = new byte[256 * 8];
            _ = fs.Read( data, 0, 256 * 8 );
            for( int i = 0; i < 256; i++ )
            {
                int j;
                for( j = 0; j < 8; j++ )
                {
                    if( data[i * 8 + j] == 0 )
                        break;
                }
                byte[] strbuf = new byte[j];
                Array.Copy( data, i * 8, strbuf, 0, j );

                mHost.Layers[i].Name = j == 0 ? $"Layer{i / 16}-{i % 16}" : Encoding.GetEncoding( "Shift_JIS" ).GetString( strbuf );
            }
        }
        /// <summary>
        /// 16 group names of 16 bytes each become sheet names; an empty name becomes LayerGroupN.
        /// </summary>
        private void ReadLayerGroupName( Stream fs )
        {
            var data = new byte[16 * 16];
            _ = fs.Read( data, 0, 16 * 16 );
            for( int i = 0; i < 16; i++ )
            {
                int j;
                for( j = 0; j < 16; j++ )
                {
                    if( data[i * 16 + j] == 0 )
                        break;
                }
                byte[] strbuf = new byte[j];
                Array.Copy( data, i * 16, strbuf, 0, j );

                mHost.Sheets[i].Name = j == 0 ? $"LayerGroup{i}" : Encoding.GetEncoding( "Shift_JIS" ).GetString( strbuf );
            }
        }
        /// <summary>
        /// Uses Length and Position, so the stream must be seekable. The product is computed in
        /// long, so a large int count times a record size cannot overflow.
        /// </summary>
        private static void CheckRecordCount( Stream fs, long count, long size )
        {
            if( count < 0 || count * size > fs.Length - fs.Position )
                throw new FileFormatException( "error : data size" );
        }
        /// <summary>
        /// Scales by mA, then shifts by mOffset: with mA 0.8108 and offset (-210, -148.5), file
        /// point (0, 0) maps to (-210, -148.5) and (518, 0) maps to about (210, -148.5).
        /// </summary>
        private CadPoint GetJwcPoint( float x, float y )
        {
            return new CadPoint( x * mA + mOffset.X, y * mA + mOffset.Y );
        }
        private double GetJwcRadius( float r )
        {
            return r * mA;
        }
        /// <summary>
        /// Colour, host line type and, for additional lines, the ATTR_LINE_TYPE_SCALE_IGNORE flag
        /// go into one LineStyle stored under a fixed attribute key.
        /// </summary>
        private void SetLineStyle( CadShape s, JwcHeader header, int pen, int typ )
        {
            const int ATTR_LINESTYLE = 100;
            const int ATTR_LINE_TYPE_SCALE_IGNORE = 4096;
            var lineType    = header.ConvertLineStyle( mHost, typ );
            var hidden      = header.IsAdditionalLine( pen, typ );
            var lineStyle   = new LineStyle(header.ConvertColor(pen),0, lineType, hidden ? ATTR_LINE_TYPE_SCALE_IGNORE : 0);
            s.SetAttribute( ATTR_LINESTYLE, lineStyle );
        }
        /// <summary>
        /// File layer 35 goes to sheet 2 and layer 35. The text size is set up only after the shape
        /// has been added, using the draw context for that sheet and layer.
        /// </summary>
        private void AddShape( CadShape s, int layer )
        {
            var sheet = mHost.Sheets[layer / 16];
            var newLayer = mHost.Layers[layer];
            mHost.AddShape( sheet, newLayer, s );
            mShapeCount[layer]++;

            if( s is TextShape ts )
                ts.InitSize( mHost.GetDrawContext( sheet, newLayer ) );
        }
        private void RemoveUnusedLayers()
        {
            // Each layer is mapped to the first layer with the same name, and on every sheet the
            // shapes of a later duplicate move into that first layer; the count pass below then
            // removes the emptied duplicates.
            if( mOpt.LayerNameMatching )
            {
                // 同名レイヤをまとめる
                var cnvTable = new Dictionary<CadLayer, CadLayer>();
                cnvTable[mHost.Layers[0]] = mHost.Layers[0];//0レイヤは必ず残す
                for( int i = 1; i < mHost.Layers.Count; i++ )
                {
                    var newLayer = mHost.Layers[i];
                    cnvTable[newLayer] = newLayer;
                    // Searching only lower indexes makes the earliest layer with a name the
                    // target, so every duplicate maps straight to it rather than to another
                    // duplicate.
                    for( int j = 0; j < i; j++ )
                        if( mHost.Layers[j].Name == newLayer.Name )
                        {
                            cnvTable[newLayer] = mHost.Layers[j];
                            break;
                        }
                }
                foreach( var srcLayer in mHost.Layers )
                {
                    var dstLayer = cnvTable[srcLayer];
                    if( dstLayer != srcLayer )
                    {
                        // 移動元レイヤのシェイプを移動先レイヤから照合して同名のレイヤに追加する
                        foreach( var sheet in mHost.Sheets )
                        {
                            var srcShapes = mHost.GetShapes( sheet, srcLayer );
                            var dstShapes = mHost.GetShapes( sheet, dstLayer );
                            foreach( var item in srcShapes )
                            {
                                dstShapes.Add( item );
                            }
                            srcShapes.Clear();
                        }
                    }
                }
            }
            // シェイプが追加されていない空のシートとレイヤを削除
            var checkTableSheet = new Dictionary<Sheet, int>();
            var checkTableLayer = new Dictionary<CadLayer, int>();
            foreach( var item in mHost.Sheets )
                checkTableSheet[item] = 0;
            foreach( var item in mHost.Layers )
                checkTableLayer[item] = 0;
            foreach( var sheet in mHost.Sheets )
                foreach( var layer in mHost.Layers )
                {
                    var shapes = mHost.GetShapes( sheet, layer );
                    checkTableLayer[layer] += shapes.Count;
                    checkTableSheet[sheet] += shapes.Count;
                }
            // Removed from the end, the first sheet and layer are kept when the file has no shapes.
            foreach( var item in checkTableSheet.Reverse() )
                if( item.Value == 0 && mHost.Sheets.Count > 1 )
                    mHost.Sheets.Remove( item.Key );
            foreach( var item in checkTableLayer.Reverse() )
                if( item.Value == 0 && mHost.Layers.Count > 1 )
                    mHost.Layers.Remove( item.Key );

            // 全てのシートをシート 0 にまとめる
            if( mOpt.ExpandLayerGroup )
            {
                //シートが残っている場合は全てのシェイプをシート0に移してシート0のみにする
                for( int i1 = 1; i1 < mHost.Sheets.Count; i1++ )
                {
                    // Sheet 0 is the first surviving sheet, and shapes keep their layer when they
                    // move.
                    var dstSheet    = mHost.Sheets[0];
                    var srcSheet    = mHost.Sheets[i1];
                    foreach( var layer in mHost.Layers )
                    {
                        var srcShapes = mHost.GetShapes( srcSheet, layer );
                        var dstShapes = mHost.GetShapes( dstSheet, layer );
                        foreach( var item in srcShapes )
                        {
                            dstShapes.Add( item );
                        }
                        srcShapes.Clear();
                    }
                }
                // Removing from the end down to index 1 keeps the indexes still to be visited from
                // shifting.
                for( int i1 = mHost.Sheets.Count - 1; i1 >= 1; i1-- )
                    mHost.Sheets.RemoveAt( i1 );
            }
        }
    }
}
