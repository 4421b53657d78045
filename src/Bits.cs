/*
 * Static helpers for 64-bit masks: GetBit is true only when every bit of the mask is set, and
 * SetBit and RemoveBit change data in place.
 */
using System;

namespace X3
{
    class Bits
    {
        public static bool GetBit(Int64 data, Int64 square)
        {
            return (data & square) == square;
        }

        public static void SetBit(ref Int64 data, Int64 square)
        {
            data = (data | square);
        }

        public static void RemoveBit(ref Int64 data, Int64 square)
        {
            data = (data & ~square);
        }
    }
}
