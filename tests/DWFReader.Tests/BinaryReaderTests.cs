/*
 * Tests of the binary W2D reader. One hand-built stream mixes an ASCII header and Units with
 * single-byte opcodes, relative point deltas, an extended opcode to skip and a PNG image, and it
 * checks each element read back. Another test checks that each cut-short opcode ends in an
 * EndOfStreamException rather than a hang.
 */
using FileReaderBase;
using FileReaderBase.Geometry;
using System.Text;
using static DWFReader.Tests.TestFiles;

namespace DWFReader.Tests
{
	public class BinaryReaderTests
	{
		[Fact]
		public void ReadFile_GivesTheElementsOfTheBinaryOpcodes()
		{
			MemoryStream ms = new();
			BinaryWriter w = new(ms);
			// Units: logical = 2 * drawing; points are relative to the one before
			w.Write(Encoding.ASCII.GetBytes("(W2D V06.00)(Units '' (2 0 0 0 0 2 0 0 0 0 1 0 0 0 0 1))"));
			// The test expects opcode 0xAC with 5 to put the first line on layer 5.
			w.Write((byte)0xAC); w.Write((byte)5);
			// Deltas 10,20 and 10,0 give absolute points 10,20 and 20,20, and the Units halve them
			// into 5,10 and 10,10.
			w.Write((byte)0x6C); w.Write(10); w.Write(20); w.Write(10); w.Write(0);
			// The Int16 deltas continue from 20,20: 22,22 and 26,20 halve to 11,11 and 13,10.
			w.Write((byte)0x0C); w.Write((short)2); w.Write((short)2); w.Write((short)4); w.Write((short)-2);
			// Starting from 26,20, the deltas give 0,0, 20,0 and 20,20, which halve to the
			// expected 0,0, 10,0 and 10,10.
			w.Write((byte)0x70); w.Write((byte)3); w.Write(-26); w.Write(-20); w.Write(20); w.Write(0); w.Write(0); w.Write(20);
			// From 20,20 these deltas give 0,0, 0,20 and 20,0. The test expects them back in the
			// order written, although that order turns clockwise.
			w.Write((byte)0x74); w.Write((byte)3); w.Write(-20); w.Write(-20); w.Write(0); w.Write(20); w.Write(20); w.Write(-20);
			w.Write((byte)0x76);
			// The centre delta 20,40 from 20,0 gives 40,40, halved to 20,20. The radius 20 halves
			// to 10, and 16384 of a turn's 65536 gives 90 degrees.
			w.Write((byte)0x92); w.Write(20); w.Write(40); w.Write(20u); w.Write((ushort)0); w.Write((ushort)16384);
			w.Write((byte)0x56);
			// A zero delta keeps the position at 40,40. The radii 8 and 4 halve to 4 and 2, and
			// 32768 and 16384 give 180 and 90 degrees.
			w.Write((byte)0x65); w.Write(0); w.Write(0); w.Write(8u); w.Write(4u); w.Write((ushort)0); w.Write((ushort)32768); w.Write((ushort)16384);
			w.Write((byte)0x63); w.Write((byte)1);
			w.Write((byte)0x03); w.Write([1, 2, 3, 4]);
			w.Write(Encoding.ASCII.GetBytes("(Layer 7 doors)"));
			// The text's zero delta keeps 40,40, so it lands at 20,20, on layer 7 set by the Layer
			// command just before.
			w.Write((byte)0x78); w.Write(0); w.Write(0); w.Write(Encoding.ASCII.GetBytes("'Hi'"));
			// font: charset, family and height
			w.Write((byte)0x06); w.Write((ushort)(0x2 | 0x8 | 0x20)); w.Write((byte)0); w.Write((byte)0x20); w.Write(40);
			// Line weight 6 halves to 3, and 6 is kept as the logical weight.
			w.Write((byte)0x17); w.Write(6);
			// extended opcode 0x09, a bitonal image: skipped by its size, which counts the opcode, the data and the '}'
			w.Write((byte)'{'); w.Write(7u); w.Write((ushort)0x09); w.Write([0x0C, 1, 0, 1]); w.Write((byte)'}');
			// extended opcode 0x0C: a PNG image
			w.Write((byte)'{'); w.Write(0u); w.Write((ushort)0x0C); w.Write((ushort)2); w.Write((ushort)3);
			// Corner deltas -40,-40 and 20,20 from 40,40 give 0,0 and 20,20, halved to 0,0 and
			// 10,10. The values 0 and 4 come before the four data bytes that the image keeps.
			w.Write(-40); w.Write(-40); w.Write(20); w.Write(20); w.Write(0); w.Write(4); w.Write([0x89, 0x50, 0x4E, 0x47]);
			w.Write((byte)'}');
			string file = Write("drawing.w2d", ms.ToArray());

			W2DReaderBinary reader = new();
			reader.ReadFile(file);

			Assert.True(reader.IsReady);
			List<GeometryBase> e = reader.Elements;
			Assert.Equal(
				[GeometryTypes.Line, GeometryTypes.Line, GeometryTypes.Polygon, GeometryTypes.Triangle, GeometryTypes.Circle, GeometryTypes.Ellipse, GeometryTypes.Color, GeometryTypes.Color, GeometryTypes.Text, GeometryTypes.Font, GeometryTypes.LineWeight, GeometryTypes.Image],
				e.Select(g => g.GeometryType));
			AssertPoints(e[0], 5, 10, 10, 10);
			Assert.Equal(5, e[0].Layer);
			AssertPoints(e[1], 11, 11, 13, 10);
			AssertPoints(e[2], 0, 0, 10, 0, 10, 10);
			AssertPoints(e[3], 0, 0, 0, 10, 10, 0);

			GeometryCircle circle = (GeometryCircle)e[4];
			Assert.False(circle.Visible);
			AssertPoints(circle, 20, 20);
			Assert.Equal([10d, 0d, 90d], [circle.Radius, circle.StartAngle, circle.StopAngle]);

			GeometryEllipse ellipse = (GeometryEllipse)e[5];
			Assert.True(ellipse.Visible);
			AssertPoints(ellipse, 20, 20);
			Assert.Equal([4d, 2d, 0d, 180d, 90d], [ellipse.RadiusH, ellipse.RadiusV, ellipse.StartAngle, ellipse.StopAngle, ellipse.TiltAngle]);

			Assert.Equal(ModColor.FromArgb(255, 128, 0, 0), ((GeometryColor)e[6]).Color);
			Assert.Equal(new ModColor(1, 2, 3, 4), ((GeometryColor)e[7]).Color);

			GeometryText text = (GeometryText)e[8];
			Assert.Equal("Hi", text.Text);
			Assert.Equal(7, text.Layer);
			Assert.Equal("doors", reader.Layer[7].Name);
			AssertPoints(text, 20, 20);

			GeometryFont font = (GeometryFont)e[9];
			Assert.Equal((FontCharset.Ansi, FontFamily.Swiss, 20d), (font.Charset, font.Family, font.Height));

			GeometryLineWeight weight = (GeometryLineWeight)e[10];
			Assert.Equal((3f, 6), (weight.Weight, weight.LogicalWeight));

			GeometryImage image = (GeometryImage)e[11];
			AssertPoints(image, 0, 0, 10, 10);
			Assert.Equal((2, 3, GeometryImageType.Png), (image.Width, image.Height, image.ImageType));
			Assert.Equal([0x89, 0x50, 0x4E, 0x47], image.Data);
		}

		[Fact]
		public void ReadFile_OpcodeCutShort_ThrowsEndOfStream()
		{
			// a line's Int32, a short line's Int16, a circle's UInt32 radius and UInt16 angle, a colour's bytes, a text's quoted and braced string, each cut short
			byte[][] files = [
				[0x6C, 1, 0, 0, 0, 2, 0],
				[0x0C, 1, 0, 2],
				[0x92, 0, 0, 0, 0, 0, 0, 0, 0, 1, 0],
				[0x92, 0, 0, 0, 0, 0, 0, 0, 0, 1, 0, 0, 0, 1],
				[0x03, 1, 2],
				[0x78, 0, 0, 0, 0, 0, 0, 0, 0, (byte)'\'', (byte)'H'],
				[0x78, 0, 0, 0, 0, 0, 0, 0, 0, (byte)'{', 0, 0, 0, 0, (byte)'H', 0]];

			foreach (byte[] data in files)
			{
				string file = Write("drawing.w2d", data);
				// Wait(5000) turns a reader that loops forever on a cut-short file into a failed
				// assertion instead of a hung run.
				Assert.True(Task.Run(() => Assert.Throws<EndOfStreamException>(() => new W2DReaderBinary().ReadFile(file))).Wait(5000));
			}
		}
	}
}
