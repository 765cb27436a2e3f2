using System;
using System.Collections.Generic;
using __Project__.Code.Objects;
using JetBrains.Annotations;
using Moon;
using Moon.AI;
using Moon.Systems;
using UnityEngine;
using UnityEngine.Serialization;

namespace Moon.Timeline
{
	[Serializable]
	public class TimelineItemRecord : ITimelineItemRecord, IIndeterminateLengthTimelineEntity, ITimelineItemConstrainableRecord, ITimelinePlayableRecord
	{
		public ITimelineScope Parent
		{
			set
			{
			}
		}

		public TimelineItemRecordUtils.EntityPlayState PlayState { get; private set; }

		public EntityId ItemId
		{
			get
			{
				return default(EntityId);
			}
		}

		public ITimelineItem TimelineItem
		{
			get
			{
				return null;
			}
		}

		public TimelineConstraint GetConstraint(Constraint constraint)
		{
			return null;
		}

		public void SetConstraint(Constraint constraintType, TimelineConstraint constraint)
		{
		}

		public void Pause()
		{
		}

		public void Play(global::ContextNode context, bool loopContext)
		{
		}

		public void Reset()
		{
		}

		public void Resume()
		{
		}

		public void Stop()
		{
		}

		public void ResetConstrainedEntity()
		{
		}

		private bool HasStarted()
		{
			return false;
		}

		public Dictionary<int, EventHistoryItem> EventHistory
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

		public void RecordEvent(int eventId)
		{
		}

		public void ParentStopped()
		{
		}

		public bool IsContentEnd()
		{
			return false;
		}

		[FormerlySerializedAs("TimelineItem")]
		public MoonReference<ITimelineItem> TimelineItemRef;

		public EntityId Id;

		public TimelineConstraint StartConstraint;

		public TimelineConstraint EndConstraint;

		private TimelineItemRecordUtils.EntityPlayState m_playState;

		[NonSerialized]
		public TimelineItemRecordUtils.EntityQueue QueueState;

		private ITimelineScope m_scope;

		private Dictionary<int, EventHistoryItem> m_eventHistory;
	}
}
