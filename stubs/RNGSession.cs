// Stand-in for Photon.Deterministic (Photon Quantum): RNGSession, a small seeded generator (xorshift32).
namespace Photon.Deterministic
{
    public struct RNGSession
    {
        private uint m_state;

        public RNGSession(int seed) { m_state = (uint)seed; }

        /// <summary>The next value, in [0, int.MaxValue]; the same seed gives the same sequence.</summary>
        public int Next()
        {
            var s = m_state == 0 ? 0x9E3779B9u : m_state;
            s ^= s << 13;
            s ^= s >> 17;
            s ^= s << 5;
            m_state = s;
            return (int)(s >> 1);
        }

        /// <summary>A value in [min, max).</summary>
        public int Next(int min, int max) => max <= min ? min : min + (int)((uint)Next() % (uint)(max - min));
    }
}
