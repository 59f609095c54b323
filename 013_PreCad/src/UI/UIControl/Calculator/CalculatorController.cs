/*
 * Runs a keypad calculator. ProcessKey takes one key at a time, builds the number being typed in
 * mInput, and evaluates infix expressions with operator precedence and parentheses, reporting
 * every display change to the listener. Each Scope holds pending operands and operators. An
 * opening parenthesis pushes the current Scope onto mScopeStack and starts a fresh one, and the
 * closing one reduces it and restores the outer Scope. mIsKeying tells whether the next digit
 * extends mInput or starts a new number. Functions come from the listener by id: zero- and
 * one-argument ones apply at once, and two-argument ones act as binary operators.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace PreCad.UI.UIControl.Calculator
{
  internal class CalculatorController
  {
    public interface ICalculatorListener
    {
      void OnUpdateDisplay(CalculatorController cc, string displayValue);
      void OnCleared(CalculatorController cc);
      void OnEqualed(CalculatorController cc, string result);
      bool OnUserKey(CalculatorController cc, string key);
      CalcFunction GetFunction(CalculatorController cc, int id);
    }

    /// <summary>
    /// True while a number is being typed. Operators, parentheses and SetInput clear it, so the
    /// next digit replaces mInput.
    /// </summary>
    bool mIsKeying;
    readonly ICalculatorListener mListener;
    readonly Stack<Scope> mScopeStack = new();
    Scope mCurrentScope = new();

    string mInput = "";
    /// <summary>
    /// A higher number binds tighter. "=" and ")" are lowest, so they reduce every pending operator
    /// in the scope; keys not listed here, such as the Fn operators, get 10 from GetOpOrder.
    /// </summary>
    readonly Dictionary<string, int> opOrderMap = new Dictionary<string, int>
    {
      { "=" , 1 }, { ")" , 1 }, { "+" , 2}, { "-" , 2}, { "*" , 3}, { "/" , 3}
    };

    public CalculatorController(ICalculatorListener listener)
    {
      mListener = listener;
    }

    public void ProcessKey(string key)
    {
      switch (key)
      {
        case "(":
          // 算術パレン計算開始
          BeginParBlock();
          mIsKeying = false;
          break;

        case ")":
          // 算術パレン計算の終了
          EndParBlock();
          mIsKeying = false;
          break;

        case "AC":
          // オールクリア
          Clear("0");
          break;

        case "DEL":
          // 入力桁削除
          if (mIsKeying)
          {
            // Removes the last character, and a single remaining character becomes "0": "12" gives
            // "1", then "0".
            mInput = (mInput.Length < 2) ? "0" : mInput[..^1];
          }
          break;

        case ".":
          // 小数点
          if (!mIsKeying)
          {
            // Starting a number with "." gives "0."; a second point in the same number is ignored.
            mInput = "0.";
          }
          else if (!mInput.Contains('.'))
          {
            mInput += ".";
          }
          mIsKeying = true;
          break;

        case "0":
          // 初めて0を入力した場合、"0"を入力値として返す
          if (!mIsKeying)
          {
            mInput = "0";
            mIsKeying = true;
          }

          // A leading zero is not repeated: "0" stays "0", while "12" becomes "120" and "0."
          // becomes "0.0".
          if (mInput != "0")
          {
            mInput += "0";
          }
          break;

        case "1":
        case "2":
        case "3":
        case "4":
        case "5":
        case "6":
        case "7":
        case "8":
        case "9":
          // 新規入力時、入力したキーを新しい値とする
          // 入力中で入力値が0の場合、入力キーで上書きする
          // そうでない場合、入力中で入力値が0以外である場合
          // -> 入力キーを入力値の後ろにつなげる
          if (!mIsKeying)
          {
            mInput = key;
            mIsKeying = true;
          }
          else if (mInput == "0")
          {
            mInput = key;
          }
          else
          {
            mInput += key;
          }
          break;

        case "±":
          // An unparsable input negates 0. mIsKeying is kept, so further digits append to the
          // negated text.
          _ = double.TryParse(mInput, out double x);
          SetValue(-x);
          break;

        case "*":
        case "+":
        case "-":
        case "/":
        case "=":
          Calculate(key);
          mIsKeying = false;
          break;

        default:
          // The listener reports whether it consumed the key as a finished value; if it did, the
          // next digit starts a new number.
          if(mListener.OnUserKey(this, key))
          {
            mIsKeying = false;
          }
          break;
      }
      mListener.OnUpdateDisplay(this, mInput);
    }

    public string GetInput()
    {
      return mInput;
    }

    public void SetInput(string s)
    {
      mInput = s;
      mIsKeying = false;
      mListener.OnUpdateDisplay(this, mInput);
    }

    public double GetValue()
    {
      // Returns NaN when mInput is not a number, whereas Calculate uses 0 in that case.
      if(!double.TryParse(mInput, out var x)) { x = double.NaN; }
      return x;
    }

    public void SetValue(double x, bool update = false)
    {
      // Negative zero compares equal to zero, so this turns -0.0 (for example from "±" on 0) into
      // plain 0 before formatting.
      if(x == -0.0) { x = 0.0; }
      mInput = x.ToString();
      if (update) {  mListener.OnUpdateDisplay(this, mInput); }
    }

    public void Clear(string inputString)
    {
      mInput = inputString;
      mCurrentScope.Clear();
      mScopeStack.Clear();
      mIsKeying = false;
      mListener.OnUpdateDisplay(this, mInput);
      mListener.OnCleared(this);
    }

    public void ExecFunction(CalcFunction cf, int id)
    {
      switch(cf.NumberOfArgs)
      {
        case CalcFunction.ArgSize.None:
          SetValue(cf.Evaluator(Array.Empty<double>()), false);
          mListener.OnUpdateDisplay(this, mInput);
          break;

        case CalcFunction.ArgSize.One:
          _ = double.TryParse(mInput, out double x);
          SetValue(cf.Evaluator(new double[] { x }), false);
          mListener.OnUpdateDisplay(this, mInput);
          break;

        // A two-argument function is queued as the operator "Fn<id>", with the current input as
        // its left operand; the next operator or "=" evaluates it through GetFunction.
        case CalcFunction.ArgSize.Two:
          var key = $"Fn{id}";
          Calculate(key);
          break;
      }

    }

    void BeginParBlock()
    {
      // The outer scope is saved untouched, and its pending operators wait until the matching ")"
      // restores it.
      mScopeStack.Push(mCurrentScope);
      mCurrentScope = new Scope();
      mInput = "0";
      SetValue(0.0, false);
    }

    void EndParBlock()
    {
      // A ")" with no open parenthesis is ignored.
      if (mScopeStack.Count > 0)
      {
        // Reduces everything in the inner scope, leaving its result in mInput as the next operand
        // of the outer scope.
        Calculate(")");
        mCurrentScope = mScopeStack.Pop();
      }
    }

    int GetOpOrder(string cmd)
    {
      if (!opOrderMap.ContainsKey(cmd))
      {
        return 10;
      }
      return opOrderMap[cmd];
    }

    /// <summary>
    /// Pushes the current input, then reduces pending operators of equal or tighter binding before
    /// queueing cmd. Example "1 + 2 * 3 =": "+" and "*" are both queued because "*" binds tighter
    /// than "+". Then "=", with order 1, reduces 2*3 to 6 and 1+6 to 7, clears the scopes and sends
    /// "7" to OnEqualed.
    /// </summary>
    void Calculate(string cmd)
    {
      if(!double.TryParse(mInput, out var x)) { x = 0.0; }

      mCurrentScope.PushValue(x);
      if (mCurrentScope.IsCmdEmpty() == false
        && GetOpOrder(cmd) <= GetOpOrder(mCurrentScope.PeekCmd()))
      {
        // Reduction stops at the first pending operator that binds looser than the new one, so
        // "1 + 2 * 3 *" reduces only "2 * 3" and keeps "+" waiting.
        while (mCurrentScope.IsCmdEmpty() == false
          && GetOpOrder(cmd) <= GetOpOrder(mCurrentScope.PeekCmd()))
        {
          var op = mCurrentScope.PopCmd();
          switch (op)
          {
            case "+":
              var a2 = mCurrentScope.PopValue();
              var a1 = mCurrentScope.PopValue();
              var ax = a1 + a2;
              mCurrentScope.PushValue(ax);
              SetValue(ax);
              break;

            case "-":
              var s2 = mCurrentScope.PopValue();
              var s1 = mCurrentScope.PopValue();
              var sx = s1 - s2;
              mCurrentScope.PushValue(sx);
              SetValue(sx);
              break;

            case "*":
              var m2 = mCurrentScope.PopValue();
              var m1 = mCurrentScope.PopValue();
              var mx = m1 * m2;
              mCurrentScope.PushValue(mx);
              SetValue(mx);
              break;

            case "/":
              var d2 = mCurrentScope.PopValue();
              var d1 = mCurrentScope.PopValue();
              var dx = d1 / d2;
              mCurrentScope.PushValue(dx);
              SetValue(dx);
              break;

            default:
              if (op.StartsWith("Fn"))
              {
                if (int.TryParse(op.Substring(2), out var id))
                {
                  var f = mListener.GetFunction(this, id);
                  // If the id is unknown or not a two-argument function, the operator is dropped
                  // and its operands stay on the stack.
                  if (f != null && f.NumberOfArgs == CalcFunction.ArgSize.Two)
                  {
                    var v2 = mCurrentScope.PopValue();
                    var v1 = mCurrentScope.PopValue();
                    var fx = f.Evaluator(new double[] { v1, v2 });
                    mCurrentScope.PushValue(fx);
                    SetValue(fx);
                  }
                }
              }
              break;
          }
        }
      }

      // After "=" all scopes are emptied, including unclosed parentheses, so the result starts a
      // fresh expression.
      if (cmd == "=")
      {
        mCurrentScope.Clear();
        mScopeStack.Clear();
        mListener.OnEqualed(this, mInput);
      }
      else if (cmd != ")")
      {
        mCurrentScope.PushCmd(cmd);
      }
    }
  }
}
