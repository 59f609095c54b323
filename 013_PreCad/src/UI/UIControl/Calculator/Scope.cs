/*
 * Holds the operand and operator stacks for one parenthesis level of CalculatorController.
 * PopValue, PopCmd and PeekCmd throw InvalidOperationException on an empty stack, as Stack<T>
 * does.
 */
using System.Collections.Generic;

namespace PreCad.UI.UIControl.Calculator
{
  internal class Scope
  {
    public readonly Stack<double> ValueStack = new();
    public readonly Stack<string> CmdStack = new();

    public void Clear()
    {
      ValueStack.Clear();
      CmdStack.Clear();
    }

    public void PushValue(double x)
    {
      ValueStack.Push(x);
    }

    public double PopValue()
    {
      return ValueStack.Pop();
    }

    public void PushCmd(string cmd)
    {
      CmdStack.Push(cmd);
    }

    public string PopCmd()
    {
      return CmdStack.Pop();
    }

    public string PeekCmd()
    {
      return CmdStack.Peek();
    }

    public bool IsCmdEmpty()
    {
      return CmdStack.Count == 0;
    }
  }
}
