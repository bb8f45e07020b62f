/*
 * Converts between a string's first character and its ASCII code.
 */
using System.Text;

namespace DWFReader.StringExtensions
{
    public static class StringExtensions
    {
        public static int ToAscii(this string str)
        {
            // An empty string yields no bytes, so [0] throws.
            return Encoding.ASCII.GetBytes(str)[0];
        }
        public static char ToChar(this int asc)
        {
            return Encoding.ASCII.GetChars(new byte[] { (byte)asc })[0];
        }
    }
}
