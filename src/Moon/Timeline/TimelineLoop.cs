using System.Collections.Generic;
using Moon.Timeline;
using UnityEngine;

namespace Moon
{
	/// <summary>
	/// Access to the timeline loop.
	/// </summary>
	public static class Play
	{
		public static TimelineLoop PlayerSingleton { get; } = new();
	}
}

namespace Moon.Timeline
{
	/// <summary>
	/// Timeline time of the loop: seconds of frames it has run.
	/// </summary>
	public static class TimelineClock
	{
		public static double Time { get; internal set; }
	}

	/// <summary>
	/// The timeline loop: once enabled, it starts timelines (building and solving them), advances the playing
	/// solutions each frame and routes the entities' pause, resume, stop and posted events to them.
	/// </summary>
	public sealed class TimelineLoop
	{
		private readonly List<SolvedTimeline> m_playing = new();
		private readonly List<(TimelineEntity entity, ContextNode context)> m_nextFrame = new();

		public bool IsEnabled { get; private set; }

		public void Enable()
		{
			IsEnabled = true;
			// Enable installs the static TimelineEntity hooks, and Disable clears every one of
			// them, so entities reach the loop only while it is enabled.
			TimelineEntity.StartPlaybackViaTheLoop = StartPlayback;
			TimelineEntity.StartTimelineNextFrame = (entity, context) => m_nextFrame.Add((entity, context));
			TimelineEntity.StopPlaybackViaTheLoop = entity => Route(entity, (s, clip) => s.Stop(clip));
			TimelineEntity.PausePlaybackViaTheLoop = entity => Route(entity, (s, clip) => s.Pause(clip));
			TimelineEntity.ResumePlaybackViaTheLoop = entity => Route(entity, (s, clip) => s.Resume(clip));
			// The time is on the TimelineClock and is turned into playback time by going back from
			// the playback's current time by how long ago it was. For example, with the clock at
			// 10.0, an event time of 9.5 and a current time of 3.0, the event is posted at 2.5.
			TimelineEntity.PostEventViaTheLoop = (handle, eventId, time) =>
				handle.Playback?.Post(handle.ClipIndex, eventId, handle.Playback.CurrentTime - (TimelineClock.Time - time));
			TimelineEntity.PostEventAtLocalTimeImpl = (handle, eventId, localTime) =>
				handle.Playback?.PostAtLocalTime(handle.ClipIndex, eventId, localTime);
		}

		public void Disable()
		{
			IsEnabled = false;
			TimelineEntity.StartPlaybackViaTheLoop = null;
			TimelineEntity.StartTimelineNextFrame = null;
			TimelineEntity.StopPlaybackViaTheLoop = null;
			TimelineEntity.PausePlaybackViaTheLoop = null;
			TimelineEntity.ResumePlaybackViaTheLoop = null;
			TimelineEntity.PostEventViaTheLoop = null;
			TimelineEntity.PostEventAtLocalTimeImpl = null;
			// This iterates a copy so that disposing a solution can change m_playing without
			// breaking the loop.
			foreach (SolvedTimeline solution in m_playing.ToArray())
				solution.Dispose();
			m_nextFrame.Clear();
		}

		public bool IsPlaybackActive(SolvedTimeline solution) => m_playing.Contains(solution);

		public void HaltCurrentlyPlayingSolution(SolvedTimeline solution) => m_playing.Remove(solution);

		/// <summary>
		/// One frame: starts what was asked for the next frame, advances every playing solution, and disposes the
		/// ones whose root clip has stopped.
		/// </summary>
		public void Tick(float deltaTime)
		{
			// The clock moves forward before anything starts, so timelines started this frame see
			// this frame's time.
			TimelineClock.Time += deltaTime;

			(TimelineEntity entity, ContextNode context)[] starting = m_nextFrame.ToArray();
			m_nextFrame.Clear(); // a timeline starting now may ask for another to start next frame
			foreach ((TimelineEntity entity, ContextNode context) in starting)
				StartPlayback(entity, context);

			// This walks a copy because advancing or disposing one solution may start, halt or
			// dispose others during the loop.
			foreach (SolvedTimeline solution in m_playing.ToArray())
			{
				// A solution disposed earlier in this frame, for example by another solution's
				// advance, is skipped.
				if (solution.IsDisposed)
					continue;
				solution.Advance(deltaTime);
				if (solution.IsTimelineStopped())
					solution.Dispose();
			}
		}

		private void StartPlayback(TimelineEntity entity, ContextNode context)
		{
			// A restart disposes the previous solution only when this entity is that solution's
			// timeline. A handle into a clip of another timeline is left as it is.
			if (entity.PlaybackHandle.Playback is { IsDisposed: false } previous && previous.Timeline == (ITimelineEntity)entity)
				previous.Dispose();

			(entity as MoonTimeline)?.Build(context);
			SolvedTimeline solution = SolvedTimeline.Solve(entity, context);
			if (solution == null)
			{
				Debug.LogError($"{entity.Name} has nothing to play: only a timeline with entities can be played.");
				return;
			}

			// Prepare, reset, mark solved and list as playing all happen before Begin, so during
			// Begin the solution already counts as active.
			solution.PrepareForPlayback(entity, new PlaybackHandle(solution, (ClipIndex)0), false);
			solution.Reset();
			((ITimelineEntity)entity).SetSolved(solution);
			m_playing.Add(solution);
			solution.Begin();
		}

		/// <summary>Pause, resume or stop: the whole timeline for its root entity, else the entity's own clip.</summary>
		private static void Route(TimelineEntity entity, System.Action<SolvedTimeline, ClipIndex> action)
		{
			PlaybackHandle handle = entity.PlaybackHandle;
			if (handle.IsValid && !handle.Playback.IsDisposed)
				action(handle.Playback, handle.ClipIndex);
		}
	}

	/// <summary>
	/// The timeline system in a scene: while enabled, the timeline loop runs, once a frame.
	/// </summary>
	public class MoonTimelineSystem : MonoBehaviour
	{
		private void OnEnable() => Play.PlayerSingleton.Enable();

		private void OnDisable() => Play.PlayerSingleton.Disable();

		private void Update() => Play.PlayerSingleton.Tick(Time.deltaTime);
	}
}
