/*
 * Element types of a drawing, each passing its GeometryTypes tag and a point array to
 * GeometryBase. Fixed shapes size the array themselves: two points for a line, three for a
 * triangle, four for a quad, and one centre for circles and ellipses. Polygons and markers take a
 * count instead. Colour, line weight and font elements carry no points, so in a list of elements
 * they mark a change of drawing state between shapes. Values other than points sit in extra
 * properties, most of them set once through primary constructor parameters.
 */
namespace FileReaderBase.Geometry
{
	public class GeometryLine() : GeometryBase(GeometryTypes.Line, new Point[2])
	{
	}

	public class GeometryTriangle() : GeometryBase(GeometryTypes.Triangle, new Point[3])
	{
	}

	public class GeometryQuad() : GeometryBase(GeometryTypes.Quad, new Point[4])
	{
	}

	/// <summary>
	/// The array has count slots, which the caller fills after construction.
	/// </summary>
	public class GeometryPolygon(int count) : GeometryBase(GeometryTypes.Polygon, new Point[count])
	{
		public bool Filled { get; set; }
	}

	public class GeometryPolyMarker(int count) : GeometryBase(GeometryTypes.PolyMarker, new Point[count])
	{
	}

	/// <summary>
	/// Keeps the caller's array itself as Points, so later changes to that array show here.
	/// </summary>
	public class GeometryPolyTriangle(Point[] points) : GeometryBase(GeometryTypes.PolyTriangle, points)
	{
	}

	/// <summary>
	/// A circle or an arc; its one point is its centre
	/// </summary>
	public class GeometryCircle() : GeometryBase(GeometryTypes.Circle, new Point[1])
	{
		/// <summary>
		/// Reads and writes Points[0], so assigning a new Points array also moves the centre.
		/// </summary>
		public Point Center { get => Points[0]; set => Points[0] = value; }
		public double Radius { get; set; }
		/// <summary>
		/// The readers fill angles in degrees: a file value of 16384 comes out as 90.
		/// </summary>
		public double StartAngle { get; set; }
		public double StopAngle { get; set; }
	}

	/// <summary>
	/// An ellipse or an elliptical arc; its one point is its centre
	/// </summary>
	public class GeometryEllipse() : GeometryBase(GeometryTypes.Ellipse, new Point[1])
	{
		public Point Center { get => Points[0]; set => Points[0] = value; }
		public double RadiusH { get; set; }
		public double RadiusV { get; set; }
		public double StartAngle { get; set; }
		public double StopAngle { get; set; }
		public double TiltAngle { get; set; }
	}

	public class GeometryColor() : GeometryBase(GeometryTypes.Color, [])
	{
		public ModColor Color { get; set; }
	}

	/// <summary>
	/// Weight is in drawing units and LogicalWeight is the raw file value; with a scale of 10 the
	/// tests expect 20 to give 2.
	/// </summary>
	public class GeometryLineWeight(float weight, int logicalWeight) : GeometryBase(GeometryTypes.LineWeight, [])
	{
		public float Weight { get; } = weight;
		public int LogicalWeight { get; } = logicalWeight;
	}

	public class GeometryFont(int id, FontCharset charset, FontFamily family, double height, int rotation, ushort widthScale, ushort spacing, ushort oblique) : GeometryBase(GeometryTypes.Font, [])
	{
		public int ID { get; } = id;
		public FontCharset Charset { get; } = charset;
		public FontFamily Family { get; } = family;
		public double Height { get; } = height;
		public int Rotation { get; } = rotation;
		public ushort WidthScale { get; } = widthScale;
		public ushort Spacing { get; } = spacing;
		public ushort Oblique { get; } = oblique;
	}

	public class GeometryFontExtension(string logfontName, string canonicalName) : GeometryBase(GeometryTypes.FontExtension, [])
	{
		public string LogfontName { get; } = logfontName;
		public string CanonicalName { get; } = canonicalName;
	}

	/// <summary>
	/// A text; its one point is its position
	/// </summary>
	public class GeometryText(Point position, string text, GeometryFont? font) : GeometryBase(GeometryTypes.Text, [position])
	{
		/// <summary>
		/// Stays an empty array unless the longer constructor is used.
		/// </summary>
		public string Text { get; } = text;
		public GeometryFont? Font { get; } = font;
		public Point[] Extents { get; } = [];
		public float Rotation { get; }
		public float Length { get; }

		/// <summary>
		/// Runs the primary constructor first, then overwrites the three defaults.
		/// </summary>
		public GeometryText(Point position, string text, GeometryFont? font, Point[] extents, float rotation, float length) : this(position, text, font)
		{
			Extents = extents;
			Rotation = rotation;
			Length = length;
		}
	}

	public enum GeometryImageType
	{
		Png,
		Group4Png
	}

	/// <summary>
	/// An image; its two points are its lower left and upper right corners
	/// </summary>
	public class GeometryImage(Point min, Point max, byte[] data, int width, int height, GeometryImageType imageType, int id) : GeometryBase(GeometryTypes.Image, [min, max])
	{
		public byte[] Data { get; } = data;
		public int Width { get; } = width;
		public int Height { get; } = height;
		public GeometryImageType ImageType { get; } = imageType;
		public int ID { get; } = id;
	}

	/// <summary>
	/// Points of one kind of geometry, grouped under one colour and layer
	/// </summary>
	public class GeometryArray : GeometryBase
	{
		/// <summary>
		/// The kind of geometry the points belong to, since GeometryType is always Array here.
		/// </summary>
		public GeometryTypes ArrayType { get; }
		public ModColor Color { get; }

		public GeometryArray(Point[] points, GeometryTypes arrayType, ModColor color, ushort layer) : base(GeometryTypes.Array, points)
		{
			ArrayType = arrayType;
			Color = color;
			// Layer is inherited with a setter, so it is set here after the base call.
			Layer = layer;
		}
	}

	public class GeometryLayer
	{
		public ushort ID { get; set; }
		public string Name { get; set; } = "";
	}
}
