/*
 * Holds character constants for carriage return, line feed and tab.
 */
namespace DWFReader
{
    public class Constants
    {
        public static readonly char vbCr = '\r';
        public static readonly char vbLf = '\n';
        public static readonly char vbTab = '\t';
    }
}
