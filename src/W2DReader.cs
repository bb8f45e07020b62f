using FileReaderBase;
using FileReaderBase.Geometry;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Text;
using DWFReader.StringExtensions;

namespace DWFReader;

/// <summary>
/// Read a W2D-file, convert it to intern format
/// </summary>
public class W2DReaderBase
{
	protected FileReaderBase.Geometry.Matrix4x4? m_modelMatrix;
	protected List<GeometryBase> m_Elements = [];
	protected List<GeometryBase> m_ElementArrays = [];
	protected FileReaderBase.Geometry.Matrix4x4 m_paperMatrix = new();
	protected FileReaderBase.Geometry.Rectangle? m_InitialView;
	protected ushort m_CurrentLayer;
	protected bool m_CurrentVisibility;
	protected FileReaderBase.Geometry.GeometryFont? m_CurrentFont;
	protected int m_CurrentFontId;
	protected Dictionary<ushort, GeometryLayer> m_Layer = [];
	protected Dictionary<string, FileReaderBase.Geometry.Rectangle> m_NamedViews = [];

	/// <summary>
	/// Reads a .w2d file directly, or from a .dwf the first zip entry whose name ends in ".w2d".
	/// Any other extension throws, and a .dwf without such an entry yields an empty stream.
	/// </summary>
	protected MemoryStream OpenFile(string file)
	{
		if (Path.GetExtension(file).ToLower() == ".w2d")
		{
			return new(File.ReadAllBytes(file));
		}

		if (Path.GetExtension(file).ToLower() == ".dwf")
		{
			MemoryStream ms = new();

			using ZipArchive z = ZipFile.OpenRead(file);
			foreach (ZipArchiveEntry zae in z.Entries)
			{
				if (zae.FullName.EndsWith(".w2d"))
				{
					using (Stream entryStream = zae.Open())
					{
						entryStream.CopyTo(ms);
					}
					break;
				}
			}

			// CopyTo leaves the stream at its end, so rewind to start reading at the first byte.
			ms.Position = 0L;
			return ms;
		}

		throw new Exception("File not supported.");
	}

	/// <summary>
	/// Called just after an open marker. Only an uppercase A-Z byte starts a name; otherwise
	/// nothing is consumed and an empty string comes back.
	/// </summary>
	protected string ReadCommand(MemoryStream ms, ref ushort cmdLevel)
	{
		int input;
		string resp = "";
		StringBuilder sb = new();
		int readAsci = ms.ReadByte();
		// This is only a peek: step back so the first letter becomes part of the name.
		ms.Position -= 1L;
		if (readAsci is >= 65 and <= 90)
		{
			do
			{
				input = ms.ReadByte();
				sb.Append(input.ToChar());
			} while (ms.Position < ms.Length && input != Definitions.SPACE && input != Definitions.W2D_CmdClose && input != Definitions.W2D_CmdOpen);
			resp = sb.ToString();

			// A name ended by a marker is not a command; only the nesting level changes.
			if (input == Definitions.W2D_CmdOpen)
			{
				cmdLevel++;
				return string.Empty;
			}

			if (input == Definitions.W2D_CmdClose)
			{
				cmdLevel--;
				return string.Empty;
			}

			// The terminating space was appended too, and TrimEnd with no characters strips
			// trailing whitespace.
			return resp.TrimEnd([]);
		}

		return string.Empty;
	}

	/// <summary>
	/// Fills the 16 matrix entries in groups of four (a, b, c, d for index 11, then 12, 13, 14). A
	/// leading "Meters" token is skipped; fewer than 16 numbers throws.
	/// </summary>
	protected void ReadUnits(string? value, ref FileReaderBase.Geometry.Matrix4x4 matrix)
	{
		if (string.IsNullOrEmpty(value))
		{
			return;
		}

		string str = value.Replace("''", Definitions.SPACE2).Replace("(", Definitions.SPACE2).Replace(")", Definitions.SPACE2);

		// Dots become commas to match the decimal separator ParseDbl expects.
		str = str
			.Replace(Constants.vbCr.ToString(), Definitions.SPACE2)
			.Replace(Constants.vbLf.ToString(), Definitions.SPACE2)
			.Trim()
			.Replace('\t'.ToString(), Definitions.SPACE2)
			.Replace(".", ",");

		// Collapse repeated spaces so Split yields no empty tokens between numbers.
		while (str.Contains("  "))
		{
			str = str.Replace("  ", " ");
		}

		List<string> values = new(str.Split([' ']));
		if (values[0] == "Meters")
		{
			values.RemoveAt(0);
		}

		matrix.a11 = ParseDbl(values[0]);
		matrix.b11 = ParseDbl(values[1]);
		matrix.c11 = ParseDbl(values[2]);
		matrix.d11 = ParseDbl(values[3]);

		matrix.a12 = ParseDbl(values[4]);
		matrix.b12 = ParseDbl(values[5]);
		matrix.c12 = ParseDbl(values[6]);
		matrix.d12 = ParseDbl(values[7]);

		matrix.a13 = ParseDbl(values[8]);
		matrix.b13 = ParseDbl(values[9]);
		matrix.c13 = ParseDbl(values[10]);
		matrix.d13 = ParseDbl(values[11]);

		matrix.a14 = ParseDbl(values[12]);
		matrix.b14 = ParseDbl(values[13]);
		matrix.c14 = ParseDbl(values[14]);
		matrix.d14 = ParseDbl(values[15]);
	}

	protected void ReadView(string value)
	{
		string[] parts = value.TrimStart('(').Split([' ']);
		string[] p1Parts = parts[0].Split([',']);
		string[] p2Parts = parts[1].Split([',']);

		m_InitialView = new()
		{
			Left = ParseDbl(p1Parts[0]),
			Bottom = ParseDbl(p1Parts[1]),
			Right = ParseDbl(p2Parts[0]),
			Top = ParseDbl(p2Parts[1])
		};

		m_InitialView.Left = m_paperMatrix.TransformReverseX((int)m_InitialView.Left);
		m_InitialView.Bottom = m_paperMatrix.TransformReverseY((int)m_InitialView.Bottom);
		m_InitialView.Right = m_paperMatrix.TransformReverseX((int)m_InitialView.Right);
		m_InitialView.Top = m_paperMatrix.TransformReverseY((int)m_InitialView.Top);
	}

	protected GeometryEllipse ParseEllipse(string value)
	{
		//E x,y major,minor [start,end [tilt]]
		string[] parts = value.Split([' ']);
		string[] center = parts[0].Split([',']);
		string[] radii = parts[1].Split([',']);
		GeometryEllipse ellipse = new()
		{
			Center = new(m_paperMatrix.TransformReverseX(center[0]), m_paperMatrix.TransformReverseY(center[1])),
			RadiusH = m_paperMatrix.TransformReverseLogicalDistance(int.Parse(radii[0])),
			RadiusV = m_paperMatrix.TransformReverseLogicalDistance(int.Parse(radii[1])),
			Layer = m_CurrentLayer
		};

		if (parts.Length > 2)
		{
			string[] angles = parts[2].Split([',']);
			// Angles count in 1/65536 of a full turn, so 16384 gives 90 degrees.
			ellipse.StartAngle = 360.0 / 65536.0 * int.Parse(angles[0]);
			ellipse.StopAngle = 360.0 / 65536.0 * int.Parse(angles[1]);
		}

		if (parts.Length > 3)
		{
			ellipse.TiltAngle = 360.0 / 65536.0 * int.Parse(parts[3]);
		}

		return ellipse;
	}

	/// <summary>
	/// Expects "x1,y1 x2,y2 name". Dictionary.Add throws on a repeated name. The view named INITIAL
	/// also becomes the initial view, replacing any earlier one.
	/// </summary>
	protected void ReadNamedView(string value)
	{
		string[] parts = value.TrimStart('(').Split([' ']);
		string[] p1Parts = parts[0].Split([',']);
		string[] p2Parts = parts[1].Split([',']);
		FileReaderBase.Geometry.Rectangle rect = new()
		{
			Left = ParseDbl(p1Parts[0]),
			Bottom = ParseDbl(p1Parts[1]),
			Right = ParseDbl(p2Parts[0]),
			Top = ParseDbl(p2Parts[1])
		};

		rect.Left = m_paperMatrix.TransformReverseX((int)rect.Left);
		rect.Bottom = m_paperMatrix.TransformReverseY((int)rect.Bottom);
		rect.Right = m_paperMatrix.TransformReverseX((int)rect.Right);
		rect.Top = m_paperMatrix.TransformReverseY((int)rect.Top);
		m_NamedViews.Add(parts[2], rect);

		//Set InitialView
		if (parts[2] == "INITIAL")
		{
			m_InitialView = rect;
		}
	}

	/// <summary>
	/// Parses with a comma as decimal mark whatever the current culture, so "2,5" gives 2.5. Text
	/// with dots must be converted first, as ReadUnits does.
	/// </summary>
	protected double ParseDbl(string str)
	{
		NumberFormatInfo nF = new()
		{
			NumberDecimalSeparator = ","
		};
		return double.Parse(str, nF);
	}

	/// <summary>
	/// Only srcSpace 1 is mapped, through the model matrix, which exists only after a Viewport
	/// command. Any other space yields a default point.
	/// </summary>
	internal FileReaderBase.Geometry.Point TransformPointInternal(FileReaderBase.Geometry.Point src, int srcSpace, int destSpace)
	{
		return srcSpace switch
		{
			1 => new FileReaderBase.Geometry.Point(m_modelMatrix!.TransformReverseX((int)src.X), m_modelMatrix.TransformReverseY((int)src.Y)),
			_ => new(),
		};
	}

	/// <summary>
	/// Merges runs of lines and of triangles into single elements, skipping inactive layers.
	/// Pending runs are flushed before each Color or LineWeight so geometry stays on the side of
	/// the state change it was read on.
	/// </summary>
	public void GroupGeometry()
	{
		m_ElementArrays.Clear();
		List<Point> points = new List<Point>();
		List<Point> triangles = new List<Point>();

		foreach (GeometryBase geomBase in m_Elements)
		{
			if (!geomBase.LayerActive)
				continue;
			switch (geomBase.GeometryType)
			{
				case GeometryTypes.Line:
					points.AddRange(geomBase.Points);
					break;
				case GeometryTypes.Triangle:
					triangles.AddRange(geomBase.Points);
					break;
				// A quad becomes two triangles, 0-1-2 and 1-2-3.
				case GeometryTypes.Quad:
					triangles.Add(geomBase.Points[0]);
					triangles.Add(geomBase.Points[1]);
					triangles.Add(geomBase.Points[2]);
					triangles.Add(geomBase.Points[1]);
					triangles.Add(geomBase.Points[2]);
					triangles.Add(geomBase.Points[3]);
					break;

				case GeometryTypes.Color:
				case GeometryTypes.LineWeight:
					AddGroupedLine(points);
					AddGroupedTriangles(triangles);
					m_ElementArrays.Add(geomBase);
					break;


				default:
					m_ElementArrays.Add(geomBase);
					break;
			}
		}
		AddGroupedLine(points);
		AddGroupedTriangles(triangles);
	}

	/// <summary>
	/// An empty run adds nothing. ToArray has already copied the points, so clearing starts the
	/// next run fresh.
	/// </summary>
	private void AddGroupedLine(List<Point> points)
	{
		if (points.Count > 0)
		{
			GeometryLine array = new GeometryLine();
			array.Points = points.ToArray();
			m_ElementArrays.Add(array);
			points.Clear();
		}
	}

	private void AddGroupedTriangles(List<Point> points)
	{
		if (points.Count > 0)
		{
			GeometryTriangle array = new GeometryTriangle();
			array.Points = points.ToArray();
			m_ElementArrays.Add(array);
			points.Clear();
		}
	}
}

/// <summary>
/// IsReady stays false while ReadFile runs.
/// </summary>
public class W2DReaderAscii : W2DReaderBase, IFileReader
{
	public List<GeometryBase> Elements => m_Elements;

	public List<GeometryBase> ElementsArray => m_ElementArrays;

	public FileReaderBase.Geometry.Rectangle InitialView => m_InitialView!;

	public FileReaderBase.Geometry.Matrix4x4 ModelMatrix => m_modelMatrix!;

	public FileReaderBase.Geometry.Matrix4x4 PaperMatrix => m_paperMatrix;

	public IDictionary<ushort, GeometryLayer> Layer => m_Layer;

	public bool IsReady => m_IsReady;

	private Dictionary<string, string> m_Commands = [];
	private Dictionary<string, string> m_OpCode = [];
	private string m_FontCharset = "";
	private string m_FontFamily = "";
	private string m_FontHeight = "1";
	private string m_FontRotation = "0";
	private bool m_IsReady;

	public W2DReaderAscii()
	{
		m_CurrentVisibility = true;
	}

	/// <summary>
	/// Scans byte by byte. Bracketed commands are collected and processed once the nesting level is
	/// back to 0. After a CR or LF, the first non-whitespace byte at level 0 is an opcode whose
	/// operands ProcessOpCode consumes.
	/// </summary>
	public void ReadFile(string file)
	{
		m_IsReady = false;
		ushort commandLevel = 0;
		bool textMode = false;
		bool commentMode = false;
		List<KeyValuePair<string, string>> commandList = [];
		string command;
		StringBuilder sbValue = new();
		Stopwatch sw = new();
		sw.Start();

		//oldstyle: Open, read and close files the old way       
		MemoryStream? ms = null;
		if (file.ToLower().EndsWith(".dwf"))
		{
			ZipArchive z;
			try
			{
				File.ReadAllBytes(file);
				z = ZipFile.OpenRead(file);
			}
			catch (Exception ex)
			{
				Console.WriteLine(ex);
				throw;
			}

			foreach (ZipArchiveEntry zae in z.Entries)
			{
				if (zae.Name.ToLower().EndsWith(".w2d"))
				{
					ms = new MemoryStream();
					using (Stream a = zae.Open())
					{
						a.CopyTo(ms);
						a.Close();
					}
					ms.Position = 0L;
					break;
				}
			}

			z.Dispose();
		}
		else
		{
			ms = OpenFile(file);
		}
		//~oldstyle


		if (ms is not null)
		{
			while (ms.Position < ms.Length)
			{
				int readAsci = ms.ReadByte();
				char readChar = readAsci.ToChar();
				if (!textMode)
				{
					if (readAsci == Definitions.W2D_CmdOpen)
					{
						commentMode = false;
						// The level rises before ReadCommand, which changes it again if the name
						// ends in a marker.
						commandLevel = (ushort)(commandLevel + 1);
						command = ReadCommand(ms, ref commandLevel);
						if (!string.IsNullOrEmpty(command))
						{
							commandList.Add(new KeyValuePair<string, string>(command, ""));
						}
					}

					if (readAsci == Definitions.W2D_CmdClose)
					{
						commentMode = false;
						commandLevel = (ushort)(commandLevel - 1);

						// Text buffered since the last marker goes to the most recent command,
						// without leading open markers.
						if (commandList.Count > 0)
						{
							KeyValuePair<string, string> kvp = commandList[commandList.Count - 1];
							string value = sbValue.ToString();
							value = value.TrimStart(Definitions.W2D_CmdOpen.ToChar());
							commandList[commandList.Count - 1] = new KeyValuePair<string, string>(kvp.Key, kvp.Value + value);
							sbValue = new StringBuilder();
						}

						// Only a complete top-level group is processed, so nested entries such as
						// Font's children arrive together.
						if (commandLevel == 0)
						{
							ProcessCommandList(commandList);
							commandList.Clear();
						}
					}
				}

				// Between two W2D_String bytes, markers are data; textMode turns their handling
				// off.
				if (readAsci == Definitions.W2D_String)
				{
					textMode = !textMode;
				}

				if (readAsci == Constants.vbCr | readAsci == Constants.vbLf)
				{
					commentMode = true;
				}

				if (commandLevel == 0 & commentMode && readAsci != Definitions.SPACE && readAsci != Constants.vbCr && readAsci != Constants.vbLf && readAsci != Constants.vbTab)
				{
					commentMode = false;
					string opCode = readChar.ToString();

					// Every such byte is recorded in m_OpCode, but only ASCII letters are
					// dispatched.
					if ((readAsci is >= 65 and <= 90) || (readAsci is >= 97 and <= 122))
					{
						ProcessOpCode(opCode, ms);
					}

					if (!m_OpCode.ContainsKey(opCode))
					{
						m_OpCode.Add(opCode, opCode);
					}

					// The opcode and its operands are not command text, so skip buffering.
					continue;
				}
				else if (commandLevel > 0)
				{
					// A close marker is buffered only while the buffer is empty.
					if (!(sbValue.Length > 0 && readAsci == Definitions.W2D_CmdClose))
					{
						sbValue.Append(readChar);
					}
				}
			}
		}

		sw.Stop();
		m_IsReady = true;
	}

	/// <summary>
	/// Each key is dispatched, but most handlers read the first entry's value; Font and
	/// Group4PNGImage take the whole group.
	/// </summary>
	private void ProcessCommandList(List<KeyValuePair<string, string>> cmdStack)
	{
		foreach (KeyValuePair<string, string> k in cmdStack)
		{
			switch (k.Key ?? "")
			{
				case "Color":
					ReadColor(cmdStack[0].Value);
					break;


				// Only the first Viewport sets the model matrix. Its units come from the third
				// entry, so a shorter group throws.
				case "Viewport":
					if (m_modelMatrix is not null)
					{
						break;
					}

					m_modelMatrix = new FileReaderBase.Geometry.Matrix4x4();
					ReadUnits(cmdStack[2].Value, ref m_modelMatrix);
					break;


				case "Units":
					ReadUnits(cmdStack[0].Value, ref m_paperMatrix);
					break;


				case "View":
					ReadView(cmdStack[0].Value);
					break;


				case "Layer":
					ReadLayer(cmdStack[0].Value);
					break;


				case "Circle":
					ReadCircle(cmdStack[0].Value);
					break;


				case "Text":
					ReadText(cmdStack[0].Value);
					break;


				case "Font":
					ReadFont(cmdStack);
					break;


				case "FontExtension":
					ReadFontExtension(cmdStack[0].Value);
					break;


				case "LineWeight":
					ReadLineWeight(cmdStack[0].Value);
					break;


				case "Group4PNGImage":
					ReadImage(cmdStack);
					break;
			}
		}
	}

	/// <summary>
	/// The text order is red, green, blue, alpha, while FromArgb takes alpha first. So
	/// "255,0,0,128" is red at alpha 128.
	/// </summary>
	private void ReadColor(string value)
	{
		string[] clrParts = value.Replace("(", "").Trim().Split(',');
		GeometryColor clr = new()
		{
			Color = ModColor.FromArgb(clrParts[3], clrParts[0], clrParts[1], clrParts[2])
		};
		m_Elements.Add(clr);
	}

	/// <summary>
	/// The number before the first space switches the current layer, and a bare number only
	/// switches. An ID is registered once; later names for it are ignored.
	/// </summary>
	private void ReadLayer(string value)
	{
		//<<Layer : (0 background znak)>>()

		string lyr = value.TrimStart('(');
		if (lyr.Contains(" "))
		{
			m_CurrentLayer = ushort.Parse(lyr.Substring(0, lyr.IndexOf(" ")));

			GeometryLayer lay = new GeometryLayer();
			lay.ID = m_CurrentLayer;
			if (value.Trim().Contains(" "))
			{
				lay.Name = value.Substring(lyr.IndexOf(" ") + 1);
			}

			if (!m_Layer.ContainsKey(lay.ID))
			{
				m_Layer.Add(lay.ID, lay);
			}
		}
		else
		{
			m_CurrentLayer = ushort.Parse(lyr);
		}
	}

	/// <summary>
	/// Expects "x,y text": everything after the first space, spaces included, is the text. A value
	/// without a space throws.
	/// </summary>
	private void ReadText(string value)
	{
		if (!string.IsNullOrEmpty(value))
		{
			string[] parts = value.Substring(0, value.IndexOf(" ")).Split(',');
			string txt = value.Substring(value.IndexOf(" ") + 1);
			FileReaderBase.Geometry.GeometryText g = new(new FileReaderBase.Geometry.Point(m_paperMatrix.TransformReverseX(parts[0]), m_paperMatrix.TransformReverseY(parts[1])), txt, m_CurrentFont);
			m_Elements.Add(g);
		}
	}

	/// <summary>
	/// Settings persist in fields across Font commands, so omitted ones keep earlier values. Each
	/// call adds a font with the next ID, used by later Text. Rotation must be an integer.
	/// </summary>
	private void ReadFont(List<KeyValuePair<string, string>> cmdStack)
	{
		//'<<Font :
		//'	<<Height : (1.0)>>()
		//'	<<Rotation : (0)>>()
		//'	<<Charset : (Win-1252)>>()
		//'	<<Family : (Arial-MT)>>()
		//'>>()

		foreach (KeyValuePair<string, string> kvp in cmdStack)
		{
			switch (kvp.Key.ToLower() ?? "")
			{
				case "height":
					m_FontHeight = kvp.Value.Replace("(", "").Replace(")", "").Trim();
					break;


				case "rotation":
					m_FontRotation = kvp.Value.Replace("(", "").Replace(")", "").Trim();
					break;


				case "charset":
					m_FontCharset = kvp.Value.Replace("(", "").Replace(")", "").Trim();
					break;


				case "family":
					m_FontFamily = kvp.Value.Replace("(", "").Replace(")", "").Trim();
					break;
			}
		}

		FileReaderBase.Geometry.FontCharset fcs;
		FileReaderBase.Geometry.FontFamily ff;

		fcs = FileReaderBase.Geometry.FontEnumConverter.StringToFontCharset(m_FontCharset);
		ff = FileReaderBase.Geometry.FontEnumConverter.StringToFontFamily(m_FontFamily);

		FileReaderBase.Geometry.GeometryFont gf = new FileReaderBase.Geometry.GeometryFont(m_CurrentFontId, fcs, ff, m_paperMatrix.TransformReverseY(m_FontHeight), int.Parse(m_FontRotation), 0, 0, 0);
		m_CurrentFont = gf;
		m_CurrentFontId = m_CurrentFontId + 1;

		m_Elements.Add(gf);
	}

	private void ReadFontExtension(string value)
	{
		string[] exPars = value.Replace("'", "").Split(' ');
		FileReaderBase.Geometry.GeometryFontExtension ext = new FileReaderBase.Geometry.GeometryFontExtension(exPars[0], exPars[1]);
		m_Elements.Add(ext);
	}

	/// <summary>
	/// Values that are not plain integers add nothing.
	/// </summary>
	private void ReadLineWeight(string? value)
	{
		if (value is not null && int.TryParse(value, out int weight))
		{
			FileReaderBase.Geometry.GeometryLineWeight r = new FileReaderBase.Geometry.GeometryLineWeight((float)m_paperMatrix.TransformReverseLogicalDistance(weight), weight);
			m_Elements.Add(r);
		}
	}

	/// <summary>
	/// Needs at least seven space-separated tokens: corners in the fourth and fifth, hex data in
	/// the seventh.
	/// </summary>
	private void ReadImage(List<KeyValuePair<string, string>> value)
	{
		string[] children = value[0].Value.Split(' ');
		string hex;
		hex = children[6].Replace(Constants.vbCr.ToString(), "").Replace(Constants.vbLf.ToString(), "").Replace(Constants.vbTab.ToString(), "").Trim();
		hex = hex.TrimEnd(')');
		// The capacity is only a starting size; the stream grows as bytes are written.
		MemoryStream ims = new MemoryStream((int)Math.Round(hex.Length / 2d - 1d));
		// Two hex digits make one byte, so "0A1B" gives 10 and 27. An odd digit count throws on
		// the last pair.
		for (int i = 0, loopTo = hex.Length - 1; i <= loopTo; i += 2)
		{
			ims.WriteByte(byte.Parse(hex.Substring(i, 2), NumberStyles.HexNumber));
		}

		ims.Position = 0L;
		string[] p1parts = children[3].Split(',');
		string[] p2parts = children[4].Split(',');
		FileReaderBase.Geometry.Point p = new(m_paperMatrix.TransformReverseX(p1parts[0]), m_paperMatrix.TransformReverseY(p1parts[1]));
		FileReaderBase.Geometry.Point p2 = new(m_paperMatrix.TransformReverseX(p2parts[0]), m_paperMatrix.TransformReverseY(p2parts[1]));

		FileReaderBase.Geometry.GeometryImage image = new FileReaderBase.Geometry.GeometryImage(p, p2, ims.ToArray(), 0, 0, FileReaderBase.Geometry.GeometryImageType.Png, m_Elements.Count);
		m_Elements.Add(image);
	}



	/// <summary>
	/// Reads operands up to a newline that is not followed by a continuation, then dispatches on
	/// the letter. Letters without a handler are still consumed and ignored.
	/// </summary>
	private string ProcessOpCode(string OPCode, MemoryStream ms)
	{
		string value;
		int temp;
		StringBuilder sb = new StringBuilder();
		do
		{
			temp = ms.ReadByte();
			if (temp == Definitions.NEWLINE)
			{
				ms.ReadByte(); //down by one
				byte[] b = new byte[4];
				ms.Read(b, 0, 4);
				// Four spaces after the skipped byte mark a continued line; those bytes are
				// dropped and reading goes on.
				if (b[0] == Definitions.SPACE & b[1] == Definitions.SPACE & b[2] == Definitions.SPACE & b[3] == Definitions.SPACE)
				{
					//line continues
					continue;
				}
				else
				{
					// Give back the skipped byte and the four peeked ones so the main loop scans
					// them.
					ms.Position -= 5;
					break;
				}
			}

			sb.Append(temp.ToChar());
		} while (ms.Position < ms.Length);

		value = sb.ToString().Trim();
		if (value.Contains(Definitions.SPACE2))
		{
			ClearOPCodeParam(ref value);
		}

		if (OPCode is not null)
		{
			if (OPCode.Length == 1)
			{
				switch (OPCode[0])
				{
					case 'C':
						ReadSetColor(value);
						break;

					case 'E':
						ReadEllipse(value);
						break;

					case 'L':
						ReadLine(value);
						break;

					case 'M':
						break;

					case 'N':
						break;

					case 'O':
						break;

					case 'P':
						ReadPolygon(value);
						break;

					case 'Q':
						break;

					case 'R':
						ReadCircle(value);
						break;

					case 'S':
						break;

					case 'T':
						ReadTriangle(value);
						break;

					case 'U':
						break;

					case 'V':
					case 'v':
						ReadSetVisibility(OPCode);
						break;
				}
			}
		}

		return string.Empty;
	}

	private void ClearOPCodeParam(ref string value)
	{
		while (value.Contains(Definitions.SPACE2))
		{
			value = value.Replace(Definitions.SPACE2, " ");
		}
	}

	/// <summary>
	/// Operands are "count x,y ...", and count may not exceed the points given. Three points make a
	/// triangle, four a quad, any other count a polygon.
	/// </summary>
	private void ReadTriangle(string value)
	{
		string[] parts = value.Split([' ']);
		int count = int.Parse(parts[0]);
		if (count < 0 || count > parts.Length - 1)
		{
			throw new InvalidDataException("Point count does not match the number of points.");
		}

		GeometryBase? geom = null;
		if (count == 3)
		{
			geom = new GeometryTriangle();
		}
		else if (count == 4)
		{
			geom = new GeometryQuad();
		}
		else
		{
			geom = new GeometryPolygon(count);
		}

		for (int I = 0, loopTo = count - 1; I <= loopTo; I++)
		{
			string[] ptparts = parts[I + 1].Split([',']);
			// An X token longer than 10 characters is stored as the origin instead of being
			// transformed.
			if (ptparts[0].Length <= 10)
			{
				geom.Points[I] = new(m_paperMatrix.TransformReverseX(ptparts[0]), m_paperMatrix.TransformReverseY(ptparts[1]));
			}
			else
			{
				geom.Points[I] = new(0d, 0d, 0d);
			}
		}

		geom.Layer = m_CurrentLayer;
		geom.CorrectPointOrder();
		AddElement(geom);
	}

	private void ReadLine(string value)
	{
		string[] parts = value.Split([' ']);
		GeometryLine line = new GeometryLine();
		string[] pt0Parts = parts[0].Split([',']);
		string[] pt1Parts = parts[1].Split([',']);
		line.Points[0] = new(
			m_paperMatrix.TransformReverseX(pt0Parts[0]),
			m_paperMatrix.TransformReverseY(pt0Parts[1]));

		line.Points[1] = new(
			m_paperMatrix.TransformReverseX(pt1Parts[0]),
			m_paperMatrix.TransformReverseY(pt1Parts[1]));

		line.Layer = m_CurrentLayer;
		AddElement(line);
	}

	private void ReadPolygon(string value)
	{
		string[] parts = value.Split([' ']);
		int Count = int.Parse(parts[0]);
		// Points beyond the count are ignored.
		if (Count < 0 || Count > parts.Length - 1)
		{
			throw new InvalidDataException("Point count does not match the number of points.");
		}

		GeometryPolygon geom = new(Count);
		for (int I = 0, loopTo = Count - 1; I <= loopTo; I++)
		{
			string[] ptparts = parts[I + 1].Split([',']);
			geom.Points[I] = new(
				m_paperMatrix.TransformReverseX(ptparts[0]),
				m_paperMatrix.TransformReverseY(ptparts[1]));
		}

		geom.Layer = m_CurrentLayer;
		AddElement(geom);
	}

	private void ReadCircle(string value)
	{
		GeometryCircle circle = new GeometryCircle();
		string[] parts = value.Split(Definitions.SPACE.ToChar());
		string[] coords = parts[0].Split([',']);
		string radius = parts[1];
		string angles = string.Empty;
		if (parts.Length > 2)
		{
			angles = parts[2];
		}

		circle.Center = new(
			m_paperMatrix.TransformReverseX(coords[0]),
			m_paperMatrix.TransformReverseY(coords[1]));

		// The radius is the X distance between the transformed center and a point one radius to
		// its right. For an X map of scale*x+offset the offset cancels: scale 2, x 5, r 3 gives 6.
		circle.Radius = m_paperMatrix.TransformReverseX(int.Parse(coords[0]) + int.Parse(radius)) - circle.Center.X;

		if (!string.IsNullOrEmpty(angles))
		{
			string[] ang = angles.Split([',']);
			// 0.0054931640625 is 360/65536, the same scale as ParseEllipse, so 16384 gives 90
			// degrees.
			circle.StartAngle = 0.0054931640625d * int.Parse(ang[0]);
			circle.StopAngle = 0.0054931640625d * int.Parse(ang[1]);
		}

		circle.Layer = m_CurrentLayer;
		AddElement(circle);
	}

	private void ReadEllipse(string value)
	{
		AddElement(ParseEllipse(value));
	}

	public void ReadSetColor(string value)
	{
		GeometryColor geom = new();
		// A lone number indexes WHIPColors; otherwise the parts are red, green, blue, alpha.
		if (!value.Contains(","))
		{
			geom.Color = WHIPColors.Colors[int.Parse(value)];
		}
		else
		{
			string[] rgba = value.Split(',');
			geom.Color = ModColor.FromArgb(rgba[3], rgba[0], rgba[1], rgba[2]);
		}

		m_Elements.Add(geom);
	}

	/// <summary>
	/// Uppercase V shows, and lowercase v hides, everything added through AddElement afterwards.
	/// </summary>
	private void ReadSetVisibility(string OPCode)
	{
		m_CurrentVisibility = OPCode == "V";
	}

	private void AddElement(GeometryBase geom)
	{
		geom.Visible = m_CurrentVisibility;
		m_Elements.Add(geom);
	}

	public FileReaderBase.Geometry.Point TransformPoint(FileReaderBase.Geometry.Point src, int srcSpace, int destSpace)
	{
		return TransformPointInternal(src, srcSpace, destSpace);
	}

	public void GroupGeometry__CPP()
	{

	}

	/// <summary>
	/// The caller's list is replaced by a new empty one; the array keeps the old points.
	/// </summary>
	private void AddArray(ref List<FileReaderBase.Geometry.Point> points, GeometryTypes geomType, FileReaderBase.ModColor color, ushort layer)
	{
		GeometryArray geomArr = new(points.ToArray(), geomType, color, layer);
		m_ElementArrays.Add(geomArr);

		points = [];
	}
}
