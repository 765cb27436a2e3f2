using JetBrains.Annotations;
using Photon.Deterministic;

namespace Moon.Timeline
{
	public static class TimelineScopeExtensionsRecords
	{
		public static EntityId GetEntityId(this ITimelineScope timeline, ITimelineItem timelineItem)
		{
			return timeline.GetItemRecordFor(timelineItem)?.ItemId ?? EntityId.Nothing;
		}

		[CanBeNull]
		public static ITimelineItemRecord GetItemRecordFor(this ITimelineScope timeline, EntityId entityId)
		{
			// The first record with the id wins. A null scope gives null.
			for (int i = 0, count = timeline?.Count ?? 0; i < count; i++)
				if (timeline[i] is { } record && record.ItemId == entityId)
					return record;
			return null;
		}

		[CanBeNull]
		public static ITimelineItemRecord GetItemRecordFor(this ITimelineScope timeline, ITimelineItem timelineItem)
		{
			for (int i = 0, count = timeline?.Count ?? 0; i < count; i++)
				if (timeline[i] is { } record && timelineItem != null && ReferenceEquals(record.TimelineItem, timelineItem))
					return record;
			return null;
		}

		/// <summary>The record of <paramref name="timelineItem"/> in this scope or, failing that, in the scopes nested in it.</summary>
		public static ITimelineItemRecord FindRecordForEntityObject(this ITimelineScope timeline, ITimelineItem timelineItem)
		{
			var record = timeline.GetItemRecordFor(timelineItem);
			// Nested scopes are searched in order and the first hit stops the loop. A scope
			// listing itself is skipped.
			for (int i = 0, count = timeline?.Count ?? 0; record == null && i < count; i++)
				if (timeline[i]?.TimelineItem is ITimelineScope nested && !ReferenceEquals(nested, timeline))
					record = nested.FindRecordForEntityObject(timelineItem);
			return record;
		}

		public static bool HasRecordFor(this ITimelineScope timeline, EntityId entityId)
		{
			return timeline.GetItemRecordFor(entityId) != null;
		}

		/// <summary>An id no item of this scope uses: one past the highest (ids start at 1; markers have their own range).</summary>
		public static EntityId GetNextEntityId(this ITimelineScope timeline)
		{
			var highest = 0;
			for (int i = 0, count = timeline?.Count ?? 0; i < count; i++)
				if (timeline[i] is { RecordType: RecordType.TimelineItem } record && record.ItemId.Id > highest)
					highest = record.ItemId.Id;
			return new EntityId(highest + 1);
		}

		/// <summary>A fresh random id, for an item not yet in a scope.</summary>
		public static EntityId GetNextEntityId()
		{
			// The value is in [1, int.MaxValue) and is not checked against any scope.
			return new EntityId(s_random.Next(1, int.MaxValue));
		}

		/// <summary>An id for a new marker: markers are custom events, so their ids start at <see cref="EventId.FirstAvailableEventId"/>.</summary>
		public static EntityId GetNextMarkerId(this ITimelineScope timeline)
		{
			var next = EventId.FirstAvailableEventId;
			for (int i = 0, count = timeline?.Count ?? 0; i < count; i++)
				if (timeline[i] is { RecordType: RecordType.Marker } record && record.ItemId.Id >= next)
					next = record.ItemId.Id + 1;
			return new EntityId(next);
		}

		/// <summary>
		/// The seed comes from a new GUID's hash, so the sequence differs on each run.
		/// </summary>
		private static RNGSession s_random = new RNGSession(System.Guid.NewGuid().GetHashCode());
	}
}
