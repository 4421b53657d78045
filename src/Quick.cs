/*
 * Generates random numbers by seeding state from the base generator and multiplying it by a fixed
 * constant on each Next call, letting the 64-bit product wrap.
 */
using System;
namespace X3
{
    public class Quick : RandomBase
    {
        static readonly uint multiplier = 1099087573;

        ulong state;

        public Quick()
            : this(Convert.ToInt32(DateTime.Now.Ticks & int.MaxValue))
        {
        }

        public Quick(int seed)
            : base(seed)
        {
            state = Convert.ToUInt64(GetBaseNextInt32());
        }

        public override int Next()
        {
            state = multiplier * state;
            return ConvertToInt32(state);
        }
    }
}
