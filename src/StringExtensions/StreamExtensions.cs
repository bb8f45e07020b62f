/*
 * Extension methods that read fixed-size integers from a stream, each filling a new buffer with
 * ReadExactly and converting it with BitConverter.
 */
using System;
using System.IO;

namespace DWFReader.StringExtensions
{
    public static class StreamExtensions
    {
        public static uint ReadUInt32(this Stream stream)
        {
            byte[] ba = new byte[4];
            // This throws EndOfStreamException if fewer bytes remain. BitConverter uses the host's
            // byte order, so on little-endian machines bytes 01 00 00 00 give 1.
            stream.ReadExactly(ba, 0, ba.Length);
            return BitConverter.ToUInt32(ba, 0);
        }
        public static UInt16 ReadUInt16(this Stream stream)
        {
            byte[] ba = new byte[2];
            stream.ReadExactly(ba, 0, ba.Length);
            return BitConverter.ToUInt16(ba, 0);
        }
        public static Int32 ReadInt32(this Stream stream)
        {
            byte[] ba = new byte[4];
            stream.ReadExactly(ba, 0, ba.Length);
            return BitConverter.ToInt32(ba, 0);
        }
        public static Int16 ReadInt16(this Stream stream)
        {
            byte[] ba = new byte[2];
            stream.ReadExactly(ba, 0, ba.Length);
            return BitConverter.ToInt16(ba, 0);
        }
    }
}
