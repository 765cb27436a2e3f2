using JetBrains.Annotations;
using Moon.Timeline.Constraints;
using Photon.Deterministic;
using UnityEngine.Playables;
using UnityEngine.Profiling;

namespace Moon.Timeline
{
	public static class TimelineScopeExtentionsUtils
	{
		public static int GetEventId(this ITimelineScope timeline, EntityId entityId, Constraint constraint)
		{
			return 0;
		}

		public static float CalculateTimelineDurationSlow(this MoonTimeline timeline)
		{
			return 0f;
		}

		public static float CalculateClipDurationSlow(this MoonTimeline timeline, ITimelineItem clip)
		{
			return 0f;
		}

		public static float ApproximateClipDurationSlow(this SolvedTimeline solution, ITimelineItem clip)
		{
			return 0f;
		}

		public static float GetTimelineItemStartTime(this ITimelineScope timeline, ITimelineItem entity)
		{
			return 0f;
		}

		public static MoonTimeline GetRootTimeline(this MoonTimeline timeline)
		{
			return null;
		}

		public static float GetRootStartTimeOfTimelineEntity(this MoonTimeline root, TimelineEntity entity)
		{
			return 0f;
		}

		public static float GetRootEndTimeOfTimelineEntity(this MoonTimeline root, TimelineEntity entity)
		{
			return 0f;
		}

		public static float GetTimelineItemEndTime(this ITimelineScope timeline, ITimelineItem entity)
		{
			return 0f;
		}
	}
}
