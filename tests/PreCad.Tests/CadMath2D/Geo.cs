/*
 * Gives the geometry tests a short point constructor and a point assertion that uses
 * CadPoint.PointEQ and reports both values.
 */
using CadMath2D;
using Xunit;

namespace PreCad.Tests.CadMath2DTests
{
	/// <summary>Shorthands shared by the geometry tests.</summary>
	internal static class Geo
	{
		public static CadPoint P(double x, double y) => new CadPoint(x, y);
		public static void AssertPoint(CadPoint expected, CadPoint actual) => Assert.True(CadPoint.PointEQ(expected, actual), $"expected {expected}, got {actual}");
	}
}
