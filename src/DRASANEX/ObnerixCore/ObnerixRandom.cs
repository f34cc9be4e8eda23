/// <summary>
/// Random number generator doing uint 32bits pushed to the unsigned maxValue.
/// </summary>
using System;
namespace DRASANEX.ObnerixCore
{
    /// <summary>
    /// Linear congruential generator; the same seed always gives the same sequence.
    /// </summary>
    public class ObnerixRandom
    {
        private uint mSeed;
        private uint mInitialSeed;

        public ObnerixRandom() { Seed(); }

        public void Seed()
        {
            // The modulo keeps the 64-bit sum within uint before the cast.
            mSeed = (uint)(( Environment.TickCount + DateTime.Now.Ticks ) % uint.MaxValue);
            mInitialSeed = mSeed;
        }

        public void Seed( uint seed ) {
            mSeed = seed;
            mInitialSeed = mSeed;
        }

        public uint Rand()
        {
            ulong result;
            result       = ((ulong)mSeed * 214013UL) + 2531011UL;
            mSeed    = (uint)result;
            // Returns bits 32 to 62 of the product, so the result is at most int.MaxValue.
            return (uint)((result >> 32) & (ulong)int.MaxValue);
        }

        /// <summary>
        /// Returns the random number [a, b]
        /// </summary>
        public uint Rand(uint a, uint b)
        {
            if (b == a) { return a; };
            return (a + ( (uint)(Rand() % ( ( b - a ) + 1 )) ));
        }

        public uint GetInitialSeed() { return mInitialSeed; }
    }
}
