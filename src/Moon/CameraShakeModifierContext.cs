/*
 * Holds camera shake strength and speed multipliers; both default to 1.
 */
using UnityEngine;

namespace Moon
{
    public class CameraShakeModifierContext
    {
        public float StrengthMultiplier = 1;
        public float SpeedMultiplier = 1;
    }
}
