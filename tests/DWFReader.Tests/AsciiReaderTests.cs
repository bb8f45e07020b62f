/*
 * Tests of the ASCII W2D reader. One drawing checks that ReadFile maps coordinates, colours,
 * fonts, weights, layer and visibility back to drawing units. Other tests cover GroupGeometry,
 * IsReady, TransformPoint and a bad triangle count, each on its own file read by a fresh reader.
 */
using FileReaderBase;
using FileReaderBase.Geometry;
using static DWFReader.Tests.TestFiles;

namespace DWFReader.Tests
{
	public class AsciiReaderTests
	{
		[Fact]
		public void ReadFile_GivesTheElementsInDrawingUnits()
		{
			// Units: logical = 10 * drawing + (100, 200)
			string file = WriteAscii("drawing.w2d",
				"(W2D V06.00)",
				"(Units '' (10 0 0 0 0 10 0 0 0 0 1 0 100 200 0 1))",
				"(View 100,200 1100,1200)",
				"(Layer 3 walls)",
				"C 1",
				"L 100,200 200,300",
				"P 3 100,200 200,200 200,300",
				"T 3 100,200 100,300 200,200",
				"R 300,400 50 0,16384",
				"v",
				"L 100,200 110,200",
				"V",
				"(Color 1,2,3,4)",
				"(Font (Charset Win-1252) (Family Swiss) (Height 300) (Rotation 0))",
				"(LineWeight 20)",
				"(EndOfDWF)");

			W2DReaderAscii reader = new();
			reader.ReadFile(file);

			// The View corners map back through the Units, as (100-100)/10 = 0 and (1100-100)/10 =
			// 100.
			Assert.Equal([0d, 0d, 100d, 100d], [reader.InitialView.Left, reader.InitialView.Bottom, reader.InitialView.Right, reader.InitialView.Top]);
			Assert.Equal("walls", reader.Layer[3].Name);

			List<GeometryBase> e = reader.Elements;
			Assert.Equal(
				[GeometryTypes.Color, GeometryTypes.Line, GeometryTypes.Polygon, GeometryTypes.Triangle, GeometryTypes.Circle, GeometryTypes.Line, GeometryTypes.Color, GeometryTypes.Font, GeometryTypes.LineWeight],
				e.Select(g => g.GeometryType));
			Assert.Equal(ModColor.FromArgb(255, 128, 0, 0), ((GeometryColor)e[0]).Color);
			// The Layer command before it puts the line on layer 3, and 200,300 maps to
			// (200-100)/10, (300-200)/10 = 10, 10.
			AssertPoints(e[1], 0, 0, 10, 10);
			Assert.Equal(3, e[1].Layer);
			Assert.True(e[1].Visible);
			// The polygon keeps its order. The triangle after it comes in as (0,0), (0,10),
			// (10,0), and its cross product 0*0 - 10*10 = -100 makes CorrectPointOrder swap its
			// second and third points.
			AssertPoints(e[2], 0, 0, 10, 0, 10, 10);
			// given clockwise, turned counter-clockwise
			AssertPoints(e[3], 0, 0, 10, 0, 0, 10);

			GeometryCircle circle = (GeometryCircle)e[4];
			AssertPoints(circle, 20, 20);
			// Radius 50 divides by the scale 10 into 5, and 16384 of a turn's 65536 steps gives 90
			// degrees.
			Assert.Equal([5d, 0d, 90d], [circle.Radius, circle.StartAngle, circle.StopAngle]);

			// The line between v and V is the one marked invisible.
			Assert.False(e[5].Visible);
			Assert.Equal(new ModColor(1, 2, 3, 4), ((GeometryColor)e[6]).Color);

			GeometryFont font = (GeometryFont)e[7];
			Assert.Equal((FontCharset.Ansi, FontFamily.Swiss, 10d), (font.Charset, font.Family, font.Height));

			GeometryLineWeight weight = (GeometryLineWeight)e[8];
			// The weight 20 divides by the scale 10 into 2, while the logical weight stays 20.
			Assert.Equal((2f, 20), (weight.Weight, weight.LogicalWeight));
		}

		[Fact]
		public void GroupGeometry_JoinsLinesAndTrianglesBetweenColoursAndLineWeights()
		{
			string file = WriteAscii("drawing.w2d",
				"(W2D V06.00)",
				"C 1",
				"L 0,0 10,0",
				"L 0,10 10,10",
				"T 3 0,0 10,0 0,10",
				"T 4 0,0 10,0 0,10 10,10",
				"(LineWeight 5)",
				"L 0,20 10,20",
				"(EndOfDWF)");
			W2DReaderAscii reader = new();
			reader.ReadFile(file);
			// Marks the first line inactive, so grouping leaves it out and the line group holds
			// only the second line's two points.
			reader.Elements[1].LayerActive = false;

			reader.GroupGeometry();

			List<GeometryBase> grouped = reader.ElementsArray;
			// Colour and line weight split the groups, so the line after the weight forms a group
			// of its own. The triangle group holds 3 points from T 3 and 6 from the quad.
			Assert.Equal([GeometryTypes.Color, GeometryTypes.Line, GeometryTypes.Triangle, GeometryTypes.LineWeight, GeometryTypes.Line], grouped.Select(g => g.GeometryType));
			// the quad comes out as two triangles
			Assert.Equal([0, 2, 9, 0, 2], grouped.Select(g => g.Points.Length));
		}

		[Fact]
		public void IsReady_TurnsTrueOnceReadFileIsDone()
		{
			string file = WriteAscii("drawing.w2d", "(W2D V06.00)", "(EndOfDWF)");
			W2DReaderAscii reader = new();

			Assert.False(reader.IsReady);
			reader.ReadFile(file);
			Assert.True(reader.IsReady);
		}

		[Fact]
		public void TransformPoint_MapsThroughTheViewportsModelMatrix()
		{
			// model units: logical = (2 x + 10, 4 y + 20)
			string file = WriteAscii("drawing.w2d",
				"(W2D V06.00)",
				"(Viewport 'model' (Contour 1 4 0,0 100,0 100,100 0,100) (Units '' (2 0 0 0 0 4 0 0 0 0 1 0 10 20 0 1)))",
				"(EndOfDWF)");

			W2DReaderAscii reader = new();
			reader.ReadFile(file);
			// Going from space 1 to space 0 reverses the model matrix: (30-10)/2 = 10 and
			// (60-20)/4 = 10.
			Point p = reader.TransformPoint(new Point(30, 60), 1, 0);

			// Only the viewport carries Units, so the paper matrix keeps its identity scale of 1.
			Assert.Equal((2d, 1d), (reader.ModelMatrix.a11, reader.PaperMatrix.a11));
			Assert.Equal((10d, 10d), (p.X, p.Y));
		}

		[Fact]
		public void ReadFile_TriangleCountPastItsPoints_Throws()
		{
			string file = WriteAscii("drawing.w2d", "(W2D V06.00)", "T 4 0,0 10,0 0,10", "(EndOfDWF)");

			// T 4 asks for four points where the line gives only three.
			Assert.Throws<InvalidDataException>(() => new W2DReaderAscii().ReadFile(file));
		}
	}
}
