/*
 * Defines recording contexts that carry either a branch number or a normalized animation time,
 * each with a read-only record flag set at construction. It also holds a static hook:
 * NotifyTimelineEvent forwards the timeline, context and action to the delegate in
 * OnTimelineEventFired.
 */
using System;
using Moon;
using Moon.Timeline;

namespace Moon.Timeline {
	public struct BranchingContext : IRecordingContext {
		public int Branch;

		public readonly bool ShouldRecord { get; }
		
		public BranchingContext(int branch, bool shouldRecord) {
			Branch = branch;
			ShouldRecord = shouldRecord;
		}
	}

	public struct AnimationContext : IRecordingContext {
		public float NormalizedTime;

		public readonly bool ShouldRecord { get; }

		public AnimationContext(float normalizedTime, bool shouldRecord) {
			NormalizedTime = normalizedTime;
			ShouldRecord = shouldRecord;
		}
	}

	public class MoonTimelineNotifier {
		public enum Action {
			Start,
			Stop,
			Branching,
			AnimationNormalizedTime,
		}

		/// <summary>
		/// Defaults to an empty lambda, so NotifyTimelineEvent can invoke it without a null check.
		/// </summary>
		public static Action<ITimelineItem, ContextNode, Action> OnTimelineEventFired = (timeline, context, action) => { };

		public static void NotifyTimelineEvent(ITimelineItem timeline, ContextNode context, Action action) {
			OnTimelineEventFired(timeline, context, action);
		}

		public static void NotifyScalableAnimationTime(ScalableAnimationPlayer animationPlayer, float normalizedTime) {
		}
	}
}
