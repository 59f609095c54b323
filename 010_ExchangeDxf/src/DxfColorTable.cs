/*
 * Builds a 256-entry table that maps color index codes to 32-bit color values and looks colors up
 * in both directions. GetColor turns a code into a color, using the layer's color for codes 0 and
 * 256. GetNearColorIndex finds the table index closest to a given color. Both methods read the
 * table directly, so the constructor must fill all 256 entries first.
 */
using System;
using System.Collections.Generic;
using PreCad.Utility;

namespace ExchangeDxf {
	class DxfColorTable {

		/// <summary>
		/// ì±Öj=1..8, á=9âZâbâgå`é®é≈íËã`
		/// </summary>
		private List<int> mDXFColorTable = new List<int>() { 16777215, -65536, -256, -16711936, -16711681, -16776961, -65281, -16777216, ColorHelper.Rgb(128, 128, 128), ColorHelper.Rgb(192, 192, 192) };

		public DxfColorTable() {
			double[] table = new[] { 1, 0.8, 0.6, 0.5, 0.3 };
			// Each of the 24 hues makes 5 rates × 2 entries, filling indices 10 to 249. The second
			// entry of each pair adds half of the brightest channel to every channel, capped at
			// 255. For example, (255,127,0) gives v=127, which makes (255,254,127).
			foreach (int color in new int[] { ColorHelper.Rgb(255, 0, 0), ColorHelper.Rgb(255, 63, 0), ColorHelper.Rgb(255, 127, 0), ColorHelper.Rgb(255, 191, 0), ColorHelper.Rgb(255, 255, 0), ColorHelper.Rgb(191, 255, 0), ColorHelper.Rgb(127, 255, 0), ColorHelper.Rgb(63, 255, 0), ColorHelper.Rgb(0, 255, 0), ColorHelper.Rgb(0, 255, 63), ColorHelper.Rgb(0, 255, 127), ColorHelper.Rgb(0, 255, 191), ColorHelper.Rgb(0, 255, 255), ColorHelper.Rgb(0, 191, 255), ColorHelper.Rgb(0, 127, 255), ColorHelper.Rgb(0, 63, 255), ColorHelper.Rgb(0, 0, 255), ColorHelper.Rgb(63, 0, 255), ColorHelper.Rgb(127, 0, 255), ColorHelper.Rgb(191, 0, 255), ColorHelper.Rgb(255, 0, 255), ColorHelper.Rgb(255, 0, 191), ColorHelper.Rgb(255, 0, 127), ColorHelper.Rgb(255, 0, 63) }) {
				foreach (double rate in table) {
					int r = ColorHelper.R(color);
					int g = ColorHelper.G(color);
					int b = ColorHelper.B(color);
					int v = Math.Max(r, Math.Max(g, b)) / 2;
					mDXFColorTable.Add(ColorHelper.Rgb((int)(r * rate), (int)(g * rate), (int)(b * rate)));
					mDXFColorTable.Add(ColorHelper.Rgb(Math.Min(r + v, 255), Math.Min(g + v, 255), Math.Min(b + v, 255)));
				}
			}
			// Six grays fill indices 250 to 255, which brings the table to 256 entries.
			foreach (var v in new int[] { 51, 91, 132, 173, 214, 255 }) {
				mDXFColorTable.Add(ColorHelper.Rgb(v,v,v));
			}
			for (int i = 0; i < mDXFColorTable.Count; i++) {
				if (mDXFColorTable[i] == ColorHelper.Rgb(255, 255, 255)) {
					mDXFColorTable[i] = -16777216;
				}
			}
		}

		/// <summary>
		/// âêÊêFÉCÉìÉfÉbÉNÉXéÊìæ
		/// </summary>
		/// <param name="code">ÉRÅ[Éh</param>
		/// <returns>RGB_32bitêF</returns>
		/// <remarks>
		/// -1Ç»ÇÁí èÌÇÃî½ì]
		/// 0,256ÇÉåÉCÉÑÅ[ÇÃêF
		/// 1-255ÉeÅ[ÉuÉãêF
		/// </remarks>
		public int GetColor(int code,DxfLayer layer) {
			if (code == 256 || code == 0) {
				//ByLayer color
				if (layer == null) {
					return -16777216;
				}
				return layer.Color;
			} else if (code < 0) {
				return 16777215;
			} else {
				// Codes above 256 fail this check and fall through to the fallback return below.
				if (0 <= code  && code <256) {
					return mDXFColorTable[code];
				}
			}
			return -16777216;
		}

		public int GetNearColorIndex(int color){
			int minlevel = 7;
			int mindif = int.MaxValue;
			int r1 = ColorHelper.R(color);
			int g1 = ColorHelper.G(color);
			int b1 = ColorHelper.B(color);
			// Index 0 is never a candidate. Because the comparison is strict, a tie keeps the
			// lower index. The first entry always replaces the initial 7, since no squared
			// distance can reach int.MaxValue.
			for (int level = 1; level < 256; level++) {
				int color2 = mDXFColorTable[level];
				int r2 = ColorHelper.R(color2);
				int g2 = ColorHelper.G(color2);
				int b2 = ColorHelper.B(color2);
				int dif = (r2 - r1)*(r2 - r1)+(g2 - g1)*(g2 - g1) + (b2 - b1) * (b2 - b1);
				if (mindif > dif) {
					mindif = dif;
					minlevel = level;
				}
			}
			return minlevel;
		}
	}
}
