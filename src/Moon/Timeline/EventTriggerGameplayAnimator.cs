/*
 * Event trigger tagged with a gameplay type; a static lookup gathers the animators of one type
 * from a timeline's animation pad, matching by exact type value.
 */
using System;
using Moon;
using System.Collections.Generic;


namespace Moon.Timeline
{
	/// <summary>
	/// Event triggerable animators for game play actions.
	/// </summary>
	public class EventTriggerGameplayAnimator : EventTriggerAnimator
	{
		public enum Type
		{
			/// <summary>
			/// With None at -1, the other types number up from 0, so HitAccumulation is 0 and
			/// LookRight is 2.
			/// </summary>
			None = -1,
			HitAccumulation,
			HitReactionAllowed,
			LookRight,
			LookLeft,
			Cancellable,
			SkipCutsceneAllowed,
		}

		public Type EventType;

		/// <summary>
		/// Finds EventTriggerGameplayAnimator in a timeline.
		/// </summary>
		public static List<EventTriggerGameplayAnimator> FindInTimeline(MoonTimeline timeline, Type type)
		{
			List<EventTriggerGameplayAnimator> animators = new List<EventTriggerGameplayAnimator>();
			AnimationPad pad = timeline.GetEntityPad<AnimationPad>();
			// Without an AnimationPad the result is an empty list, never null.
			if (pad != null)
			{
				List<EventTriggerGameplayAnimator> animatorEntities =
					pad.FindEntities<EventTriggerGameplayAnimator>((animator) => animator.EventType == type);
				animatorEntities.ForEach(animators.Add);
				return animators;
			}
			return animators;
		}
	}
}
