/*
 * Turns a W2D drawing stream into geometry elements, layers, fonts and matrices, which are kept in
 * fields of the base class. The stream comes either from the first .w2d entry inside a zipped .dwf
 * file or from a plain file. ReadFile scans the stream one byte at a time and sorts each byte into
 * one of three paths. Parenthesised commands are gathered into a stack and passed to
 * ProcessCommandList once the nesting depth falls back to zero. A letter at the start of a line
 * begins a one-letter ASCII opcode, which ProcessOpCode handles. Any other byte outside
 * parentheses is a binary opcode, dispatched by ProcessBinaryCommand. All three paths share the
 * current visibility, layer, font and font id, the paper matrix and the point converter, so the
 * order of commands in the stream decides how later geometry is tagged and scaled.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using DWFReader.StringExtensions;
using FileReaderBase;
using FileReaderBase.Geometry;

namespace DWFReader
{
    /// <summary>
    /// Reader for W2D files that exposes the parsed elements, layers, initial view and matrices
    /// through IFileReader; ReadFile must run before the properties hold anything useful.
    /// </summary>
    public class W2DReaderBinary : W2DReaderBase, IFileReader
    {
        /// <summary>
        /// Visibility starts as true, so geometry read before any visibility opcode is marked
        /// visible.
        /// </summary>
        public W2DReaderBinary() : base()
        {
            m_CurrentVisibility = true;
        }

        #region declarations
        private Dictionary<string, string> m_Commands = new Dictionary<string, string>();
        /// <summary>
        /// Records each distinct character that began an ASCII opcode line, with the character as
        /// both key and value; a character already present is not added again.
        /// </summary>
        private Dictionary<string, string> m_OpCode = new Dictionary<string, string>();
        /// <summary>
        /// Every dispatched binary opcode is pushed here together with the stream position just
        /// after its opcode byte.
        /// </summary>
        private Stack<(OPCodesBinaryEnum, long)> m_BinCmdStack = new Stack<(OPCodesBinaryEnum, long)>();
        /// <summary>
        /// Point reader shared by all binary geometry readers; ReadBinSetCurrentPoint feeds it from
        /// the stream, and the other binary readers take their points through it using the paper
        /// matrix.
        /// </summary>
        private PointConverter m_PointConverter = new PointConverter();
        /// <summary>
        /// False while ReadFile runs; set to true at the end of ReadFile.
        /// </summary>
        private bool m_IsReady;
        #endregion

        /// <summary>
        /// Geometry in stream order, as filled by the readers of this class.
        /// </summary>
        public List<GeometryBase> Elements
        {
            get { return m_Elements; }
        }

        public List<GeometryBase> ElementsArray
        {
            get { return m_ElementArrays; }
        }

        public Rectangle InitialView
        {
            get { return m_InitialView; }
        }

        public Matrix4x4 ModelMatrix
        {
            get { return m_modelMatrix; }
        }

        public Matrix4x4 PaperMatrix
        {
            get { return m_paperMatrix; }
        }

        /// <summary>
        /// Layers keyed by layer ID; ReadLayer adds an entry the first time an ID carries a name.
        /// </summary>
        public IDictionary<ushort, GeometryLayer> Layer
        {
            get { return m_Layer; }
        }

        /// <summary>
        /// Stays false if ReadFile throws before it finishes.
        /// </summary>
        public bool IsReady => m_IsReady;

        /// <summary>
        /// Reads the whole drawing in a single pass. At nesting depth zero, a non-whitespace byte
        /// that follows a line break starts an ASCII opcode, and any other byte starts a binary
        /// opcode. At depth above zero, bytes are gathered as command text.
        /// </summary>
        public void ReadFile(string file)
        {
            m_IsReady = false;

            // Depth of open commands; a close byte only counts when this is above zero.
            ushort bopen = 0;
            // Toggled by each W2D_String byte; while it is set, open and close bytes are treated
            // as text rather than as nesting.
            bool bstring = false;
            // Set by CR or LF and cleared by open and close bytes; the next non-whitespace byte at
            // depth zero is then taken as an ASCII opcode.
            bool bnewLine = false;
            // Name and collected text of each command, in the order the commands opened; it is
            // emptied after each top-level group has been processed.
            List<KeyValuePair<string, string>> cmdStack = new List<KeyValuePair<string, string>>();
            string cmd;
            StringBuilder cmdText = new StringBuilder();
            var watch = new System.Diagnostics.Stopwatch();
            watch.Start();
            MemoryStream ms = null;
            // The extension test is case-insensitive. Only the first entry ending in .w2d is
            // copied; if the archive has none, ms stays null and no geometry is read.
            if (file.ToLower().EndsWith(".dwf"))
            {

                System.IO.Compression.ZipArchive archive = System.IO.Compression.ZipFile.OpenRead(file);
                foreach (System.IO.Compression.ZipArchiveEntry ze in archive.Entries)
                {
                    if (ze.Name.ToLower().EndsWith(".w2d"))
                    {
                        ms = new MemoryStream();
                        using (var stream = ze.Open())
                        {
                            stream.CopyTo(ms);
                            stream.Close();
                        }
                        // Rewind the copied entry so that parsing starts at its first byte.
                        ms.Position = 0;
                        break;
                    }
                }
            }
            else
            {
                ms = OpenFile(file);
            }

            if (ms != null)
            {
                while (ms.Position < ms.Length)
                {
                    int bt = ms.ReadByte();
                    char ch = bt.ToChar();
                    if (!bstring)
                    {
                        // ReadCommand reads the command name from the stream and may change the
                        // depth through ref; an empty name is not pushed, but the depth still
                        // counts the open byte.
                        if (bt == Definitions.W2D_CmdOpen)     // open command
                        {
                            bnewLine = false;
                            bopen += 1;
                            cmd = ReadCommand(ms, ref bopen);
                            if (!string.IsNullOrEmpty(cmd))
                            {
                                cmdStack.Add(new KeyValuePair<string, string>(cmd, ""));
                            }
                        }

                        if (bt == Definitions.W2D_CmdClose && bopen > 0)
                        {
                            // close an existing open-command
                            bnewLine = false;
                            bopen -= 1;
                            if (cmdStack.Count > 0)
                            {
                                //appent value to the lastEntry
                                KeyValuePair<string, string> lastEntry = cmdStack[cmdStack.Count - 1];
                                // Text gathered since the last open or close is appended to the
                                // most recently pushed entry, not to its parent, with leading open
                                // characters trimmed.
                                string addValue = cmdText.ToString();
                                addValue = addValue.TrimStart(Definitions.W2D_CmdOpen.ToChar());
                                cmdStack[cmdStack.Count - 1] = new KeyValuePair<string, string>(lastEntry.Key, lastEntry.Value + addValue);
                                cmd = string.Empty;
                                cmdText = new StringBuilder();
                            }
                            // The group is dispatched only when the outermost command closes, so
                            // the handlers can index sibling entries such as cmdStack[0] and
                            // cmdStack[2].
                            if (bopen == 0)
                            {
                                ProcessCommandList(cmdStack);
                                cmdStack.Clear();
                            }
                        }
                    }
                    // This runs after the command checks and also inside commands, so the string
                    // byte itself is still appended to cmdText below.
                    if (bt == Definitions.W2D_String)
                    {
                        bstring = !bstring;
                    }

                    if (bt == Constants.vbCr || bt == Constants.vbLf)
                    {
                        bnewLine = true;
                    }

                    // Whitespace after a line break keeps bnewLine set, so an opcode may be
                    // indented; only its first non-whitespace byte is tested here.
                    if (bopen == 0 && bnewLine == true && bt != Definitions.SPACE && bt != Constants.vbCr && bt != Constants.vbLf && bt != Constants.vbTab)
                    {
                        bnewLine = false;
                        string sOPCode = bt.ToChar().ToString();
                        // Only ASCII letters are dispatched; any other character that starts a
                        // line is just recorded in m_OpCode.
                        if (bt >= 'A' && bt <= 'Z' || bt >= 'a' && bt <= 'z')
                        {
                            ProcessOpCode(sOPCode, ms);
                        }


                        if (!m_OpCode.ContainsKey(sOPCode))
                        {
                            m_OpCode.Add(sOPCode, sOPCode);
                        }
                    }
                    else if (bopen > 0)
                    {
                        // After an inner close empties cmdText, this same close byte is appended
                        // as the first character of the next chunk, because the buffer is empty at
                        // this point.
                        if (!(cmdText.Length > 0 && bt == Definitions.W2D_CmdClose))
                        {
                            cmdText.Append(ch);
                        }
                    }
                    else
                    {
                        // A close byte at depth zero consumes nothing more; every other byte here
                        // is cast to a binary opcode, whose reader consumes its operands.
                        if (bt != Definitions.W2D_CmdClose) // remove end of file character
                            ProcessBinaryCommand(bt, ms);
                    }
                }
            }
            watch.Stop();
            // Set even when no W2D data was found.
            m_IsReady = true;
        }

        #region binary file procession

        /// <summary>
        /// Casts the opcode byte to OPCodesBinaryEnum, records it, and hands the stream to the
        /// matching reader. Each reader must consume exactly its operands so that ReadFile resumes
        /// at the next opcode. Byte values with no case consume no operands.
        /// </summary>
        private void ProcessBinaryCommand(int cmd, MemoryStream ms)
        {
            OPCodesBinaryEnum cmdEnum = (OPCodesBinaryEnum)cmd;
            m_BinCmdStack.Push((cmdEnum, ms.Position));
            switch (cmdEnum)
            {
                case OPCodesBinaryEnum.SetColor03:
                case OPCodesBinaryEnum.SetColor43:
                case OPCodesBinaryEnum.SetColor63:
                    ReadBinSetColor(cmdEnum, ms);
                    break;
                case OPCodesBinaryEnum.SetLineWeight:
                    ReadBinSetLineWeight(cmdEnum, ms);
                    break;
                //---------Lines----------------
                case OPCodesBinaryEnum.DrawLine0C:
                case OPCodesBinaryEnum.DrawLine6C:
                    ReadBinDrawLine(cmdEnum, ms);
                    break;
                case OPCodesBinaryEnum.DrawPolyline10:
                case OPCodesBinaryEnum.DrawPolyline70:
                    ReadBinPolyLine(cmdEnum, ms);
                    break;

                //-------Polygon & Triangles----------
                case OPCodesBinaryEnum.DrawPolytriangle14:
                case OPCodesBinaryEnum.DrawPolytriangle74:
                    ReadBinPolyTriangle(cmdEnum, ms);
                    break;
                case OPCodesBinaryEnum.DrawPolymarker:
                    ReadBinPolyMarker(cmdEnum, ms);
                    break;

                //----------------Points------
                case OPCodesBinaryEnum.SetCurrentPoint:
                    ReadBinSetCurrentPoint(cmdEnum, ms);
                    break;
                //-----------Circle----------
                case OPCodesBinaryEnum.DrawEllipse65:
                    ReadBinDrawEllipse(cmdEnum, ms);
                    break;
                case OPCodesBinaryEnum.DrawCircle92:
                    ReadBinDrawCircle(cmdEnum, ms);
                    break;
                //---------Visibility--------
                case OPCodesBinaryEnum.SetVisibility56:
                    // Visibility opcodes carry no operand here; they only switch the flag that
                    // AddElement stamps onto later elements.
                    m_CurrentVisibility = true;
                    break;
                case OPCodesBinaryEnum.SetVisibility76:
                    m_CurrentVisibility = false;
                    break;
                //----------Textextension----------
                case OPCodesBinaryEnum.DrawText78:
                    ReadBinDrawText(cmdEnum, ms, false);
                    break;
                case OPCodesBinaryEnum.DrawText18:
                    ReadBinDrawText(cmdEnum, ms, true);
                    break;
                //----------Layers---------
                case OPCodesBinaryEnum.SetLayer:
                    // Later elements added through AddElement take this layer.
                    m_CurrentLayer = ReadBinSetLayer(cmdEnum, ms);
                    break;
                //----------Font-----------
                case OPCodesBinaryEnum.SetFont:
                    ReadBinSetFont(cmdEnum, ms);
                    break;
                //----------Extensibility---------
                case OPCodesBinaryEnum._ExtendedBinaryOpStart:
                    ProcessExtendedBinaryCommand(ms);
                    break;
                // These two markers consume nothing beyond the opcode byte.
                case OPCodesBinaryEnum._ExtendedAsciiOpStart:
                    break;
                case OPCodesBinaryEnum._ExtendedBinaryOpEnd:
                    break;
                default:
                    System.Console.WriteLine("");
                    break;
            }
        }

        /// <summary>
        /// An extended binary command is a 4-byte length followed by a 2-byte extended opcode.
        /// Image variants are parsed, and every other variant is skipped by its length.
        /// </summary>
        private void ProcessExtendedBinaryCommand(MemoryStream ms)
        {
            uint cmdLength = ms.ReadUInt32();
            OPCodesBinaryExtendedEnum cmdExtended = (OPCodesBinaryExtendedEnum)ms.ReadUInt16();
            switch (cmdExtended)
            {
                case OPCodesBinaryExtendedEnum.Group4PNGImage_BitonalTransparent:
                case OPCodesBinaryExtendedEnum.Group4PNGImage_PNG:
                    ReadBinDrawImage(cmdExtended, ms, cmdLength);
                    break;
                case OPCodesBinaryExtendedEnum.Group4PNGImage_Bitonal:
                default:
                    // Example: for cmdLength 10, the 2-byte opcode has already been read, so 8
                    // more bytes are skipped.
                    ms.Position += cmdLength - 2; // the length counts the opcode, the data and the closing '}'
                    break;
            }
        }

        /// <summary>
        /// Each variant adds a GeometryColor through AddElement, so the color element also takes
        /// the current layer and visibility.
        /// </summary>
        private void ReadBinSetColor(OPCodesBinaryEnum cmd, MemoryStream ms)
        {
            byte[] cnt;
            switch (cmd)
            {
                case OPCodesBinaryEnum.SetColor03:
                    cnt = new byte[4];
                    // Four raw bytes, passed to ModColor in stream order.
                    ms.ReadExactly(cnt, 0, cnt.Length);
                    GeometryColor geomColor = new GeometryColor();
                    geomColor.Color = new ModColor(cnt[0], cnt[1], cnt[2], cnt[3]);
                    AddElement(geomColor);
                    break;
                case OPCodesBinaryEnum.SetColor43:
                    int colorIndex = ms.ReadInt32();
                    // Index 0, a negative index or an index past the table adds no element. For
                    // example, 0 is ignored and 5 picks WHIPColors.Colors[5].
                    if (!(colorIndex <= 0 || colorIndex >= WHIPColors.Colors.Count))
                    {
                        geomColor = new GeometryColor();
                        geomColor.Color = WHIPColors.Colors[colorIndex];
                        AddElement(geomColor);
                    }
                    break;
                case OPCodesBinaryEnum.SetColor63:
                    // A single-byte index, so its range is 0 to 255, used directly as the table
                    // index.
                    int cIndex = ms.ReadByte();
                    geomColor = new GeometryColor();
                    geomColor.Color = WHIPColors.Colors[cIndex];
                    AddElement(geomColor);
                    break;
            }
        }

        /// <summary>
        /// Reads a 4-byte weight in logical units and keeps both the raw value and its paper-space
        /// distance. It is added straight to m_Elements, so it is not stamped with layer or
        /// visibility.
        /// </summary>
        private void ReadBinSetLineWeight(OPCodesBinaryEnum cmd, MemoryStream ms)
        {
            int iLineWeight = ms.ReadInt32();
            GeometryLineWeight newWeight = new GeometryLineWeight((float)m_paperMatrix.TransformReverseLogicalDistance(iLineWeight), iLineWeight);
            m_Elements.Add(newWeight);
        }

        private void ReadBinSetCurrentPoint(OPCodesBinaryEnum cmd, MemoryStream ms)
        {
            // The converter keeps this point for use by the point reads that follow.
            m_PointConverter.ReadCurrentPoint(ms);
        }

        private void ReadBinSetVisibility(OPCodesBinaryEnum cmd, MemoryStream ms)
        {
            byte[] cnt = new byte[22];
            ms.ReadExactly(cnt, 0, cnt.Length);
            UInt16 layer = BitConverter.ToUInt16(cnt, 0);
        }

        /// <summary>
        /// A nonzero first byte is the layer number itself; a zero byte means the next two bytes
        /// hold it. For example, byte 7 gives layer 7, while a 0 byte is followed by a 16-bit
        /// value.
        /// </summary>
        private UInt16 ReadBinSetLayer(OPCodesBinaryEnum cmd, MemoryStream ms)
        {
            UInt16 layer = (UInt16)ms.ReadByte();
            if (layer == 0)
            {
                layer = ms.ReadUInt16();
            }
            return layer;
        }

        /// <summary>
        /// Reads a 2-byte SetFontFields mask, then only the flagged fields, in a fixed order: name,
        /// charset, pitch, family, style, height (4 bytes), rotation, width scale, spacing, oblique
        /// (2 bytes each) and flags (4 bytes). The order must match the stream, because each
        /// present field consumes bytes. Name, pitch, style and flags are read and discarded;
        /// absent fields keep the defaults below. Example: mask 0x0022 sets Charset and Height, so
        /// one charset byte and then four height bytes are read.
        /// </summary>
        private void ReadBinSetFont(OPCodesBinaryEnum cmd, MemoryStream ms)
        {

            byte[] cnt = new byte[2];
            ms.ReadExactly(cnt, 0, cnt.Length);
            SetFontFields flags = (SetFontFields)BitConverter.ToUInt16(cnt, 0);
            FontCharset charset = FontCharset.Default;
            FontFamily family = default(FontFamily);

            UInt32 height = 0;
            UInt16 rotation = 0;
            UInt16 widthScale = 0;
            UInt16 spacing = 0;
            UInt16 oblique = 0;
            if (flags.HasFlag(SetFontFields.Font))
            {
                string sfont = ReadString(ms);
            }
            if (flags.HasFlag(SetFontFields.Charset))
            {
                charset = (FontCharset)(byte)ms.ReadByte();
            }

            if (flags.HasFlag(SetFontFields.Pitch))
            {
                ms.ReadByte();
            }

            if (flags.HasFlag(SetFontFields.Family))
            {
                family = (FontFamily)(byte)ms.ReadByte();
            }

            if (flags.HasFlag(SetFontFields.Style))
            {
                ms.ReadByte();
            }
            if (flags.HasFlag(SetFontFields.Height))
            {
                cnt = new byte[4];
                ms.ReadExactly(cnt, 0, cnt.Length);
                height = (UInt32)BitConverter.ToInt32(cnt, 0);
            }
            if (flags.HasFlag(SetFontFields.Rotation))
            {
                cnt = new byte[2];
                ms.ReadExactly(cnt, 0, cnt.Length);
                rotation = (UInt16)BitConverter.ToInt16(cnt, 0);
            }
            if (flags.HasFlag(SetFontFields.Widthscale))
            {
                cnt = new byte[2];
                ms.ReadExactly(cnt, 0, cnt.Length);
                widthScale = (UInt16)BitConverter.ToInt16(cnt, 0);
            }
            if (flags.HasFlag(SetFontFields.Spacing))
            {
                cnt = new byte[2];
                ms.ReadExactly(cnt, 0, cnt.Length);
                spacing = (UInt16)BitConverter.ToInt16(cnt, 0);
            }
            if (flags.HasFlag(SetFontFields.Oblique))
            {
                cnt = new byte[2];
                ms.ReadExactly(cnt, 0, cnt.Length);
                oblique = (UInt16)BitConverter.ToInt16(cnt, 0);
            }
            if (flags.HasFlag(SetFontFields.Flags))
            {
                cnt = new byte[4];
                ms.ReadExactly(cnt, 0, cnt.Length);
                var attr = (ushort)BitConverter.ToInt32(cnt, 0);
            }
            // Every SetFont creates a new font with the next id, even if it matches the previous
            // one. This font becomes the one attached to all later text.
            GeometryFont font = new GeometryFont(m_CurrentFontId, charset, family, m_paperMatrix.TransformReverseY((int)height), rotation, widthScale, spacing, oblique);
            m_CurrentFont = font;
            m_CurrentFontId += 1;
            m_Elements.Add(font);
        }

        /// <summary>
        /// Both variants read two points: 0C uses the converter's compact reader and 6C its full
        /// reader.
        /// </summary>
        private void ReadBinDrawLine(OPCodesBinaryEnum cmd, MemoryStream ms)
        {
            Point[] points;
            if (cmd == OPCodesBinaryEnum.DrawLine0C)
            {
                points = m_PointConverter.ReadPointsShort(ms, 2, PaperMatrix);
            }
            else
            {
                points = m_PointConverter.ReadPoints(ms, 2, PaperMatrix);
            }

            GeometryLine geometryLine = new GeometryLine();
            geometryLine.Points = points;
            AddElement(geometryLine);
        }

        /// <summary>
        /// The point count is one byte; a zero byte means a 2-byte count follows, to which 256 is
        /// added. Example: 0x05 gives 5 points, while 0x00 followed by 10 gives 266. Filled is set
        /// only for the triangle opcodes.
        /// </summary>
        private void ReadBinPolyLine(OPCodesBinaryEnum cmd, MemoryStream ms)
        {
            byte[] lengthBytes = new byte[1];
            ms.ReadExactly(lengthBytes, 0, lengthBytes.Length);
            int length = lengthBytes[0];
            if (length == 0)
            {
                lengthBytes = new byte[2];
                ms.ReadExactly(lengthBytes, 0, lengthBytes.Length);
                length = BitConverter.ToUInt16(lengthBytes, 0);
                length += 256;
            }
            if (cmd == OPCodesBinaryEnum.DrawPolyline70 || cmd == OPCodesBinaryEnum.DrawPolytriangle74)
            {
                var points = m_PointConverter.ReadPoints(ms, length, PaperMatrix);
                GeometryPolygon geometryLine = new GeometryPolygon(length);
                geometryLine.Points = points;
                geometryLine.Filled = cmd == OPCodesBinaryEnum.DrawPolytriangle74;
                AddElement(geometryLine);
            }
            else if (cmd == OPCodesBinaryEnum.DrawPolyline10 || cmd == OPCodesBinaryEnum.DrawPolytriangle14)
            {
                var points = m_PointConverter.ReadPointsShort(ms, length, PaperMatrix);
                GeometryPolygon geometryLine = new GeometryPolygon(length);
                geometryLine.Points = points;
                geometryLine.Filled = cmd == OPCodesBinaryEnum.DrawPolytriangle14;
                AddElement(geometryLine);
            }
        }

        /// <summary>
        /// Uses the same count encoding as ReadBinPolyLine. Three points become a GeometryTriangle,
        /// four a GeometryQuad, and any other count a GeometryPolyTriangle.
        /// </summary>
        private void ReadBinPolyTriangle(OPCodesBinaryEnum cmd, MemoryStream ms)
        {
            byte[] lengthBytes = new byte[1];
            ms.ReadExactly(lengthBytes, 0, lengthBytes.Length);
            int length = lengthBytes[0];
            if (length == 0)
            {
                lengthBytes = new byte[2];
                ms.ReadExactly(lengthBytes, 0, lengthBytes.Length);
                length = BitConverter.ToUInt16(lengthBytes, 0);
                length += 256;
            }
            Point[] points = null;
            if (cmd == OPCodesBinaryEnum.DrawPolytriangle74)
            {
                points = m_PointConverter.ReadPoints(ms, length, PaperMatrix);
            }
            else if (cmd == OPCodesBinaryEnum.DrawPolytriangle14)
            {
                points = m_PointConverter.ReadPointsShort(ms, length, PaperMatrix);
            }
            if (points.Length == 3)
            {
                GeometryTriangle geomTriangle = new GeometryTriangle();
                geomTriangle.Points = points;
                AddElement(geomTriangle);
            }
            else if (points.Length == 4)
            {
                GeometryQuad geomQuad = new GeometryQuad();
                geomQuad.Points = points;
                AddElement(geomQuad);
            }
            else
            {
                GeometryPolyTriangle geomPolyTriangle = new GeometryPolyTriangle(points);
                AddElement(geomPolyTriangle);
            }

        }

        /// <summary>
        /// Markers use the same count encoding but always read points with the compact reader.
        /// </summary>
        private void ReadBinPolyMarker(OPCodesBinaryEnum cmd, MemoryStream ms)
        {
            byte[] lengthBytes = new byte[1];
            ms.ReadExactly(lengthBytes, 0, lengthBytes.Length);
            int length = lengthBytes[0];
            if (length == 0)
            {
                lengthBytes = new byte[2];
                ms.ReadExactly(lengthBytes, 0, lengthBytes.Length);
                length = BitConverter.ToUInt16(lengthBytes, 0);
                length += 256;
            }
            var points = m_PointConverter.ReadPointsShort(ms, length, PaperMatrix);
            GeometryPolyMarker polyMarker = new GeometryPolyMarker(length);
            polyMarker.Points = points;
            AddElement(polyMarker);
        }

        /// <summary>
        /// Reads the center as one full point, then two 4-byte radii and three 2-byte angles. The
        /// angles are fractions of a full turn in steps of 1/65536; for example, 16384 becomes 90
        /// degrees.
        /// </summary>
        private void ReadBinDrawEllipse(OPCodesBinaryEnum cmd, MemoryStream ms)
        {
            Point[] points = m_PointConverter.ReadPoints(ms, 1, PaperMatrix);
            UInt32 hRadius = ms.ReadUInt32();
            UInt32 vRadius = ms.ReadUInt32();
            UInt16 sAngle = ms.ReadUInt16();
            UInt16 eAngle = ms.ReadUInt16();
            UInt16 tAngle = ms.ReadUInt16();
            GeometryEllipse geomEllipse = new GeometryEllipse();
            geomEllipse.Center = points[0];
            // The radii are logical distances converted to paper space, in the same way as line
            // weights.
            geomEllipse.RadiusH = (float)m_paperMatrix.TransformReverseLogicalDistance((int)hRadius);
            geomEllipse.RadiusV = (float)m_paperMatrix.TransformReverseLogicalDistance((int)vRadius);
            geomEllipse.StartAngle = 360.0 / 65536.0 * sAngle;
            geomEllipse.StopAngle = 360.0 / 65536.0 * eAngle;
            geomEllipse.TiltAngle = 360.0 / 65536.0 * tAngle;
            AddElement(geomEllipse);
        }

        /// <summary>
        /// Reads a center, a 4-byte radius and start and end angles in 1/65536 turns; for example,
        /// 32768 becomes 180 degrees.
        /// </summary>
        private void ReadBinDrawCircle(OPCodesBinaryEnum cmd, MemoryStream ms)
        {
            Point[] points = m_PointConverter.ReadPoints(ms, 1, PaperMatrix);
            UInt32 fRadius = ms.ReadUInt32();
            UInt16 sAngle = ms.ReadUInt16();
            UInt16 eAngle = ms.ReadUInt16();
            GeometryCircle geomCircle = new GeometryCircle();
            geomCircle.Center = points[0];
            geomCircle.Radius = (float)m_paperMatrix.TransformReverseLogicalDistance((int)fRadius);
            geomCircle.StartAngle = 360.0 / 65536.0 * sAngle;
            geomCircle.StopAngle = 360.0 / 65536.0 * eAngle;
            AddElement(geomCircle);
        }

        /// <summary>
        /// Reads a position and a string. The extended variant then reads two optional index
        /// fields, in which a zero byte means a 2-byte value follows (read and dropped), then four
        /// extent points and one skipped byte.
        /// </summary>
        private void ReadBinDrawText(OPCodesBinaryEnum cmd, MemoryStream ms, bool isExtended)
        {
            Point[] points = m_PointConverter.ReadPoints(ms, 1, PaperMatrix);
            string text = ReadString(ms);

            GeometryText geomText;
            if (isExtended)
            {
                if (ms.ReadByte() == 0)
                {
                    var index = ms.ReadUInt16();
                }
                if (ms.ReadByte() == 0)
                {
                    var index = ms.ReadUInt16();
                }
                var extents = m_PointConverter.ReadPoints(ms, 4, PaperMatrix);
                ms.ReadByte();
                // Length and rotation come from the first two extent points. Example: (0,0) and
                // (10,10) give a length of 10 and a rotation of atan2(10,10) = 45 degrees.
                var length = extents[1].X - extents[0].X;
                var rotation = Math.Atan2(extents[1].Y - extents[0].Y, length) * (180 / Math.PI);
                geomText = new GeometryText(points[0], text, m_CurrentFont,extents, (float)rotation, (float)length);
            }
            else
            {
                geomText = new GeometryText(points[0], text, m_CurrentFont);
            }

            AddElement(geomText);
        }


        /// <summary>
        /// Both layouts start with 2-byte width and height and two corner points, then a 4-byte
        /// transparency value. The bitonal-transparent layout skips 9 more bytes before its 4-byte
        /// data length, while the PNG layout reads the length directly. ReadExactly throws
        /// EndOfStreamException if fewer bytes remain than the length says.
        /// </summary>
        private void ReadBinDrawImage(OPCodesBinaryExtendedEnum cmd, MemoryStream ms, uint cmdLength)
        {
            UInt16 imgWidth;
            UInt16 imgHeight;
            if (cmd == OPCodesBinaryExtendedEnum.Group4PNGImage_BitonalTransparent)
            {
                imgWidth = ms.ReadUInt16();
                imgHeight = ms.ReadUInt16();
                var points = m_PointConverter.ReadPoints(ms, 2, PaperMatrix);
                var transparency = ms.ReadInt32();
                ms.ReadByte();// Always 0x00
                ms.ReadInt32(); // time of modification 
                ms.ReadInt32(); // Always 0x00
                var imgLength = ms.ReadInt32(); //length - can be used to test if the right bytes are read
                var imgBytes = new byte[imgLength];
                ms.ReadExactly(imgBytes, 0, imgLength);
                GeometryImage image = new GeometryImage(points[0], points[1], imgBytes, imgWidth, imgHeight, GeometryImageType.Group4Png, transparency);
                AddElement(image);
            }
            if (cmd == OPCodesBinaryExtendedEnum.Group4PNGImage_PNG)
            {
                imgWidth = ms.ReadUInt16();
                imgHeight = ms.ReadUInt16();
                var points = m_PointConverter.ReadPoints(ms, 2, PaperMatrix);
                var transparency = ms.ReadInt32();
                var imgLength = ms.ReadInt32(); //length - can be used to test if the right bytes are read
                var imgBytes = new byte[imgLength];
                ms.ReadExactly(imgBytes, 0, imgLength);
                GeometryImage image = new GeometryImage(points[0], points[1], imgBytes, imgWidth, imgHeight, GeometryImageType.Png, transparency);
                AddElement(image);
            }
        }

        /// <summary>
        /// The first byte decides the form. A single quote starts ASCII text that runs to the next
        /// unescaped single quote. A double quote throws NotImplementedException. An opening brace
        /// starts UTF-16 little-endian bytes that run up to a closing brace. Any other first byte
        /// is consumed and yields an empty string.
        /// </summary>
        private string ReadString(MemoryStream ms)
        {
            int b = ms.ReadByte();
            StringBuilder cmdText = new StringBuilder();
            int singleQuote = "'".ToAscii();
            int doubleQuote = "\"".ToAscii();
            int unicodeStart = "{".ToAscii();
            int unicodeEnd = "}".ToAscii();
            int escape = "\\".ToAscii();
            bool escaped = false;
            string sString = "";
            if (b == singleQuote)
            {
                b = ms.ReadByte();
                // A backslash is never appended; it makes the next byte literal, so 'a\'b' gives
                // a'b. A backslash that follows another also acts as an escape.
                while ((b != singleQuote) | escaped)
                {
                    if (b == -1) throw new EndOfStreamException();
                    if (b == escape)
                    {
                        escaped = true;
                        b = ms.ReadByte();
                    }
                    else
                    {
                        escaped = false;
                        cmdText.Append(b.ToChar());
                        b = ms.ReadByte();
                    }
                }
                sString = cmdText.ToString();
            }
            else if (b == doubleQuote)
            {
                throw new NotImplementedException("unicode string with quotation.");
            }
            else if (b == unicodeStart)
            {
                // The four bytes after the opening brace are skipped unread.
                ms.Position += 4;
                b = ms.ReadByte();
                List<byte> bts = new List<byte>();
                while (b != unicodeEnd)
                {
                    if (b == -1) throw new EndOfStreamException();
                    bts.Add((byte)b);
                    b = ms.ReadByte();
                }
                sString = System.Text.Encoding.Unicode.GetString(bts.ToArray());
            }
            return sString;
        }
        #endregion

        #region string procession
        /// <summary>
        /// Dispatches each named entry of a complete group. Most handlers read cmdStack[0].Value,
        /// whatever entry matched, so the group's first entry supplies the data. Names with no case
        /// are ignored.
        /// </summary>
        private void ProcessCommandList(List<KeyValuePair<string, string>> cmdStack)
        {
            foreach (KeyValuePair<string, string> kvp in cmdStack)
            {
                string key = kvp.Key ?? "";

                switch (key)
                {
                    case "Color":
                        {
                            ReadColor(cmdStack[0].Value);
                            break;
                        }

                    case "Viewport":
                        {
                            if (m_modelMatrix is null)
                            {
                                m_modelMatrix = new Matrix4x4();
                                // The model matrix is set only by the first Viewport, from the
                                // third entry of the group; a group with fewer than three entries
                                // throws ArgumentOutOfRangeException.
                                ReadUnits(cmdStack[2].Value, ref m_modelMatrix);
                            }
                            break;
                        }

                    case "Units":
                        {
                            // Later geometry is converted through m_paperMatrix when it is parsed,
                            // so a Units command changes only what follows it in the stream.
                            ReadUnits(cmdStack[0].Value, ref m_paperMatrix);
                            break;
                        }
                    case "View":
                        {
                            ReadView(cmdStack[0].Value);
                            break;
                        }
                    case "NamedView":
                        {
                            ReadNamedView(cmdStack[0].Value);
                            break;
                        }
                    case "Layer":
                        {
                            ReadLayer(cmdStack[0].Value);
                            break;
                        }
                    case "Circle":
                        {
                            ReadCircle(cmdStack[0].Value);
                            break;
                        }
                    case "Text":
                        {
                            ReadText(cmdStack[0].Value);
                            break;
                        }
                    case "Font":
                        {
                            // Font and image handlers get the whole group, because their data is
                            // spread across several entries.
                            ReadFont(cmdStack);
                            break;
                        }
                    case "FontExtension":
                    {
                            ReadFontExtension(cmdStack[0].Value);
                            break;
                        }
                    case "LineWeight":
                        {
                            ReadLineWeight(cmdStack[0].Value);
                            break;
                        }
                    case "Group4PNGImage":
                        {
                            ReadImage(cmdStack);
                            break;
                        }
                }
            }
        }

        /// <summary>
        /// Splits the first entry's text on spaces. Tokens 3 and 4 are the corner points as "x,y",
        /// and token 6 is hex data, from which line breaks, tabs and a trailing ')' are removed
        /// before each pair of digits becomes one byte; for example, "0A1B" gives 0x0A and 0x1B.
        /// The image is stored as Png with zero width and height and added directly, without layer
        /// or visibility stamping.
        /// </summary>
        private void ReadImage(List<KeyValuePair<string, string>> value)
        {
            var splitCommands = value[0].Value.Split(' ');
            var hexBytes = splitCommands[6].Replace(Constants.vbCr.ToString(), "").Replace(Constants.vbLf.ToString(), "").Replace(Constants.vbTab.ToString(), "").Trim().TrimEnd(')');
            // Only an initial capacity; the stream grows as bytes are written.
            MemoryStream ms = new MemoryStream((int)Math.Round(hexBytes.Length / 2d - 1d));
            for (var i = 0; i <= hexBytes.Length - 1; i += 2)
            {
                ms.WriteByte(byte.Parse(hexBytes.Substring(i, 2), System.Globalization.NumberStyles.HexNumber));
            }

            ms.Position = 0;

            string[] pointStart = splitCommands[3].Split(',');
            string[] pointEnd = splitCommands[4].Split(',');
            Point p1 = new Point(this.m_paperMatrix.TransformReverseX(pointStart[0]), this.m_paperMatrix.TransformReverseY(pointStart[1]));
            Point p2 = new Point(this.m_paperMatrix.TransformReverseX(pointEnd[0]), this.m_paperMatrix.TransformReverseY(pointEnd[1]));
            GeometryImage image = new GeometryImage(p1, p2, ms.ToArray(), 0, 0, GeometryImageType.Png, m_Elements.Count);
            m_Elements.Add(image);
        }

        /// <summary>
        /// Strips '(' and splits on commas. The fourth part is passed first to FromArgb, so
        /// "255,0,0,128" hands over "128","255","0","0".
        /// </summary>
        private void ReadColor(string value)
        {
            string[] parts = value.Replace("(", "").Trim().Split(',');
            GeometryColor geomColor = new GeometryColor();
            geomColor.Color = ModColor.FromArgb(parts[3], parts[0], parts[1], parts[2]);
            m_Elements.Add(geomColor);
        }

        /// <summary>
        /// With a space, the number before it becomes the current layer and the rest becomes the
        /// name. Example: "12 Walls" gives layer 12 named "Walls". Only the first named definition
        /// of an ID is registered. Without a space, only the current layer changes.
        /// </summary>
        private void ReadLayer(string value)
        {
            string cleanValue = value.TrimStart('(');
            if (cleanValue.Contains(" "))
            {
                m_CurrentLayer = ushort.Parse(cleanValue.Substring(0, cleanValue.IndexOf(" ")));
                GeometryLayer geomLayer = new GeometryLayer();
                geomLayer.ID = m_CurrentLayer;
                if (value.Trim().Contains(" "))
                {
                    geomLayer.Name = value.Substring(cleanValue.IndexOf(" ") + 1);
                }
                if (!m_Layer.ContainsKey(geomLayer.ID))
                {
                    m_Layer.Add(geomLayer.ID, geomLayer);
                }
            }
            else
            {
                m_CurrentLayer = ushort.Parse(cleanValue);
            }
        }

        /// <summary>
        /// The text is "x,y text", and the first space separates the position from the text, so the
        /// text may itself contain spaces. A value with no space makes Substring throw.
        /// </summary>
        private void ReadText(string value)
        {
            if (!string.IsNullOrEmpty(value))
            {
                string[] parts = value.Substring(0, value.IndexOf(" ")).Split(',');
                string geomText = value.Substring(value.IndexOf(" ") + 1);
                GeometryText geomTextObject = new GeometryText(new Point(this.m_paperMatrix.TransformReverseX(parts[0]), this.m_paperMatrix.TransformReverseY(parts[1])), geomText, m_CurrentFont);
                m_Elements.Add(geomTextObject);
            }
        }
        /// <summary>
        /// These fields persist across Font commands, so a command that sets only the height keeps
        /// the charset, family and rotation from earlier fonts. Height starts at "1" and rotation
        /// at "0".
        /// </summary>
        string m_FontCharset = "";
        string m_FontFamily = "";
        string m_FontHeight = "1";
        string m_FontRotation = "0";
        private void ReadFont(List<KeyValuePair<string, string>> cmdStack)
        {
            
            foreach (KeyValuePair<string, string> kvp in cmdStack)
            {
                // Keys are lowercased, so the sub-command names match regardless of case; unknown
                // keys are ignored.
                string key = kvp.Key.ToLower() ?? "";
                switch (key)
                {
                    case "height":
                        {
                            m_FontHeight = kvp.Value.Replace("(", "").Replace(")", "").Trim();
                            break;
                        }
                    case "rotation":
                        {
                            m_FontRotation = kvp.Value.Replace("(", "").Replace(")", "").Trim();
                            break;
                        }
                    case "charset":
                        {
                            m_FontCharset = kvp.Value.Replace("(", "").Replace(")", "").Trim();
                            break;
                        }
                    case "family":
                        {
                            m_FontFamily = kvp.Value.Replace("(", "").Replace(")", "").Trim();
                            break;
                        }
                }
            }
            var charsetEnum = FontEnumConverter.StringToFontCharset(m_FontCharset);
            var familyEnum = FontEnumConverter.StringToFontFamily(m_FontFamily);
            // Rotation must parse as an integer, and the height goes through the paper matrix's Y
            // conversion. Width scale, spacing and oblique are always 0 for fonts from the ASCII
            // path.
            GeometryFont font = new GeometryFont(m_CurrentFontId, charsetEnum, familyEnum, m_paperMatrix.TransformReverseY(m_FontHeight), int.Parse(m_FontRotation), 0, 0, 0);
            m_CurrentFont = font;
            m_CurrentFontId += 1;
            m_Elements.Add(font);

        }
        private void ReadFontExtension(string value)
        {
            // Quotes are removed and the value is split on spaces; the first two parts are used,
            // so neither part may contain a space.
            string[] parts = value.Replace("\'", "").Split(' ');
            FileReaderBase.Geometry.GeometryFontExtension fontExtension = new FileReaderBase.Geometry.GeometryFontExtension(parts[0], parts[1]);
            m_Elements.Add(fontExtension);
        }

        private void ReadLineWeight(string value)
        {
            int lineWeight;
            // A value that is not a plain integer adds nothing.
            if (value != null && int.TryParse(value, out lineWeight))
            {
                GeometryLineWeight newWeight = new GeometryLineWeight((float)this.m_paperMatrix.TransformReverseLogicalDistance(lineWeight), lineWeight);
                m_Elements.Add(newWeight);
            }
        }
        #endregion

        #region ascii file procession
        /// <summary>
        /// Collects the rest of an ASCII opcode line, including continuation lines that start with
        /// four spaces; the break and those four spaces are not appended. When the line is not
        /// continued, the five bytes read after the break byte are rewound, so ReadFile rescans
        /// from the byte after the break. Only one-character opcodes are dispatched. The return
        /// value is always empty, and ReadFile does not use it.
        /// </summary>
        private string ProcessOpCode(string OPCode, MemoryStream ms)
        {
            string cmd;
            int bt;
            StringBuilder OPParameter = new StringBuilder();
            do
            {
                bt = ms.ReadByte();
                if (bt == Definitions.NEWLINE)    // CR + LF => for continuation of text on next line by identing
                {
                    ms.ReadByte();
                    byte[] cnt = new byte[4];
                    ms.Read(cnt, 0, 4);
                    if (!(cnt[0] == Definitions.SPACE & cnt[1] == Definitions.SPACE & cnt[2] == Definitions.SPACE & cnt[3] == Definitions.SPACE))
                    {
                        ms.Position = ms.Position - 5;
                        break;
                    }
                }
                else
                {
                    OPParameter.Append(bt.ToChar());
                }
            } while (ms.Position < ms.Length); // new line
            cmd = OPParameter.ToString().Trim();
            // Runs of Definitions.SPACE2 are collapsed so that splitting on a single space gives
            // one token per value.
            if (cmd.Contains(Definitions.SPACE2))
            {
                ClearOPCodeParam(ref cmd);
            }

            if (OPCode != null)
            {
                switch (OPCode.Length)
                {
                    case 1:
                        {
                            switch (OPCode[0])
                            {
                                case 'C':
                                    {
                                        ReadSetColor(cmd);
                                        break;
                                    }

                                case 'E':
                                    {
                                        ReadEllipse(cmd);
                                        break;
                                    }

                                case 'L':
                                    {
                                        ReadLine(cmd);
                                        break;
                                    }

                                case 'P':
                                    {
                                        ReadPolygon(cmd);
                                        break;
                                    }

                                case 'R':
                                    {
                                        ReadCircle(cmd);
                                        break;
                                    }

                                case 'T':
                                    {
                                        ReadTriangle(cmd);
                                        break;
                                    }

                                // Uppercase V turns visibility on and lowercase v turns it off.
                                case 'V':
                                case 'v':
                                    {
                                        ReadSetVisibility(OPCode);
                                        break;
                                    }
                            }

                            break;
                        }
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// clear superfluous spaces of a ascii opcode
        /// </summary>
        /// <param name="value"></param>
        private void ClearOPCodeParam(ref string value)
        {
            while (value.Contains(Definitions.SPACE2))
            {
                value = value.Replace(Definitions.SPACE2, " ");
            }
        }

        /// <summary>
        /// Format: a count followed by that many "x,y" tokens, for example "3 0,0 10,0 0,10". A
        /// count of 3 gives a triangle, 4 a quad and any other a polygon. A vertex whose x text is
        /// longer than 10 characters is stored at the origin.
        /// </summary>
        private void ReadTriangle(string value)           //v1 v2 v3 - position
        {
            string[] vertices = value.Split(' ');
            int pointCount = Int32.Parse(vertices[0]);
            GeometryBase polygon = null;
            if (pointCount == 3)
            {
                polygon = new GeometryTriangle();
            }
            else if (pointCount == 4)
            {
                polygon = new GeometryQuad();
            }
            else
            {
                polygon = new GeometryPolygon(pointCount);
            }
            for (int i = 0, loopTo = pointCount - 1; i <= loopTo; i++)
            {
                string[] points = vertices[i + 1].Split(',');
                if (points[0].Length <= 10)
                {
                    polygon.Points[i] = new Point(this.m_paperMatrix.TransformReverseX(points[0]), this.m_paperMatrix.TransformReverseY(points[1]));
                }
                else
                {
                    polygon.Points[i] = new Point(0.0d, 0.0d, 0.0d);
                }
            }
            polygon.Layer = m_CurrentLayer;
            polygon.CorrectPointOrder();
            AddElement(polygon);
        }

        /// <summary>
        /// Format: two "x,y" tokens, each converted through the paper matrix.
        /// </summary>
        private void ReadLine(string value)
        {
            string[] vertices = value.Split(' ');
            GeometryLine geomLine = new GeometryLine();
            string[] vertex1 = vertices[0].Split(',');
            string[] vertex2 = vertices[1].Split(',');
            geomLine.Points[0] = new Point(this.m_paperMatrix.TransformReverseX(vertex1[0]), this.m_paperMatrix.TransformReverseY(vertex1[1]));
            geomLine.Points[1] = new Point(this.m_paperMatrix.TransformReverseX(vertex2[0]), this.m_paperMatrix.TransformReverseY(vertex2[1]));
            geomLine.Layer = this.m_CurrentLayer;
            AddElement(geomLine);
        }

        /// <summary>
        /// Same format as ReadTriangle, but always builds a GeometryPolygon, with no length check
        /// or point reordering.
        /// </summary>
        private void ReadPolygon(string value)
        {
            string[] vertices = value.Split(' ');
            int pointCount = Int32.Parse(vertices[0]);
            var polygon = new GeometryPolygon(pointCount);
            for (int i = 0, loopTo = pointCount - 1; i <= loopTo; i++)
            {
                string[] points = vertices[i+1].Split(',');
                polygon.Points[i] = new Point(this.m_paperMatrix.TransformReverseX(points[0]), this.m_paperMatrix.TransformReverseY(points[1]));
            }
            polygon.Layer = this.m_CurrentLayer;
            AddElement(polygon);
        }

        /// <summary>
        /// Format: "cx,cy r" with an optional "start,end" arc in 1/65536 turns. The radius is the
        /// converted X of cx+r minus the converted center X; for example, cx=100 and r=50 give
        /// TransformReverseX(150) minus TransformReverseX(100). The arc "0,16384" runs from 0 to 90
        /// degrees.
        /// </summary>
        private void ReadCircle(string value)
        {
            GeometryCircle geomCircle = new GeometryCircle();
            string[] vertices = value.Split(Definitions.SPACE.ToChar());
            string[] centerPoint = vertices[0].Split(',');
            string geomRadius = vertices[1];
            string arc = string.Empty;
            if (vertices.Length > 2)
            {
                arc = vertices[2];
            }
            geomCircle.Center = new Point(this.m_paperMatrix.TransformReverseX(centerPoint[0]), this.m_paperMatrix.TransformReverseY(centerPoint[1]));
            geomCircle.Radius = this.m_paperMatrix.TransformReverseX(int.Parse(centerPoint[0]) + int.Parse(geomRadius)) - geomCircle.Center.X;
            if (!string.IsNullOrEmpty(arc))
            {
                string[] arcParts = arc.Split(',');
                geomCircle.StartAngle = 360.0 / 65536.0 * int.Parse(arcParts[0]);
                geomCircle.StopAngle = 360.0 / 65536.0 * int.Parse(arcParts[1]);
            }
            geomCircle.Layer = this.m_CurrentLayer;
            AddElement(geomCircle);
        }

        private void ReadEllipse(string value)
        {
            AddElement(ParseEllipse(value));
        }

        /// <summary>
        /// A value with no comma is an index into WHIPColors.Colors. Otherwise the value is
        /// "r,g,b,a" and alpha is passed first to FromArgb. The result is added directly, without
        /// layer or visibility stamping.
        /// </summary>
        public void ReadSetColor(string value)         //color setting (color or color index)
        {
            GeometryColor geomColor = new GeometryColor();
            if (!value.Contains(","))
            {
                geomColor.Color = WHIPColors.Colors[Int32.Parse(value)];
            }
            else
            {
                string[] rgba = value.Split(',');
                geomColor.Color = ModColor.FromArgb(rgba[3], rgba[0], rgba[1], rgba[2]);
            }
            m_Elements.Add(geomColor);
        }

        private void ReadSetVisibility(string OPCode)
        {
            m_CurrentVisibility = OPCode == "V";
        }
        #endregion

        /// <summary>
        /// Stamps the current visibility and layer onto an element, then adds it. Elements added
        /// straight to m_Elements, such as fonts, line weights and command text, skip this
        /// stamping.
        /// </summary>
        private void AddElement(GeometryBase geom)
        {
            geom.Visible = this.m_CurrentVisibility;
            geom.Layer = this.m_CurrentLayer;
            m_Elements.Add(geom);
        }

        /// <summary>
        /// Public entry to the base class's coordinate-space conversion.
        /// </summary>
        public Point TransformPoint(Point src, int srcSpace, int destSpace)
        {
            return TransformPointInternal(src, srcSpace, destSpace);
        }

        public void GroupGeometry__CPP()
        {
        }

        public void GroupGeometry__()
        {
        }


        /// <summary>
        /// Copies the gathered points into a GeometryArray in m_ElementArrays. The caller's list is
        /// then replaced through ref with a new empty list, so later points start a fresh array.
        /// </summary>
        private void AddArray(ref List<Point> points, GeometryTypes geomType, ModColor color, ushort layer)
        {
            GeometryArray array = new GeometryArray(points.ToArray(), geomType, color, layer);
            m_ElementArrays.Add(array);
            points = new List<Point>();
        }

        /// <summary>
        /// Bits of the ReadBinSetFont mask, in ascending order, which is also the order in which
        /// their fields are read. Example: 0x0041 means Font and Rotation, so a string and then a
        /// 2-byte rotation follow.
        /// </summary>
        [Flags]
        public enum SetFontFields : ushort
        {
            Font = 0x1,
            Charset = 0x2,
            Pitch = 0x4,
            Family = 0x8,
            Style = 0x10,
            Height = 0x20,
            Rotation = 0x40,
            Widthscale = 0x80,
            Spacing = 0x100,
            Oblique = 0x200,
            Flags = 0x400
        }

    }
}
