/*
 * Computes sine and cosine by reducing the angle. For x=3π/2, x mod π is π/2 and the sign flips,
 * giving -1.
 */
using System;

namespace PreCad.UI.UIControl.Calculator
{
  static class FunctionHelper
  {
    public static double SinX(double x)
    {
      var dx = x % (Math.PI * 2);
      var sin1 = Math.Sin(x % Math.PI);

      return Math.Abs(dx) > Math.PI? -sin1 : sin1;
    }

    public static double CosX(double x)
    {
      return SinX(Math.PI / 2 - x);
    }
  }
}
