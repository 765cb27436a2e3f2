/*
 * Holds one intensity multiplier, which starts at 1.
 */
using UnityEngine;

namespace Moon
{
    public class IntensityMultiplierContext
    {
        public float Multiplier = 1;
    }
}
