/*
 * Holds the W2D text command names and single-letter ASCII opcodes as string constants, plus
 * binary opcode bytes and extended image codes as enums. Callers compare tokens they have read
 * against these values, so each value must match exactly, including letter case. Const and enum
 * values are copied into calling code when it compiles, so changing one means rebuilding those
 * callers.
 */
using System;

namespace DWFReader
{
    /// <summary>
    /// Each value is its name without the W2DCMD_ prefix, e.g. W2DCMD_PlotInfo is "PlotInfo". Keep
    /// the exact casing, such as the lower-case s in "Widthscale".
    /// </summary>
    public static class Commands
    {
        public const string W2DCMD_W2D = "W2D";
        public const string W2DCMD_Creator = "Creator";
        public const string W2DCMD_Created = "Created";
        public const string W2DCMD_Modified = "Modified";
        public const string W2DCMD_SourceFilename = "SourceFilename";
        public const string W2DCMD_SourceCreated = "SourceCreated";
        public const string W2DCMD_SourceModified = "SourceModified";
        public const string W2DCMD_Units = "Units";
        public const string W2DCMD_Title = "Title";
        public const string W2DCMD_Embed = "Embed";

        public const string W2DCMD_NamedView = "NamedView";
        public const string W2DCMD_View = "View";
        public const string W2DCMD_PlotInfo = "PlotInfo";
        public const string W2DCMD_PlotOptimized = "PlotOptimized";
        public const string W2DCMD_Color = "Color";
        public const string W2DCMD_Layer = "Layer";
        public const string W2DCMD_Viewport = "Viewport";
        public const string W2DCMD_Contour = "Contour";
        public const string W2DCMD_FillPattern = "FillPattern";
        public const string W2DCMD_FillPatternScale = "FillPatternScale";
        public const string W2DCMD_AdaptPatterns = "AdaptPatterns";

        public const string W2DCMD_LineJoin = "LineJoin";
        public const string W2DCMD_LineStartCap = "LineStartCap";
        public const string W2DCMD_LineEndCap = "LineEndCap";
        public const string W2DCMD_LineWeight = "LineWeight";
        public const string W2DCMD_LineStyle = "LineStyle";
        public const string W2DCMD_Circle = "Circle";
        public const string W2DCMD_Text = "Text";
        public const string W2DCMD_Ellipse = "Ellipse";
        public const string W2DCMD_Font = "Font";

        public const string W2DCMD_FontExtension = "FontExtension";
        public const string W2DCMD_Charset = "Charset";
        public const string W2DCMD_Family = "Family";
        public const string W2DCMD_Height = "Height";
        public const string W2DCMD_Rotation = "Rotation";
        public const string W2DCMD_Flags = "Flags";
        public const string W2DCMD_Bounds = "Bounds";

        public const string W2DCMD_Widthscale = "Widthscale";
        public const string W2DCMD_Group4PNGImage = "Group4PNGImage";

    }


    public static class OPCodesASCII
    {

        public const string W2DOP_SetColor = "C";

        public const string W2DOP_DrawEllipse = "E";
        public const string W2DOP_SetFillMode = "F";
        public const string W2DOP_SetMarkerGlyph = "G";

        public const string W2DOP_DrawLine = "L";
        public const string W2DOP_DrawPolyMarker = "M";
        public const string W2DOP_SetObjectNode = "N";
        public const string W2DOP_SetCurrentPoint = "O";
        public const string W2DOP_DrawPolyLine = "P";

        public const string W2DOP_DrawCircle = "R";
        public const string W2DOP_SetMarkerSize = "S";
        public const string W2DOP_DrawPolyTriangle = "T";
        /// <summary>
        /// On and off differ only by letter case, so a case-insensitive comparison would treat them
        /// as the same opcode.
        /// </summary>
        public const string W2DOP_SetVisibility_On = "V";
        public const string W2DOP_SetVisibility_Off = "v";
        /// <summary>
        /// This is the same string as W2DOP_DrawCircle, so the two cannot both be case labels in
        /// one switch or keys in one dictionary.
        /// </summary>
        public const string W2DOP_R = "R";
    }

    /// <summary>
    /// The byte base type limits every member to 0 through 255, so a raw byte from the stream casts
    /// straight to this enum. A byte that matches no member still casts without error, so callers
    /// need Enum.IsDefined or a default branch.
    /// </summary>
    public enum OPCodesBinaryEnum : byte
    {
        /// <summary>
        /// In ASCII, 0x28 and 0x29 are the parentheses and 0x7B and 0x7D are the braces.
        /// </summary>
        _ExtendedAsciiOpStart = 0x28,
        _ExtendedAsciiOpEnd = 0x29,

        _ExtendedBinaryOpStart = 0x7B,
        _ExtendedBinaryOpEnd = 0x7D,

        SetColor03 = 0x03,
        SetFont = 0x06,
        DrawGouraudPolytriangle07 = 0x07,
        DrawContourSet0B = 0x0B,
        DrawLine0C = 0x0C,
        SetObjectNode0E = 0x0E,
        DrawPolyline10 = 0x10,
        DrawCircle12 = 0x12,
        DrawPolytriangle14 = 0x14,
        SetLineWeight = 0x17,
        DrawText18 = 0x18,

        SetColor43 = 0x43,
        DrawEllipse45 = 0x45,
        SetFillMode46 = 0x46,
        SetMarkerGlyph47 = 0x47,
        DrawLine4C = 0x4c,
        DrawPolymarker4D = 0x4D,
        SetObjectNode4E = 0x4E,
        SetCurrentPoint = 0x4F,
        DrawPolyline50 = 0x50,
        DrawCircle52 = 0x52,
        SetMarkerSize53 = 0x53,
        DrawPolytriangle54 = 0x54,
        SetVisibility56 = 0x56,
        DrawPolyBezier = 0x62,

        SetColor63 = 0x63,
        DrawEllipse65 = 0x65,
        SetFillMode66 = 0x66,
        DrawGouraudPolytriangle67 = 0x67,
        DrawContourSet6B = 0x6B,
        DrawLine6C = 0x6C,
        DrawPolymarker6D = 0x6D,
        SetObjectNode = 0x6E,
        DrawPolyline70 = 0x70,
        DrawCircle72 = 0x72,
        SetMarkerSize73 = 0x73,
        DrawPolytriangle74 = 0x74,
        SetVisibility76 = 0x76,
        DrawTexturedPolytriangle = 0x77,
        DrawText78 = 0x78,
        SetMarkerGlyph87 = 0x87,

        /// <summary>
        /// Members without a numeric suffix still have their own values, e.g. DrawLine is 0x8C,
        /// beside DrawLine0C and DrawLine4C.
        /// </summary>
        DrawLine = 0x8c,
        DrawPolymarker = 0x8D,
        DrawCircle92 = 0x92,
        SetLayer = 0xAC,

    }

    /// <summary>
    /// These are 32-bit codes rather than bytes. The three Group4PNGImage variants differ only by
    /// this code.
    /// </summary>
    public enum OPCodesBinaryExtendedEnum : Int32
    {
        Group4PNGImage_Bitonal = 0x09,
        Group4PNGImage_PNG = 0x0c,
        Group4PNGImage_BitonalTransparent = 0x0D
    }


}
