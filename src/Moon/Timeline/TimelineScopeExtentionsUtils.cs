using JetBrains.Annotations;
using Moon.Timeline.Constraints;
using Photon.Deterministic;

namespace Moon.Timeline
{
	public static class TimelineScopeExtentionsUtils
	{
		/// <summary>The event id the entity's constraint follows; -1 without that constraint.</summary>
		public static int GetEventId(this ITimelineScope timeline, EntityId entityId, Constraint constraint)
		{
			// The result is also -1 when the scope has no record for the entity.
			return timeline.GetConstraintForEntity(entityId, constraint)?.EventId ?? -1;
		}

		/// <summary>The timeline's duration: when its content ends (see <see cref="TimelineItemRecord.GetEventIdTime"/>).</summary>
		public static float CalculateTimelineDurationSlow(this MoonTimeline timeline)
		{
			return TimelineItemRecord.ContentEnd(timeline);
		}

		public static float CalculateClipDurationSlow(this MoonTimeline timeline, ITimelineItem clip)
		{
			return ClipDuration(timeline, clip);
		}

		/// <summary>The clip's duration in a solution: the solved one when finite, else from the records of the solved timeline.</summary>
		public static float ApproximateClipDurationSlow(this SolvedTimeline solution, ITimelineItem clip)
		{
			if (solution != null)
				foreach (var clipData in solution.Clips)
					if (clipData != null && ReferenceEquals(clipData.ItemRef?.Value, clip) && double.IsFinite(clipData.Duration))
						return (float)clipData.Duration;
			return ClipDuration(solution?.Timeline as ITimelineScope, clip);
		}

		private static float ClipDuration(ITimelineScope timeline, ITimelineItem clip)
		{
			if (timeline?.FindRecordForEntityObject(clip) is not TimelineItemRecord record)
				return NotFound(timeline, clip);
			// Both times are in the record's own scope, so the difference does not depend on where
			// that scope starts.
			return record.GetEventIdTime(EventId.EntityStop) - record.GetEventIdTime(EventId.EntityStart);
		}

		private static float NotFound(ITimelineScope timeline, ITimelineItem item)
		{
			UnityEngine.Debug.LogError($"Couldn't find timeline item {item?.Name} in {timeline?.Name}");
			// The error is logged and NaN is returned, so callers must test with float.IsNaN,
			// since NaN spreads through any sum.
			return float.NaN;
		}

		/// <summary>When the item starts, in the timeline's time.</summary>
		public static float GetTimelineItemStartTime(this ITimelineScope timeline, ITimelineItem entity)
		{
			return timeline.GetItemRecordFor(entity) is TimelineItemRecord record ? record.GetEventIdTime(EventId.EntityStart) : NotFound(timeline, entity);
		}

		/// <summary>The outermost timeline that holds this one (through the timelines that have it as a child).</summary>
		public static MoonTimeline GetRootTimeline(this MoonTimeline timeline)
		{
			var root = timeline;
			// The walk stops after 64 steps or on coming back to the starting timeline, so a
			// parent cycle cannot loop forever.
			for (var depth = 0; depth < 64 && ParentTimelineOf(root) is { } parent && parent != timeline; depth++)
				root = parent;
			return root;
		}

		private static MoonTimeline ParentTimelineOf(MoonTimeline timeline)
		{
			// An explicit parent entity wins. Otherwise the nearest transform ancestor with a
			// MoonTimeline that holds a record for this one is used.
			if (timeline.ITimelineEntityParent is MoonTimeline parent)
				return parent;
			for (var ancestor = timeline.transform.parent; ancestor != null; ancestor = ancestor.parent)
				if (ancestor.GetComponent<MoonTimeline>() is { } candidate && candidate.GetItemRecordFor(timeline) != null)
					return candidate;
			return null;
		}

		public static float GetRootStartTimeOfTimelineEntity(this MoonTimeline root, TimelineEntity entity)
		{
			var time = TimeInScope(root, entity, EventId.EntityStart, 0);
			return float.IsNaN(time) ? NotFound(root, entity) : time;
		}

		public static float GetRootEndTimeOfTimelineEntity(this MoonTimeline root, TimelineEntity entity)
		{
			var time = TimeInScope(root, entity, EventId.EntityStop, 0);
			return float.IsNaN(time) ? NotFound(root, entity) : time;
		}

		/// <summary>Time of an event of <paramref name="item"/> in <paramref name="scope"/>'s time, the item being held by it or by a scope nested in it.</summary>
		private static float TimeInScope(ITimelineScope scope, ITimelineItem item, int eventId, int depth)
		{
			if (scope.GetItemRecordFor(item) is TimelineItemRecord record)
				return record.GetEventIdTime(eventId);
			// Beyond 64 levels the search gives up and returns NaN.
			for (int i = 0; depth < 64 && i < scope.Count; i++)
			{
				if (scope[i] is TimelineItemRecord nested && nested.TimelineItem is ITimelineScope inner && !ReferenceEquals(inner, scope))
				{
					var time = TimeInScope(inner, item, eventId, depth + 1);
					if (!float.IsNaN(time))
						return nested.GetEventIdTime(EventId.EntityStart) + time;
				}
			}
			return float.NaN;
		}

		/// <summary>When the item stops, in the timeline's time.</summary>
		public static float GetTimelineItemEndTime(this ITimelineScope timeline, ITimelineItem entity)
		{
			return timeline.GetItemRecordFor(entity) is TimelineItemRecord record ? record.GetEventIdTime(EventId.EntityStop) : NotFound(timeline, entity);
		}
	}
}
