/*
 * Mutable holders: a point with X, Y and an optional Z, and a rectangle given by its four edges.
 */
namespace FileReaderBase.Geometry
{
	public class Point
	{
		public double X { get; set; }
		public double Y { get; set; }
		public double Z { get; set; }

		public Point()
		{
		}

		/// <summary>
		/// Z stays 0 here; the three-argument overload chains to this one and then sets Z.
		/// </summary>
		public Point(double x, double y)
		{
			X = x;
			Y = y;
		}

		public Point(double x, double y, double z) : this(x, y)
		{
			Z = z;
		}
	}

	public class Rectangle
	{
		public double Left { get; set; }
		public double Bottom { get; set; }
		public double Right { get; set; }
		public double Top { get; set; }
	}
}
