// Stand-in for jp.takel.PseudoRandom.MersenneTwister: MT19937 (Matsumoto & Nishimura) with the members the game uses.
using System;

namespace jp.takel.PseudoRandom
{
    public class MersenneTwister
    {
        private const int N = 624;
        private const int M = 397;
        private readonly uint[] mt = new uint[N];
        private int mti;

        /// <summary>
        /// Seeds the state as init_genrand does.
        /// </summary>
        public MersenneTwister(uint seed)
        {
            mt[0] = seed;
            for (mti = 1; mti < N; mti++)
                mt[mti] = 1812433253u * (mt[mti - 1] ^ (mt[mti - 1] >> 30)) + (uint)mti;
        }

        /// <summary>
        /// genrand_int32: the next tempered 32-bit output.
        /// </summary>
        private uint NextUInt()
        {
            if (mti >= N)
            {
                for (int k = 0; k < N; k++)
                {
                    uint y = (mt[k] & 0x80000000u) | (mt[(k + 1) % N] & 0x7fffffffu);
                    mt[k] = mt[(k + M) % N] ^ (y >> 1) ^ ((y & 1u) != 0 ? 0x9908b0dfu : 0u);
                }
                mti = 0;
            }
            uint x = mt[mti++];
            x ^= x >> 11;
            x ^= (x << 7) & 0x9d2c5680u;
            x ^= (x << 15) & 0xefc60000u;
            return x ^ (x >> 18);
        }

        /// <summary>
        /// A double in [0, 1) with 53-bit resolution.
        /// </summary>
        public double NextDouble()
        {
            uint a = NextUInt() >> 5, b = NextUInt() >> 6;
            return (a * 67108864.0 + b) * (1.0 / 9007199254740992.0);
        }

        /// <summary>
        /// An int in [min, max), like System.Random.Next; min when max equals min.
        /// </summary>
        public int Next(int min, int max)
        {
            if (min > max) throw new ArgumentOutOfRangeException("min");
            return (int)(min + (long)(NextDouble() * ((long)max - min)));
        }

        /// <summary>
        /// A float in [min, max), up to float rounding at the top end.
        /// </summary>
        public float NextFloat(float min, float max)
        {
            return min + (max - min) * (float)NextDouble();
        }
    }
}
