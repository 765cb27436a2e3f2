using System;
using System.Diagnostics.CodeAnalysis;
using __Project__.Code.Objects;
using JetBrains.Annotations;
using Moon;
using UnityEngine;

namespace Moon.Timeline
{
	[Serializable]
	public class TimelineMarkerRecord : ITimelineItemRecord, IIndeterminateLengthTimelineEntity, IEventDescriptor
	{
		public EntityId ItemId
		{
			get
			{
				return default(EntityId);
			}
		}

		public int EventId
		{
			get
			{
				return 0;
			}
		}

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
				return 0f;
			}
		}

		public string Name
		{
			get
			{
				return null;
			}
		}

		public bool IsConstrainable
		{
			get
			{
				return false;
			}
		}

		public bool IsDeletable
		{
			get
			{
				return false;
			}
		}

		public TimelineItemConstraint? InternalConstraint
		{
			get
			{
				return null;
			}
		}

		public EntityId ConstrainedTo
		{
			get
			{
				return default(EntityId);
			}
			set
			{
			}
		}

		public int ConstrainedToEventId
		{
			get
			{
				return 0;
			}
			set
			{
			}
		}

		public ITimelineItem TimelineItem
		{
			get
			{
				return null;
			}
		}

		public RecordType RecordType
		{
			get
			{
				return default(RecordType);
			}
		}

		public bool GetEvent(int eventId, out float time)
		{
			time = 0f;
			return false;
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
