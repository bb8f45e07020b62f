/*
 * Each test runs against both the ASCII and the binary reader through IFileReader. The tests check
 * that both readers handle W2D text commands the same way and open a DWF zip by reading the W2D
 * inside it. A file with neither extension is expected to be refused.
 */
using FileReaderBase;
using FileReaderBase.Geometry;
using System.IO.Compression;
using static DWFReader.Tests.TestFiles;

namespace DWFReader.Tests
{
	public class ReaderFileTests
	{
		[Fact]
		public void ReadFile_Dwf_ReadsTheW2dInsideTheZip()
		{
			string w2d = WriteAscii("page.w2d", "(W2D V06.00)", "L 0,0 10,20", "(EndOfDWF)");
			string dwf = Path.Combine(Path.GetDirectoryName(w2d)!, "drawing.dwf");
			using (ZipArchive zip = ZipFile.Open(dwf, ZipArchiveMode.Create))
			{
				// The W2D is stored in a subfolder of the archive.
				zip.CreateEntryFromFile(w2d, "com.autodesk.dwf.ePlot_1/page.w2d");
			}

			foreach (IFileReader reader in new IFileReader[] { new W2DReaderAscii(), new W2DReaderBinary() })
			{
				reader.ReadFile(dwf);

				GeometryBase line = Assert.Single(reader.Elements);
				Assert.Equal(GeometryTypes.Line, line.GeometryType);
				AssertPoints(line, 0, 0, 10, 20);
			}
		}

		[Fact]
		public void ReadFile_TextCommand_KeepsItsWholePosition()
		{
			string file = WriteAscii("drawing.w2d", "(W2D V06.00)", "(Text 110,120 'Hello')", "(EndOfDWF)");

			foreach (IFileReader reader in new IFileReader[] { new W2DReaderAscii(), new W2DReaderBinary() })
			{
				reader.ReadFile(file);

				// With no Units the matrix stays the identity, so 110,120 comes back unchanged.
				AssertPoints(Assert.IsType<GeometryText>(Assert.Single(reader.Elements)), 110, 120);
			}
		}

		[Fact]
		public void ReadFile_AsciiEllipse_GivesItsCentreRadiiAndAngles()
		{
			// Units: logical = 10 * drawing + (100, 200); angles in 1/65536 of a turn
			string file = WriteAscii("drawing.w2d",
				"(W2D V06.00)",
				"(Units '' (10 0 0 0 0 10 0 0 0 0 1 0 100 200 0 1))",
				"E 300,400 50,20 0,32768 16384",
				"(EndOfDWF)");

			foreach (IFileReader reader in new IFileReader[] { new W2DReaderAscii(), new W2DReaderBinary() })
			{
				reader.ReadFile(file);

				GeometryEllipse ellipse = Assert.IsType<GeometryEllipse>(Assert.Single(reader.Elements));
				// 300,400 maps to (300-100)/10, (400-200)/10 = 20,20, and the radii 50 and 20
				// divide by 10 into 5 and 2.
				AssertPoints(ellipse, 20, 20);
				Assert.Equal([5d, 2d, 0d, 180d, 90d], [ellipse.RadiusH, ellipse.RadiusV, ellipse.StartAngle, ellipse.StopAngle, ellipse.TiltAngle]);
			}
		}

		[Fact]
		public void ReadFile_AsciiOpcodes_ReadDoubleSpacedPointsAndRgbaColours()
		{
			// The points are separated by two spaces, and the colour gives all four components, so
			// ModColor(1, 2, 3, 4) is expected back.
			string file = WriteAscii("drawing.w2d", "(W2D V06.00)", "C 1,2,3,4", "L 0,0  10,20", "(EndOfDWF)");

			foreach (IFileReader reader in new IFileReader[] { new W2DReaderAscii(), new W2DReaderBinary() })
			{
				reader.ReadFile(file);

				Assert.Equal(new ModColor(1, 2, 3, 4), Assert.IsType<GeometryColor>(reader.Elements[0]).Color);
				AssertPoints(reader.Elements[1], 0, 0, 10, 20);
			}
		}

		[Fact]
		public void ReadFile_NeitherW2dNorDwf_IsNotSupported()
		{
			string file = WriteAscii("drawing.txt", "(W2D V06.00)");

			foreach (IFileReader reader in new IFileReader[] { new W2DReaderAscii(), new W2DReaderBinary() })
			{
				// The content is a valid W2D header, so the .txt name alone gets the file refused
				// with a plain Exception.
				Exception ex = Assert.Throws<Exception>(() => reader.ReadFile(file));
				Assert.Equal("File not supported.", ex.Message);
			}
		}
	}
}
