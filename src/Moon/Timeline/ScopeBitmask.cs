/*
 * ScopeBitmask is a 128-bit set of scopes, with D1 holding bits 0 to 63 and D2 holding bits 64 to
 * 127. Add is a union, Remove clears the other mask's bits, and OverlapsWith is true when any bit
 * is shared. Equality compares both words. ScopeBitmaskTracker wraps a current mask, and LockNext
 * hands out that mask with one extra D2 bit set.
 */
using System.Runtime.CompilerServices;

namespace Moon.Timeline
{

    public readonly struct ScopeBitmask(ulong d1, ulong d2) : System.IEquatable<ScopeBitmask>
    {
        public readonly ulong D1 = d1;
        public readonly ulong D2 = d2;

        public static ScopeBitmask Empty => new(0ul, 0ul);
        public static ScopeBitmask Root => new(1ul, 0UL);
        public static ScopeBitmask Everything => new(ulong.MaxValue, ulong.MaxValue);
        public bool IsEmpty => (D1 | D2) == 0;

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public ScopeBitmask Add(ScopeBitmask other)
        {
            return new(D1 | other.D1, D2 | other.D2);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public ScopeBitmask Remove(ScopeBitmask other)
        {
            // For example, D1 = 0b1011 with 0b0010 removed leaves 0b1001; bits absent from this
            // mask stay clear.
            return new(D1 & ~other.D1, D2 & ~other.D2);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public bool OverlapsWith(ScopeBitmask other)
        {
            return (D1 & other.D1) != 0ul || (D2 & other.D2) != 0ul;
        }

        public override string ToString()
        {
            // D2 is printed first, so the 32 hex digits read as one number from high bits to low;
            // Root prints 31 zeros followed by 1.
            return $"{D2:X16}{D1:X16}";
        }

        public bool Equals(ScopeBitmask other)
        {
            return D1 == other.D1 && D2 == other.D2;
        }

        public override bool Equals(object? obj)
        {
            return obj is ScopeBitmask other && Equals(other);
        }

        public override int GetHashCode()
        {
            return System.HashCode.Combine(D1, D2);
        }

        public static bool operator ==(ScopeBitmask lhs, ScopeBitmask rhs) => lhs.Equals(rhs);
        public static bool operator !=(ScopeBitmask lhs, ScopeBitmask rhs) => !lhs.Equals(rhs);

        /// <summary>The low 64 scopes from an int mask (<c>0</c> is no scope).</summary>
        public static implicit operator ScopeBitmask(int mask) => new((ulong)(uint)mask, 0ul);
    }

    public readonly struct ScopeBitmaskTracker(ScopeBitmask initial)
    {
        private readonly ScopeBitmask current = initial;
        public ScopeBitmask Current { get => current; init => current = value; }

        public ScopeBitmaskTracker LockNext(out ScopeBitmask scope)
        {
            // Sets bit 7 of D2, which is scope 135 overall. Because OR is idempotent, calling
            // again on the returned tracker yields the same mask.
            scope = new(Current.D1, Current.D2 | 128UL);
            return new(scope);
        }
    }
}
