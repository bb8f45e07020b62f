namespace DWFReader
{
    public class Constants
    {
        public static readonly char vbCr = "\r".ToCharArray()[0];
        public static readonly char vbLf = "\x000A".ToCharArray()[0];
        public static readonly char vbTab = "\t".ToCharArray()[0];
    }
}
