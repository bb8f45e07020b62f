/*
 * Holds byte values of single ASCII characters used as W2D command delimiters, the string quote,
 * space and carriage return, each computed once when the class is first initialized.
 */
using System.Text;

namespace DWFReader
{
    public static class Definitions
    {
        private static byte StringToAscii(string str)
        {
            ASCIIEncoding ascii = new ASCIIEncoding();

            byte[] asciiBytes = ascii.GetBytes(str.ToCharArray());

            // Keeps only the first byte, so "(" gives 40.
            return asciiBytes[0];
        }

        public static readonly int W2D_CmdOpen = StringToAscii("(");
        public static readonly int W2D_CmdClose = StringToAscii(")");

        public static readonly int W2D_String = StringToAscii("'");

        public static readonly int SPACE = StringToAscii(" ");
        public static readonly string SPACE2 = "  ";

        public static readonly int NEWLINE = StringToAscii("\r");
    }
}
