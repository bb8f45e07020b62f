/*
 * An immutable record pairing an opcode's ASCII character with its binary enum value, plus a fixed
 * flag and a data length, all set once by the constructor.
 */
using System;

namespace DWFReader
{
    public class OPCodeDefinition
    {
        public char OpASCII { get; }
        public OPCodesBinaryEnum OpBinary { get; }

        public bool IsFixed { get; }
        public Int32 DataLength { get; }

        public OPCodeDefinition(Char opASCII, OPCodesBinaryEnum opBinary, bool isFixed, Int32 dataLength)
        {
            OpASCII = opASCII;
            OpBinary = opBinary;
            IsFixed = isFixed;
            DataLength = dataLength;
        }
    }
}
