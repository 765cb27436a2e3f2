using System;
using System.Collections.Generic;
using Moon.Timeline;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Moon.Timeline.Tests
{
	/// <summary>
	/// A scene of the host stand-in for one test: cleared before and after, with the errors it logs and the
	/// starts and stops the timeline notifier hears.
	/// </summary>
	public abstract class Scene : IDisposable
	{
		protected readonly List<string> Errors = new();
		protected readonly List<string> Heard = new();

		protected Scene()
		{
			// Clears host state left by an earlier test before this one builds its own.
			Host.Clear();
			Application.logMessageReceived += OnLog;
			MoonTimelineNotifier.OnTimelineEventFired += OnFired;
		}

		public void Dispose()
		{
			// Unsubscribing stops a finished test's lists from hearing the next test.
			Host.Clear();
			Application.logMessageReceived -= OnLog;
			MoonTimelineNotifier.OnTimelineEventFired -= OnFired;
		}

		private void OnLog(string condition, string stackTrace, LogType type)
		{
			// Errors, asserts and exceptions are counted. Logs and warnings are ignored.
			if (type != LogType.Log && type != LogType.Warning)
				Errors.Add(condition);
		}

		private void OnFired(ITimelineItem item, ContextNode context, MoonTimelineNotifier.Action action) =>
			Heard.Add($"{action} {item?.Name?.Split(" :: ")[^1]}");

		/// <summary>
		/// Without this system, playing only logs "Timeline system is not enabled".
		/// </summary>
		protected static void EnableTimelineSystem() => new GameObject("Timeline system").AddComponent<MoonTimelineSystem>();

		protected static MoonTimeline NewTimeline(string name = "Timeline") => new GameObject(name).AddComponent<MoonTimeline>();

		/// <summary>A child entity on its own GameObject under the timeline, with its constraints.</summary>
		protected static T Add<T>(MoonTimeline timeline, string name, TimelineConstraint start, TimelineConstraint end) where T : TimelineEntity
		{
			var go = new GameObject(name);
			go.transform.SetParent(timeline.transform);
			var entity = go.AddComponent<T>();
			timeline.AddEntity(entity, start, end);
			return entity;
		}

		protected static TimelineConstraint On(EntityId entity, int eventId, float offset = 0f)
		{
			var constraint = new TimelineConstraint();
			constraint.ConstrainTo(entity, offset, eventId);
			return constraint;
		}

		/// <summary>
		/// An offset from the entity's own start, so the entity lasts that many seconds.
		/// </summary>
		protected static TimelineConstraint Length(float seconds) => On(EntityId.Self, EventId.EntityStart, seconds);

		/// <summary>
		/// Constrained to EntityId.Nothing: the entity has no end of its own.
		/// </summary>
		protected static TimelineConstraint Nothing => On(EntityId.Nothing, EventId.EntityStop);

		/// <summary>The scene's PlayMoonTimeline, loaded with its timeline: its Awake starts it.</summary>
		protected static void Play(MoonTimeline timeline) => Host.Load<PlayMoonTimeline>(new GameObject("Player"), ("m_timeline", timeline));

		/// <summary>
		/// At the default 0.1 s per frame, 10 frames = 1 s.
		/// </summary>
		protected static void Frames(int count, float deltaTime = 0.1f)
		{
			for (int i = 0; i < count; i++)
				Host.Step(deltaTime);
		}
	}
}
