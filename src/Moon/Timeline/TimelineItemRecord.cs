using System;
using System.Collections.Generic;
using JetBrains.Annotations;
using Moon;
using UnityEngine;
using UnityEngine.Serialization;

namespace Moon.Timeline
{
	[Serializable]
	public class TimelineItemRecord : ITimelineItemRecord, IIndeterminateLengthTimelineEntity, ITimelineItemConstrainableRecord, ITimelinePlayableRecord
	{
		/// <summary>
		/// Leaves both constraints null and Id at its default.
		/// </summary>
		public TimelineItemRecord()
		{
		}

		/// <summary>A record of <paramref name="timelineItem"/> in <paramref name="scope"/>: it starts with the scope and has no end constraint.</summary>
		public TimelineItemRecord(ITimelineItem timelineItem, ITimelineScope scope)
		{
			TimelineItemRef = new MoonReference<ITimelineItem>(timelineItem);
			m_scope = scope;
			Id = EntityId.NewNull;
			// Start follows the parent's start with no offset. End names Nothing, which IsSet
			// treats as unset, so the stop comes from the content length.
			StartConstraint = new TimelineConstraint();
			StartConstraint.ConstrainTo(EntityId.Parent, 0f, EventId.EntityStart);
			EndConstraint = new TimelineConstraint();
			EndConstraint.ConstrainTo(EntityId.Nothing, 0f, EventId.EntityStop);
		}

		public ITimelineScope Parent
		{
			get => m_scope;
			set
			{
				m_scope = value;
			}
		}

		public TimelineItemRecordUtils.EntityPlayState PlayState { get => m_playState; private set => m_playState = value; }

		public EntityId ItemId
		{
			get
			{
				return Id;
			}
		}

		public ITimelineItem TimelineItem
		{
			get
			{
				return TimelineItemRef?.Value;
			}
		}

		public ITimelineItem Entity => TimelineItem;

		public EntityId EntityId
		{
			get => Id;
			set => Id = value;
		}

		/// <summary>The constraints by kind: a view over <see cref="StartConstraint"/> and <see cref="EndConstraint"/>.</summary>
		public List<KeyValuePair<ConstraintKey, TimelineConstraint>> Constraints
		{
			get
			{
				// A fresh list is built on each read, so adding to it changes nothing on the
				// record. Null constraints are left out, giving 0 to 2 entries.
				var constraints = new List<KeyValuePair<ConstraintKey, TimelineConstraint>>(2);
				if (StartConstraint != null)
					constraints.Add(new(new ConstraintKey(Constraint.Start, StartConstraint.EventId), StartConstraint));
				if (EndConstraint != null)
					constraints.Add(new(new ConstraintKey(Constraint.End, EndConstraint.EventId), EndConstraint));
				return constraints;
			}
		}

		/// <summary>A constraint's kind (it converts to <see cref="Constraint"/>) and the event it waits on.</summary>
		public readonly struct ConstraintKey
		{
			public readonly Constraint Kind;
			public readonly int EventId;

			public ConstraintKey(Constraint kind, int eventId)
			{
				Kind = kind;
				EventId = eventId;
			}

			public static implicit operator Constraint(ConstraintKey key) => key.Kind;
		}

		/// <summary>Values entities store in their record (SynchronizeData).</summary>
		public Dictionary<string, string> Data { get; } = new Dictionary<string, string>();

		/// <summary>The item's length in seconds when known beforehand; negative when not.</summary>
		public float PreCalculatedLength { get; set; } = -1f;

		/// <summary>
		/// Decided by the item's type alone, not by PreCalculatedLength.
		/// </summary>
		public bool IndeterminedLength => TimelineItem is IIndeterminateLengthTimelineEntity;

		/// <summary>False when the item follows its parent's end (or overhangs it), so it cannot push that end.</summary>
		public bool EffectsParentLength => (StartConstraint == null || StartConstraint.EffectsParentLength) && (EndConstraint == null || EndConstraint.EffectsParentLength);

		public TimelineConstraint GetConstraint(Constraint constraint)
		{
			return constraint == Constraint.Start ? StartConstraint : constraint == Constraint.End ? EndConstraint : null;
		}

		public void SetConstraint(Constraint constraintType, TimelineConstraint constraint)
		{
			if (constraintType == Constraint.Start)
				StartConstraint = constraint;
			else if (constraintType == Constraint.End)
				EndConstraint = constraint;
			else
				Debug.LogError($"A timeline item record has no {constraintType} constraint");
		}

		/// <summary>
		/// Only a playing record pauses. Freezing the time stops LocalTime from advancing.
		/// </summary>
		public void Pause()
		{
			if (m_playState != TimelineItemRecordUtils.EntityPlayState.Playing)
				return;
			m_frozenAt = Time.time;
			m_playState = TimelineItemRecordUtils.EntityPlayState.Paused;
		}

		/// <summary>
		/// The start time and state are set before RecordEvent, so Start is recorded at local time
		/// 0.
		/// </summary>
		public void Play(ContextNode context, bool loopContext)
		{
			if (TimelineItem is ILoopInterested loopInterested)
				loopInterested.LoopContext = loopContext;
			m_eventHistory?.Clear();
			m_startedAt = Time.time;
			m_pausedFor = 0f;
			m_playState = TimelineItemRecordUtils.EntityPlayState.Playing;
			QueueState = TimelineItemRecordUtils.EntityQueue.Idle;
			RecordEvent(EventId.EntityStart);
		}

		/// <summary>
		/// Back to NotStarted. The old start and freeze times stay, but LocalTime ignores them
		/// until the record plays again.
		/// </summary>
		public void Reset()
		{
			m_playState = TimelineItemRecordUtils.EntityPlayState.NotStarted;
			QueueState = TimelineItemRecordUtils.EntityQueue.Idle;
			m_pausedFor = 0f;
			m_eventHistory?.Clear();
		}

		public void Resume()
		{
			if (m_playState != TimelineItemRecordUtils.EntityPlayState.Paused)
				return;
			// Paused time adds up. For example, pausing at 2.0 and resuming at 3.5 adds 1.5.
			m_pausedFor += Time.time - m_frozenAt;
			m_playState = TimelineItemRecordUtils.EntityPlayState.Playing;
		}

		public void Stop()
		{
			// Only a playing or paused record stops. A paused one keeps its frozen time, so its
			// stop is recorded at the local time it paused.
			if (m_playState is not (TimelineItemRecordUtils.EntityPlayState.Playing or TimelineItemRecordUtils.EntityPlayState.Paused))
				return;
			RecordEvent(EventId.EntityStop);
			if (m_playState == TimelineItemRecordUtils.EntityPlayState.Playing)
				m_frozenAt = Time.time;
			m_playState = TimelineItemRecordUtils.EntityPlayState.Finished;
			QueueState = TimelineItemRecordUtils.EntityQueue.Idle;
		}

		/// <summary>Resets this record and, after it, the started records whose constraints follow it.</summary>
		public void ResetConstrainedEntity()
		{
			// Reset runs first, which makes this record not started. Any constraint path that
			// leads back to it therefore ends the recursion.
			Reset();
			if (m_scope == null)
				return;
			foreach (var record in m_scope.EverythingConstrainedTo(Id))
				if (record is TimelineItemRecord constrained && constrained != this && constrained.HasStarted())
					constrained.ResetConstrainedEntity();
		}

		private bool HasStarted()
		{
			return m_playState != TimelineItemRecordUtils.EntityPlayState.NotStarted;
		}

		/// <summary>Seconds the item has played since <see cref="Play"/>, paused time excluded.</summary>
		public float LocalTime => !HasStarted() ? 0f
			: (m_playState == TimelineItemRecordUtils.EntityPlayState.Playing ? Time.time : m_frozenAt) - m_startedAt - m_pausedFor;

		public Dictionary<int, EventHistoryItem> EventHistory
		{
			get
			{
				return m_eventHistory ??= new Dictionary<int, EventHistoryItem>();
			}
		}

		public RecordType RecordType
		{
			get
			{
				return RecordType.TimelineItem;
			}
		}

		/// <summary>When event <paramref name="eventId"/> last happened, in the item's local time.</summary>
		public bool GetEvent(int eventId, out float time)
		{
			EventHistoryItem item = default;
			// With no history, time is 0 and false is returned.
			var found = m_eventHistory != null && m_eventHistory.TryGetValue(eventId, out item);
			time = item.Time;
			return found;
		}

		public void RecordEvent(int eventId)
		{
			// Each event id holds one entry, so a repeated event overwrites the earlier time.
			EventHistory[eventId] = new EventHistoryItem { Time = LocalTime, Frame = Time.frameCount, GlobalTime = Time.time };
		}

		/// <summary>The parent stopped: a running item hears ParentEnd and stops; a scheduled one won't start.</summary>
		public void ParentStopped()
		{
			// ParentEnd is recorded only for a running item. Stop then records EntityStop, and a
			// not-started item just leaves the queue.
			if (m_playState is TimelineItemRecordUtils.EntityPlayState.Playing or TimelineItemRecordUtils.EntityPlayState.Paused)
				RecordEvent(EventId.ParentEnd);
			Stop();
			QueueState = TimelineItemRecordUtils.EntityQueue.Idle;
		}

		/// <summary>Whether the item's content has ended (it posted ContentEnd).</summary>
		public bool IsContentEnd()
		{
			return m_eventHistory != null && m_eventHistory.ContainsKey(EventId.ContentEnd);
		}

		/// <summary>
		/// Time of event <paramref name="eventId"/> of this item in its scope's time (the scope starts at 0), from the constraints,
		/// as playback times it: start = time of the event it is constrained to + offset (the scope's start when unconstrained);
		/// stop = its end constraint's event + offset, else its content end (start + <see cref="ContentLength"/>, infinite when unknown);
		/// other events: start + the event's static time. NaN when it can't be known (a constraint cycle, a missing record).
		/// </summary>
		public float GetEventIdTime(int eventId)
		{
			// Each record and event pair may be on the evaluation stack only once. Re-entry means
			// a constraint cycle and gives NaN.
			if (!Enter(this, eventId))
				return float.NaN;
			try
			{
				// Without a set start constraint, the item starts with its scope at 0.
				if (eventId == EventId.EntityStart)
					return IsSet(StartConstraint) ? ConstraintTime(StartConstraint) : 0f;
				if (eventId == EventId.EntityStop && IsSet(EndConstraint))
					return ConstraintTime(EndConstraint);
				if (eventId == EventId.ParentEnd)
					return ContentEnd(m_scope);
				// For example, a start of 2 with PreCalculatedLength 3 gives a stop of 5. An
				// unknown length gives infinity.
				var start = GetEventIdTime(EventId.EntityStart);
				if (eventId is EventId.EntityStop or EventId.ContentEnd or EventId.EntityFinish)
					return start + ContentLength;
				var offset = CustomEventTime(TimelineItem, eventId);
				// A NaN static offset falls back to the event's recorded local time if it has
				// fired. Otherwise the result stays NaN.
				return start + (float.IsNaN(offset) && GetEvent(eventId, out var seen) ? seen : offset);
			}
			finally
			{
				// The pair is always removed, even on exceptions, so later queries are not
				// mistaken for cycles.
				Exit(this, eventId);
			}
		}

		/// <summary>
		/// How long the item's content lasts: <see cref="PreCalculatedLength"/> when known, a nested scope's content end,
		/// else infinity (it ends when it posts ContentEnd, which only playing it tells).
		/// </summary>
		public float ContentLength => PreCalculatedLength >= 0f ? PreCalculatedLength
			: TimelineItem is ITimelineScope scope ? ContentEnd(scope)
			: float.PositiveInfinity;

		/// <summary>Whether a constraint names something: not Nothing, nor id 0 unless a record of the scope has that id.</summary>
		private bool IsSet(TimelineConstraint constraint) => constraint != null && constraint.ConstrainedTo != EntityId.Nothing
			&& (constraint.ConstrainedTo.Id != 0 || m_scope.HasRecordFor(constraint.ConstrainedTo));

		/// <summary>
		/// For example, a start tied to another item's stop at 4 with offset 0.5 gives 4.5.
		/// </summary>
		private float ConstraintTime(TimelineConstraint constraint) => EventTime(m_scope, this, constraint.ConstrainedTo, constraint.EventId) + constraint.TimeOffset;

		/// <summary>Time of event <paramref name="eventId"/> of entity <paramref name="target"/> in <paramref name="scope"/>'s time.</summary>
		internal static float EventTime(ITimelineScope scope, TimelineItemRecord self, EntityId target, int eventId)
		{
			if (target == EntityId.Self)
				return self != null ? self.GetEventIdTime(eventId) : float.NaN;
			// && binds tighter than ||. ParentEndConst always resolves to the scope's content end,
			// and so do Parent's stop, parent end and content end.
			if (target.Id == EntityId.ParentEndConst || target == EntityId.Parent && eventId is EventId.EntityStop or EventId.ParentEnd or EventId.ContentEnd)
				return ContentEnd(scope);
			// Parent's start is the scope's 0. Its other events are looked up as custom events of
			// the scope.
			if (target == EntityId.Parent)
				return eventId == EventId.EntityStart ? 0f : CustomEventTime(scope, eventId);
			var record = scope?.GetItemRecordFor(target);
			if (record is TimelineItemRecord item)
				return item.GetEventIdTime(eventId);
			// A marker sits at its own constraint's time plus its static time. It is guarded
			// against cycles like records are, keyed with event 0.
			if (record is TimelineMarkerRecord marker && Enter(marker, 0))
			{
				try { return EventTime(scope, null, marker.ConstrainedTo, marker.ConstrainedToEventId) + marker.StaticTime; }
				finally { Exit(marker, 0); }
			}
			return float.NaN;
		}

		/// <summary>When the content of <paramref name="scope"/> ends (its duration): the latest stop among the records that can push its end.</summary>
		public static float ContentEnd(ITimelineScope scope)
		{
			// A null scope, or re-entry into the same scope's content end, gives NaN.
			if (scope == null || !Enter(scope, EventId.ContentEnd))
				return float.NaN;
			// Exit is called by hand here because the try/finally only starts after this check.
			if (scope is MoonTimeline timeline && timeline.HasCustomContentEnd(timeline.TimelineContext))
			{
				Exit(scope, EventId.ContentEnd);
				return float.PositiveInfinity; // the timeline ends its content itself
			}
			try
			{
				// Starting at 0 gives length 0 when nothing contributes or every stop is before 0.
				// A NaN stop is skipped because NaN > end is false. An infinite stop makes the
				// whole scope infinite.
				var end = 0f;
				for (int i = 0; i < scope.Count; i++)
				{
					if (scope[i] is TimelineItemRecord record && record.EffectsParentLength)
					{
						var stop = record.GetEventIdTime(EventId.EntityStop);
						if (stop > end)
							end = stop;
					}
				}
				return end;
			}
			finally
			{
				Exit(scope, EventId.ContentEnd);
			}
		}

		/// <summary>Offset from its start of a custom event of <paramref name="item"/>: a marker of a scope, or a static event it declares.</summary>
		private static float CustomEventTime(object item, int eventId)
		{
			// A scope's markers are checked before any static events it declares.
			if (item is ITimelineScope scope)
				for (int i = 0; i < scope.Count; i++)
					if (scope[i] is TimelineMarkerRecord marker && marker.EventId == eventId)
						return EventTime(scope, null, marker.ItemId, eventId);
			if (item is ITimelineEventProvider provider)
			{
				var events = new List<IEventDescriptor>();
				provider.CollectEvents(events);
				foreach (var descriptor in events)
					if (descriptor.EventId == eventId && descriptor.IsStatic)
						return descriptor.StaticTime;
			}
			return float.NaN;
		}

		/// <summary>
		/// Each thread has its own set, so evaluations on separate threads never see each other's
		/// entries as cycles.
		/// </summary>
		[ThreadStatic]
		private static HashSet<(object, int)> s_evaluating;

		/// <summary>
		/// Add returns false when the pair is already being evaluated.
		/// </summary>
		private static bool Enter(object owner, int eventId) => (s_evaluating ??= new HashSet<(object, int)>()).Add((owner, eventId));

		private static void Exit(object owner, int eventId) => s_evaluating.Remove((owner, eventId));

		/// <summary>
		/// Keeps data saved under the old field name.
		/// </summary>
		[FormerlySerializedAs("TimelineItem")]
		public MoonReference<ITimelineItem> TimelineItemRef;

		public EntityId Id;

		public TimelineConstraint StartConstraint;

		public TimelineConstraint EndConstraint;

		private TimelineItemRecordUtils.EntityPlayState m_playState;

		/// <summary>
		/// Queue state is run-time only and is not saved.
		/// </summary>
		[NonSerialized]
		public TimelineItemRecordUtils.EntityQueue QueueState;

		private ITimelineScope m_scope;

		private Dictionary<int, EventHistoryItem> m_eventHistory;

		/// <summary>
		/// Play timing is run-time only and is not saved.
		/// </summary>
		[NonSerialized]
		private float m_startedAt, m_frozenAt, m_pausedFor;
	}
}
