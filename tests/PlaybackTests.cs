/*
 * Plays timelines frame by frame through the Scene host. The tests check when entities start and
 * stop, using the messages collected in Heard and the entities' times. Build makes the A/B/C
 * layout that several tests share. Most tests enable the timeline system first, and one checks
 * what happens without it. Frames steps a fixed time per frame; A being 0.5 s in after five frames
 * shows the default step is 0.1 s.
 */
using System.Text;
using Moon.Timeline;
using UnityEngine;
using Xunit;

namespace Moon.Timeline.Tests
{
	public class PlaybackTests : Scene
	{
		/// <summary>A: 1 s from the start; B: 1 s from 0.5 s after A stops; C: until it posts its content end.</summary>
		private (MoonTimeline timeline, WaitTimelineEntity a, WaitTimelineEntity b, WaitForKeyTimelineEntity c) Build()
		{
			MoonTimeline timeline = NewTimeline();
			// A runs from 0 to 1 s. B starts 0.5 s after A stops, so it runs from 1.5 to 2.5 s. C
			// starts 0.2 s after A starts and runs until Space is pressed.
			var a = Add<WaitTimelineEntity>(timeline, "A", On(EntityId.Parent, EventId.EntityStart), Length(1f));
			var b = Add<WaitTimelineEntity>(timeline, "B", On(a.EntityId, EventId.EntityStop, 0.5f), Length(1f));
			var c = Add<WaitForKeyTimelineEntity>(timeline, "C", On(a.EntityId, EventId.EntityStart, 0.2f), Nothing);
			c.Key = KeyCode.Space;
			return (timeline, a, b, c);
		}

		[Fact]
		public void PlayMoonTimelineStartsAndStopsEntitiesAtTheirConstraintTimes()
		{
			EnableTimelineSystem();
			var (timeline, a, b, c) = Build();
			Play(timeline);

			// After five frames of 0.1 s, A and C have started (C at 0.2 s) and A is 0.5 s in.
			Frames(5);
			Assert.True(timeline.IsTimelinePlaying());
			Assert.Equal(new[] { "Start Timeline", "Start A", "Start C" }, Heard);
			Assert.Equal(0.5f, a.CurrentTime, 3);

			// At 1.1 s A has stopped, but B, due at 1.5 s, has not started. Five more frames reach
			// 1.6 s, so B started at 1.5 and is 0.1 s in.
			Frames(6);
			Assert.Contains("Stop A", Heard);
			Assert.DoesNotContain("Start B", Heard);
			Frames(5);
			Assert.Contains("Start B", Heard);
			Assert.Equal(1.5, b.PlaybackHandle.GetStartTime(), 6);
			Assert.Equal(0.1f, b.CurrentTime, 3);

			// At 2.6 s B has ended after its 1 s. The timeline stays active because C is still
			// waiting for its key.
			Frames(10);
			Assert.Contains("Stop B", Heard);
			Assert.True(timeline.IsTimelinePlayingOrPaused());

			// The key goes down at the next step, C stops, and with nothing left the timeline
			// stops after it.
			Host.PressKey(KeyCode.Space);
			Frames(1);
			Assert.Equal(new[] { "Stop C", "Stop Timeline" }, Heard.GetRange(Heard.Count - 2, 2));
			Assert.True(timeline.IsTimelineStopped());
			Assert.False(timeline.IsTimelinePlayingOrPaused());

			var (fast, fastA, _, _) = Build(); // at twice the speed, the entities' time runs with the timeline's
			fast.Timescale = 2.0;
			Play(fast);
			Frames(3);
			// Each 0.1 s frame advances A by 0.2 s. Three more frames would give 1.2, but A stops
			// at its 1 s length.
			Assert.Equal(0.6f, fastA.CurrentTime, 3);
			Frames(3);
			Assert.Equal(1f, fastA.CurrentTime, 3);

			MoonTimeline second = NewTimeline("Second");
			var first = new GameObject("First").AddComponent<StartsNext>();
			first.Next = second;
			Add<WaitTimelineEntity>(first, "E", On(EntityId.Parent, EventId.EntityStart), Length(1f));
			Add<WaitTimelineEntity>(second, "D", On(EntityId.Parent, EventId.EntityStart), Length(1f));
			// Starting first makes its OnStartPlayback queue second, so after two frames both are
			// playing.
			TimelineEntity.StartTimelineNextFrame(first, first.TimelineContext);
			Frames(2);
			Assert.True(first.IsTimelinePlaying() && second.IsTimelinePlaying());
			Assert.Empty(Errors);
		}

		/// <summary>A timeline that, as it starts, asks for another timeline to start next frame.</summary>
		public class StartsNext : MoonTimeline
		{
			public MoonTimeline Next;

			protected override void OnStartPlayback()
			{
				base.OnStartPlayback();
				// Next must be set before playback starts, because its TimelineContext is read
				// here.
				StartTimelineNextFrame(Next, Next.TimelineContext);
			}
		}

		/// <summary>
		/// A custom event id, posted as an enum value and cast to int where a constraint needs a
		/// number.
		/// </summary>
		private enum Cue { Burst = 150 }

		[Fact]
		public void PostedEventsStartAndStopTheClipsConstrainedToThem()
		{
			EnableTimelineSystem();
			MoonTimeline timeline = NewTimeline();
			var a = Add<WaitForKeyTimelineEntity>(timeline, "A", On(EntityId.Parent, EventId.EntityStart), Nothing);
			// A runs until it posts its content end. B starts 0.5 s after A's Burst and ends on
			// A's event 160. C starts on A's event 170 and lasts 0.2 s.
			var b = Add<WaitTimelineEntity>(timeline, "B", On(a.EntityId, (int)Cue.Burst, 0.5f), On(a.EntityId, 160));
			var c = Add<WaitTimelineEntity>(timeline, "C", On(a.EntityId, 170), Length(0.2f));
			Play(timeline);
			Frames(2);

			// Two frames in (0.2 s), Burst is posted for now, so B is due at 0.7. Event 170 is
			// posted at A's local 0.1, in the past, so C's start becomes 0.1. Event 160 is posted
			// ahead at 1.0, which becomes B's end.
			a.PostEvent(Cue.Burst);
			a.PostEventInLocalTime(new EntityEvent(170), 0.1);
			a.PostEventInLocalTime(new EntityEvent(160), 1.0);
			Assert.Equal(0.1, c.PlaybackHandle.GetStartTime(), 6);
			// At 0.7 s B has started, and C, which ran from 0.1 to 0.3, has stopped. Three more
			// frames reach 1.0, where 160 was posted, and B stops.
			Frames(5);
			Assert.Equal(0.7, b.PlaybackHandle.GetStartTime(), 6);
			Assert.Contains("Stop C", Heard);
			Assert.DoesNotContain("Stop B", Heard);
			Frames(3);
			Assert.Contains("Stop B", Heard);
			Assert.True(timeline.Records[0].GetEvent((int)Cue.Burst, out _));

			// Content end stops A, and with every clip done the timeline stops at once, without
			// another frame.
			a.PostEvent(EntityEvent.ContentEnd);
			Assert.True(timeline.Records[0].IsContentEnd());
			Assert.Equal(new[] { "Stop A", "Stop Timeline" }, Heard.GetRange(Heard.Count - 2, 2));
		}

		[Fact]
		public void WithoutTheSystemTheErrorIsLoggedAndNothingPlays()
		{
			// EnableTimelineSystem is never called, so nothing plays. No entity message is heard,
			// the timeline stays stopped, and two errors with the not-enabled text are expected.
			var (timeline, a, _, _) = Build();
			Play(timeline);
			Frames(3);
			a.PostContentEnd();

			Assert.Equal(2, Errors.Count);
			Assert.All(Errors, e => Assert.StartsWith("Timeline system is not enabled", e));
			Assert.Empty(Heard);
			Assert.True(timeline.IsTimelineStopped());
		}

		[Fact]
		public void PausedTimeDoesNotAdvanceAndResumeGoesOn()
		{
			EnableTimelineSystem();
			var (timeline, a, _, _) = Build();
			Play(timeline);
			Frames(3);
			// Pausing at 0.3 s freezes A through 20 frames. The timeline then counts as paused,
			// not playing.
			timeline.PausePlayback();
			Frames(20);
			Assert.False(timeline.IsTimelinePlaying());
			Assert.True(timeline.IsTimelinePlayingOrPaused());
			Assert.Equal(0.3f, a.CurrentTime, 3);
			Assert.DoesNotContain("Stop A", Heard);

			timeline.ResumePlayback();
			// After resuming, eight frames take A from 0.3 s past 1 s, so it stops, and its time
			// is held at its 1 s length.
			Frames(8);
			Assert.Contains("Stop A", Heard);
			Assert.Equal(1f, a.CurrentTime, 3); // updated up to its stop

			MoonTimeline holder = NewTimeline("Holder"), nested = NewTimeline("G"); // a nested timeline pauses alone
			var other = Add<WaitTimelineEntity>(holder, "Other", On(EntityId.Parent, EventId.EntityStart), Length(2f));
			// The nested timeline starts with the holder and is paused alone at 0.3 s. Five frames
			// later the holder's Other is 0.8 s in, while Inner is still at 0.3 and its clip is
			// paused.
			holder.AddEntity(nested, On(EntityId.Parent, EventId.EntityStart), Nothing);
			var inner = Add<WaitTimelineEntity>(nested, "Inner", On(EntityId.Parent, EventId.EntityStart), Length(1f));
			Play(holder);
			Frames(3);
			nested.PausePlayback();
			Frames(5);
			Assert.Equal(0.8f, other.CurrentTime, 3);
			Assert.Equal(0.3f, inner.CurrentTime, 3);
			Assert.True(holder.IsTimelinePlaying() && inner.PlaybackHandle.IsClipPaused());
			nested.ResumePlayback();
			// One frame after resuming, Inner is at 0.4. It goes on from its pause and does not
			// catch up with the holder.
			Frames(1);
			Assert.Equal(0.4f, inner.CurrentTime, 3); // its time goes on from its pause
		}

		[Fact]
		public void DestroyingAPlayingTimelineStopsIt()
		{
			EnableTimelineSystem();
			var (timeline, _, _, _) = Build();
			Play(timeline);
			Frames(3);
			SolvedTimeline solution = timeline.Solved;
			// The stub destroys at once, so the stop, the disposal of the kept solved timeline and
			// its removal from the player can be checked without stepping.
			Object.Destroy(timeline.gameObject);

			Assert.Contains("Stop Timeline", Heard);
			Assert.True(solution.IsDisposed);
			Assert.False(Moon.Play.PlayerSingleton.IsPlaybackActive(solution));
		}

		[Fact]
		public void NestedTimelinesReportTheirClipAndStopOnce()
		{
			EnableTimelineSystem();
			MoonTimeline holder = NewTimeline("Holder");
			var virtualTimeline = new VirtualMoonTimeline();
			// The unnamed virtual timeline runs for 5 s from the holder's start. A lasts 1 s
			// inside it, and B, in the virtual timeline Inner, ends when Inner stops. The
			// MoonTimeline G starts 0.2 s after the holder.
			holder.AddEntity(virtualTimeline, On(EntityId.Parent, EventId.EntityStart), Length(5f));
			var a = new GameObject("A").AddComponent<WaitTimelineEntity>();
			virtualTimeline.AddChild(a);
			virtualTimeline.GetTimelineItemRecordFor(a).EndConstraint = Length(1f);
			VirtualMoonTimeline inner = virtualTimeline.AddVirtualTimeline("Inner");
			var b = new GameObject("B").AddComponent<WaitTimelineEntity>();
			inner.AddChild(b);
			inner.GetTimelineItemRecordFor(b).EndConstraint = On(EntityId.Parent, EventId.EntityStop);
			MoonTimeline nested = new GameObject("G").AddComponent<MoonTimeline>();
			holder.AddEntity(nested, On(EntityId.Parent, EventId.EntityStart, 0.2f), Nothing);
			Add<WaitTimelineEntity>(nested, "C", On(EntityId.Parent, EventId.EntityStart), Length(1f));
			Play(holder);

			// At 0.1 s G has not started yet; by 0.4 s it is playing.
			Frames(1);
			Assert.True(nested.IsTimelineStopped());
			Frames(3);
			Assert.True(nested.IsTimelinePlaying() && !nested.IsTimelineStopped());
			Frames(2);
			// Stopping at 0.6 s ends each item once, children before their timeline. The order is
			// A, then B and Inner, then the unnamed virtual timeline (heard as "Stop " because its
			// name is empty), then C, G and the holder.
			holder.StopPlayback();
			Assert.True(holder.IsTimelineStopped() && nested.IsTimelineStopped());
			Assert.Equal(new[] { "Stop A", "Stop B", "Stop Inner", "Stop ", "Stop C", "Stop G", "Stop Holder" }, Heard.GetRange(Heard.Count - 7, 7));
			Assert.Empty(Errors);
		}

		[Fact]
		public void StopEndsEveryPlayingEntityAndTheTimeline()
		{
			EnableTimelineSystem();
			var (timeline, _, _, _) = Build();
			Play(timeline);
			Frames(3);
			// At 0.3 s A and C are playing and B has not started. Only those two stop, followed by
			// the timeline, and the three start messages come before them.
			timeline.StopPlayback();

			Assert.Equal(new[] { "Stop A", "Stop C", "Stop Timeline" }, Heard.GetRange(3, 3));
			// The timeline is still stopped on the next frame.
			Frames(1);
			Assert.True(timeline.IsTimelineStopped());
		}
	}
}
