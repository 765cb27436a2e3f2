using System;
using System.Collections.Generic;
using UnityEngine;

namespace Moon.Timeline
{
	/// <summary>
	/// Loading a constraints tree into a solution, and playing it: events fire at the time of the event they are
	/// constrained to plus their offset; a clip starts on its start event and stops on its end event; a group's
	/// content ends when none of its children plays or waits to start; a clip that posts its content end stops when
	/// its end waits on it, is unconstrained, or it has an indeterminate length.
	/// </summary>
	public sealed partial class SolvedTimeline
	{
		/// <summary>
		/// Times within a microsecond of the current time count as due.
		/// </summary>
		private const double c_epsilon = 1E-06;

		private double[] m_startTimes = Array.Empty<double>();
		private double[] m_freezeTimes = Array.Empty<double>();
		private int m_recordCursor;

		public static SolvedTimelinePool Pool { get; } = new();

		public static SolvedTimeline Spawn() => Pool.Spawn();

		/// <summary>
		/// Null while no clips are loaded.
		/// </summary>
		public ContextNode Context => m_clipCount > 0 ? GetRootContext() : null;

		/// <summary>Timeline time of the solution, in seconds.</summary>
		public double Time => CurrentTime;

		/// <summary>
		/// Static lambdas read per-clip values on demand, so each index access goes to the live
		/// arrays.
		/// </summary>
		public ClipValues<AnimatorPlayState> Status => new(this, static (s, i) => s.ClipStates[i].Status);
		public ClipValues<double> StartTime => new(this, static (s, i) => s.m_startTimes[i]);
		public ClipValues<double> FreezeTime => new(this, static (s, i) => s.m_freezeTimes[i]);

		public readonly struct ClipValues<T>
		{
			private readonly SolvedTimeline m_solution;
			private readonly Func<SolvedTimeline, int, T> m_read;

			public ClipValues(SolvedTimeline solution, Func<SolvedTimeline, int, T> read)
			{
				m_solution = solution;
				m_read = read;
			}

			public T this[ClipIndex index] => m_read(m_solution, index);
		}

		public sealed class SolvedTimelinePool
		{
			private readonly Stack<SolvedTimeline> m_free = new();

			public SolvedTimeline Spawn()
			{
				SolvedTimeline solution = m_free.Count > 0 ? m_free.Pop() : new SolvedTimeline();
				// A reused solution is marked as not disposed again.
				solution.IsDisposed = false;
				return solution;
			}

			public void Despawn(SolvedTimeline solution)
			{
				// Lists are disposed and set to default, and the counts are zeroed, so Context
				// reads null until the next Load.
				solution.AllRecords.Dispose();
				solution.AllRecords = default;
				solution.ActionHistory.Dispose();
				solution.ActionHistory = default;
				solution.ClipsToCheck.Dispose();
				solution.ClipsToCheck = default;
				solution.m_clips = Array.Empty<ClipData>();
				solution.m_clipCount = solution.m_nodeCount = solution.m_eventCount = 0;
				m_free.Push(solution);
			}
		}

		/// <summary>Takes the clips, nodes and events of a built tree as this solution's own, and estimates each clip's times.</summary>
		private void Load(ConstraintsTree tree, SolutionContext context)
		{
			m_solutionContext = context;
			(ClipData[] clips, int clipCount) = tree.Clips;
			(TimelineNode[] nodes, int nodeCount) = tree.Nodes;
			(TimelineEvent[] events, int eventCount) = tree.Events;
			// Arrays are copied and trimmed to their counts. The ClipData entries are the same
			// objects as the tree's.
			m_clips = clips[..clipCount];
			m_nodes = nodes[..nodeCount];
			m_events = events[..eventCount];
			m_clipCount = clipCount;
			m_nodeCount = nodeCount;
			m_eventCount = eventCount;
			m_startTimes = new double[clipCount];
			m_freezeTimes = new double[clipCount];
			m_recordCursor = 0;
			m_handlesCleared = false;

			// One state per clip, in clip order, so ClipStates[i] always matches m_clips[i].
			ClipStates = PooledList<ClipState>.Emplace(clipCount);
			foreach (ClipData clip in m_clips)
			{
				// Every clip points at this solution's event array.
				clip.m_events = m_events;
				clip.DonorNode = clip.EndNodeIndex;
				ref ClipState state = ref ClipStates.Emplace();
				state.Data = clip;
				state.Entity = clip.ItemRef?.Value as ITimelineEntity;
				state.Status = AnimatorPlayState.Stopped;
			}

			for (int i = 0; i < m_nodeCount; i++)
			{
				ref TimelineNode node = ref m_nodes[i];
				node.Data = m_clips[node.ClipIndex];
				node.Speed = node.Data.Timescale;
				if (node.Action.IsEvent)
					m_events[(int)node.Action].AssociatedNode = node.Index;
			}

			for (int i = 0; i < m_clipCount; i++)
			{
				ClipData clip = m_clips[i];
				// Estimates start at depth 0 and read the clips' definitions only.
				double start = Estimate((ClipIndex)i, EventId.EntityStart, 0);
				double end = Estimate((ClipIndex)i, EventId.EntityStop, 0);
				clip.Duration = double.IsInfinity(start) ? double.PositiveInfinity : end - start; // an unbounded start leaves the duration unbounded
				m_nodes[clip.StartNodeIndex].TimeOffset = start;
				m_nodes[clip.EndNodeIndex].TimeOffset = end;
				// A clip from 2 s to 5 s lasts 3 s. At a timescale of 0.5, AnimationOffset is
				// round(3 × 0.5 × 1000) = 1500.
				if (!double.IsInfinity(clip.Duration))
					m_nodes[clip.EndNodeIndex].AnimationOffset = (int)Math.Round(clip.Duration * clip.Timescale * 1000.0); // in the clip's own milliseconds
			}

			AllRecords = PooledList<ActionRecord>.Emplace(c_capacityDefault);
			ActionHistory = PooledList<ActionRecord>.Emplace(c_capacityDefault);
			ActiveEvents = PooledList<ActiveEvent>.Emplace(c_capacityDefault);
			RecordRanges = PooledList<(EventIndex, ActionRecordsRange)>.Emplace(c_capacityDefault);
			DispatchFrameEvents = PooledList<ClipIndex>.Emplace(c_capacityDefault);
			ClipsToCheck = PooledList<ClipIndex>.Emplace(c_capacityDefault);
		}

		/// <summary>Sets the solution back to before its first frame: no event fired, nothing scheduled.</summary>
		public void RestartFor()
		{
			// Rewinds events, states and records. CurrentTime is left as it is; Begin sets it to
			// zero.
			for (int i = 0; i < m_eventCount; i++)
			{
				m_events[i].IsDone = false;
				m_events[i].CurrentEvent = NodeIndex.Invalid;
				m_events[i].Advanced = RuntimeEvents.CreateRawNotRunning(m_events[i].Event);
			}

			for (int i = 0; i < m_clipCount; i++)
				ClipStates.AsSpan()[i].Status = AnimatorPlayState.Stopped;

			AllRecords.Clear();
			ActionHistory.Clear();
			ActiveEvents.Clear();
			m_recordCursor = 0;
		}

		/// <summary>Checks that nothing is left scheduled or playing before a seek.</summary>
		public void SeekAssert()
		{
			// Every scheduled record must have run and no clip may still be playing. Debug.Assert
			// is checked only where Unity assertions are enabled.
			Debug.Assert(m_recordCursor == AllRecords.Length && TotalClipsPlaying == 0);
		}

		#region Estimates

		private double Estimate(ClipIndex clip, int eventId, int depth)
		{
			// Caps recursion so cyclic constraints give infinity instead of looping. With 3 clips
			// the cap is 20.
			if (depth > m_clipCount * 4 + 8)
				return double.PositiveInfinity;

			ClipData data = m_clips[clip];
			switch (eventId)
			{
				case EventId.EntityStart:
				{
					// The root clip always starts at 0.
					if (!data.Container.IsValid)
						return 0.0;
					TimelineItemConstraint constraint = data.Def.StartConstraint;
					ClipIndex target = Resolve(clip, constraint.EntityId);
					if (!target.IsValid)
						return Estimate(data.Container, EventId.EntityStart, depth + 1);
					return Estimate(target, KindOf(constraint), depth + 1) + constraint.TimeOffset;
				}
				case EventId.EntityStop:
				case EventId.ParentEnd:
				{
					TimelineItemConstraint constraint = data.Def.EndConstraint;
					ClipIndex target = Resolve(clip, constraint.EntityId);
					if (!target.IsValid)
						return Estimate(clip, EventId.ContentEnd, depth + 1);
					return Estimate(target, KindOf(constraint), depth + 1) + constraint.TimeOffset;
				}
				case EventId.ContentEnd:
				{
					// The content end of a non-group, or of a group with a custom content end,
					// cannot be known ahead, so it is infinite.
					if (!data.IsGroup || data.HasCustomGroupContentEnd)
						return double.PositiveInfinity;
					// At least the group's own start. Then the latest end of children not waiting
					// on the parent: start 1 with children ending at 4 and 6 gives 6. Children
					// that wait on the parent are left out because they depend on this value.
					double end = Estimate(clip, EventId.EntityStart, depth + 1);
					for (int i = 0; i < m_clipCount; i++)
						if (m_clips[i].Container == clip && !FollowsParentEnd((ClipIndex)i))
							end = Math.Max(end, Estimate((ClipIndex)i, EventId.EntityStop, depth + 1));
					return end;
				}
				default:
					return double.PositiveInfinity;
			}
		}

		/// <summary>True for a clip whose start or end waits on its parent's end: it plays after the content, not in it.</summary>
		private bool FollowsParentEnd(ClipIndex clip)
		{
			ClipData data = m_clips[clip];
			// ParentEnd arrives here already mapped to EntityStop by KindOf.
			return (Resolve(clip, data.Def.StartConstraint.EntityId) == data.Container && KindOf(data.Def.StartConstraint) == EventId.EntityStop)
				|| (Resolve(clip, data.Def.EndConstraint.EntityId) == data.Container && KindOf(data.Def.EndConstraint) == EventId.EntityStop);
		}

		#endregion

		#region Playback

		/// <summary>The clip a constraint names, seen from a clip: itself, its container, or a sibling by id.</summary>
		private ClipIndex Resolve(ClipIndex clip, EntityId id)
		{
			// Special ids are handled first. Any other id is a sibling inside the same container.
			switch (id.Value)
			{
				case EntityId.SelfConst:
					return clip;
				case EntityId.ParentConst:
				case EntityId.ParentEndConst:
					return m_clips[clip].Container;
				case EntityId.NothingConst:
					return ClipIndex.Invalid;
			}

			ClipIndex container = m_clips[clip].Container;
			for (int i = 0; i < m_clipCount; i++)
				if (m_clips[i].Container == container && m_clips[i].EntityId == id)
					return (ClipIndex)i;
			return ClipIndex.Invalid;
		}

		/// <summary>
		/// ParentEnd, whether given as the id or as the event, counts as the target's stop.
		/// </summary>
		private static int KindOf(TimelineItemConstraint constraint) =>
			constraint.EntityId.Value == EntityId.ParentEndConst || constraint.Event.Value == EventId.ParentEnd
				? EventId.EntityStop
				: constraint.Event.Value;

		/// <summary>The record of a clip's item in the timeline that holds it (none for the root).</summary>
		private TimelineItemRecord RecordOf(ClipIndex clip)
		{
			ClipData data = m_clips[clip];
			// The root clip has no container and so no record.
			return data.Container.IsValid ? (m_clips[data.Container].ItemRef?.Value as ITimelineEntity)?.GetTimelineItemRecordFor(data.EntityId) : null;
		}

		private bool IsClipPlaying(ClipIndex clip) => ClipStates[clip].Status != AnimatorPlayState.Stopped;

		/// <summary>Starts the root clip at time zero.</summary>
		internal void Begin()
		{
			CurrentTime = 0.0;
			// Starts at 1 because the root clip has no record.
			for (int i = 1; i < m_clipCount; i++)
				RecordOf((ClipIndex)i)?.Reset(); // a new playback starts from fresh records
			// The root's start schedules its dependents synchronously.
			Fire((ClipIndex)0, EventId.EntityStart, 0.0);
		}

		/// <summary>Advances the timeline time by a frame (unless paused) and runs what falls due.</summary>
		internal void Advance(double deltaTime)
		{
			if (IsPaused)
				return;

			// Scaled by the timeline's timescale: 0.016 s at 0.5 gives 0.008 s.
			ScaledDeltaTime = deltaTime * Timescale;
			CurrentTime += ScaledDeltaTime;
			// Due records run before the Spin step.
			RunDueRecords();
			Spin(this, CurrentTime);
		}

		/// <summary>An event posted by a clip's entity, at a timeline time.</summary>
		internal void Post(ClipIndex clip, int eventId, double time)
		{
			// Invalid, out-of-range and non-playing clips are ignored.
			if (!clip.IsValid || clip >= m_clipCount || !IsClipPlaying(clip))
				return;
			// A posted time is never in the future: a later time is clamped to now.
			Fire(clip, eventId, Math.Min(time, CurrentTime));
			RunDueRecords();
		}

		/// <summary>An event posted at a time local to the clip's start.</summary>
		internal void PostAtLocalTime(ClipIndex clip, int eventId, double localTime)
		{
			if (!clip.IsValid || clip >= m_clipCount || !IsClipPlaying(clip))
				return;
			// Local time counts from the clip's start: a start of 2 and a local time of 1.5 give
			// 3.5. A future time is scheduled instead of fired.
			double time = m_startTimes[clip] + localTime;
			if (time <= CurrentTime + c_epsilon)
				Post(clip, eventId, time);
			else
				Schedule(clip, eventId, time, EventIndex.Invalid);
		}

		/// <summary>Pauses a clip and the clips it holds: the whole timeline for its root clip.</summary>
		internal void Pause(ClipIndex clip)
		{
			// While the whole timeline is paused, further pauses do nothing.
			if (IsPaused)
				return;
			// Only the root clip pauses the whole timeline. Pausing a child leaves IsPaused false,
			// so Advance keeps running.
			IsPaused = clip == 0;
			for (ClipIndex i = PlayingClipsHead; i != ClipIndex.Invalid; i = ClipStates[i].PlayingIndex)
			{
				// Clips already paused keep their earlier freeze time.
				if (!IsWithin(i, clip) || ClipStates[i].Status != AnimatorPlayState.Playing)
					continue;
				m_freezeTimes[i] = CurrentTime;
				ClipStates.AsSpan()[i].Status = AnimatorPlayState.Paused;
				ClipStates[i].Entity?.Do(EntityAction.Pause);
				RecordOf(i)?.Pause();
			}
		}

		/// <summary>Resumes a paused clip and the clips it holds (the whole timeline for its root clip); their local time goes on from their pause.</summary>
		internal void Resume(ClipIndex clip)
		{
			if (clip == 0 ? !IsPaused : IsPaused) // a clip resumes only within a running timeline
				return;
			IsPaused = false;
			for (ClipIndex i = PlayingClipsHead; i != ClipIndex.Invalid; i = ClipStates[i].PlayingIndex)
			{
				if (!IsWithin(i, clip) || ClipStates[i].Status != AnimatorPlayState.Paused)
					continue;
				// Shifts the start by the pause's length so local time carries on. With a start of
				// 2, paused at 5 and resumed at 8, the start becomes 5 and local time is 3 again.
				m_startTimes[i] += CurrentTime - m_freezeTimes[i];
				ClipStates.AsSpan()[i].Status = AnimatorPlayState.Playing;
				ClipStates[i].Entity?.Do(EntityAction.Resume);
				RecordOf(i)?.Resume();
			}
		}

		/// <summary>True for <paramref name="holder"/> and the clips it holds, at any depth.</summary>
		private bool IsWithin(ClipIndex clip, ClipIndex holder)
		{
			// Walks up through the containers until there is none.
			for (; clip.IsValid; clip = m_clips[clip].Container)
				if (clip == holder)
					return true;
			return false;
		}

		internal void Stop(ClipIndex clip)
		{
			// Stopping a clip that is not playing does nothing.
			if (clip.IsValid && clip < m_clipCount && IsClipPlaying(clip))
				Fire(clip, EventId.EntityStop, CurrentTime);
		}

		private void RunDueRecords()
		{
			// Records are kept sorted by time. Records fired here may schedule more, and those run
			// in the same loop if they are already due.
			while (m_recordCursor < AllRecords.Length && AllRecords[m_recordCursor].TimeOffset <= CurrentTime + c_epsilon)
			{
				// The record is logged to history, then fired at its scheduled time rather than
				// the current time.
				ActionRecord record = AllRecords[m_recordCursor++];
				ActionHistory.Add(record);
				Fire(record.ClipIndex, record.Time.Index, record.TimeOffset);
			}
		}

		private void Schedule(ClipIndex clip, int eventId, double time, EventIndex evt)
		{
			NodeIndex node = evt != EventIndex.Invalid ? m_events[evt].AssociatedNode : NodeIndex.Invalid;
			var record = new ActionRecord(clip, node, evt != EventIndex.Invalid ? EntityAction.Event(evt) : EntityAction.Posted(eventId), time, ScopeBitmask.Root);
			record.Time.Index = eventId;
			record.SetValues(node, m_clips[clip].Timescale);
			// Never inserted before the cursor, so a record due in the past still runs on the next
			// pass instead of being skipped.
			int position = Math.Max(StableBinarySearchInsertPosition(ref AllRecords, time), m_recordCursor);
			AllRecords.InsertAt(position, record);
		}

		/// <summary>Fires an event of a clip at a time: marks it, applies it to the clip, and schedules what waits on it.</summary>
		private void Fire(ClipIndex clip, int eventId, double time)
		{
			// Each matching event is marked done only once, so firing it again pushes nothing new.
			for (int i = 0; i < m_eventCount; i++)
			{
				ref TimelineEvent evt = ref m_events[i];
				if (evt.SourceClipIndex != clip || evt.Event.Value != eventId || evt.IsDone)
					continue;
				evt.IsDone = true;
				evt.PlaybackTimeOffset = time;
				evt.Timescale = Timescale;
				evt.CurrentEvent = (NodeIndex)i;
				PushEvent(new ActiveEvent { Index = evt.CurrentEvent, Value = time, IsStartOrConditionalStartTime = eventId == EventId.EntityStart });
			}

			ClipData data = m_clips[clip];
			switch (eventId)
			{
				case EventId.EntityStart:
					// A start is ignored if the clip already plays or its container does not: a
					// child never starts outside its parent.
					if (IsClipPlaying(clip) || (data.Container.IsValid && !IsClipPlaying(data.Container)))
						return;
					StartClip(clip, time);
					ScheduleDependents(clip, eventId, time);
					// A group whose children neither play nor wait ends its content at once.
					if (data.IsGroup)
						CheckContentEnd(clip, time);
					return;
				case EventId.EntityStop:
					if (!IsClipPlaying(clip))
						return;
					// Playing children are stopped first, at the same time, and recursively.
					for (int i = 0; i < m_clipCount; i++)
						if (m_clips[i].Container == clip && IsClipPlaying((ClipIndex)i))
						{
							RecordOf((ClipIndex)i)?.ParentStopped();
							Fire((ClipIndex)i, EventId.EntityStop, time);
						}
					if (!IsClipPlaying(clip)) // a child's stop ended the content of this clip, which stopped it
						return;
					StopClip(clip, time);
					ScheduleDependents(clip, eventId, time);
					// The parent checks whether this was its last running child.
					if (data.Container.IsValid)
						CheckContentEnd(data.Container, time);
					return;
				case EventId.ContentEnd:
					RecordOf(clip)?.RecordEvent(eventId);
					ScheduleDependents(clip, eventId, time);
					// Content end stops the clip when its end constraint is unresolved or its
					// length is indeterminate. Otherwise the end waits for its own constraint.
					if (!Resolve(clip, data.Def.EndConstraint.EntityId).IsValid || data.ItemRef?.Value is IIndeterminateLengthTimelineEntity)
						Fire(clip, EventId.EntityStop, time);
					return;
				default:
					RecordOf(clip)?.RecordEvent(eventId);
					ScheduleDependents(clip, eventId, time);
					return;
			}
		}

		/// <summary>Schedules the starts and ends that are constrained to an event that just fired.</summary>
		private void ScheduleDependents(ClipIndex source, int eventId, double time)
		{
			for (int i = 0; i < m_eventCount; i++)
			{
				ref TimelineEvent evt = ref m_events[i];
				int kind = evt.Event.Value;
				// Only start and stop events that are neither done nor already scheduled.
				// Advanced.IsRunning keeps an event from being scheduled twice.
				if (evt.IsDone || evt.Advanced.IsRunning || (kind != EventId.EntityStart && kind != EventId.EntityStop))
					continue;

				ClipIndex clip = evt.SourceClipIndex;
				TimelineItemConstraint constraint = evt.Constraint;
				ClipIndex target = Resolve(clip, constraint.EntityId);
				int targetEvent = KindOf(constraint);
				// An unresolved start falls back to the container's start, the same rule Estimate
				// uses.
				if (!target.IsValid && kind == EventId.EntityStart)
				{
					target = m_clips[clip].Container;
					targetEvent = EventId.EntityStart;
				}

				if (target != source || targetEvent != eventId)
					continue;

				evt.Advanced.IsRunning = true;
				// A source at 4 s with an offset of 1.5 s is scheduled at 5.5 s.
				evt.Advanced.Time = time + constraint.TimeOffset;
				Schedule(clip, kind, evt.Advanced.Time, (EventIndex)i);
			}
		}

		/// <summary>A group's content ends once none of its children plays or waits to start.</summary>
		private void CheckContentEnd(ClipIndex group, double time)
		{
			ClipData data = m_clips[group];
			// Groups with a custom content end never get their content end from here.
			if (!IsClipPlaying(group) || data.HasCustomGroupContentEnd)
				return;
			for (int i = 0; i < m_clipCount; i++)
				if (m_clips[i].Container == group && IsClipPlaying((ClipIndex)i))
					return;
			// Pending records of children hold the content open. A pending stop counts only while
			// its clip still plays.
			for (int i = m_recordCursor; i < AllRecords.Length; i++)
				if (m_clips[AllRecords[i].ClipIndex].Container == group && (AllRecords[i].Time.Index != EventId.EntityStop || IsClipPlaying(AllRecords[i].ClipIndex)))
					return;
			Fire(group, EventId.ContentEnd, time);
		}

		private void StartClip(ClipIndex clip, double time)
		{
			ref ClipState state = ref ClipStates.AsSpan()[clip];
			state.Status = AnimatorPlayState.Playing;
			m_startTimes[clip] = time;
			SetClipPlaying(clip);
			RecordOf(clip)?.Play(Context, false);
			(ITimelineEntity entity, ContextNode context) = (state.Entity, Context); // Do may destroy the timeline and dispose this solution
			if (entity == null)
				return;
			// The handle is set before the entity's Start runs, so the entity can reach its clip
			// during it.
			entity.PlaybackHandle = new PlaybackHandle(this, clip);
			entity.Do(EntityAction.Start);
			MoonTimelineNotifier.NotifyTimelineEvent(entity, context, MoonTimelineNotifier.Action.Start);
		}

		private void StopClip(ClipIndex clip, double time)
		{
			ref ClipState state = ref ClipStates.AsSpan()[clip];
			// The status is Stopped before the entity's Stop runs, so a re-entrant stop of this
			// clip is ignored.
			state.Status = AnimatorPlayState.Stopped;
			m_freezeTimes[clip] = time;
			SetClipNotPlaying(clip);
			RecordOf(clip)?.Stop();
			(ITimelineEntity entity, ContextNode context) = (state.Entity, Context);
			if (entity == null)
				return;
			entity.Do(EntityAction.Stop);
			MoonTimelineNotifier.NotifyTimelineEvent(entity, context, MoonTimelineNotifier.Action.Stop);
		}

		#endregion
	}

	/// <summary>
	/// The clips of a timeline's playing solution, seen from the timeline (<see cref="ITimelineEntity.Clips"/>).
	/// </summary>
	public readonly struct TimelineClips
	{
		private readonly SolvedTimeline m_solution;

		public TimelineClips(SolvedTimeline solution) => m_solution = solution;

		public TimelineClip this[int index] => new(m_solution, (ClipIndex)index);
	}

	public readonly struct TimelineClip
	{
		private readonly SolvedTimeline m_solution;
		private readonly ClipIndex m_index;

		public TimelineClip(SolvedTimeline solution, ClipIndex index)
		{
			m_solution = solution;
			m_index = index;
		}

		/// <summary>
		/// Values are read live from the solution on every access.
		/// </summary>
		private ClipData Data => m_solution.Clips[m_index];

		public ClipConstraintCause Cause => Data.Cause;
		public double Duration => Data.Duration;
		public bool IsInfinite => double.IsInfinity(Data.Duration);
		/// <summary>
		/// An infinite duration maps to TimeSpan.MaxValue. LocalTime below is now minus start while
		/// playing, otherwise freeze minus start. SpeedEstimate floors the timescale at 1E-06 to
		/// avoid dividing by zero: a timescale of 2 gives 0.5 ms.
		/// </summary>
		public TimeSpan EstimatedDuration => IsInfinite ? TimeSpan.MaxValue : TimeSpan.FromSeconds(Data.Duration);
		/// <summary>The clip's playback: its local time and speed.</summary>
		public TimelineClip Play => this;

		/// <summary>Seconds since the clip started (frozen while paused or stopped).</summary>
		public double LocalTime => m_solution.Status[m_index] == AnimatorPlayState.Playing
			? m_solution.CurrentTime - m_solution.StartTime[m_index]
			: m_solution.FreezeTime[m_index] - m_solution.StartTime[m_index];

		/// <summary>Real time one millisecond of the clip takes at its timescale.</summary>
		public TimeSpan SpeedEstimate => TimeSpan.FromMilliseconds(1.0 / Math.Max(1E-06, m_solution.Clips[m_index].Timescale));
	}
}
