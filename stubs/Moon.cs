// Plain stand-ins for Moon subsystems outside the timeline (animation system, trails, transform follow): they keep the state their callers set and read.
using UnityEngine;

namespace Moon
{
    /// <summary>
    /// Stand-in for the Moon animation system's animator component: it keeps the animations played on it (each frame a
    /// playing one advances by its speed and stops at its end) and float parameters by name.
    /// </summary>
    public class MoonAnimator : MonoBehaviour
    {
        private readonly System.Collections.Generic.Dictionary<string, float> m_floats = new();

        /// <summary>Every animation played on the animator, in play order.</summary>
        public readonly System.Collections.Generic.List<IActiveAnimation> Animations = new();

        /// <summary>Raised when the animator gets enabled.</summary>
        public event System.Action Enabled;

        public IActiveAnimation Play(MoonAnimation animation, int priority, float speed, float additiveWeight)
        {
            var active = new ActiveAnimation { Animation = animation, Priority = priority, Speed = speed, AdditiveWeight = additiveWeight };
            Animations.Add(active);
            return active;
        }

        public float GetFloat(string name) => m_floats.TryGetValue(name, out float value) ? value : 0f;

        public void SetFloat(string name, float value, bool bypassBlending = false) => m_floats[name] = value;

        private void OnEnable() => Enabled?.Invoke();

        private void Update()
        {
            foreach (IActiveAnimation active in Animations.ToArray())
                if (active.IsPlaying && active.Animation.Length > 0f && (active.NormalizedTime += Time.deltaTime * active.Speed / active.Animation.Length) >= 1f)
                {
                    active.NormalizedTime = 1f;
                    active.Stop();
                }
        }

        private sealed class ActiveAnimation : IActiveAnimation
        {
            public MoonAnimation Animation { get; init; }
            public int Priority { get; init; }
            public float AdditiveWeight { get; init; }
            public float Speed { get; set; }
            public float NormalizedTime { get; set; }
            public bool IsPlaying { get; private set; } = true;
            public event System.Action Stopped;

            public void Stop()
            {
                if (!IsPlaying) return;
                IsPlaying = false;
                Stopped?.Invoke();
            }
        }
    }

    /// <summary>Stand-in for an animation asset of the Moon animation system.</summary>
    public class MoonAnimation
    {
        /// <summary>Length of the animation in seconds.</summary>
        public float Length;
    }

    /// <summary>Stand-in for an animation being played by a MoonAnimator.</summary>
    public interface IActiveAnimation
    {
        MoonAnimation Animation { get; }
        int Priority { get; }
        float AdditiveWeight { get; }
        float Speed { get; set; }
        /// <summary>Part of the animation played, from 0 to 1.</summary>
        float NormalizedTime { get; set; }
        bool IsPlaying { get; }
        /// <summary>Raised once, when the animation stops (at its end or by <see cref="Stop"/>).</summary>
        event System.Action Stopped;
        void Stop();
    }

    /// <summary>Stand-in for the Moon trail renderer component.</summary>
    public class MoonTrail : MonoBehaviour { }

    /// <summary>Stand-in for the Moon transform-follow component: the transform it follows.</summary>
    public class UberTransformFollow : MonoBehaviour
    {
        public Transform Target;
    }
}
