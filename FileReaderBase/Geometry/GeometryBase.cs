namespace FileReaderBase.Geometry
{
	public enum GeometryTypes
	{
		Line,
		Triangle,
		Quad,
		Polygon,
		PolyMarker,
		PolyTriangle,
		Circle,
		Ellipse,
		Color,
		LineWeight,
		Font,
		FontExtension,
		Text,
		Image,
		Array
	}

	/// <summary>
	/// An element of a drawing
	/// </summary>
	public abstract class GeometryBase
	{
		public Point[] Points { get; set; }
		public ushort Layer { get; set; }
		public bool Visible { get; set; } = true;
		public bool LayerActive { get; set; } = true;
		public GeometryTypes GeometryType { get; }

		protected GeometryBase(GeometryTypes geometryType, Point[] points)
		{
			GeometryType = geometryType;
			Points = points;
		}

		/// <summary>
		/// Where the first three points turn clockwise, swap the second and third,
		/// so a triangle or a quad (a strip) comes out counter-clockwise.
		/// </summary>
		public void CorrectPointOrder()
		{
			if (Points.Length < 3)
			{
				return;
			}

			Point p0 = Points[0], p1 = Points[1], p2 = Points[2];
			double cross = (p1.X - p0.X) * (p2.Y - p0.Y) - (p1.Y - p0.Y) * (p2.X - p0.X);
			if (cross < 0)
			{
				Points[1] = p2;
				Points[2] = p1;
			}
		}
	}
}
