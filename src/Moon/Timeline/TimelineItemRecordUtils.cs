/*
 * Enums for a record's play progress and for its scheduled start or end.
 */
namespace Moon.Timeline
{
	public class TimelineItemRecordUtils
	{
		public enum EntityPlayState
		{
			NotStarted,
			Playing,
			Paused,
			Finished
		}

		public enum EntityQueue
		{
			StartScheduled,
			EndScheduled,
			Idle
		}
	}
}
