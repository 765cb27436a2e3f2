/*
 * An abstract component whose subclasses turn a context node into another for a scope, with
 * sequenceScope defaulting to -1.
 */
using UnityEngine;

namespace Moon.Timeline
{
    public abstract class CinematicCastHack : MonoBehaviour
    {
        public abstract ContextNode ApplyAsContext(ContextNode original, int scope, int sequenceScope = -1);
    }
}
