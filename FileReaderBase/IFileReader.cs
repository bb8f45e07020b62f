using FileReaderBase.Geometry;
using System.Collections.Generic;

namespace FileReaderBase
{
	/// <summary>
	/// A reader that turns a drawing file into a list of geometry
	/// </summary>
	public interface IFileReader
	{
		List<GeometryBase> Elements { get; }
		List<GeometryBase> ElementsArray { get; }
		Rectangle InitialView { get; }
		Matrix4x4 ModelMatrix { get; }
		Matrix4x4 PaperMatrix { get; }
		IDictionary<ushort, GeometryLayer> Layer { get; }
		bool IsReady { get; }

		void ReadFile(string file);
		Point TransformPoint(Point src, int srcSpace, int destSpace);
		void GroupGeometry();
	}
}
