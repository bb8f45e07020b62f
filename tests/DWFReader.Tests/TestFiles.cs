using FileReaderBase.Geometry;
using System.Text;

namespace DWFReader.Tests
{
	/// <summary>
	/// Writes a test's input file into a temp folder of its own
	/// </summary>
	internal static class TestFiles
	{
		public static string Write(string name, byte[] data)
		{
			// A fresh Guid folder per file keeps tests that run in parallel from sharing names
			// like drawing.w2d.
			string folder = Path.Combine(Path.GetTempPath(), "DWFReader.Tests", Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(folder);
			string path = Path.Combine(folder, name);
			File.WriteAllBytes(path, data);
			return path;
		}

		/// <summary>
		/// An ASCII drawing: the lines joined by CR LF, as W2D ends its lines
		/// </summary>
		public static string WriteAscii(string name, params string[] lines)
		{
			return Write(name, Encoding.ASCII.GetBytes(string.Join("\r\n", lines) + "\r\n"));
		}

		/// <summary>
		/// Asserts an element's points, given as x, y pairs
		/// </summary>
		public static void AssertPoints(GeometryBase geometry, params double[] xy)
		{
			// The points are flattened to x, y, x, y, so the order of the points counts as well as
			// their values.
			Assert.Equal(xy, geometry.Points.SelectMany(p => new[] { p.X, p.Y }));
		}
	}
}
