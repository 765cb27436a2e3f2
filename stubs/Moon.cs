// Plain stand-ins for Moon subsystems outside the timeline (animation system, trails, transform follow): types only, no behaviour.
using UnityEngine;

namespace Moon
{
    /// <summary>Stand-in for the Moon animation system's animator component.</summary>
    public class MoonAnimator : MonoBehaviour { }

    /// <summary>Stand-in for an animation asset of the Moon animation system.</summary>
    public class MoonAnimation
    {
        /// <summary>Length of the animation in seconds.</summary>
        public float Length;
    }

    /// <summary>Stand-in for an animation being played by a MoonAnimator.</summary>
    public interface IActiveAnimation { }

    /// <summary>Stand-in for the Moon trail renderer component.</summary>
    public class MoonTrail : MonoBehaviour { }

    /// <summary>Stand-in for the Moon transform-follow component.</summary>
    public class UberTransformFollow : MonoBehaviour { }
}
