// Stand-in for OpenNETCF (Compact Framework extension library): MathEx, handed on to System.Math.
using System;

namespace OpenNETCF
{
	public static class MathEx
	{
		public const double E = Math.E;
		public const double PI = Math.PI;

		public static decimal Abs(decimal v) { return Math.Abs(v); }
		public static double Round(double v) { return Math.Round(v); }
		public static double Round(double v, int digits) { return Math.Round(v, digits); }
		public static double Pow(double x, double y) { return Math.Pow(x, y); }
		public static double Log10(double v) { return Math.Log10(v); }
		public static double Log(double v) { return Math.Log(v); }
		public static double Exp(double v) { return Math.Exp(v); }
		public static double Sqrt(double v) { return Math.Sqrt(v); }
		public static double Sin(double v) { return Math.Sin(v); }
		public static double Cos(double v) { return Math.Cos(v); }
		public static double Tan(double v) { return Math.Tan(v); }
		public static double Asin(double v) { return Math.Asin(v); }
		public static double Acos(double v) { return Math.Acos(v); }
		public static double Atan(double v) { return Math.Atan(v); }
		public static double Sinh(double v) { return Math.Sinh(v); }
		public static double Cosh(double v) { return Math.Cosh(v); }
		public static double Tanh(double v) { return Math.Tanh(v); }
	}
}
