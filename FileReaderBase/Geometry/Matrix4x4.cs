using System.Globalization;

namespace FileReaderBase.Geometry
{
	/// <summary>
	/// The units matrix of a drawing: maps drawing units to logical W2D coordinates.
	/// Filled in the file's order, row one a11 b11 c11 d11 to row four a14 b14 c14 d14:
	/// a11, b12 are the scales, a14, b14 the translation.
	/// </summary>
	public class Matrix4x4
	{
		public double a11 = 1, b11, c11, d11;
		public double a12, b12 = 1, c12, d12;
		public double a13, b13, c13 = 1, d13;
		public double a14, b14, c14, d14 = 1;

		public double TransformReverseX(double x)
		{
			return (x - a14) / a11;
		}

		public double TransformReverseX(string x)
		{
			return TransformReverseX(double.Parse(x, CultureInfo.InvariantCulture));
		}

		public double TransformReverseY(double y)
		{
			return (y - b14) / b12;
		}

		public double TransformReverseY(string y)
		{
			return TransformReverseY(double.Parse(y, CultureInfo.InvariantCulture));
		}

		public double TransformReverseLogicalDistance(int distance)
		{
			return distance / a11;
		}
	}
}
