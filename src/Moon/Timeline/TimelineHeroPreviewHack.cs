/*
 * An abstract component deriving a context node from another, given the timeline's Transform.
 */
using UnityEngine;

namespace Moon.Timeline
{
	public abstract class TimelineHeroPreviewHack : MonoBehaviour
	{
		public abstract ContextNode ApplyAsContext(ContextNode original, Transform timelineTransform);
	}
}
