// Stand-in for the outside random-number base class that Quick derives from; no registry serves
// it. Written from its one caller: a System.Random with a seed, the base generator's next value,
// and a non-negative int taken from a 64-bit state.
using System;

namespace X3
{
    public abstract class RandomBase : Random
    {
        protected RandomBase(int seed)
            : base(seed)
        {
        }

        protected int GetBaseNextInt32()
        {
            return base.Next();
        }

        /// <summary>
        /// The high 31 bits of the state, which a multiplicative generator mixes best.
        /// </summary>
        protected int ConvertToInt32(ulong value)
        {
            return (int)(value >> 33);
        }
    }
}
