/*
 * Describes one calculator function as a display name, a tooltip text, the number of operands it
 * takes and a delegate that computes a double from an array of doubles; the fields are set once by
 * the constructor, and ToString returns the display name so a list control can show instances
 * directly.
 */
namespace PreCad.UI.UIControl.Calculator
{
    /// <summary>計算機能の定義クラス</summary>
    internal class CalcFunction
    {
        #region Constructor

        /// <summary>コンストラクタ</summary>
        /// <param name="displayName">表示名称</param>
        /// <param name="desc">詳細説明</param>
        /// <param name="numberOfArgs">引数の数</param>
        /// <param name="evaluator">計算機能のメソッド</param>
        public CalcFunction(string displayName, string desc, ArgSize numberOfArgs, System.Func<double[], double> evaluator)
        {
            DisplayName = displayName;
            ToolTip = desc;
            NumberOfArgs = numberOfArgs;
            Evaluator = evaluator;
        }

        #endregion

        /// <summary>詳細説明</summary>
        public string ToolTip { get; }
        /// <summary>表示名称</summary>
        public string DisplayName;
        /// <summary>Function of evaluation</summary>
        public System.Func<double[], double> Evaluator;
        /// <summary>引数の数</summary>
        public ArgSize NumberOfArgs;
        /// <summary>Number of argument</summary>
        public enum ArgSize
        {
            /// <summary>
            /// Each member's value equals the count it names, so casting a member to int gives that
            /// count.
            /// </summary>
            None = 0,
            One = 1,
            Two = 2,
        }

        public override string ToString()
        {
            return DisplayName;
        }
    }
}
