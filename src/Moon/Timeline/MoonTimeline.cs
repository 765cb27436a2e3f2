using System.Collections.Generic;
using UnityEngine;

namespace Moon.Timeline {
	/// <summary>
	/// A timeline on a GameObject: it holds one record per child entity (its id, the item and the constraints on
	/// its start and end), is built into a <see cref="ConstraintsTree"/>, solved and played by the timeline loop.
	/// </summary>
	public partial class MoonTimeline : TimelineEntityGroup, ITimelineScope, ITimelineGroup {
		[SerializeField] private List<TimelineItemRecord> m_records = new();
		[SerializeField] private bool m_hasCustomContentEnd;
		[SerializeField] private float m_timescale = 1f;

		private TimelineRoot m_root;
		private SolvedTimeline m_solved;
		private ContextNode m_context;

		public List<TimelineItemRecord> Records => m_records;

		public SolvedTimeline Solved => m_solved;

		/// <summary>The context the timeline is built and played in: this component.</summary>
		public ContextNode TimelineContext => m_context ??= new ContextNode(this);

		public TimelineRoot Root => m_root;

		public double Timescale {
			get => m_timescale;
			// Stored as a float, so a double set here is narrowed and loses precision beyond
			// float.
			set => m_timescale = (float)value;
		}

		/// <summary>A root timeline reports its solution's state; a timeline nested in another one, its own clip's.</summary>
		public bool IsPlaying => m_solved != null ? m_solved.IsTimelinePlaying() : PlaybackHandle.IsClipPlaying();

		public bool IsPlayingOrPaused => m_solved != null ? m_solved.IsTimelinePlayingOrPaused() : PlaybackHandle.IsClipPlayingOrPaused();

		public bool IsStopped => m_solved != null ? m_solved.IsTimelineStopped() : !PlaybackHandle.IsClipPlayingOrPaused();

		/// <summary>Seconds from the timeline's start to the end of its content, as solved (infinite while an end waits on an event).</summary>
		public float Duration {
			get {
				if (m_solved != null)
					return (float)m_solved.Clips[0].Duration;
				// With no solution, a throwaway one is built and solved only to read the root
				// clip's duration, then disposed. Build also replaces Root as a side effect.
				Build(TimelineContext);
				SolvedTimeline solved = SolvedTimeline.Solve(this, TimelineContext);
				// A solve that returns null gives a duration of 0.
				float duration = solved != null ? (float)solved.Clips[0].Duration : 0f;
				solved?.Dispose();
				return duration;
			}
		}

		public float CurrentTime => m_solved != null ? (float)m_solved.CurrentTime : 0f;

		public int Count => m_records.Count;

		public ITimelineItemRecord this[int i] {
			get => m_records[i];
			set => m_records[i] = (TimelineItemRecord)value;
		}

		public EntityId Id => EntityId;

		public object ScopeData => this;

		public virtual bool HasCustomContentEnd(ContextNode ctx) => m_hasCustomContentEnd;

		/// <summary>
		/// Adds a child entity with its constraints, under a new id.
		/// </summary>
		public TimelineItemRecord AddEntity(ITimelineItem item, TimelineConstraint start, TimelineConstraint end) {
			// The item takes the record's id and this timeline as parent, so the record and the
			// item always agree on the id.
			var record = new TimelineItemRecord(item, this) { Id = this.GetNextEntityId(), StartConstraint = start, EndConstraint = end };
			item.EntityId = record.Id;
			item.ITimelineEntityParent = this;
			m_records.Add(record);
			return record;
		}

		/// <summary>
		/// Builds the constraints tree of the timeline in a context (done by the loop before it solves it).
		/// </summary>
		public ConstraintsTree Build(ContextNode ctx) {
			// A null context falls back to this timeline's own context.
			ConstraintsTree tree = TimelineFactory.BuildTimeline(this, ctx ?? TimelineContext);
			m_root = new TimelineRoot(tree);
			return tree;
		}

		public void SetSolved(SolvedTimeline solved) {
			m_solved = solved;
			// Clip index 0 is the root clip. Clearing the solution resets the handle to default.
			PlaybackHandle = solved != null ? new PlaybackHandle(solved, (ClipIndex)0) : default;
		}

		public T GetEntityPad<T>() where T : class {
			// Record items are searched first, in record order, and the first match wins. Only
			// then is a component on this object used.
			foreach (TimelineItemRecord r in m_records)
				if (r.TimelineItem is T pad)
					return pad;
			return GetComponent<T>();
		}

		public string GetObjectReferenceIdForPad(Transform target, Constraint type) => $"{target.gameObject.ExpensiveFullName()}:{type}";

		public void StartPlayback() {
			// The loop delegates stay null until the timeline system is enabled. Until then only
			// an error is logged and nothing plays.
			if (StartPlaybackViaTheLoop is null) {
				Debug.LogError($"Timeline system is not enabled refer to documentation for detailed information.");
				return;
			}

			StartPlaybackViaTheLoop(this, TimelineContext);
		}

		public void StopPlayback() => StopPlaybackViaTheLoop?.Invoke(this);

		/// <summary>A timeline destroyed while it plays stops, and its solution goes back to its pool.</summary>
		protected override void OnDestroy() {
			// Playback stops before the solution goes back to its pool, so the stop still runs
			// against a live solution.
			StopPlayback();
			m_solved?.Dispose();
			base.OnDestroy();
		}

		public void PausePlayback() => PausePlaybackViaTheLoop?.Invoke(this);

		public void ResumePlayback() => ResumePlaybackViaTheLoop?.Invoke(this);

		public void PostEvent(int eventId) => PostEvent(new EntityEvent(eventId));
	}
}
