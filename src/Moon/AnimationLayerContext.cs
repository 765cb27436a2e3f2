/*
 * Carries the animator layer name to act on, starting as MoonAnimatorLayerName.Undefined.
 */
using UnityEngine;

namespace Moon
{
    public class AnimationLayerContext
    {
        public MoonAnimatorLayerName LayerName = MoonAnimatorLayerName.Undefined;
    }
}
