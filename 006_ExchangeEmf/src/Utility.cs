using EmfHelper;
using PreCad.Utility;
using System.Drawing;
namespace ExchangeEmf;

/// <summary>
/// EmfPlus<->PreCAD用ユーティリティクラス
/// </summary>
internal static class Utility
{
    /// <summary>
    /// Color<->CadColor変換
    /// </summary>
    /// <param name="c"></param>
    /// <returns></returns>
    public static int ToIntColor(this ColorRef c)
    {
        // Only red, green and blue are carried over, and any other parts of ColorRef are dropped.
        return ColorHelper.Rgb(c.Red, c.Green, c.Blue);
    }

}
