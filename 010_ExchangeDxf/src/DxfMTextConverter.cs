/*
 * Turns an MTEXT string into plain text in one left-to-right pass, keeping the last \Q skew and \W
 * width values it meets in public fields. Convert walks the characters with the shared index mPos
 * and hands each backslash or percent to ParseFormat or ParseSpecialString. Those helpers leave
 * mPos on the last character they consumed, so the loop's own increment steps past it. Output goes
 * into one reused StringBuilder, so a call must finish before the next begins.
 */
using System;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;

namespace ExchangeDxf {
	/// <summary>
	/// MTEXT の文字列処理
	/// </summary>
	internal class DxfMTextConverter {
		/// <summary>
		/// コンストラクタ
		/// </summary>
		public DxfMTextConverter() {

		}

		/// <summary>
		/// MTEXT の文字列を通常の文字列に変換
		/// </summary>
		/// <param name="s">MTEXT の文字列</param>
		/// <returns>変換された文字列</returns>
		public string Convert( string s ) {
			// Reset on every call, so the fields report only values from this string; a string
			// with no \W gives a width scale of 1.
			SkewAngle = 0.0f;
			FontWidthScale = 1.0f;
			mSB.Clear();
			mPos = 0;
			for( ; mPos < s.Length; mPos++ ) {
				char ch = s[ mPos ];
				switch( ch ) {
				// Unescaped braces only group formatting and are dropped; escaped ones come back
				// through ParseFormat.
				case '{':
					break;
				case '}':
					break;
				case '\\':
					mPos++;
					ParseFormat( s );
					break;
				case '%':
					mPos++;
					ParseSpecialString( s );
					break;
				default:
					mSB.Append( s[ mPos ] );
					break;
				}
			}
			return mSB.ToString();
		}

		/// <summary>
		/// 特殊文字列の処理
		/// </summary>
		/// <param name="s">処理する文字列</param>
		private void ParseSpecialString( string s ) {
			if( mPos >= s.Length ) {
				// 文字列の末尾の % はそのまま追加
				mSB.Append( '%' );
				return;
			}
			char c = s[ mPos ];
			// For example "%%d" becomes a degree sign and "%%%" a single percent; an unknown code
			// such as "%%x" is written out unchanged.
			if( c == '%' ) {
				mPos++; // % の後ろの文字へ
				if( mPos >= s.Length ) {
					mSB.Append( "%%" );
					return;
				}
				c = s[ mPos ];
				switch( c ) {
				case 'C':
				case 'c':
					mSB.Append( 'Φ' );
					break;
				case 'D':
				case 'd':
					mSB.Append( '°' );
					break;
				case 'P':
				case 'p':
					mSB.Append( '±' );
					break;
				case '%':
					mSB.Append( '%' );
					break;
				default:
					mSB.Append( "%%" );
					mSB.Append( c );
					break;
				}
			} else {
				// % の後ろに % がなければそのまま追加
				mSB.Append( '%' );
				// Appending c consumes it, so the loop resumes after it.
				mSB.Append( c );
			}
		}

		/// <summary>
		/// MTEXT の書式を解析
		/// </summary>
		/// <param name="s">MTEXT の文字列</param>
		private void ParseFormat( string s ) {
			if( mPos >= s.Length ) {
				// 文字列の末尾の \ はそのまま追加
				mSB.Append( '\\' );
				return;
			}
			char c = s[ mPos ];
			switch( c ) {
			case '\\':
				mSB.Append( "\\" );
				break;
			case '~':
				mSB.Append( " " );
				break;
			case '{':
				mSB.Append( "{" );
				break;
			case '}':
				mSB.Append( "}" );
				break;
			case 'P':
				// 改行
				mSB.Append( "\n" );
				break;
			case 'C':
				// 文字色
				SkipMTextValue( s );
				break;
			case 'f':
				// フォント名とスタイル
				SkipMTextValue( s );
				break;
			case 'H':
				// 文字高さ
				SkipMTextValue( s );
				break;
			case 'T':
				// 文字の間隔
				SkipMTextValue( s );
				break;
			case 'Q':
				// 文字列の傾き（角度）
				SkewAngle = GetMTextValueFloat( s );
				break;
			case 'W':
				// 文字の幅
				FontWidthScale = GetMTextValueFloat( s );
				break;
			case 'A':
				// 文字の配置
				SkipMTextValue( s );
				break;
			case 'p':
				// インデント
				SkipMTextValue( s );
				break;
			case 'L':
			case 'O':
			case 'l':
			// The marker letter is consumed with no output, so "\Lab\l" yields "ab".
			case 'o':
				// 文字に下線または上線を書く設定 ( \L .. \l , \O .. \o )
				break;
			default:
				// 書式でなかったのでそのまま書き出し
				mSB.Append( s[ mPos ] );
				break;
			}
		}

		/// <summary>
		/// \...; の形式の値をFloat型で取得
		/// </summary>
		/// <param name="s">解析中の文字列</param>
		/// <returns>取得した値</returns>
		private float GetMTextValueFloat( string s ) {
			StringBuilder sb = new StringBuilder();
			// For "\Q15;" mPos moves from 'Q' to '1', collects "15" up to the ';' and returns 15.
			mPos++;
			while( mPos < s.Length ) {
				char c = s[ mPos ];
				if( c == ';' ) {
					break;
				}
				sb.Append( c );
				mPos++;
			}
			float v;
			// Text that does not parse, including an empty value as in "\W;", yields 0.
			if( !float.TryParse( sb.ToString(), out v ) ) {
				v = 0.0f;
			}
			return v;
		}

		/// <summary>
		/// \...; の形式の値を読み飛ばす
		/// </summary>
		/// <param name="s">解析中の文字列</param>
		private void SkipMTextValue( string s ) {
			// Starts one past the code letter and stops on the ';', which the caller's loop then
			// steps over; with no ';' the rest of the string is skipped.
			mPos++;
			while( mPos < s.Length ) {
				char c = s[ mPos ];
				if( c == ';' ) {
					break;
				}
				mPos++;
			}
		}

		/// <summary>
		/// 傾き角度
		/// </summary>
		public float SkewAngle;

		/// <summary>
		/// 文字の幅
		/// </summary>
		public float FontWidthScale = 1.0f;

		/// <summary>
		/// 作業用変数
		/// </summary>
		private StringBuilder mSB = new StringBuilder();

		/// <summary>
		/// 文字列の解析位置
		/// </summary>
		private int mPos;

	}
}
