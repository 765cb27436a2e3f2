using System;
using System.Diagnostics.CodeAnalysis;
using JetBrains.Annotations;
using Moon;
using UnityEngine;

namespace Moon.Timeline
{
	[Serializable]
	/// <summary>
	/// A marker in a scope: the event <see cref="EventId"/> (its id) fired <see cref="StaticTime"/> (its preview time) seconds
	/// after event <see cref="ConstrainedToEventId"/> of entity <see cref="ConstrainedTo"/>.
	/// </summary>
	public class TimelineMarkerRecord : ITimelineItemRecord, IIndeterminateLengthTimelineEntity, IEventDescriptor
	{
		public TimelineMarkerRecord()
		{
		}

		public TimelineMarkerRecord(EntityId id, EntityId constrainedTo, int constrainedToEventId, float previewTime)
		{
			m_id = id;
			m_constrainedToEntityId = constrainedTo;
			// The event id stored here is the event the marker follows, not the marker's own
			// event, which is m_id.
			m_eventId = constrainedToEventId;
			m_previewTime = previewTime;
		}

		public EntityId ItemId
		{
			get
			{
				return m_id;
			}
		}

		/// <summary>
		/// The marker's own id doubles as its event id.
		/// </summary>
		public int EventId
		{
			get
			{
				return m_id.Id;
			}
		}

		/// <summary>A marker follows what it is constrained to: its time is never fixed on its own.</summary>
		public bool IsStatic
		{
			get
			{
				return false;
			}
		}

		public float StaticTime
		{
			get
			{
				return m_previewTime;
			}
		}

		public string Name
		{
			get
			{
				return Moon.Timeline.EventId.GetName(EventId);
			}
		}

		public bool IsConstrainable
		{
			get
			{
				return true;
			}
		}

		public bool IsDeletable
		{
			get
			{
				return true;
			}
		}

		public TimelineItemConstraint? InternalConstraint
		{
			get
			{
				// A new constraint is built on every read and is never null. Its offset is the
				// preview time and it carries no flags.
				return new TimelineItemConstraint(m_constrainedToEntityId, new EntityEvent(m_eventId), m_previewTime, ConstraintFlag.None);
			}
		}

		public EntityId ConstrainedTo
		{
			get
			{
				return m_constrainedToEntityId;
			}
			set
			{
				m_constrainedToEntityId = value;
			}
		}

		public int ConstrainedToEventId
		{
			get
			{
				return m_eventId;
			}
			set
			{
				m_eventId = value;
			}
		}

		/// <summary>A marker holds no item.</summary>
		public ITimelineItem TimelineItem
		{
			get
			{
				return null;
			}
		}

		/// <summary>
		/// TimelineItem is always null here, so this is always false.
		/// </summary>
		public bool IndeterminedLength => TimelineItem is IIndeterminateLengthTimelineEntity;

		public RecordType RecordType
		{
			get
			{
				return RecordType.Marker;
			}
		}

		/// <summary>A marker is one instant: its event (and its start/stop) is at its preview time after what it is constrained to.</summary>
		public bool GetEvent(int eventId, out float time)
		{
			// For the marker's own event, start or stop, the result is true at the preview time.
			// For any other id it is false with a time of 0.
			var isMarkerEvent = eventId == EventId || eventId == Moon.Timeline.EventId.EntityStart || eventId == Moon.Timeline.EventId.EntityStop;
			time = isMarkerEvent ? m_previewTime : 0f;
			return isMarkerEvent;
		}

		[SerializeField]
		private EntityId m_id;

		[SerializeField]
		private EntityId m_constrainedToEntityId;

		[SerializeField]
		private int m_eventId;

		[SerializeField]
		private float m_previewTime;
	}
}
