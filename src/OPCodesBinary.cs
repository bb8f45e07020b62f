/*
 * A static class with only an empty static constructor.
 */
namespace DWFReader
{
    public static class OPCodesBinary
    {
        static OPCodesBinary()
        {
        }
    }
}
