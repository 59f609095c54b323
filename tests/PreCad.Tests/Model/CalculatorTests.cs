/*
 * Drives CalculatorController with key strings as the dialog would send them. A small listener
 * stands in for the dialog. It records the display and the "=" result, and serves functions by
 * index. Each test checks what the keys evaluate to, including operator precedence, parentheses,
 * editing keys and functions taking zero, one or two arguments.
 */
using PreCad.UI.UIControl.Calculator;
using Xunit;

namespace PreCad.Tests.Model
{
	/// <summary>
	/// The calculator: CalculatorController evaluates the keys as CalculatorDialog
	/// passes them; the dialog (WPF) is replaced by a listener holding a few of its functions.
	/// </summary>
	public class CalculatorTests
	{
		private sealed class Listener : CalculatorController.ICalculatorListener
		{
			/// <summary>
			/// Functions are looked up by list index, so the ids passed to ExecFunction must match
			/// these positions. sin and cos take degrees and convert them to radians.
			/// </summary>
			public readonly List<CalcFunction> Functions = new()
			{
				new("PI", "", CalcFunction.ArgSize.None, _ => Math.PI),
				new("x^2", "", CalcFunction.ArgSize.One, x => x[0] * x[0]),
				new("x^y", "", CalcFunction.ArgSize.Two, x => Math.Pow(x[0], x[1])),
				new("sin(x)", "", CalcFunction.ArgSize.One, x => FunctionHelper.SinX(x[0] * Math.PI / 180)),
				new("cos(x)", "", CalcFunction.ArgSize.One, x => FunctionHelper.CosX(x[0] * Math.PI / 180)),
			};
			public string Display = "";
			public string? Result;
			public void OnUpdateDisplay(CalculatorController cc, string displayValue) => Display = displayValue;
			/// <summary>
			/// Clearing drops the last result, so Result is null unless "=" ran after the last
			/// clear.
			/// </summary>
			public void OnCleared(CalculatorController cc) => Result = null;
			public void OnEqualed(CalculatorController cc, string result) => Result = result;
			// The dialog opens its function menu on "Fn" and reports the key handled.
			public bool OnUserKey(CalculatorController cc, string key) => key == "Fn";
			public CalcFunction GetFunction(CalculatorController cc, int id) => Functions[id];
		}

		/// <summary>
		/// Presses the keys, separated by spaces, and returns what "=" gave.
		/// </summary>
		private static string? Press(string keys)
		{
			// A new listener and controller for each call, so no state carries over between cases.
			var listener = new Listener();
			var cc = new CalculatorController(listener);
			foreach (var key in keys.Split(' '))
			{
				cc.ProcessKey(key);
			}
			return listener.Result;
		}

		/// <summary>
		/// Traces: 1 + 2*3*4 = 1 + 24 = 25; 10 - 4/2 - 1 = 7; 123 DEL leaves 12, then ".5" and ±
		/// give -12.5, and -12.5 + 2 = -10.5; AC discards 7 + 1, leaving 2*3 = 6.
		/// </summary>
		[Theory]
		[InlineData("1 + 2 * 3 * 4 =", "25")]
		[InlineData("1 0 - 4 / 2 - 1 =", "7")]
		[InlineData("( 1 + 2 ) * 3 =", "9")]
		[InlineData("2 * ( 3 + 4 * ( 1 + 1 ) ) =", "22")]
		[InlineData("1 2 3 DEL . 5 ± + 2 =", "-10.5")]
		[InlineData("7 + 1 AC 2 * 3 =", "6")]
		public void KeyedArithmeticFollowsPrecedenceAndParentheses(string keys, string result)
		{
			Assert.Equal(result, Press(keys));
		}

		[Fact]
		public void FunctionsTakeNoneOneOrTwoArguments()
		{
			var listener = new Listener();
			var cc = new CalculatorController(listener);
			void Keys(string keys) { foreach (var k in keys.Split(' ')) cc.ProcessKey(k); }
			// "Fn" goes through ProcessKey first, as the dialog's menu key does; ExecFunction then
			// applies the chosen entry.
			void Fn(int id) { cc.ProcessKey("Fn"); cc.ExecFunction(listener.Functions[id], id); }

			Fn(0);
			Assert.Equal(Math.PI, cc.GetValue());
			Keys("3");
			Fn(1);
			Assert.Equal("9", listener.Display);
			// "1 + 2 x^y 10 =" evaluates to 1 + 2^10 = 1025.
			Keys("1 +");
			Keys("2");
			Fn(2);
			Keys("1 0 =");
			Assert.Equal("1025", listener.Result);
			Keys("2 1 0");
			Fn(3);
			// sin(210°) is -0.5. The comparison is to 12 decimal places because the
			// degree-to-radian conversion is not exact.
			Assert.Equal(-0.5, cc.GetValue(), 12);
			Keys("1 8 0");
			Fn(4);
			Assert.Equal(-1, cc.GetValue(), 12);
		}
	}
}
