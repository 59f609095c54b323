/*
 * Converts the host's layers, line types and shapes into a text DXF stream in one of two forms
 * chosen by isUtf8. The plain form writes a header, tables, an empty BLOCKS section and entities.
 * The UTF-8 form adds object handles, owner references, subclass markers, extra tables, model and
 * paper space block definitions and an OBJECTS section. Write is the only entry point: it maps
 * layer names, takes the scale and origin, then calls the section writers in file order, and every
 * writer emits code/value line pairs through WriteTag and WriteCode. The handle counter
 * mTableHandle and the line-type name map filled by the LTYPE table are shared across sections, so
 * the order of the section writers matters.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using CadMath2D;
using PreCad;
using PreCad.Shape;
using PreCad.Document;
using PreCad.Utility;
using PreCad.Shape.Style;
using PreCad.Shape.Helpers;
using PreCad.Plugin;

namespace ExchangeDxf
{
	public class DxfWriter
	{
		private readonly IExportPluginHost mHost;
		/// <summary>
		/// Drawing units per DXF unit, taken from the first sheet in Write; ConvertPoint and
		/// ConvertLength divide every coordinate and length by it.
		/// </summary>
		private double mScale;

		/// <summary>
		/// When set, Write gives each layer that IsNonAsciiString flags a free decimal number as
		/// its DXF name.
		/// </summary>
		readonly bool IsConvertNonAsciiLayer;
		/// <summary>
		/// Filled by Write for every host layer, with either the original name or a numbered
		/// substitute; GetLayerName reads it for every layer reference.
		/// </summary>
		Dictionary<CadLayer, string> mLayerNameMap = new Dictionary<CadLayer, string>();
		/// <summary>
		/// Returns the DXF name Write chose for the layer, or the layer's own name for a layer
		/// Write did not register.
		/// </summary>
		string GetLayerName(CadLayer layer)
		{
			// 全角文字が含まれるレイヤは '1' のように数字に置き換える

			if (mLayerNameMap.ContainsKey(layer))
			{
				return mLayerNameMap[layer];
			}
			else
			{
				return layer.Name;
			}
		}

		/// <summary>
		/// True when any character is outside ASCII, when the string is empty or whitespace only,
		/// or when it starts with whitespace. For example "A B" gives false, while " AB" and ""
		/// give true.
		/// </summary>
		bool IsNonAsciiString(string s)
		{
			// s に全角文字が含まれるか、空白文字かどうか
			foreach (var ch in s)
			{
				if (char.IsAscii(ch) == false)
					return true;
			}

			if (string.IsNullOrWhiteSpace(s))
				return true;

			if (char.IsWhiteSpace(s[0]))
				return true;

			return false;
		}

		/// <summary>
		/// Half the paper size, set in Write; ConvertPoint adds it to every point before scaling.
		/// </summary>
		CadPoint mOrigin = new CadPoint();
		/// <summary>
		/// Maps host line-type names to the record names written in the LTYPE table.
		/// WriteLTypeTable fills it and GetLineStyleName reads it, so the LTYPE table must be
		/// written before layers and entities.
		/// </summary>
		readonly Dictionary<string, string> mLineStyleNameMap = new Dictionary<string, string>();
		readonly DxfColorTable mDxfColorTable = new DxfColorTable();
		readonly string DXF_LINETYPENAME_CONTINUOUS = "continuous";
		/// <summary>
		/// Written as $LTSCALE in the header.
		/// </summary>
		double mLtScale = 1;
		/// <summary>
		/// Fixed handles of the model and paper space block records; entities and blocks name them
		/// as owner under code 330.
		/// </summary>
		readonly int mHandleModelSpace = 0x0F;
		readonly int mHandlePaperSpace = 0x10;
		/// <summary>
		/// Running handle counter for UTF-8 output. Every table record, entity, vertex and block
		/// begin/end marker takes the next value, starting at 0x64, above the fixed table handles.
		/// </summary>
		int mTableHandle = 0x64;
		/// <summary>
		/// Selects the richer output with handles, subclass markers and the extra tables and
		/// sections; when false, most of those writers return early.
		/// </summary>
		bool mIsUtf8;
		/// <summary>
		/// When false, layer records in UTF-8 output get code 370 as 0 and shape entities get no
		/// 370 at all.
		/// </summary>
		bool mIsWriteLineWidth;

		/// <summary>
		/// Only stores the options; nothing is read from the host until Write.
		/// </summary>
		public DxfWriter(IExportPluginHost host, bool isConvertNonAsciiLayer, double ltScale, bool isUtf8, bool isWriteLineWidth= true)
		{
			this.mHost = host;
			this.IsConvertNonAsciiLayer = isConvertNonAsciiLayer;
			this.mLtScale = ltScale;
			this.mIsUtf8 = isUtf8;
			this.mIsWriteLineWidth = isWriteLineWidth;
		}

		/// <summary>
		/// Builds the layer name map, then writes the sections in file order. mLayerNameMap is
		/// filled with Add, which throws on a key already present, so a second Write on the same
		/// instance throws.
		/// </summary>
		public void Write(TextWriter tw)
		{
			// Next candidate number for a renamed layer. It only grows, so two renamed layers
			// never get the same number.
			int layerNameCount = 1;
			foreach (var layer in mHost.Layers)
			{
				if (IsConvertNonAsciiLayer && IsNonAsciiString(layer.Name))
				{
					// Skips numbers that are already real layer names. Example: for layers " x",
					// "1" and "y", " x" gets "2" because 1 is taken, and the counter moves on to
					// 3.
					while (mHost.Layers.Any(x => x.Name == layerNameCount.ToString()))
					{
						++layerNameCount;
					}
					mLayerNameMap.Add(layer, layerNameCount.ToString());
					++layerNameCount;
				}
				else
				{
					mLayerNameMap.Add(layer, layer.Name);
				}
			}

			// Scale and origin come from the first sheet and the paper size, and they are used for
			// every sheet that WriteEntities writes.
			Sheet sheet = this.mHost.Sheets[0];
			mScale = sheet.GetScale();
			mOrigin = new CadPoint(mHost.PaperSize.GetSize().Width / 2, mHost.PaperSize.GetSize().Height / 2);

			// In UTF-8 mode the handles come from the running counter, but $HANDSEED in the
			// header needs the next free handle before any table is written. This first pass into
			// Stream.Null only advances the counter to its final value. Its text is thrown away.
			if (mIsUtf8)
			{
				// この2つを実行しないと、ハンドル情報が分からない。
				using (var s = new StreamWriter(Stream.Null))
				{
					// Both passes must start from the same counter value and emit the same records
					// in the same order, or the $HANDSEED written by WriteHeader would not match
					// the handles that follow.
					mTableHandle = 0x64;
					WriteTables(s);
					WriteBlocks(s);
					WriteEntities(s);
					WriteObjects(s);

					// The header is written only after the dry pass, when mTableHandle holds the
					// first handle past everything that follows.
					WriteHeader(tw);
					mTableHandle = 0x64;
					WriteTables(tw);
					WriteBlocks(tw);
					WriteEntities(tw);
					WriteObjects(tw);
					WriteEof(tw);
				}
			}
			else
			{
				// The plain form leaves out WriteObjects, which would return at once in this mode
				// anyway.
				WriteHeader(tw);
				WriteTables(tw);
				WriteBlocks(tw);
				WriteEntities(tw);
				WriteEof(tw);
			}
		}

		// Start of Section HEADER
		void WriteHeader(TextWriter tw)
		{
			// Extents and limits run from 0,0 to the paper size in DXF units. For example, 420 ×
			// 297 at scale 2 gives 210 × 148.5.
			var rc = this.mHost.PaperSize.GetSize();

			WriteSection(tw, "HEADER");

			if (this.mIsUtf8)
			{
				WriteTag(tw, 9, "$ACADVER");
				WriteTag(tw, 1, "AC1021");

				WriteTag(tw, 9, "$DWGCODEPAGE");
				WriteTag(tw, 3, "UTF-8");

				WriteTag(tw, 9, "$HANDSEED");
				// Next free handle; it is meaningful only because Write runs the dry pass before
				// calling this.
				WriteHex(tw, 5, mTableHandle);
			}

			WriteTag(tw, 9, "$EXTMIN");
			WriteTag(tw, 10, 0);
			WriteTag(tw, 20, 0);

			WriteTag(tw, 9, "$EXTMAX");
			WriteTag(tw, 10, rc.Width / this.mScale);
			WriteTag(tw, 20, rc.Height / this.mScale);

			WriteTag(tw, 9, "$LTSCALE");
			WriteTag(tw, 40, mLtScale);

			WriteTag(tw, 9, "$LIMMIN");
			WriteTag(tw, 10, 0);
			WriteTag(tw, 20, 0);

			WriteTag(tw, 9, "$LIMMAX");
			WriteTag(tw, 10, rc.Width / this.mScale);
			WriteTag(tw, 20, rc.Height / this.mScale);

			WriteTag(tw, 9, "$DIMSCALE");
			WriteTag(tw, 40, 1);

			WriteEndSec(tw);
		}
		// End of Section HEADER

		// Start of Section TABLES
		void WriteTables(TextWriter tw)
		{
			WriteSection(tw, "TABLES");

			// Each table gets a fixed handle from 0x01 to 0x0A. Its records take handles from the
			// running counter and name the table handle as owner. LTYPE has to stay before LAYER
			// because the layer records read the names LTYPE puts in mLineStyleNameMap.
			WriteLTypeTable(tw, 0x05);
			WriteStyleTable(tw, 0x03);
			WriteLayerTable(tw, 0x02);
			WriteViewTable(tw, 0x06);
			WriteUcsTable(tw, 0x07);
			WriteAppIdTable(tw, 0x09);
			WriteBlockRecordTable(tw, 0x01);
			WriteVPortTable(tw, 0x08);
			WriteDimStyleTable(tw, 0x0A);

			WriteEndSec(tw);
		}

		/// <summary>
		/// Opens a TABLE with its name. In UTF-8 mode it also writes the fixed table handle, an
		/// owner of 0 and the symbol-table marker. The caller then writes the entry count under
		/// code 70 and closes the table with ENDTAB.
		/// </summary>
		void StartTable(TextWriter tw, string name, int handle)
		{
			WriteTag(tw, 0, "TABLE");
			WriteTag(tw, 2, name);

			if (mIsUtf8)
			{
				WriteHex(tw, 5, handle);
				WriteHex(tw, 330, 0);
				WriteTag(tw, 100, "AcDbSymbolTable");
			}
		}

		/// <summary>
		/// Opens one table record. In UTF-8 mode the record takes the next counter value as its
		/// handle and names the table handle as owner; in plain mode the counter is left alone.
		/// Returns the counter value as it was on entry.
		/// </summary>
		int StartTableRecord(TextWriter tw, string tag, string name, int handle, string subClass)
		{
			var h = mTableHandle;

			WriteTag(tw, 0, tag);
			if (this.mIsUtf8)
			{
				WriteHex(tw, 5, mTableHandle++);
				WriteHex(tw, 330, handle);
				WriteTag(tw, 100, "AcDbSymbolTableRecord");
				WriteTag(tw, 100, subClass);
			}
			WriteTag(tw, 2, name);
			return h;
		}

		void WriteLTypeTable(TextWriter tw, int handle)
		{
			// The loop below skips index 0, and only DashLineType entries get records.
			var lts = PreCad.Shape.Style.LineTypeManager.LineTypeList;

			StartTable(tw, "LTYPE", handle);

			WriteTag(tw, 70, lts.Count);

			// ByBlock and ByLayer records are written only in UTF-8 output.
			if (mIsUtf8)
			{
				// ByBlock
				StartTableRecord(tw, "LTYPE", "ByBlock", handle, "AcDbLinetypeTableRecord");
				{
					WriteTag(tw, 70, 0);
					WriteTag(tw, 3, "");
					WriteTag(tw, 72, 65);
					WriteTag(tw, 73, 0);
					WriteTag(tw, 40, 0.0);
				}

				// ByLayer
				StartTableRecord(tw, "LTYPE", "ByLayer", handle, "AcDbLinetypeTableRecord");
				{
					WriteTag(tw, 70, 0);
					WriteTag(tw, 3, "");
					WriteTag(tw, 72, 65);
					WriteTag(tw, 73, 0);
					WriteTag(tw, 40, 0.0);
				}
			}

			// CONTINUOUS
			StartTableRecord(tw, "LTYPE", DXF_LINETYPENAME_CONTINUOUS, handle, "AcDbLinetypeTableRecord");
			{
				WriteTag(tw, 70, 64);
				WriteTag(tw, 3, "----------");
				WriteTag(tw, 72, 65);
				WriteTag(tw, 73, 0);
				WriteTag(tw, 40, 0.0);
			}

			// The solid line type always maps to the continuous record.
			mLineStyleNameMap[LineTypeManager.LineTypeSolid.Name] = DXF_LINETYPENAME_CONTINUOUS;

			// 第一要素は ByBlock,Second は ByLayer , 第3要素以降はユーザ DashLineType定義
			for (int i = 1; i < lts.Count; ++i)
			{
				// Each dash type becomes a record named "dratemex_" plus its list index; the map
				// lets layers and shapes find that record name from the host name.
				if (lts[i] is DashLineType dash)
				{
					var ds = dash.Pattern;
					var name = "dratemex_" + i;
					mLineStyleNameMap[dash.Name] = name;

					// ユーザ DashLineType
					StartTableRecord(tw, "LTYPE", name, handle, "AcDbLinetypeTableRecord");
					{
						 WriteTag(tw, 70, 64);
						 WriteTag(tw, 3, dash.Name);
						 WriteTag(tw, 72, 65);
						 if (ds == null)
						 {
							 WriteTag(tw, 73, 0);
							 WriteTag(tw, 40, 0.0);
						 }
						 else
						 {
							 // Code 73 is the element count and code 40 the total pattern length,
							 // summed from the raw values.
							 WriteTag(tw, 73, ds.Length);
							 WriteTag(tw, 40, ds.Sum());

							 // xdata は要素が偶数のはずだが、たまに奇数が入っている場合がある。
							 // そこで、偶数要素は正の値、 数要素は負の値に統一する

							 // ds.Count の要素は正負交互にならなければならない。
							 for (int j = 0; j < ds.Length; ++j)
							 {
								 // Even indices are dashes written positive and odd indices are
								 // gaps written negative. The pattern {5, 2, 1, 2} gives 5, -2, 1,
								 // -2 with a total of 10.
								 if ((j & 1) == 0)
								 {
									 WriteTag(tw, 49, ds[j]);
									 if (mIsUtf8)
									 {
										 WriteTag(tw, 74, 0);
									 }
								 }
								 else
								 {
									 WriteTag(tw, 49, -ds[j]);
									 if (mIsUtf8)
									 {
										 WriteTag(tw, 74, 0);
									 }
								 }
							 }
						 }
					}
				}
			}

			WriteTag(tw, 0, "ENDTAB");
		}

		/// <summary>
		/// Writes two fixed text styles, STANDARD and TATEGAKI, which differ only in their code 4
		/// value.
		/// </summary>
		void WriteStyleTable(TextWriter tw, int handle)
		{
             StartTable(tw, "STYLE", handle);

			// Geometory text style, Font information
			WriteTag(tw, 70, 2);

            StartTableRecord(tw, "STYLE", "STANDARD", handle, "AcDbTextStyleTableRecord");
            {
				WriteTag(tw, 70, 64);
				WriteTag(tw, 40, 0.0);
				WriteTag(tw, 41, 1.0);
				WriteTag(tw, 42, 0.0);
				WriteTag(tw, 50, 0.0);
				WriteTag(tw, 71, 0);
				WriteTag(tw, 3, "TXT");
				WriteTag(tw, 4, "BIGFONT");
			}

            StartTableRecord(tw, "STYLE", "TATEGAKI", handle, "AcDbTextStyleTableRecord");
            {
				WriteTag(tw, 70, 64);
				WriteTag(tw, 40, 0.0);
				WriteTag(tw, 41, 1.0);
				WriteTag(tw, 42, 0.0);
				WriteTag(tw, 50, 0.0);
				WriteTag(tw, 71, 0);
				WriteTag(tw, 3, "TXT");
				WriteTag(tw, 4, "EXTFONT");
			}

			WriteTag(tw, 0, "ENDTAB");
		}

		/// <summary>
		/// UTF-8 only: registers three application names.
		/// </summary>
		void WriteAppIdTable(TextWriter tw, int handle)
		{
			if (!mIsUtf8) return;

			StartTable(tw, "APPID", handle);

			WriteTag(tw, 70, 3);
			StartTableRecord(tw, "APPID", "ACAD", handle, "AcDbRegAppTableRecord");
			{
				WriteTag(tw, 70, 0);
			}

			StartTableRecord(tw, "APPID", "AcCmTransparency", handle, "AcDbRegAppTableRecord");
			{
				WriteTag(tw, 70, 0);
			}

			StartTableRecord(tw, "APPID", "PLOTTRANSPARENCY", handle, "AcDbRegAppTableRecord");
			{
				WriteTag(tw, 70, 0);
			}

			WriteTag(tw, 0, "ENDTAB");
		}

		/// <summary>
		/// Writes one record per host layer. In UTF-8 output, when no host layer is named "0", a
		/// default layer "0" is written first and the entry count goes up by one.
		/// </summary>
		void WriteLayerTable(TextWriter tw, int handle)
		{
			var n = this.mHost.Layers.Count;
			StartTable(tw, "LAYER", handle);

			// 念のためDefault の 0 レイヤがなかったら自動的に生成する
			var defzeroCount = mHost.Layers.IndexOf((layer) => layer.Name == "0");
			if (this.mIsUtf8 && defzeroCount < 0)
			{
				WriteTag(tw, 70, n + 1);

				StartTableRecord(tw, "LAYER", "0", handle, "AcDbLayerTableRecord");
				WriteTag(tw, 70, 64);
				WriteTag(tw, 62, 7);
				WriteTag(tw, 6, DXF_LINETYPENAME_CONTINUOUS);
				if (mIsUtf8)
				{
					WriteLineWidth(tw, -3);
					WriteTag(tw, 390, 0);
				}
			}
			else
			{
				WriteTag(tw, 70, n);
			}

			foreach (var layer in mHost.Layers)
			{
				StartTableRecord(tw, "LAYER", GetLayerName(layer), handle, "AcDbLayerTableRecord");
				{
					WriteTag(tw, 70, 64);
					// An invisible layer gets colour -1, a negative colour, which DXF reads as a
					// layer turned off. A visible layer with a transparent colour falls back to
					// index 7.
					if (layer.Visible)
					{
						if (ColorHelper.IsTransparent(layer.Color))
						{
							WriteTag(tw, 62, 7);
						}
						else
						{
							WriteTag(tw, 62, ConvertToDXFColor(layer.Color));
						}
					}
					else
					{
						WriteTag(tw, 62, -1);
					}
					WriteTag(tw, 6, GetLineStyleName(layer.LineType.Name));

					if (mIsUtf8)
					{
						// Non-printable layers, and any layer named DEFPOINTS in any letter case,
						// get code 290 = 0.
						if (layer.Printable == false || string.Compare(layer.Name, "DEFPOINTS", true) == 0)
						{
							WriteTag(tw, 290, 0);
						}

						WriteLineWidth(tw, layer.LineWidth);
						//ON-CADでは実際のDxfファイルの524の値のほうで数値処理されているため、
						//昔の仕様に制御するために0を定義
						WriteTag(tw, 390, 0);
					}
				}
			}

			WriteTag(tw, 0, "ENDTAB");
		}

		/// <summary>
		/// UTF-8 only: writes the records for model space and paper space.
		/// </summary>
		void WriteBlockRecordTable(TextWriter tw, int handle)
		{
			if (!mIsUtf8)
				return;
			
			StartTable(tw, "BLOCK_RECORD", handle);

			WriteTag(tw, 70, 2);

			// The two space records take the fixed handles that blocks and entities name as their
			// owner; the counter then goes on where it was.
			var nextHandle = mTableHandle;
			// StartTableRecord takes mTableHandle as the record handle, so setting it just before
			// each call gives the two records 0x0F and 0x10. Restoring nextHandle keeps these two
			// values out of the running sequence.
			mTableHandle = mHandleModelSpace;
			StartTableRecord(tw, "BLOCK_RECORD", "*Model_Space", handle, "AcDbBlockTableRecord");
			{
				WriteTag(tw, 340, 0x0A);
				WriteTag(tw, 70, 0);
				WriteTag(tw, 280, 1);
				WriteTag(tw, 281, 0);
			}

			mTableHandle = mHandlePaperSpace;
			StartTableRecord(tw, "BLOCK_RECORD", "*Paper_Space", handle, "AcDbBlockTableRecord");
			{
				WriteTag(tw, 340, 0x0A);
				WriteTag(tw, 70, 0);
				WriteTag(tw, 280, 1);
				WriteTag(tw, 281, 0);
			}
			mTableHandle = nextHandle;

			WriteTag(tw, 0, "ENDTAB");
		}

		/// <summary>
		/// UTF-8 only, like the UCS and DIMSTYLE writers below: writes an empty table with a count
		/// of 0.
		/// </summary>
		void WriteViewTable(TextWriter tw, int handle)
		{
			if (!mIsUtf8)
				return;
			StartTable(tw, "VIEW", handle);
			WriteTag(tw, 70, 0);
			WriteTag(tw, 0, "ENDTAB");
		}

		void WriteUcsTable(TextWriter tw, int handle)
		{
			if (!mIsUtf8)
				return;

			StartTable(tw, "UCS", handle);
			WriteTag(tw, 70, 0);
			WriteTag(tw, 0, "ENDTAB");
		}

		void WriteDimStyleTable(TextWriter tw, int handle)
		{
			if (!mIsUtf8)
				return;

			StartTable(tw, "DIMSTYLE", handle);
			WriteTag(tw, 70, 0);
			WriteTag(tw, 100, "AcDbDimStyleTable");
			WriteTag(tw, 0, "ENDTAB");
		}

		/// <summary>
		/// UTF-8 only: writes one *Active viewport. Its centre (12/22) is half the paper size, and
		/// its height (40) and aspect (41) come from the unscaled paper values; the other values
		/// are fixed.
		/// </summary>
		void WriteVPortTable(TextWriter tw, int handle)
		{
			if (!mIsUtf8)
				return;

			StartTable(tw, "VPORT", handle);
			WriteTag(tw, 70, 1);

			StartTableRecord(tw, "VPORT", "*Active", handle, "AcDbViewportTableRecord");
			{
				WriteTag(tw, 70, 0);
				WriteTag(tw, 10, 0);
				WriteTag(tw, 20, 0);
				WriteTag(tw, 11, 1);
				WriteTag(tw, 21, 1);
				WriteTag(tw, 12, this.mHost.PaperSize.Width / 2);
				WriteTag(tw, 22, this.mHost.PaperSize.Height / 2);
				WriteTag(tw, 13, 0);
				WriteTag(tw, 23, 0);
				WriteTag(tw, 14, 10);
				WriteTag(tw, 24, 10);
				WriteTag(tw, 15, 10);
				WriteTag(tw, 25, 10);
				WriteTag(tw, 16, 0);
				WriteTag(tw, 26, 0);
				WriteTag(tw, 36, 1);
				WriteTag(tw, 17, 0);
				WriteTag(tw, 27, 0);
				WriteTag(tw, 37, 0);
				WriteTag(tw, 40, this.mHost.PaperSize.Height);
				WriteTag(tw, 41, this.mHost.PaperSize.Width / this.mHost.PaperSize.Height);
				WriteTag(tw, 42, 50);
				WriteTag(tw, 43, 0);
				WriteTag(tw, 44, 0);
				WriteTag(tw, 50, 0);
                WriteTag(tw, 51, 0);
				WriteTag(tw, 71, 0);
				WriteTag(tw, 72, 100);
				WriteTag(tw, 73, 1);
				WriteTag(tw, 74, 1);
				WriteTag(tw, 75, 0);
				WriteTag(tw, 76, 1);
				WriteTag(tw, 77, 0);
				WriteTag(tw, 78, 0);
				WriteTag(tw, 281, 0);
				WriteTag(tw, 65, 1);
				WriteTag(tw, 110, 0);
				WriteTag(tw, 120, 0);
				WriteTag(tw, 130, 0);
				WriteTag(tw, 111, 1);
				WriteTag(tw, 121, 0);
				WriteTag(tw, 131, 0);
				WriteTag(tw, 112, 0);
				WriteTag(tw, 122, 1);
				WriteTag(tw, 132, 0);
				WriteTag(tw, 79, 0);
				WriteTag(tw, 146, 0);
				WriteTag(tw, 60, 7);
				WriteTag(tw, 61, 5);
				WriteTag(tw, 292, 1);
				WriteTag(tw, 282, 1);
				WriteTag(tw, 141, 0);
				WriteTag(tw, 142, 0);
				WriteTag(tw, 63, 250);
				WriteTag(tw, 421, 0x0033_3EEB);
			}

			WriteTag(tw, 0, "ENDTAB");
		}

		/// <summary>
		/// In plain mode both block writers return at once, which leaves the BLOCKS section empty.
		/// </summary>
		void WriteBlocks(TextWriter tw)
		{
			WriteSection(tw, "BLOCKS");
			WriteBlockModelSpace(tw);
			WriteBlockPaperSpace(tw);
			WriteEndSec(tw);
		}

		// Start of Section ENTITIES
		void WriteEntities(TextWriter tw)
		{
			// Walks every sheet and, inside it, every layer in host order, so entities come out in
			// that nesting. Each sheet/layer pair gets its own draw context.
			WriteSection(tw, "ENTITIES");

			foreach (var sheet in mHost.Sheets)
			{
				foreach (var layer in mHost.Layers)
				{
					var dc = mHost.GetDrawContext(sheet, layer);
					foreach (var shape in mHost.GetShapes(sheet, layer))
					{
						WriteShape(tw, shape, layer, dc);
					}
				}
			}

			WriteEndSec(tw);
		}

		void WriteShape(TextWriter tw, CadShape shape, CadLayer layer, DrawContext d)
		{
			// Polyline and path (hatching) segments are requested only in UTF-8 mode. Segment types
			// with no case below are dropped. Lines always come whole; circles and arcs come whole
			// at any flatness, since flattened ones are written as ELLIPSE.
			var opt = ShapeSegment.SHAPESEGMENT_ALLOWOVAL | ShapeSegment.SHAPESEGMENT_ALLOWARC | ShapeSegment.SHAPESEGMENT_ALLOWMULTITEXT;

			// on-cad形式以下もろもろ問題が多いので、形状を分割して出力する
			if (mIsUtf8)
			{
				opt |= ShapeSegment.SHAPESEGMENT_ALLOWPOLYLINE | ShapeSegment.SHAPESEGMENT_ALLOWPATH;
			}

			// The host fills this list with the shape itself or its parts, depending on opt.
			var shapes = new List<CadShape>();
			shape.GetShapeSegment(d, shapes, opt);

			foreach (var s in shapes)
			{
				// The order of cases matters. An ArcShape is also accepted as a CircleShape
				// (WriteCircleArc passes one to WriteEllipse), so the arc case must come before
				// the circle case or arcs would be written as full circles. Likewise, text
				// containing CR or LF must be matched before plain text.
				switch (s)
				{
				case LineShape x:
					WriteLine(tw, x, layer);
					break;

				case ArcShape x:
					WriteCircleArc(tw, x, layer, d);
					break;

				case CircleShape x:
					WriteCircle(tw, x, layer, d);
					break;

				case TextShape x when x.Text.Contains('\n') || x.Text.Contains('\r'):
					WriteMText(tw, x, layer, d);
					break;

				case TextShape x:
					WriteText(tw, x, layer, d);
					break;

				case PolylineShape x:
					WritePolyline(tw, x, layer, d);
					break;

				case PathShape x:
					WritePath(tw, x, layer, d);
					break;
				}
			}
		}

		/// <summary>
		/// Writes the entity type, then in UTF-8 mode the next counter handle, the owner handle and
		/// the AcDbEntity marker, then the layer name under code 8. Callers pass the model-space
		/// handle as owner, or the parent POLYLINE's handle for its vertices.
		/// </summary>
		void StartEntity(TextWriter tw, string name, CadLayer layer, int handle)
		{
			WriteTag(tw, 0, name);

			if (this.mIsUtf8)
			{
				WriteHex(tw, 5, mTableHandle++);
				WriteHex(tw, 330, handle);

				WriteTag(tw, 100, "AcDbEntity");
			}

			WriteTag(tw, 8, GetLayerName(layer));
		}

		void WriteSubClass(TextWriter tw, string name)
		{
			if (this.mIsUtf8)
			{
				WriteTag(tw, 100, name);
			}
		}

		/// <summary>
		/// Draws the LineShape from its two end points.
		/// </summary>
		void WriteLine(TextWriter tw, LineShape shape, CadLayer layer)
		{
			WriteLine(tw, shape, shape.P0, shape.P1, layer);
		}

		/// <summary>
		/// Shared by LineShape and two-point polylines. A negative colour from GetDXFLineColor
		/// means the line is not drawn, so no entity is written; every entity writer below follows
		/// the same rule.
		/// </summary>
		void WriteLine(TextWriter tw, CadShape shape, CadPoint p0, CadPoint p1, CadLayer layer)
		{
			var col = GetDXFLineColor(shape, layer);
			if (col < 0)
				return;

			StartEntity(tw, "LINE", layer, mHandleModelSpace);
			WriteLineType(tw, shape);
			WriteColorIndex(tw, col);
			WriteLineWidth(tw, shape);

			WriteSubClass(tw, "AcDbLine");
			// The point overload of WriteTag writes X under the given code and Y under code + 10,
			// so 10 gives 10/20 and 11 gives 11/21.
			WriteTag(tw, 10, ConvertPoint(p0));
			WriteTag(tw, 11, ConvertPoint(p1));
		}

        // 壊れることが多いけど、multline要素が描画できないので使用する
		void WritePolyline(TextWriter tw, PolylineShape shape, CadLayer layer, DrawContext d)
		{
			// Fewer than two points write nothing; exactly two points become a LINE.
			if (shape.Points.Count < 2)
				return;

			if (shape.Points.Count == 2)
			{
				WriteLine(tw, shape, shape.Points[0], shape.Points[1], layer);
				return;
			}
			else
			{
				// cad変換で常にon-cad問題になるので FILLの情報だけ転送する
				var fc = shape.FillStyle.FillColor;
				// The fill is written as SOLIDs before the outline, even when the outline colour
				// later makes the outline be skipped.
				WriteSolid(tw, shape.Points, fc, layer, d);

				if (mIsUtf8)
				{
					WriteLwPolyline(tw, shape, layer);
					return;
				}

				var col = GetDXFLineColor(shape, layer);
				if (col < 0)
					return;

				// Captures the handle StartEntity is about to take, so each VERTEX can name the
				// POLYLINE as its owner. In plain mode the counter does not move and no handle is
				// written.
				var polylineHandle = mTableHandle;
				StartEntity(tw, "POLYLINE", layer, mHandleModelSpace);
				WriteLineType(tw, shape);
				WriteColorIndex(tw, col);
				WriteLineWidth(tw, shape);
				WriteSubClass(tw, "AcDb2dPolyline");
				WriteTag(tw, 66, 1);
				// The POLYLINE's own point is 0,0 and is not converted; the vertices carry the
				// coordinates.
				WriteTag(tw, 10, new CadMath2D.CadPoint(0, 0));

				if (shape.IsClosed)
				{
					WriteTag(tw, 70, 1);
				}

				foreach (var p in shape.Points)
				{
					StartEntity(tw, "VERTEX", layer, polylineHandle);
					WriteTag(tw, 10, ConvertPoint(p));
				}

				// SEQEND closes the vertex list that began after the POLYLINE entity.
				WriteTag(tw, 0, "SEQEND");
			}
		}

		void WriteLwPolyline(TextWriter tw, PolylineShape shape, CadLayer layer)
		{
			var col = GetDXFLineColor(shape, layer);
			if (col < 0)
				return;

			StartEntity(tw, "LWPOLYLINE", layer, mHandleModelSpace);
			WriteLineType(tw, shape);
			WriteColorIndex(tw, col);
			WriteLineWidth(tw, shape);
			WriteSubClass(tw, "AcDbPolyline");
			WriteTag(tw, 90, shape.Points.Count);
			// Value 128 is always set, and bit 1 is added for a closed polyline, so a closed one
			// gives 129.
			int opt = 128;

			if (shape.IsClosed)
			{
				opt |= 1;
			}

			WriteTag(tw, 70, opt);

			foreach (var p in shape.Points)
			{
				WriteTag(tw, 10, ConvertPoint(p));
			}
		}

		/// <summary>
		/// The polygon that GetPolyline returns, when not null, is filled with SOLIDs. The outline
		/// is then written only if its line colour is not transparent.
		/// </summary>
		void WritePath(TextWriter tw, PathShape shape, CadLayer layer, DrawContext d)
		{
			var plg = shape.GetPolyline(d);
			if (plg != null)
				WriteSolid(tw, plg.Points, shape.FillStyle.FillColor, layer, d);

			if (GetDXFLineColor(shape, layer) < 0)
				return;

			var list = new List<CadShape>();

			// The outline is re-split into polylines, and each is passed back through WriteShape
			// after its fill colour is changed.
			shape.GetShapeSegment(d, list, ShapeSegment.SHAPESEGMENT_ALLOWPOLYLINE);

			foreach (var s in list)
			{
				// Each outline part has its fill colour set to 0xFF_FFFF and then goes back
				// through WriteShape, where it is written by the same case as any other shape of
				// its type.
				s.SetFillColor(0xFF_FFFF);
				WriteShape(tw, s, layer, d);
			}
		}

		/// <summary>
		/// Any non-null polygon from GetPolyline is filled first. A flatness of 1 (within FloatEQ)
		/// becomes a CIRCLE with a scaled radius; any other flatness goes to WriteEllipse.
		/// </summary>
		void WriteCircle(TextWriter tw, CircleShape shape, CadLayer layer, DrawContext d)
		{
			// FILLの情報だけ転送する
			var plg = shape.GetPolyline(d);
			if (plg != null)
				WriteSolid(tw, plg.Points, shape.FillStyle.FillColor, layer, d);

			var col = GetDXFLineColor(shape, layer);
			if (col < 0)
				return;

			if (shape.Flatness.FloatEQ(1))
			{
				StartEntity(tw, "CIRCLE", layer, mHandleModelSpace);
				WriteLineType(tw, shape);
				WriteColorIndex(tw, col);
				WriteLineWidth(tw, shape);
				WriteSubClass(tw, "AcDbCircle");
				WriteTag(tw, 10, ConvertPoint(shape.P0));
				WriteTag(tw, 40, ConvertLength(shape.Radius));
			}
			else
			{
				WriteEllipse(tw, shape, layer, col);
			}
		}

		void WriteCircleArc(TextWriter tw, ArcShape shape, CadLayer layer, DrawContext d)
		{
			// FILLの情報だけ転送する
			var plg = shape.GetPolyline(d);
			if(plg!=null)
				WriteSolid(tw, plg.Points, shape.FillStyle.FillColor, layer,d);

			var col = GetDXFLineColor(shape, layer);
			if (col < 0)
				return;

			if (shape.Flatness.FloatEQ(1))
			{
				StartEntity(tw, "ARC", layer, mHandleModelSpace);
				WriteLineType(tw, shape);
				WriteColorIndex(tw, col);
				WriteLineWidth(tw, shape);
				WriteSubClass(tw, "AcDbCircle");
				WriteTag(tw, 10, ConvertPoint(shape.P0));
				WriteTag(tw, 40, ConvertLength(shape.Radius));
				// The start angle is the arc's start plus the shape rotation. DXF arcs run
				// counter-clockwise from code 50 to code 51, so a negative sweep swaps the ends:
				// start 90, rotation 0 and sweep -60 give 90 and 30, written as 30 to 90.
				var sa = shape.StartAngle + shape.Angle;
				sa = sa.NormalizeAngle360();
				var ea = sa + shape.SweepAngle;
				ea = ea.NormalizeAngle360();
				if (shape.SweepAngle < 0)
				{
					(sa, ea) = (ea, sa);
				}

				// Centre and radius sit under AcDbCircle and the two angles under AcDbArc.
				WriteSubClass(tw, "AcDbArc");
				WriteTag(tw, 50, sa);
				WriteTag(tw, 51, ea);
			}
			else
			{
				WriteEllipse(tw, shape, layer, col);
			}
		}

		/// <summary>
		/// Code 11 is the major-axis end as a vector from the centre, scaled but not shifted by the
		/// origin; code 40 is the minor-to-major ratio.
		/// </summary>
		void WriteEllipse(TextWriter tw, CircleShape shape, CadLayer layer, int colorIndex)
		{
			StartEntity(tw, "ELLIPSE", layer, mHandleModelSpace);
			this.WriteLineType(tw, shape);
			this.WriteColorIndex(tw, colorIndex);
			this.WriteLineWidth(tw, shape);
			WriteSubClass(tw, "AcDbEllipse");
			WriteTag(tw, 10, ConvertPoint(shape.P0));

			// Flatness above 1 means the axis at Angle + 90 is the longer one. With radius 10,
			// scale 1 and angle 0, flatness 2 gives a major vector of length 20 at 90° and ratio
			// 0.5, while flatness 0.5 gives length 10 at 0° and ratio 0.5.
			bool ar = shape.Flatness > 1.0;

			if (ar)
			{
				var tp = ConvertLength(shape.Radius * shape.Flatness);
				var fp = 1 / shape.Flatness;
				var ap = CadPoint.Pole(tp, (shape.Angle + 90).DegToRad());

            	WriteTag(tw, 11, ap);
				WriteTag(tw, 40, fp);
			}
			else
			{
				var ap = CadPoint.Pole(ConvertLength(shape.Radius), shape.Angle.DegToRad());
				WriteTag(tw, 11, ap);
				WriteTag(tw, 40, shape.Flatness);
			}

			// Arcs get start and end parameters in radians. When the major axis was turned by 90°,
			// the start moves back 90°: start 0 and sweep 90 at flatness 2 give -π/2 and 0. A full
			// ellipse runs from 0 to 2π.
			if (shape is ArcShape sa)
			{
				double ka = ar ? -90 : 0;

				double startA = sa.StartAngle + ka;
				double endA = startA + sa.SweepAngle;
				if (sa.SweepAngle < 0)
				{
					(startA, endA) = (endA, startA);
				}
				WriteTag(tw, 41, startA.DegToRad());
				WriteTag(tw, 42, endA.DegToRad());
			}
			else
			{
				WriteTag(tw, 41, 0.0);
				WriteTag(tw, 42, Math.PI * 2);
			}
		}

		/// <summary>
		/// Maps the shape's basis to justification codes 72 and 73. With any non-zero code, point
		/// 10 is a corner of the unrotated text area turned about P0 by the shape angle and point
		/// 11 is P0; with both codes zero, only 10 = P0 is written.
		/// </summary>
		void WriteText(TextWriter tw, TextShape shape, CadLayer layer, DrawContext d)
		{
			var col = GetDXFTextColor(shape, layer);
			if (col < 0)
				return;
			StartEntity(tw, "TEXT", layer, mHandleModelSpace);
			WriteColorIndex(tw, col);
			WriteSubClass(tw, "AcDbText");

			int hjust = 0, vjust = 0;

			// Vertical text is written at Angle - 90, so the basis rows give the 72 value and the
			// columns give the 73 value: for example, BottomRight gives (2, 3) and TopLeft gives
			// (0, 0).
			if (shape.TextStyle.IsTextVertical)
			{
				switch (shape.Basis)
				{
				//  1 2 3
				//  4 5 6
				//  7 8 9
				case ShapeBasis.BottomLeft: (hjust, vjust) = (2, 0); break;
				case ShapeBasis.BottomCenter: (hjust, vjust) = (2, 2); break;
				case ShapeBasis.BottomRight: (hjust, vjust) = (2, 3); break;

				case ShapeBasis.CenterLeft: (hjust, vjust) = (1, 0); break;
				case ShapeBasis.Center: (hjust, vjust) = (1, 2); break;
				case ShapeBasis.CenterRight: (hjust, vjust) = (1, 3); break;

				case ShapeBasis.TopLeft: (hjust, vjust) = (0, 0); break;
				case ShapeBasis.TopCenter: (hjust, vjust) = (0, 2); break;
				case ShapeBasis.TopRight: (hjust, vjust) = (0, 3); break;
				}

				// p0 は配置点の左下
				WriteTag(tw, 50, shape.Angle - 90);
				if (hjust == 0 && vjust == 0)
				{
					WriteTag(tw, 10, ConvertPoint(shape.P0));
				}
				else
				{
					var a = shape.Angle.DegToRad();
					var tp = shape.GetOriginalTextArea(d);

					var tlc = tp.TopLeft().RotatePoint(shape.P0, a);
					WriteTag(tw, 10, ConvertPoint(tlc));

					WriteTag(tw, 11, ConvertPoint(shape.P0));
				}
			}
			else
			{
				// For horizontal text, columns give 0, 1, 2 and the bottom, centre and top rows
				// give 0, 2, 3, so CenterRight gives (2, 2).
				switch (shape.Basis)
				{
				//  1 2 3
				//  4 5 6
				//  7 8 9
				case ShapeBasis.BottomLeft: (hjust, vjust) = (0, 0); break;
				case ShapeBasis.BottomCenter: (hjust, vjust) = (1, 0); break;
				case ShapeBasis.BottomRight: (hjust, vjust) = (2, 0); break;

				case ShapeBasis.CenterLeft: (hjust, vjust) = (0, 2); break;
				case ShapeBasis.Center: (hjust, vjust) = (1, 2); break;
				case ShapeBasis.CenterRight: (hjust, vjust) = (2, 2); break;

				case ShapeBasis.TopLeft: (hjust, vjust) = (0, 3); break;
				case ShapeBasis.TopCenter: (hjust, vjust) = (1, 3); break;
				case ShapeBasis.TopRight: (hjust, vjust) = (2, 3); break;
				}

				WriteTag(tw, 50, shape.Angle);
				if (hjust == 0 && vjust == 0)
				{
					// hj=0 & vj=0 ならばこの要素を省いて良い
					WriteTag(tw, 10, ConvertPoint(shape.P0));
				}
				else
				{
					var a = shape.Angle.DegToRad();
					var tp = shape.GetOriginalTextArea(d);

					var blc = tp.BottomLeft().RotatePoint(shape.P0, a);
					WriteTag(tw, 10, ConvertPoint(blc));
					WriteTag(tw, 11, ConvertPoint(shape.P0));
				}
			}

			// The height is scaled, and the text passes through ShapeHelper.ConvertToPrintText
			// with the draw context before it is written.
			WriteTag(tw, 40, ConvertLength(shape.TextStyle.FontHeight));
			var text = ShapeHelper.ConvertToPrintText(d, shape.Text);
			WriteTag(tw, 1, text);

			// The oblique angle (51) and width factor (41) are written only when they differ from
			// 0 and 1.
			if (!CadMath.FloatEQ(shape.TextStyle.FontSlantAngle, 0.0))
				WriteTag(tw, 51, shape.TextStyle.FontSlantAngle);
			if (!CadMath.FloatEQ(shape.TextStyle.FontWidthScale, 1.0))
				WriteTag(tw, 41, shape.TextStyle.FontWidthScale);
			if (hjust>0)
				WriteTag(tw, 72, hjust);

			// In UTF-8 output, code 73 follows a second AcDbText marker, so it is written last.
			WriteSubClass(tw, "AcDbText");
			if (vjust > 0)
				WriteTag(tw, 73, vjust);
		}

		/// <summary>
		/// A text of several lines is one MTEXT (a TEXT value holds one line), as DxfReader reads it
		/// back: the lines joined by \P, the point at the basis (attachment 71, numbered from the top
		/// row), the direction of the angle (11), and the slant and width scale as \Q and \W.
		/// </summary>
		void WriteMText(TextWriter tw, TextShape shape, CadLayer layer, DrawContext d)
		{
			var col = GetDXFTextColor(shape, layer);
			if (col < 0)
				return;
			StartEntity(tw, "MTEXT", layer, mHandleModelSpace);
			WriteColorIndex(tw, col);
			WriteSubClass(tw, "AcDbMText");
			WriteTag(tw, 10, ConvertPoint(shape.P0));
			WriteTag(tw, 40, ConvertLength(shape.TextStyle.FontHeight));
			// Reverses the row of the basis number b to get the attachment code: b 0–2 gives 7–9,
			// b 3–5 gives 4–6 and b 6–8 gives 1–3. For example, b = 4 gives (2 - 1) * 3 + 1 + 1 =
			// 5.
			var b = (int)shape.Basis;
			WriteTag(tw, 71, (2 - b / 3) * 3 + b % 3 + 1);
			// Backslashes are escaped before braces, so the backslashes added for braces are not
			// doubled. Line breaks become \P afterwards: "a{b}\r\nc" becomes "a\{b\}\Pc".
			var text = ShapeHelper.ConvertToPrintText(d, shape.Text).Replace("\\", "\\\\").Replace("{", "\\{").Replace("}", "\\}");
			// Formatted with the invariant culture, so the numbers always use a point as the
			// decimal separator.
			var format = FormattableString.Invariant($"\\Q{shape.TextStyle.FontSlantAngle};\\W{shape.TextStyle.FontWidthScale};");
			WriteTag(tw, 1, format + text.Replace("\r\n", "\n").Replace('\r', '\n').Replace("\n", "\\P"));
			// Code 11 here is the direction vector of the text angle, not a point, so it is
			// neither shifted nor scaled.
			WriteTag(tw, 11, CadPoint.Pole(shape.Angle.DegToRad()));
		}

		/// <summary>
		/// Fewer than three points, or a fill that GetDxfSolidColor rejects, write nothing. Three
		/// or four points become one SOLID. Larger polygons are cut into triangles, which the
		/// helper regroups into three- and four-point pieces, each written as one SOLID.
		/// </summary>
		void WriteSolid(TextWriter tw, IReadOnlyList<CadPoint> points, FillColor fc, CadLayer layer, DrawContext d)
		{
			if (points.Count < 3)
				return;

			var col = GetDxfSolidColor(fc, layer);
			if (col < 0)
				return;

			if (points.Count < 5)
			{
				WriteSolid(tw, points, col, layer);
				return;
			}

			var plist = PolylineHelper.ConvertPolygonToTriangle(points);
			if (plist.Count == 0)
				return;

			var pcTri = PolylineHelper.ConvertTriangleAndRectangle(plist);

			foreach (var rects in pcTri)
			{
				this.WriteSolid(tw, rects, col, layer);
			}
		}

		void WriteSolid(TextWriter tw, IReadOnlyList<CadPoint> points, int col, CadLayer layer)
		{
			if (points.Count < 3)
				return; 
			
			StartEntity(tw, "SOLID", layer, mHandleModelSpace);
			WriteColorIndex(tw, col);
			WriteSubClass(tw, "AcDbTrace");
			WriteTag(tw, 10, ConvertPoint(points[0]));
			WriteTag(tw, 11, ConvertPoint(points[1]));

			// DXF SOLID takes its corners in zigzag order, so a quad a, b, c, d listed around its
			// edge is written as 10 a, 11 b, 12 d, 13 c. A triangle repeats its third point.
			if (points.Count == 3)
			{
				WriteTag(tw, 12, ConvertPoint(points[2]));
				WriteTag(tw, 13, ConvertPoint(points[2]));
			}
			else
			{
				WriteTag(tw, 12, ConvertPoint(points[3]));
				WriteTag(tw, 13, ConvertPoint(points[2]));
			}
		}

		/// <summary>
		/// Reads the LineStyle stored as attribute 100 and throws when it is missing. ByLayer is
		/// named only in UTF-8 output and is otherwise left out. Any other style is named from
		/// attribute 103 through mLineStyleNameMap, defaulting to continuous.
		/// </summary>
		void WriteLineType(TextWriter tw, CadShape shape)
		{
			// ByLayer なのか ByBlock(shape) なのかの区別は shape 側の情報で検査すべき
			LineStyle lineStype = shape.GetAttribute(100) as LineStyle;
			if (lineStype == null)
				throw new Exception("WriteLineType(): shape '" + shape.Name + "' have not LineStyle.");

			if (lineStype.IsTypeByLayer)
			{
				if (mIsUtf8)
				{
					WriteTag(tw, 6, "ByLayer");
				}
			}
			else
			{
				WriteTag(tw, 6, GetLineStyleName(shape));
			}
		}

		void WriteColorIndex(TextWriter tw, int col)
		{
			WriteTag(tw, 62, col);
		}

		/// <summary>
		/// Writes a shape's width only in UTF-8 output with widths enabled, and not at all when the
		/// style takes its width from the layer. Throws like WriteLineType when attribute 100 is
		/// missing.
		/// </summary>
		void WriteLineWidth(TextWriter tw, CadShape shape)
		{
			if (mIsUtf8 && this.mIsWriteLineWidth)
			{
				LineStyle lineStype = shape.GetAttribute(100) as LineStyle;
				if (lineStype == null)
					throw new Exception("WriteLineWidth(): shape '" + shape.Name + "' have not LineStyle.");
				if (lineStype.IsWidthByLayer)
					return;

				WriteLineWidth(tw, lineStype.Width);

			}
		}

		void WriteLineWidth(TextWriter tw, float w)
		{
			if (!this.mIsUtf8)
				return;

            //on-CADでの370デフォルト無効値は-3 （幅基準値無し）
            //on-CADでの370デフォルト字線は0 （大きさゼロの太さ）

            int widcode = mIsWriteLineWidth ? DxfWidthTable.GetNearWidthCode(w) : 0;
			// DxfWidthTable picks the width code nearest to w.
			WriteTag(tw, 370, widcode);
		}
		
		/// <summary>
		/// Any name not entered by WriteLTypeTable falls back to continuous.
		/// </summary>
		string GetLineStyleName(string preLineTypeName)
		{
			return mLineStyleNameMap.GetValueOrDefault(preLineTypeName, DXF_LINETYPENAME_CONTINUOUS);
		}

		/// <summary>
		/// Only a string stored as attribute 103 selects a line type; anything else gives
		/// continuous.
		/// </summary>
		string GetLineStyleName(CadShape shape)
		{
			if (shape.GetAttribute(103) is string g)
			{
				// 塗りつぶしのPathShapeで、データが文字列として直接格納されている
				return GetLineStyleName(g);
			}
			return DXF_LINETYPENAME_CONTINUOUS;
		}

		/// <summary>
		/// A solid fill gives the nearest palette index, and a ByLayer fill gives 256 when the
		/// layer colour is not transparent. Transparent colours and all other fill kinds give -1,
		/// which makes WriteSolid write nothing.
		/// </summary>
		int GetDxfSolidColor(FillColor fc, CadLayer layer)
		{
			if (fc is FillSolid tb)
			{
				if (ColorHelper.IsTransparent(tb.Color))
					return -1;
				return ConvertToDXFColor(tb.Color);
			}

			if (fc is FillByLayer)
			{
				if (!ColorHelper.IsTransparent(layer.Color))
					return 256;

				return -1;
			}

			return -1;
		}

		// LineStyle.Colorによる線色制御を実装する
		int GetDXFLineColor(CadShape shape, CadLayer layer)
		{
			// Returns -1 when nothing should be drawn, 256 when the colour comes from the layer,
			// or otherwise the nearest palette index of the style colour. Throws when attribute
			// 100 holds no LineStyle.
			LineStyle lineStype = shape.GetAttribute(100) as LineStyle;
			if (lineStype == null)
				throw new Exception("GetDXFLineColor(): shape '" + shape.Name + "' have not LineStyle.");
			if (lineStype.IsColorByLayer)
			{
				if (ColorHelper.IsTransparent(layer.Color))
					return -1;
				return 256;
			}

			if (ColorHelper.IsTransparent(lineStype.Color))
				return -1;
			return ConvertToDXFColor(lineStype.Color);
		}
		/// <summary>
		/// Follows the same rules as GetDXFLineColor, but reads the TextStyle stored as attribute
		/// 300.
		/// </summary>
		int GetDXFTextColor(CadShape shape, CadLayer layer)
		{
			TextStyle textStyle = shape.GetAttribute(300) as TextStyle;
			if (textStyle == null)
				throw new Exception("GetDXFTextColor(): shape '" + shape.Name + "' have not TextStyle.");
			if (textStyle.IsColorByLayer)
			{
				if (ColorHelper.IsTransparent(layer.Color))
					return -1;
				return 256;
			}

			if (ColorHelper.IsTransparent(textStyle.Color))
				return -1;
			return ConvertToDXFColor(textStyle.Color);
		}
		/// <summary>
		/// DxfColorTable returns the palette index nearest to the colour value.
		/// </summary>
		int ConvertToDXFColor(int c)
		{
			//For on-CAD
			return mDxfColorTable.GetNearColorIndex(c);
		}

		/// <summary>
		/// Shifts the point by mOrigin, then divides by mScale. Example: 420 × 297 paper gives an
		/// origin of 210, 148.5, and with scale 2 the point 0,0 becomes 105, 74.25.
		/// </summary>
		CadPoint ConvertPoint(CadPoint p)
		{
			var lp = p + mOrigin;
			var m = lp / mScale;
			return m;
		}
		double ConvertLength(double a)
		{
			return a / mScale;
		}

		/// <summary>
		/// Pads with two spaces and keeps the last three characters, so codes 0 to 999 come out
		/// right-aligned in three columns: 5 gives "  5" and 330 gives "330".
		/// </summary>
		void WriteCode(TextWriter tw, int code)
		{
			// code を３桁にして右詰で出力
			string line = "  " + code.ToString();
			var n = line.Length;
			var o = n - 3;
			var p = n - o;
			var m = line.Substring(o, p);
			tw.WriteLine(m);
		}
		void WriteSection(TextWriter tw, string tag)
		{
			WriteTag(tw, 0, "SECTION");
			WriteTag(tw, 2, tag);
		}
		void WriteTag(TextWriter tw, int flag, string tag)
		{
			WriteCode(tw, flag);
			tw.WriteLine(tag);
		}
		void WriteTag(TextWriter tw, int flag, int tag)
		{
			WriteCode(tw, flag);
			tw.WriteLine(tag);
		}
		/// <summary>
		/// Handles are written in upper-case hexadecimal without a prefix, so 100 gives 64.
		/// </summary>
		void WriteHex(TextWriter tw, int code, int value)
		{
			WriteCode(tw, code);
			tw.WriteLine($"{value:X}");
		}

		void WriteTag(TextWriter tw, int flag, float tag)
		{
			WriteCode(tw, flag);
			tw.WriteLine(tag);
		}
		/// <summary>
		/// Doubles are written with the TextWriter's own number formatting.
		/// </summary>
		void WriteTag(TextWriter tw, int flag, double tag)
		{
			WriteCode(tw, flag);
			tw.WriteLine(tag);
		}
		void WriteTag(TextWriter tw, int flag, CadPoint p)
		{
			WriteCode(tw, flag);
			tw.WriteLine(p.X);
			WriteCode(tw, flag + 10);
			tw.WriteLine(p.Y);
		}
		void WriteEndSec(TextWriter tw)
		{
			WriteTag(tw, 0, "ENDSEC");
		}
		void WriteEof(TextWriter tw)
		{
			WriteTag(tw, 0, "EOF");
		}

		// Start of Section OBJECTS  ver2000 では存在しない(Section ENTITIES のあとで終了)
		// Section ENTITIES のあとに続く
		void WriteObjects(TextWriter tw)
		{
			// OBJECTS は on-CAD/UTF-8 フォーマットだけ出力する
			if (!this.mIsUtf8)
				return;

			// UTF-8 only: writes a fixed OBJECTS section in which a root dictionary with handle C
			// points at two child dictionaries, D and E, each naming C as its reactor. These
			// handles lie below the counter's start at 0x64.
			tw.Write(@"0
SECTION
2
OBJECTS
0
DICTIONARY
5
C
100
AcDbDictionary
3
ACAD_GROUP
350
D
3
ACAD_MLINESTYLE
350
E
0
DICTIONARY
5
D
102
{ACAD_REACTORS
330
C
102
}
100
AcDbDictionary
0
DICTIONARY
5
E
102
{ACAD_REACTORS
330
C
102
}
100
AcDbDictionary
3
STANDARD
350
13
0
ENDSEC
");
		}

		/// <summary>
		/// UTF-8 only: writes the BLOCK/ENDBLK pair for model space, owned by the fixed model-space
		/// handle. Each of the two markers takes the next counter value, and the dry pass in Write
		/// counts them too.
		/// </summary>
		void WriteBlockModelSpace(TextWriter tw)
		{
			if (!this.mIsUtf8)
				return;

			tw.Write($@"0
BLOCK
5
{mTableHandle++:X}
330
{this.mHandleModelSpace:X}
100
AcDbEntity
8
0
100
AcDbBlockBegin
2
*Model_Space
70
0
71
0
10
0.0
20
0.0
30
0.0
3
*Model_Space
1

0
ENDBLK
5
{mTableHandle++:X}
100
AcDbEntity
8
0
100
AcDbBlockEnd
");

		}

		/// <summary>
		/// Does the same as the model-space block for paper space, with the pair owned by handle
		/// 0x10.
		/// </summary>
		void WriteBlockPaperSpace(TextWriter tw)
		{
			// on-CADは必須と思われる
			if (!this.mIsUtf8)
				return;

			tw.Write($@"0
BLOCK
5
{mTableHandle++:X}
330
{this.mHandlePaperSpace:X}
100
AcDbEntity
8
0
100
AcDbBlockBegin
2
*Paper_Space
70
0
71
0
10
0.0
20
0.0
30
0.0
3
*Paper_Space
1

0
ENDBLK
5
{mTableHandle++:X}
100
AcDbEntity
8
0
100
AcDbBlockEnd
");

		}

	}
}
