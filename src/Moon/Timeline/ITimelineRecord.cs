/*
 * What a timeline keeps for each item or marker: the item, its id, whether its length is
 * indeterminate, and event times looked up by event id. Other interfaces read and write
 * constraints by kind, and play, pause, resume, reset or stop a record with a play state.
 */
using UnityEngine;

namespace Moon.Timeline
{
	public interface ITimelineItemRecord : IIndeterminateLengthTimelineEntity
	{
		EntityId ItemId { get; }
		RecordType RecordType { get; }
		ITimelineItem TimelineItem { get; }
		bool IndeterminedLength { get; }
		bool GetEvent(int eventId, out float time);
	}

	public interface ITimelineItemConstrainableRecord
	{
		TimelineConstraint GetConstraint(Constraint constraintType);
		void SetConstraint(Constraint constraintType, TimelineConstraint constraint);
	}

	public interface ITimelinePlayableRecord
	{
		TimelineItemRecordUtils.EntityPlayState PlayState { get; }

		void Play(ContextNode context, bool loopContext);
		void Pause();
		void Reset();
		void Resume();
		void Stop();
	}

	public enum RecordType
	{
		TimelineItem,
		Marker
	}
}
