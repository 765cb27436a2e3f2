using JetBrains.Annotations;
using Photon.Deterministic;

namespace Moon.Timeline
{
	public static class TimelineScopeExtensionsRecords
	{
		public static EntityId GetEntityId(this ITimelineScope timeline, ITimelineItem timelineItem)
		{
			return default(EntityId);
		}

		[CanBeNull]
		public static ITimelineItemRecord GetItemRecordFor(this ITimelineScope timeline, EntityId entityId)
		{
			return null;
		}

		[CanBeNull]
		public static ITimelineItemRecord GetItemRecordFor(this ITimelineScope timeline, ITimelineItem timelineItem)
		{
			return null;
		}

		public static ITimelineItemRecord FindRecordForEntityObject(this ITimelineScope timeline, ITimelineItem timelineItem)
		{
			return null;
		}

		public static bool HasRecordFor(this ITimelineScope timeline, EntityId entityId)
		{
			return false;
		}

		public static EntityId GetNextEntityId(this ITimelineScope timeline)
		{
			return default(EntityId);
		}

		public static EntityId GetNextEntityId()
		{
			return default(EntityId);
		}

		public static EntityId GetNextMarkerId(this ITimelineScope timeline)
		{
			return default(EntityId);
		}

		private static RNGSession s_random;
	}
}
