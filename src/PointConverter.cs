/*
 * Decodes point lists stored as deltas from a running current point that persists across calls;
 * ResetCurrentPoint or ReadCurrentPoint sets the start, and each sum is mapped through the
 * matrix's reverse transforms.
 */
using FileReaderBase.Geometry;
using System.IO;
using DWFReader.StringExtensions;

namespace DWFReader
{
	public class PointConverter
	{
		private int m_X;
		private int m_Y;

		public void ResetCurrentPoint()
		{
			this.m_X = 0;
			this.m_Y = 0;
		}

		public void ReadCurrentPoint(Stream stream)
		{
			m_X = stream.ReadInt32();
			m_Y = stream.ReadInt32();
		}

		public FileReaderBase.Geometry.Point[] ReadPoints(Stream stream, int count, Matrix4x4 matrix)
		{
			FileReaderBase.Geometry.Point[] points = new FileReaderBase.Geometry.Point[count];

			for (int I = 0; I < count; I++)
			{
				// Each delta adds to the previous point: from 0,0, deltas 3,4 then -1,2 yield 3,4
				// and 2,6.
				m_X += stream.ReadInt32();
				m_Y += stream.ReadInt32();

				points[I] = new Point(matrix.TransformReverseX(m_X), matrix.TransformReverseY(m_Y));
			}

			return points;
		}

		public Point[] ReadPointsShort(Stream stream, int count, Matrix4x4 matrix)
		{
			Point[] points = new Point[count];

			for (int I = 0; I <= count - 1; I++)
			{
				// Same accumulation, with 16-bit deltas.
				m_X += stream.ReadInt16();
				m_Y += stream.ReadInt16();

				points[I] = new Point(matrix.TransformReverseX(m_X), matrix.TransformReverseY(m_Y));
			}

			return points;
		}
	}
}
