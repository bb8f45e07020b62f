using System;
using System.Collections.Generic;

namespace FileReaderBase.Geometry
{
	/// <summary>
	/// Windows character sets
	/// </summary>
	public enum FontCharset : byte
	{
		Ansi = 0,
		Default = 1,
		Symbol = 2,
		Mac = 77,
		ShiftJIS = 128,
		Hangul = 129,
		Johab = 130,
		GB2312 = 134,
		ChineseBig5 = 136,
		Greek = 161,
		Turkish = 162,
		Vietnamese = 163,
		Hebrew = 177,
		Arabic = 178,
		Baltic = 186,
		Russian = 204,
		Thai = 222,
		EastEurope = 238,
		OEM = 255
	}

	/// <summary>
	/// Windows font families
	/// </summary>
	public enum FontFamily : byte
	{
		DontCare = 0,
		Roman = 0x10,
		Swiss = 0x20,
		Modern = 0x30,
		Script = 0x40,
		Decorative = 0x50
	}

	public static class FontEnumConverter
	{
		private static readonly Dictionary<int, FontCharset> m_CodePages = new()
		{
			{ 874, FontCharset.Thai },
			{ 932, FontCharset.ShiftJIS },
			{ 936, FontCharset.GB2312 },
			{ 949, FontCharset.Hangul },
			{ 950, FontCharset.ChineseBig5 },
			{ 1250, FontCharset.EastEurope },
			{ 1251, FontCharset.Russian },
			{ 1252, FontCharset.Ansi },
			{ 1253, FontCharset.Greek },
			{ 1254, FontCharset.Turkish },
			{ 1255, FontCharset.Hebrew },
			{ 1256, FontCharset.Arabic },
			{ 1257, FontCharset.Baltic },
			{ 1258, FontCharset.Vietnamese },
			{ 1361, FontCharset.Johab }
		};

		/// <summary>
		/// A number or a member's name gives that member, Win-&lt;code page&gt; the character set of that code page, anything else Default
		/// </summary>
		public static FontCharset StringToFontCharset(string value)
		{
			if (Enum.TryParse(value, true, out FontCharset charset) && Enum.IsDefined(charset))
			{
				return charset;
			}

			if (value.StartsWith("Win-", StringComparison.OrdinalIgnoreCase) && int.TryParse(value.Substring(4), out int codePage) && m_CodePages.TryGetValue(codePage, out charset))
			{
				return charset;
			}

			return FontCharset.Default;
		}

		/// <summary>
		/// A number or a member's name gives that member, anything else DontCare
		/// </summary>
		public static FontFamily StringToFontFamily(string value)
		{
			if (Enum.TryParse(value, true, out FontFamily family) && Enum.IsDefined(family))
			{
				return family;
			}

			return FontFamily.DontCare;
		}
	}
}
