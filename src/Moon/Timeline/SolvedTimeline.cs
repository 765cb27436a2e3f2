/*
 * Holds a timeline that has been solved into flat arrays of clips, nodes and events, together with
 * the pooled per-playback lists that the player reads and updates. Solve rents a pooled instance,
 * loads the root tree from a SolutionContext and registers the result with the timeline entity.
 * PrepareForPlayback and Reset then set up playback state. SetClipPlaying and SetClipNotPlaying
 * keep a singly linked list of playing clips, threaded through ClipStates by PlayingIndex, headed
 * by PlayingClipsHead and counted by TotalClipsPlaying. Record building adds ActionRecords to
 * AllRecords and edits the matching ActionRecordsRange in RecordRanges. Dispose returns everything
 * to its pools, and the Print helpers turn the arrays into debug text.
 */
using System;
using System.Collections.Generic;
using System.Text;
using JetBrains.Annotations;
using Moon;
using UnityEngine;
using Debug = UnityEngine.Debug;

namespace Moon.Timeline
{
	/// <summary>
	/// Represents the constraint problem of a Timeline gameplay entity, solved and ready to play.
	/// </summary>
	public sealed partial class SolvedTimeline
	{
		/// <summary>
		/// Stack-only view of one chain of events: a starting event index plus the event span,
		/// whose NextEventIndex links are followed during enumeration. Because it holds a Span, it
		/// cannot be stored in a field or kept beyond the span's lifetime.
		/// </summary>
		public readonly ref struct EventListEnumerable
		{
			private readonly EventIndex m_firstEventIndex;
			private readonly Span<TimelineEvent> m_eventBuffer;

			public EventListEnumerable(EventIndex first, Span<TimelineEvent> eventBuffer)
			{
				m_firstEventIndex = first;
				m_eventBuffer = eventBuffer;
			}

			public EventListEnumerator GetEnumerator()
			{
				return new EventListEnumerator(m_firstEventIndex, m_eventBuffer);
			}
		}

		/// <summary>
		/// Walks an event chain and yields, for each event, the node index it refers to rather than
		/// the event index itself.
		/// </summary>
		public ref struct EventListEnumerator
		{
			private EventIndex m_nextEventIndex;
			private readonly Span<TimelineEvent> m_eventBuffer;
			private int m_current;
			public EventListEnumerator(EventIndex firstEventIndex, Span<TimelineEvent> eventBuffer)
			{
				m_nextEventIndex = firstEventIndex;
				m_eventBuffer    = eventBuffer;
				// Current reads as the invalid index until the first successful MoveNext.
				m_current        = EventIndex.Invalid;
			}

			/// <summary>Node of the current event.</summary>
			public readonly int Current => m_current;

			/// <summary>
			/// Reads the event at the pending index, exposes its NodeIndex and moves on to its
			/// NextEventIndex, stopping when the pending index is Invalid. For example, the chain 2
			/// -&gt; 5 -&gt; Invalid yields the node of event 2, then the node of event 5, then
			/// returns false.
			/// </summary>
			public bool MoveNext()
			{
				if (m_nextEventIndex == EventIndex.Invalid)
					return false;

				ref TimelineEvent evt = ref m_eventBuffer[m_nextEventIndex];
				m_current = evt.NodeIndex;
				m_nextEventIndex = evt.NextEventIndex;
				return true;
			}
		}
		
		private const int c_capacityDefault         = 32;
		private const int c_capacityDoubleDefault   = 64;
		private const int c_buffersToInit           = 128;

		/// <summary>
		/// Static, so every instance shares this one scratch list, which is preallocated with room
		/// for 64 entries.
		/// </summary>
		private static readonly List<(NodeIndex, PooledList<ActionRecord>)> s_rangesTmp = new(c_capacityDoubleDefault);

		/// <summary>
		/// This callback runs for every solved timeline after it finished spinning.
		/// See TimelineSolver
		/// </summary>
		public static Action<SolvedTimeline, double> Spin = (solution, time) => { };
		
		/// <summary>
		/// This struct represents an operation on a set of records having the same time offset (but different event indexes)
		/// </summary>
		public struct MovingRange
		{
			/// <summary>
			/// The offset is fixed at construction, but Range stays writable so that callers can
			/// adjust the range in place.
			/// </summary>
			public readonly double TimeOffset;
			public ActionRecordsRange Range;

			public MovingRange(double timeOffset, ActionRecordsRange range)
			{
				TimeOffset = timeOffset;
				Range      = range;
			}
		}
		
		/// <summary>
		/// Read-only query facade over a solution, created fresh by each access to Query. It holds
		/// only the reference, so copying it is cheap.
		/// </summary>
		public readonly struct Queries
		{
			readonly SolvedTimeline m_solution;
			
			public Queries(SolvedTimeline solution) => m_solution = solution;
			
			/// <summary>
			/// Looks up the first child clip of the given clip whose item is a T, passing
			/// ClipIndex.Invalid as the starting cursor.
			/// </summary>
			[CanBeNull]
			public ClipData GetChildClip<T>(ClipData clip) => m_solution.FindChildClip<T>(clip.Index, ClipIndex.Invalid);

			[CanBeNull]
			public ClipData GetChildClips<T>(ClipData clip, List<ClipData> clips)
			{
				// The caller's list is reused, so it is emptied first and ends up holding only
				// this call's results.
				clips.Clear();
				
				// The parent index is saved here because the clip variable is reused below as the
				// search cursor.
				ClipIndex parent = clip.Index;
				clip = m_solution.FindChildClip<T>(parent, ClipIndex.Invalid);

				while (!clip.IsNull)
				{
					clips.Add(clip);
					clip = m_solution.FindChildClip<T>(parent, clip.Index);
				}
				
				return clips.Count > 0 ? clips[0] : null;
			}

			[CanBeNull]
			public ClipData GetChildClip<T>(ClipIndex clipIndex)
			{
				return m_solution.FindChildClip<T>(clipIndex, ClipIndex.Invalid);
			}
			
			/// <summary>
			/// Finds the clip whose parent id matches the entity's parent id, and logs an error
			/// when there is no match.
			/// </summary>
			[CanBeNull]
			public ClipData GetClipDataFor(ITimelineItem entity)
			{
				return m_solution.FindMatchingClip(entity.MakeParent().Id, true);
			}

			[CanBeNull]
			public ClipData ParentOf(ITimelineItem entity)
			{
				Parent<ITimelineEntity> parent = entity.MakeParent();
				return m_solution.FindMatchingClip(parent.Id);
			}
		}
		
		public readonly NodeIndex RootNodeIndex;
		public readonly int[] EventMapping;

		public InstanceRef<SolvedTimeline> Key;
		public ITimelineEntity             Timeline;
		public PlaybackHandle              Owner;
		public bool                        ShouldRestart;
		public double?                     ClientDesiredTimeOnce;
		public double                      InitialTimeOffset;
		public bool                        InSeek;
		public double                      ScaledDeltaTime;
		public TimelinePlaybackCallbacks?  Callbacks;
		public double                      CurrentTime;
		/// <summary>
		/// Records inserted by AddMaxConstraintStopWithOffset go to their time-sorted position,
		/// while CreateRecordFromNode appends at the end.
		/// </summary>
		public PooledList<ActionRecord>    AllRecords;
		public ScopeBitmask                InterruptedScopes;
		/// <summary>
		/// Number of clips in the PlayingClipsHead list. A value of zero or less means the timeline
		/// counts as stopped.
		/// </summary>
		public int                         TotalClipsPlaying;
		/// <summary>
		/// One entry per range: the owning event and its record range. BuildRegular and
		/// AddMaxConstraintStopWithOffset index this list by rangeIndex and edit the entries in
		/// place.
		/// </summary>
		public PooledList<(
			EventIndex eventIndex,
			ActionRecordsRange range)> RecordRanges;
		public PooledList<ActionRecord>    ActionHistory;
		public PooledList<ClipIndex>       DispatchFrameEvents;
		public PooledList<ClipState>       ClipStates;
		public PooledList<ClipIndex>       ClipsToCheck;
		public PooledList<ActiveEvent>     ActiveEvents;
		public bool                        IsPaused;
		public double                      Timescale;
		/// <summary>
		/// Head of the playing-clip list linked through ClipStates[i].PlayingIndex; it is Invalid
		/// when no clip is playing.
		/// </summary>
		public ClipIndex                   PlayingClipsHead;
		public bool                        IsPreview;
		
		/// <summary>
		/// Backing arrays can be longer than their counts, so only the first m_clipCount,
		/// m_nodeCount and m_eventCount entries are valid.
		/// </summary>
		private ClipData[]        m_clips;
		private int               m_clipCount;

		private TimelineNode[]    m_nodes;
		private int               m_nodeCount;
		
		private TimelineEvent[]   m_events;
		private int               m_eventCount;

		private SolutionContext            m_solutionContext;

		/// <summary>
		/// Set the first time ClearHandles halts playback, after which later ClearHandles calls
		/// return early.
		/// </summary>
		private bool m_handlesCleared;
		private bool m_flagReserved;
		public static bool FakeApproximation;

		/// <summary>
		/// These spans wrap the arrays without copying, so writing through a ref changes the stored
		/// entries. EventsOfClip relies on this to rewrite event links.
		/// </summary>
		public Span<ClipData>       Clips  => new(m_clips, 0, m_clipCount);
		internal Span<TimelineNode>  Nodes  => new(m_nodes, 0, m_nodeCount);
		public Span<TimelineEvent>  Events => new(m_events, 0, m_eventCount);

		public bool IsConcluded
		{
			get => false;
			set => Debug.Assert(false);
		}
		
		public bool IsDisposed { get; private set; }

		/// <summary>
		/// Rents pooled lists of capacity, 2×capacity, 4×capacity and so on, one per depth level.
		/// Each list stays rented until the nested call returns, so all of them are outstanding at
		/// the same time. With capacity 32 and depth 3, the sizes are 32, 64 and 128.
		/// </summary>
		private static void RecursePoolAlloc(int capacity, int depth)
		{
			if (depth == 0)
				return;

			using PooledList<ActionRecord> records = PooledList<ActionRecord>.Emplace(capacity);
			RecursePoolAlloc(capacity << 1, depth - 1);
		}

		/// <summary>
		/// Orders active events by their events: higher PlaybackTimeOffset first (offset 5.0 sorts
		/// before 2.0), then done events before pending ones, then higher NodeIndex first. Events
		/// and m_events refer to the same data.
		/// </summary>
		public static int Compare(ref SolvedTimeline ctx, in ActiveEvent ex, in ActiveEvent ey)
		{
			int c = ctx.Events[ey.Index].PlaybackTimeOffset.CompareTo(ctx.Events[ex.Index].PlaybackTimeOffset);
			if (c != 0)
				return c;
			c = (ctx.Events[ey.Index].IsDone ? 1 : 0).CompareTo(ctx.Events[ex.Index].IsDone ? 1 : 0);
			if (c != 0)
				return c;
			return ctx.m_events[ey.Index].NodeIndex.CompareTo(ctx.m_events[ex.Index].NodeIndex);
		}

		/// <summary>
		/// Solves the constraint problem of the timeline contained in entity tl, in the context of another monoBehaviour. 
		/// </summary>
		/// <param name="tl">Timeline entity that needs to be solved.</param>
		/// <param name="context">A Monobehaviour that directly or indirectly parents the TimelineItems being solved.</param>
		/// <param name="depth">Solver initial depth. Keep it zero unless you are sure. Solver will increase it by 1 per fastforward.</param>
		/// <returns>Solved version of tl if successful, otherwise null.</returns>
		public static SolvedTimeline Solve(ITimelineEntity tl, ContextNode context, int depth = 0)
		{
			// Rents a SolutionContext, builds it for this timeline and context, and solves. The
			// rented context is disposed afterwards even when solving returns null.
			SolutionContext sctx = SolutionContext.Pool.Spawn();
			SolvedTimeline solved = Solve(tl, (sctx.Build(tl, context)));
			sctx.Dispose();
			return solved;
		}

		/// <summary>
		/// Solves the constraint problem of the timeline contained in entity tl, in the context of another monoBehaviour. 
		/// </summary>
		/// <param name="tl">Timeline entity that needs to be solved.</param>
		/// <param name="context">A SolutionContext containing the scope information necessary to solve tl.</param>
		/// <returns>Solved version of tl if successful, otherwise null.</returns>
		public static SolvedTimeline Solve(ITimelineEntity tl, SolutionContext context)
		{
			// Returns early, before anything is spawned, when there is no root or no events, so
			// callers must handle a null result.
			if (tl.Root == null || tl.EventCount == 0)
				return null;
			
			// Taken from the pool; Dispose hands it back through Pool.Despawn.
			var solution = SolvedTimeline.Spawn();
			
			solution.Timeline          = tl;
			solution.Timescale         = tl.Timescale;

			TimelineRoot root = tl.Root;
			
			// A root at another index only logs an error, and solving carries on.
			if (root.Index != 0)
				Debug.LogError("Expected the root to be at index zero!");

			// The Key is made to refer to this instance; Dispose releases it.
			solution.Key = solution.Key.MakeRef(solution);
			solution.Load(root.Tree, context);
			// Registers the solution on the timeline entity; Dispose clears this registration
			// again with SetSolved(null).
			tl.SetSolved(solution);

			return solution;
		}

		/// <summary>
		/// An invalid index returns null instead of throwing. A valid one indexes the raw array, so
		/// it is not checked against m_clipCount.
		/// </summary>
		public ClipData this[ClipIndex i] => i.IsValid ? this.m_clips[i] : null;
		
		public Queries  Query => new(this);

		#region Getters

		public ContextNode GetRootContext()
		{
			// Reads the scope of clip 0, so it assumes clip 0 belongs to the root, which is the
			// layout Solve checks for.
			return this.m_solutionContext.GetScope(m_clips[0].Context.Scope).Context;
		}

		/// <summary>
		/// Returns true if the timeline has clips not interrupted. 
		/// </summary>
		public bool IsTimelinePlaying()
		{
			// True only when the timeline is not paused and at least one clip is playing. Together
			// with IsTimelinePaused, this makes IsTimelinePlayingOrPaused reduce to
			// TotalClipsPlaying > 0, so a paused timeline with zero clips reports false
			// everywhere.
			return !this.IsPaused && !this.IsTimelineStopped();
		}

		/// <summary>
		/// Returns true if the timeline has clips and is paused.
		/// </summary>
		public bool IsTimelinePaused()
		{
			return this.IsPaused && this.TotalClipsPlaying > 0;
		}

		public bool IsTimelinePlayingOrPaused()
		{
			return this.IsTimelinePlaying() || this.IsTimelinePaused();
		}

		/// <summary>
		/// Returns true if the timeline has no clips running.
		/// </summary>
		public bool IsTimelineStopped()
		{
			return this.TotalClipsPlaying <= 0;
		}

		/// <summary>
		/// Returns true if the clip is not interrupted and not paused.
		/// </summary>
		/// <param name="i"></param>
		public bool IsClipActive(int i)
		{
			return this.IsClipActive((ClipIndex)i);
		}
		
		public bool IsClipActive(ClipIndex i)
		{
			// Requires a playing timeline, a valid index and a status whose integer value is above
			// zero, so statuses at zero or below count as inactive.
			return this.IsTimelinePlaying() && i != ClipIndex.Invalid && (int)this.ClipStates[i].Status > 0;
		}

		public MonoBehaviour GetBehaviourContext()
		{
			// The `as` cast yields null when the root component is not a MonoBehaviour.
			return this.GetRootContext().Component as MonoBehaviour;
		}
		#endregion Getters

		#region High-level API

		public NodeIndex FirstStopNodeIndex()
		{
			// Counts the nodes before the first Stop node. For Start, Regular, Stop the result is
			// 2; with no Stop node at all it equals the node count.
			int   first = 0;
			foreach (TimelineNode node in this.Nodes)
			{
				if (node.IsStop(out _)) break;
				++first;
			}
			
			return (NodeIndex) first;
		}
		
		public NodeIndex FirstStartNodeIndex()
		{
			// Works the same way for the first Start node, and returns the node count when no
			// Start node exists.
			int   first = 0;
			foreach (TimelineNode node in this.Nodes)
			{
				if (!node.IsStart(out _)) 
					++first;
				else break;
			}
			
			return (NodeIndex) first;
		}

		public float GetLocalTimeF(ClipIndex ndx)
		{
			return (float) GetLocalTime(ndx);
		}

		public int GetClipCount()
		{
			return this.m_clipCount;
		}
		
		public int GetEventCount()
		{
			return this.m_eventCount;
		}

		public int GetNodeCount()
		{
			return this.m_nodeCount;
		}

		public EventListEnumerable EventsOfClip(ClipData clip)
		{
			// A null clip gives a default enumerable instead of scanning.
			if (clip.IsNull)
				return default;
			
			Span<TimelineEvent> events    = this.Events;
			EventIndex          first     = EventIndex.Invalid;
			
			// Walks j from Length-1 down to 0. Pushing each match onto the front leaves the chain
			// in ascending order: matches 1, 4 and 6 produce 1 -> 4 -> 6 -> Invalid.
			for (int j = events.Length; j --> 0;)
			{
				ref TimelineEvent evt = ref events[j];
				if (evt.ClipIndex != clip.ThisIndex) continue;
				evt.NextEventIndex = first;
				first = (EventIndex) j;
			}

			return new EventListEnumerable(first, events);
		}

		public NodeIndex FindMatchingStartNodeIndex(TimelineItemRecord r, bool enforce = false)
		{
			return FindMatchingStartNodeIndex(r.Parent.Id, enforce);
		}

		public NodeIndex FindMatchingStartNodeIndex(EntityId id, bool enforce = false)
		{
			foreach (ref TimelineNode node in this.Nodes)
			{
				if (node.IsStart(out ClipData clip) && clip.Parent.Id == id)
					return node.Index;
			}

			if (enforce)
				Debug.LogError("No node!");
			return NodeIndex.Invalid;
		}

		public void PrepareForPlayback(ITimelineEntity timeline, PlaybackHandle owner, bool isPreview)
		{
			this.PlayingClipsHead   = ClipIndex.Invalid;
			this.TotalClipsPlaying  = 0;
			this.IsPreview          = isPreview;
			this.ShouldRestart      = false;
			this.Timeline           = timeline;
			this.Owner              = owner;
		}

		public void Destroy()
		{
			this.Dispose();
		}

		public void Reset(bool resetTime = true)
		{
			// RestartFor and SeekAssert run before CurrentTime is set to zero, so they still see
			// the previous time.
			if (resetTime)
			{
				this.RestartFor();
				this.SeekAssert();
				this.CurrentTime = 0.0;
			}

			this.ShouldRestart      = false;
			this.Callbacks          = null;
			// Drops the playing list without clearing its links. SetClipPlaying overwrites a
			// clip's PlayingIndex when that clip is pushed again.
			this.PlayingClipsHead   = ClipIndex.Invalid;
			this.TotalClipsPlaying  = 0;
			this.InterruptedScopes  = 0;
			this.IsPaused           = false;
		}

		public void SetClipPlaying(ClipIndex index)
		{
			ref ClipState state   = ref ClipStates.AsSpan()[index];
			state.PlayingIndex    = this.PlayingClipsHead;
			this.PlayingClipsHead = index;
			this.TotalClipsPlaying++;
		}

		public void SetClipNotPlaying(ClipIndex index)
		{
			ClipIndex previous = ClipIndex.Invalid;
			for (ClipIndex i = this.PlayingClipsHead; i != index; i = this.ClipStates[i].PlayingIndex)
				previous = i;
			if (previous == ClipIndex.Invalid)
				this.PlayingClipsHead = this.ClipStates[index].PlayingIndex;
			else
				ClipStates.AsSpan()[previous].PlayingIndex = this.ClipStates[index].PlayingIndex;
			this.TotalClipsPlaying--;
		}

		/// <summary>
		///     Returns the estimated duration of this node.
		/// </summary>
		/// <param name="node">Node reference.</param>
		/// <param name="fallbackValue">Fallback value, if the estimate lowers than it.</param>
		public double GetEstimate(ref TimelineNode node, double? fallbackValue = null)
		{
			var      clip    = this.Timeline.Clips[this.Clips[node.ClipIndex].ThisIndex];
			TimeSpan offset  = clip.Play.SpeedEstimate * (uint)node.AnimationOffset;
			double   minimum = (clip.IsInfinite ? fallbackValue.GetValueOrDefault() : clip.EstimatedDuration.TotalSeconds);
			if (!fallbackValue.HasValue || offset.TotalSeconds >= minimum)
			{
				return offset.TotalSeconds;
			}

			return fallbackValue.Value;
		}

		/// <summary>
		///     Returns the estimated duration of a node given its index.
		/// </summary>
		/// <param name="ndx">Node reference.</param>
		/// <param name="fallbackValue">Fallback value, if the estimate lowers than it.</param>
		public double GetEstimate(NodeIndex ndx, double? fallbackValue = null)
		{
			// Passes a ref into the Nodes span, so the overload reads the stored node itself.
			return GetEstimate(ref this.Nodes[ndx], fallbackValue);
		}

		public void PushRootStartEvent(double? offset = null)
		{
			this.ActiveEvents.Add(new ActiveEvent {
				Index = m_events[0].CurrentEvent,
				Value = 0.0,
				IsStartOrConditionalStartTime = true,
				IsSolverEvent = true
			});
		}
		
		public void PushEvent(ActiveEvent evt)
		{
			ActiveEvents.Add(evt);
		}
		#endregion Getters
		
		public void Dispose()
		{
			if (this.IsDisposed) 
				return;
			
			this.IsDisposed = true;
			
			for (int i = 0; i < this.m_clipCount; i++) 
				this.m_clips[i].Dispose();

			// The head is checked against ClipStates.Length before the list is walked.
			if (this.PlayingClipsHead != ClipIndex.Invalid && this.PlayingClipsHead < this.ClipStates.Length)
			{
				for (ClipIndex index = this.PlayingClipsHead; index != ClipIndex.Invalid; index = this.ClipStates[index].PlayingIndex)
				{
					ClipStates.AsSpan()[index].Node = null;
					ClipStates.AsSpan()[index].Data = null;
				}
			}

			if (Play.PlayerSingleton.IsPlaybackActive(this))
			{
				Play.PlayerSingleton.HaltCurrentlyPlayingSolution(this);
			}

			Key.Dispose();

			SolutionContext.Pool.Despawn(m_solutionContext);
			
			this.Callbacks           = null;
			this.ClipStates.Dispose();
			ClipStates = default;
			
			this.ActiveEvents.Dispose();
			ActiveEvents = default;
			
			this.DispatchFrameEvents.Dispose();
			DispatchFrameEvents = default;
			
			this.RecordRanges.Dispose();
			RecordRanges = default;
			
			// Timeline must still be set at this point, because SetSolved(null) is called through
			// it before the field is cleared.
			this.Timeline.SetSolved(null);
			this.Timeline          = null;
			
			SolvedTimeline.Pool.Despawn(this);
		}
		
		#region Helpers

		private static int StableBinarySearchInsertPosition(ref PooledList<ActionRecord> records, double timeOffset)
		{
			var input = records.AsNativeArrayFromStart(true);
			
			int n = input.Length;
			// Returns 0 right away when the list is empty or every record is later than the new
			// one.
			if (n == 0 || input[0].TimeOffset > timeOffset)
				return 0;

			int lo = 0;
			int hi = n - 1;

			while (lo <= hi)
			{
				// The midpoint is computed in uint so that hi + lo cannot overflow.
				int mid = (int) (((uint) hi + (uint) lo) >> 1);
				if (input[mid].TimeOffset <= timeOffset + c_epsilon)
					lo = 1 + mid;
				else
					hi = mid - 1;
			}

			if (input[hi].TimeOffset <= timeOffset + c_epsilon)
				return 1 + hi;

			return hi;
		}

		private double GetLocalTime(ClipIndex ndx)
		{
			return this.Timeline.Clips[this.m_clips[ndx].ThisIndex].Play.LocalTime;
		}

		private void BuildKeypoint(NodeIndex nodeIndex)
		{
			switch (this.m_nodes[nodeIndex].Kind)
			{
				case TimelineNodeKind.Start:
				{
					PushRootStartEvent();
					break;
				}

				case TimelineNodeKind.ConditionalStart:
				{
					PushRootStartEvent();
					break;
				}

				case TimelineNodeKind.ConditionalRoot:
				{
					PushRootStartEvent();
					break;
				}
			}
		}

		private ClipIndex GetClosestMaxGroup(ClipIndex index)
		{
			if (this.m_clips[index].Cause != ClipConstraintCause.Negative)
				return this.m_clips[index].ThisIndex;
			foreach (ref TimelineNode node in this.Nodes)
			{
				if (node.LinksWithCurrentKind && node.SelfTarget == index)
					return node.Target ?? ClipIndex.Invalid;
			}

			throw new InvalidOperationException("Couldn't find the related positive constraint for " + index + "!");
		}

		private void BuildRegular(NodeIndex nodeIndex, int rangeIndex, double timeOffset)
		{
			ref TimelineNode node = ref Nodes[nodeIndex];

			if (!node.LinksWithCurrentKind)
				return;
			
			var startGroup = TimelineNodeKindHelpers.KindToGroup(Nodes[node.StartNode].Kind);
			bool isConstraint = startGroup == TimelineNodeGroup.PositiveConstraint || startGroup == TimelineNodeGroup.NegativeConstraint;
			// Held by ref so that changes to MinGroup and MaxGroup are written back into
			// RecordRanges.
			ref ActionRecordsRange range = ref RecordRanges.AsSpan()[rangeIndex].range;

			if (isConstraint && Nodes[node.StartNode].ClipIndex == rangeIndex)
			{
				ClipIndex maxGroupClip = this.GetClosestMaxGroup(range.MaxGroup);
				NodeIndex donorNode = m_clips[maxGroupClip].DonorNode;
				if (donorNode != NodeIndex.Invalid)
				{
					// MaxGroup only moves downward here, and the stop record is added only when
					// that lowering actually happens.
					if (range.MaxGroup > startGroup)
					{
						range.MaxGroup = startGroup;
						AddMaxConstraintStopWithOffset(maxGroupClip, donorNode, rangeIndex, timeOffset);
					}

					if (maxGroupClip == m_clips[node.SelfTarget].Time.ConstraintBase && m_nodes[donorNode].ClipIndex == range.MinGroup)
						CreateRecordFromNode(rangeIndex, ref this.Nodes[donorNode], timeOffset);
				}

				// When the resolved max-group clip is not this node's target, the node itself gets
				// no record.
				if (maxGroupClip != node.SelfTarget)
					return;
			}

			if (node.IsStop(out _))
			{
				range.MinGroup = node.TargetGroup;
				if (!isConstraint || range.MaxGroup > range.MinGroup)
					return;
			}

			CreateRecordFromNode(rangeIndex, ref node, timeOffset);
		}

		public void ClearHandles()
		{
			if (!Play.PlayerSingleton.IsPlaybackActive(this) || m_handlesCleared)
				return;
			m_handlesCleared = true;
			Play.PlayerSingleton.HaltCurrentlyPlayingSolution(this);
		}

		private void AddMaxConstraintStopWithOffset(ClipIndex index, NodeIndex stopNode, int rangeIndex, double offset)
		{
			for (int i = 0; i < AllRecords.Length; ++i)
			{
				ref ActionRecord record = ref AllRecords.AsSpan()[i];
				if (record.NodeIndex == stopNode && record.Time.RangeIndex == rangeIndex)
				{
					return;
				}
			}

			if (offset < 0.0)
				offset = 0.0;
			ClearHandles();
			ActionRecord stopRecord = default(ActionRecord);
			stopRecord.TimeOffset = offset;
			stopRecord.SetValues(stopNode, this.m_clips[index].Timescale);
			stopRecord.Time.RangeIndex = rangeIndex;
			int position = StableBinarySearchInsertPosition(ref AllRecords, offset);
			AllRecords.InsertAt(position, stopRecord);
			++this.RecordRanges.AsSpan()[rangeIndex].range.From;
		}

		private void CreateRecordFromNode(int rangeIndex, ref TimelineNode node, double offset)
		{
			ref ClipData clipData = ref ClipStates.AsSpan()[node.ClipIndex].Data;
			ref ActionRecord record = ref this.AllRecords.Emplace();
			record.NodeIndex   = node.Index;
			record.TimeOffset  = offset;
			record.SetValues(clipData.SubIndex, clipData.Timescale);
			record.Time.RangeIndex = rangeIndex;
			ClearHandles();
		}
		
		/// <summary>The first clip after <paramref name="after"/> (in clip order) that <paramref name="parent"/> holds and whose item is a <typeparamref name="T"/>.</summary>
		private ClipData FindChildClip<T>(ClipIndex parent, ClipIndex after)
		{
			for (int i = after + 1; i < m_clipCount; i++)
				if (m_clips[i].Container == parent && m_clips[i].ItemRef?.Value is T)
					return m_clips[i];
			return null;
		}

		public ClipData FindMatchingClip(EntityId id, bool enforce = false)
		{
			int i = 0;
			while (i < this.m_eventCount)
			{
				ref ClipData clip = ref (this.Clips[this.m_events[i].ClipIndex]);
				if (clip.Parent.EntityId == id && id != EntityId.Nothing) // Nothing: an item in no scope
					return clip;
				++i;
			}

			if (enforce)
				Debug.LogError(
					$"Did not find a match for your ID {id.ToString()}. This needs urgent solving!",
					InstanceBag.Application);
					
			return null;
		}

        public static void PrintNode(Span<ClipData> clips, Span<TimelineNode> nodes, NodeIndex nodeIndex, int depth, StringBuilder sb)
        {
            if (nodeIndex == NodeIndex.Invalid)
                return;
            sb.Append("  ");
            ClipIndex clipIndex = nodes[nodeIndex].ClipIndex;
            NodeIndex startNode = nodes[nodeIndex].StartNode;
            nodes[nodeIndex].StartNodeIndex();
            if (startNode == NodeIndex.Invalid)
            {
                sb.AppendFormat("Node{0} ({1}, {2})", nodeIndex, nodes[nodeIndex].Kind, nodes[nodeIndex].AnimationOffset.ToString());
                PrintNode(clips, nodes, clips[clipIndex].DonorNode, depth + 1, sb);
            }
            else
            {
                sb.AppendFormat("Node{0} ({1}, {2} of Node{3})", nodeIndex, nodes[nodeIndex].Kind, nodes[nodeIndex].AnimationOffset.ToString(), startNode);
                nodeIndex = startNode;
            }
        }
        
        public static void PrintSolution(string title, StringBuilder sb, double ms, SolvedTimeline solution)
        {
	        sb.AppendLine($"{title} (Total Time {ms}ms):");
            sb.AppendFormat("- Clips ({0})\n", solution.m_clipCount);
	        
            for (var i = 0; i < solution.m_clipCount; i++)
            {
                ref ClipData clip = ref solution.m_clips[i];
                var entity = solution.Timeline.Clips[clip.ThisIndex];
                sb.Append($"  Clip{clip.ThisIndex} ({entity.Cause}) => ");
                PrintNode(solution.Clips, solution.Nodes, clip.DonorNode, 0, sb);
                ClipIndex target    = solution.m_nodes[clip.DonorNode].Target ?? ClipIndex.Invalid;
                sb.Append($" -> {{{target}}}");
                sb.Append("\n");
            }
            
            sb.AppendLine($"- Nodes ({solution.m_nodeCount})");
            
            for (var i = 0; i < solution.m_nodeCount; i++)
            {
                TimelineNode node = solution.m_nodes[i];
                var clip = solution.Timeline.Clips[node.ClipIndex];
                sb.Append($"  Node{node.Index} ({node.Kind}" + 
                          $" {node.AnimationOffset.ToString()}" +
                          $" Target{ClipIndex.ToString(node.Target)})" +
                          $" @Clip{node.ClipIndex} ({clip.Cause} {clip.Duration.ToString()}) -> ({node.SelfTarget})");
                if (NodeIndex.IsValid(node.StartNode))
                    sb.Append($" starts from Node{node.StartNode}");
                sb.Append("\n");
            }

            sb.AppendLine($"- Ranges ({solution.RecordRanges.Length})");

            for (var i = 0; i < solution.RecordRanges.Length; i++)
            {
                (EventIndex eventIndex, ActionRecordsRange range) = solution.RecordRanges[i];
                PrintRange(sb, solution, i, eventIndex, range);
            }
            
            sb.AppendLine();
        }
        
		public static void PrintQueue(string title, StringBuilder sb, double ms, SolvedTimeline solution, List<ActionRecord> records)
		{
			sb.AppendLine($"{title} (Total Time {ms}ms, {solution.Timescale.ToString()}):");

			bool        printed                  = false;
			
			foreach (ref TimelineEvent kp in solution.Events)
			{
				printed = false;
				NodeIndex eventRootNodeIndex = kp.NodeIndex;

				ref TimelineNode eventRootNode = ref solution.m_nodes[eventRootNodeIndex];

				sb.Append(
					$"Event{kp.Index} => Node{eventRootNode.Index} @Clip{eventRootNode.ClipIndex} => ({eventRootNode.Kind}" +
					$" {eventRootNode.AnimationOffset}" +
					$" {(kp.IsDone || NodeIndex.IsValid(kp.CurrentEvent) ? "has been handled" : "Pending until " + eventRootNode.GetEstimate(in kp.Timescale) + "ms")})");

				foreach (ActionRecord record in records)
				{
					if (record.NodeIndex != eventRootNodeIndex)
						continue;

					sb.Append($"\n  - Target{record.Time.Index} {record} ");

					int index = record.OwnerClipIndex;

					// The chain stops at index 0 or below, so node 0 is never printed as a link.
					while (index > 0)
					{
						ref TimelineNode tlNode = ref solution.m_nodes[index];

						sb.Append($"<= Node{tlNode.Index} @Clip{tlNode.ClipIndex} ({tlNode.Kind} {tlNode.AnimationOffset}) ");
						index = tlNode.CreatorClipIndex;
					}

					printed = true;
				}

				if (printed)
					sb.AppendLine();
				else
					sb.AppendLine(" - None");
			}
		}

		public static void PrintRecord(StringBuilder sb, SolvedTimeline solution, ref ActionRecord record)
		{
			sb.Append(
				$"Target{record.OwnerClipIndex} {record.NodeIndex} {solution.AllRecords.ArrayIndexOf(record)} {record.Type} {record.ActionTarget} {{{record.Value}}} " +
				$"(at {record.TimeOffset}ms)");

			if (record.Type != ActionRecordType.FastForward)
				sb.AppendLine();

		
            if (record.LastRecordOnNode)
				sb.AppendLine("(OnNodeEnd)");
			else if (record.FirstRecordOnNode)
				sb.AppendLine("(OnNodeStart)");
		}

		public static void PrintRange(StringBuilder sb, SolvedTimeline solution, int rangeIndex, EventIndex evtIndex, ActionRecordsRange range)
		{
			sb.AppendLine($"  - {rangeIndex} {evtIndex} {range.MinGroup} -> {range.MaxGroup} [{range.From} -> {range.To}]");
		}

		public static void PrintTestInstantiation(StringBuilder sb, SolvedTimeline solution)
		{
		}
		#endregion Helpers

	}
}
