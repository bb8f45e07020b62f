/*
 * Tests of the shared geometry helpers: the reverse transforms of the units matrix, the font name
 * converters and the winding fix in CorrectPointOrder.
 */
using FileReaderBase.Geometry;
using System.Globalization;
using static DWFReader.Tests.TestFiles;

namespace DWFReader.Tests
{
	public class FileReaderBaseTests
	{
		[Fact]
		public void Matrix_TransformsLogicalCoordinatesBackToDrawingUnits()
		{
			Matrix4x4 matrix = new() { a11 = 2, b12 = 4, a14 = 10, b14 = 20 };
			CultureInfo culture = CultureInfo.CurrentCulture;
			// In de-DE the dot is not the decimal separator. 28.0 still parses as 28 because the
			// string overloads use the invariant culture, giving (28-20)/4 = 2.
			CultureInfo.CurrentCulture = new CultureInfo("de-DE");
			try
			{
				Assert.Equal(10, matrix.TransformReverseX(30));
				Assert.Equal(2, matrix.TransformReverseY("28.0"));
				Assert.Equal(4.5, matrix.TransformReverseX("19"));
				Assert.Equal(4, matrix.TransformReverseLogicalDistance(8));
			}
			finally
			{
				CultureInfo.CurrentCulture = culture;
			}
		}

		[Fact]
		public void FontEnumConverter_ReadsNumbersNamesAndCodePages()
		{
			Assert.Equal(FontCharset.Symbol, FontEnumConverter.StringToFontCharset("2"));
			Assert.Equal(FontCharset.Russian, FontEnumConverter.StringToFontCharset("Win-1251"));
			// 7 parses as a number but names no member, and 9999 is missing from the code page
			// table, so both fall back to Default.
			Assert.Equal(FontCharset.Default, FontEnumConverter.StringToFontCharset("Win-9999"));
			Assert.Equal(FontCharset.Default, FontEnumConverter.StringToFontCharset("7"));
			Assert.Equal(FontFamily.Swiss, FontEnumConverter.StringToFontFamily("swiss"));
			Assert.Equal(FontFamily.Modern, FontEnumConverter.StringToFontFamily("48"));
			Assert.Equal(FontFamily.DontCare, FontEnumConverter.StringToFontFamily("Arial-MT"));
		}

		[Fact]
		public void CorrectPointOrder_TurnsOnlyClockwisePointsAround()
		{
			// The cross product 0*0 - 10*10 = -100 swaps the middle two points, and the fourth
			// point is left alone.
			GeometryQuad clockwise = new() { Points = [new(0, 0), new(0, 10), new(10, 0), new(10, 10)] };
			GeometryTriangle counterClockwise = new() { Points = [new(0, 0), new(10, 0), new(0, 10)] };

			clockwise.CorrectPointOrder();
			counterClockwise.CorrectPointOrder();

			AssertPoints(clockwise, 0, 0, 10, 0, 0, 10, 10, 10);
			AssertPoints(counterClockwise, 0, 0, 10, 0, 0, 10);
		}
	}
}
