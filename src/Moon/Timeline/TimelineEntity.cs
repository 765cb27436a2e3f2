/*
 * A MonoBehaviour base for timeline-driven entities: it registers with MoonUpdateManagerD in Awake
 * and unregisters in OnDestroy. While playing, its OnUpdate replaces the frame delta with how far
 * its clip's local time advanced. Do changes the playback state on Start, Stop, Pause and Resume
 * and calls the matching virtual hook. Events are posted through static delegates that are null
 * until assigned; when a delegate is unset, an error is logged and the event is dropped.
 */
using System;
using Moon;
using Moon.Timeline;
using Moon.Timeline.Constraints;
using UnityEngine;

namespace Moon.Timeline {
	public class TimelineEntity : MonoBehaviour, ITimelineEntity, IUpdateHandlerWithExecutionOrderOffset, ISuspendable, ICall {
		public static bool DebugTimeline;

		[HideInInspector]
		public TimelineEntity LeftPadEntity;

		[HideInInspector]
		public TimelineEntity RightPadEntity;

		[NonSerialized] private int m_instanceId;

		[NonSerialized] private bool m_instanceIdCached;

		private bool m_executionOrderCached;
		private int m_executionOrder;

		public static Action<TimelineEntity, ContextNode> StartPlaybackViaTheLoop;
		public static Action<TimelineEntity, ContextNode> StartTimelineNextFrame;
		public static Action<TimelineEntity> StopPlaybackViaTheLoop;
		public static Action<TimelineEntity> PausePlaybackViaTheLoop;
		public static Action<TimelineEntity> ResumePlaybackViaTheLoop;
		public static Action<MoonTimeline> OpenTimelineWindowInEditor;
		public static Action<PlaybackHandle, int, double> PostEventViaTheLoop;
		public static Action<PlaybackHandle, int, double> PostEventAtLocalTimeImpl;
		public static Action<SolvedTimeline> InspectSolution = playback => { };

		/// <summary>
		/// Set true by Start and Resume and false by Stop and Pause; it gates both CanUpdate and
		/// the local-time delta in OnUpdate.
		/// </summary>
		protected bool m_canUpdate = false;

		/// <summary>
		/// Clip local time seen at the previous update; Start resets it to zero, so the first delta
		/// is measured from the clip's start.
		/// </summary>
		private double m_updatedLocalTime;

		private SuspendableMask m_suspensionMask;

		private PlaybackHandle m_playback;

		/// <summary>
		/// Caches GetInstanceID on the first read and returns the stored value afterwards.
		/// </summary>
		public virtual int Hash {
			get {
				if (!m_instanceIdCached) {
					m_instanceId = GetInstanceID();
					m_instanceIdCached = true;
				}
				return m_instanceId;
			}
		}

		public bool ShowSampling {
			get => MoonTimelineSettings.Instance.ShowSampledValues;
			set => MoonTimelineSettings.Instance.ShowSampledValues = value;
		}

		public string Name {
			get => Hash + " :: " + name;
		}

		public string VeryExpensiveFullNameDontUseForAnythingOtherThanDebugPlease {
			get => GetType().Name + ":" + Hash + " :: " + name;
		}

		/// <summary>
		/// The Normal category maps to LateProgress and any other category maps to Progress; the
		/// base UpdateCategory returns the enum's default value.
		/// </summary>
		public virtual UpdateType UpdateType {
			get => UpdateCategory == UpdateCategory.Normal ? UpdateType.LateProgress : UpdateType.Progress;
		}

		public virtual UpdateCategory UpdateCategory => default;

		protected virtual void OnPausePlayback() { }

		protected virtual void OnResumePlayback() { }

		protected virtual void OnStartPlayback() { }

		protected virtual void OnStopPlayback() { }

		public virtual void OnUpdateEntity(float deltaTime) { }

		/// <summary>
		/// When updating is allowed and the playback handle is valid and not disposed, the incoming
		/// deltaTime is replaced by the clip's local-time advance. That advance is clamped at zero,
		/// so a backward jump yields no negative delta; for example, a local time of 2.5 after 2.0
		/// gives 0.5. Otherwise the passed deltaTime goes through unchanged.
		/// </summary>
		public void OnUpdate(float deltaTime) {
			if (m_canUpdate && m_playback.IsValid && !m_playback.Playback.IsDisposed) { // how far the clip's own time advanced: from its start, up to its stop
				double localTime = new TimelineClip(m_playback.Playback, m_playback.ClipIndex).LocalTime;
				deltaTime = (float)Math.Max(0.0, localTime - m_updatedLocalTime);
				m_updatedLocalTime = localTime;
			}
			OnUpdateEntity(deltaTime);
		}

		public virtual bool CanUpdate() => m_canUpdate;

		protected virtual void Awake() {
			RegisterUpdateHandler();
		}

		protected virtual void OnDestroy() {
			UnregisterUpdateHandler();
		}

		public void RegisterUpdateHandler() {
			MoonUpdateManagerD.RegisterUpdateHandler(this);
		}

		private void UnregisterUpdateHandler() {
			MoonUpdateManagerD.UnregisterUpdateHandler(this);
		}

		public bool IsSuspended {
			get => m_suspensionMask != SuspendableMask.None;
			set { }
		}

		public SuspendableMask Mask {
			get => m_suspensionMask;
			set => m_suspensionMask = value;
		}

		public int ExecutionOrderOffset {
			get => m_executionOrder;
		}

		public virtual void SynchronizeData(MoonTimeline timeline, TimelineItemRecord record) { }

		protected virtual void OnValidate() { }

		public virtual void SynchronizePad(MoonTimeline timeline, TimelineItemRecord record, TimelineEntity entity, Constraint type) { }

		public PlaybackHandle PlaybackHandle {
			get => m_playback;
			set => m_playback = value;
		}

		/// <summary>
		/// Resume keeps the stored local time, so the next delta is measured from the last update
		/// before the pause. Stop calls OnUpdate(0f) while the flag is still set, so OnUpdate
		/// replaces that zero with the clip's remaining local-time advance. It does this only when
		/// the entity is not suspended, then clears the flag.
		/// </summary>
		public virtual void Do(EntityAction action) {
			if (action == EntityAction.Start) {
				m_canUpdate = true;
				m_updatedLocalTime = 0.0;
				OnStartPlayback();
			} else if (action == EntityAction.Stop) {
				if (CanUpdate() && !IsSuspended)
					OnUpdate(0f); // the part of the frame up to the stop
				m_canUpdate = false;
				OnStopPlayback();
			} else if (action == EntityAction.Pause) {
				m_canUpdate = false;
				OnPausePlayback();
			} else if (action == EntityAction.Resume) {
				m_canUpdate = true;
				OnResumePlayback();
			}
		}

		/// <summary>The entity's id in its timeline.</summary>
		public EntityId EntityId { get; set; } = EntityId.Nothing;

		public ITimelineScope ITimelineEntityParent { get; set; }

		/// <summary>The context the entity plays in (its timeline's).</summary>
		public ContextNode Context => m_playback.IsValid ? m_playback.Context : null;

		public virtual void MakeTimeline(ClipIndex self, ref ConstraintsTreeBuilder fn, ref ContextNode ctx) { }


		/// <summary>
		/// Each event is stamped with TimelineClock.Time at the moment it is posted.
		/// </summary>
		private void PostEventId(int eventId) {
			if (PostEventViaTheLoop is null) {
				Debug.LogError($"Timeline system is not enabled refer to documentation for detailed information.");
				return;
			}

			PostEventViaTheLoop(m_playback, eventId, TimelineClock.Time);
		}

		/// <summary>
		/// The enum value is converted to an int id through NumberCache.Converter and then posted
		/// like any other event id.
		/// </summary>
		public void PostEvent<TEnum>(TEnum evt) where TEnum : struct, Enum {
			PostEventId(NumberCache.Converter.ToInt32(evt));
		}

		public void PostEvent(EntityEvent evt) {
			PostEventId(TimelineEvents.Converter.ToId(evt));
		}

		public void PostContentEnd() {
			PostEventId(TimelineEvents.CONTENT_END);
		}

		/// <summary>
		/// Unlike PostEvent, the caller supplies the time, which is passed on as local time instead
		/// of the current clock time.
		/// </summary>
		public void PostEventInLocalTime(EntityEvent evt, double localTime) {
			if (PostEventAtLocalTimeImpl is null) {
				Debug.LogError($"Timeline system is not enabled refer to documentation for detailed information.");
				return;
			}

			PostEventAtLocalTimeImpl(m_playback, TimelineEvents.Converter.ToId(evt), localTime);
		}
	}
}
