using Animation;
using Moon.Assets;
using Moon.Events;
using UnityEngine;

namespace Moon
{
    public class AnimationLayerContext
    {
        public MoonAnimatorLayerName LayerName = MoonAnimatorLayerName.Undefined;
    }
}
