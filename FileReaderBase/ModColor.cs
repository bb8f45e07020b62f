/*
 * Builds a colour from alpha, red, green and blue given as ints or strings, each cast to a byte.
 */
namespace FileReaderBase
{
	/// <summary>
	/// An ARGB colour
	/// </summary>
	public readonly record struct ModColor(byte R, byte G, byte B, byte A)
	{
		public static ModColor FromArgb(int a, int r, int g, int b)
		{
			return new((byte)r, (byte)g, (byte)b, (byte)a);
		}

		public static ModColor FromArgb(string a, string r, string g, string b)
		{
			// int.Parse throws on text that is not a whole number.
			return FromArgb(int.Parse(a), int.Parse(r), int.Parse(g), int.Parse(b));
		}
	}
}
