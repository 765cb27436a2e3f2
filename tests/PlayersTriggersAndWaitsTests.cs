/*
 * Drives animation players, event triggers, waits, a registry-chunk timeline, markers and an
 * interruption through the shared Scene, then checks their targets, their callbacks and the starts
 * and stops that Heard records. Each test enables the timeline system, builds constrained
 * entities, calls Play and advances time with Frames, so each asserted value follows from the
 * frame count times the frame length.
 */
using System.Collections.Generic;
using Moon.Timeline;
using UnityEngine;
using Xunit;

namespace Moon.Timeline.Tests
{
	public class PlayersTriggersAndWaitsTests : Scene
	{
		/// <summary>
		/// One eighth is exact in binary floating point, so four frames sum to exactly 0.5 seconds.
		/// </summary>
		private const float Dt = 0.125f;

		/// <summary>
		/// HasWaitFinished only reports Done, so a wait bound to this context keeps waiting until
		/// the test sets the flag.
		/// </summary>
		private class Loading : MonoBehaviour, IWaitContext
		{
			public bool Done;
			public string WaitReason => "loading";
			public bool HasWaitFinished() => Done;
		}

		/// <summary>A timeline whose clips are its registry chunk's items.</summary>
		private class ChunkTimeline : MoonTimeline
		{
			/// <summary>
			/// Clips come from the TimelineRegistryChunk on the same GameObject, so the chunk has
			/// to be added before the timeline is built.
			/// </summary>
			public override void MakeTimeline(ClipIndex self, ref ConstraintsTreeBuilder fn, ref ContextNode ctx) =>
				GetComponent<TimelineRegistryChunk>().ActiveClips(self, ref fn, ctx);
		}

		private static TimelineConstraint AtStart => On(EntityId.Parent, EventId.EntityStart);

		/// <summary>
		/// Each player starts with its parent and drives the given animator at speed 1 with a fresh
		/// animation of the given length. With Nothing as the end, D and S below still stop by
		/// themselves.
		/// </summary>
		private static T Player<T>(MoonTimeline timeline, string name, MoonAnimator animator, float length, TimelineConstraint end) where T : AnimationPlayer
		{
			var player = Add<T>(timeline, name, AtStart, end);
			(player.Animator, player.MoonAnimation, player.Speed) = (new(animator), new(new MoonAnimation { Length = length }), 1f);
			return player;
		}

		[Fact]
		public void FloatAndAnimationPlayersDriveTheirTargets()
		{
			EnableTimelineSystem();
			MoonTimeline timeline = NewTimeline();
			var animator = new GameObject("Rig").AddComponent<MoonAnimator>();
			animator.SetFloat("Blend", 7f);
			var f = Add<FloatAnimator>(timeline, "F", On(EntityId.Parent, EventId.EntityStart, 0.25f), Length(1f));
			f.Curve = AnimationCurve.Linear(0f, 0f, 1f, 10f);
			var p = Add<FloatAnimationParameterAnimator>(timeline, "P", AtStart, Length(2f));
			(p.MoonAnimator, p.FloatAnimationParameter, p.Curve, p.ResetToDefaultOnAborted) = (new(animator), new FloatAnimationParameter { Name = "Blend" }, AnimationCurve.Linear(0f, 0f, 2f, 4f), true);
			var a = Player<AnimationPlayer>(timeline, "A", animator, 2f, Length(1f));
			(a.Priority, a.AdditiveWeight) = (3, 0.5f);
			Player<DynamicAnimationPlayer>(timeline, "D", animator, 0.5f, Nothing);
			var m = Add<MoonAnimationPlayer>(timeline, "M", AtStart, Length(0.5f));
			var mAnimation = new MoonAnimation { Length = 2f };
			(m.Animator, m.Animation, m.Speed, m.StopBehaviour) = (new(animator), new(mAnimation), 1f, MoonAnimationPlayer.StopBehaviourType.None);
			var s = Player<ScalableAnimationPlayer>(timeline, "S", animator, 2f, Nothing);
			s.ScalingAllowedIntervals = new() { new() { NormalizedStart = 0.5f, NormalizedDuration = 0.5f } };
			s.SetSpeed(2f);
			Play(timeline);

			// After 4 frames, 0.5 s: F is 0.25 s into its 0-to-10 line, giving 2.5. P's line rises
			// 4 over 2 s, giving 1. A is 0.5 s into 2 s, normalized 0.25. D, 0.5 s long, and M,
			// with Length(0.5), have stopped.
			Frames(4, Dt);
			Assert.Equal(2.5f, f.CurrentValue, 4);
			Assert.Equal(2.5f, (float)f.GetResolverForType<float>().Resolve(f), 4);
			Assert.Equal(1f, animator.GetFloat("Blend"), 4);
			IActiveAnimation played = a.ActiveAnimation;
			Assert.Equal((3, 0.5f, 0.25f), (played.Priority, played.AdditiveWeight, played.NormalizedTime));
			Assert.Contains("Stop D", Heard);
			Assert.Contains("Stop M", Heard);
			// Paused frames do not advance the clip, so A stays at 0.25.
			timeline.PausePlayback();
			Frames(2, Dt);
			Assert.Equal(0.25f, played.NormalizedTime);
			timeline.ResumePlayback();

			// At 1 s of playing time, A's Length(1) ends it. M has stopped, but with StopBehaviour
			// None its animation keeps playing on the animator.
			Frames(4, Dt);
			Assert.False(played.IsPlaying);
			Assert.Null(a.ActiveAnimation);
			Assert.True(animator.Animations.Find(x => x.Animation == mAnimation).IsPlaying);
			// S plays 1 s at speed 1 up to its scaling interval, then its last second at speed 2
			// in 0.5 s, 1.5 s in all. After 11 playing frames, 1.375 s, it is still running; after
			// 12, 1.5 s, it stops, matching PreviewDuration.
			Frames(3, Dt);
			Assert.DoesNotContain("Stop S", Heard);
			Frames(1, Dt);
			Assert.Contains("Stop S", Heard);
			Assert.Equal(1.5f, s.PreviewDuration, 4);

			timeline.StopPlayback();
			// With ResetToDefaultOnAborted set, stopping puts Blend back to the 7 it held before P
			// drove it.
			Assert.Equal(7f, animator.GetFloat("Blend"));
			s.RegisterCustomPreview(0f, 0f);
			s.RegisterCustomPreview(1f, 0.75f);
			Assert.Equal(1f, s.SnapNormalizedTime(0.75f), 4); // offset from the latest record at or before 1.5s
			Assert.Equal(0.25f, s.GetNormalizedPreviewTimeForTime(0.5f), 4);
			Assert.Empty(Errors);
		}

		[Fact]
		public void EventTriggersCallBackAndGameplayTriggersAreFoundThroughThePad()
		{
			EnableTimelineSystem();
			MoonTimeline timeline = NewTimeline();
			var pad = Add<AnimationPad>(timeline, "Pad", AtStart, Nothing);
			var cancel = Add<EventTriggerGameplayAnimator>(pad, "Cancel", On(EntityId.Parent, EventId.EntityStart, 0.2f), Length(0.3f));
			cancel.EventType = EventTriggerGameplayAnimator.Type.Cancellable;
			Add<EventTriggerGameplayAnimator>(pad, "Look", AtStart, Length(0.3f)).EventType = EventTriggerGameplayAnimator.Type.LookLeft;
			var log = new List<string>();
			cancel.EventStart += () => log.Add("start");
			cancel.EventStartWithTriggerInfo += trigger => log.Add("info " + trigger.name);
			cancel.EventStay += () => log.Add("stay");
			cancel.EventEnd += () => log.Add("end");

			// The search reaches entities nested under the pad and filters by trigger type, so
			// Look is left out.
			Assert.Equal(new[] { cancel }, EventTriggerGameplayAnimator.FindInTimeline(timeline, EventTriggerGameplayAnimator.Type.Cancellable));
			Play(timeline);
			Frames(2);
			// At 0.2 s Cancel fires start, then the info callback with its GameObject name, then a
			// stay in the same frame; Validate is true while it is active.
			Assert.Equal(new[] { "start", "info Cancel", "stay" }, log);
			Assert.True(cancel.Validate(null));

			Frames(3);
			// Each frame up to 0.5 s adds a stay, four in all, and end follows the last one; after
			// that, Validate is false.
			Assert.Equal(new[] { "start", "info Cancel", "stay", "stay", "stay", "stay", "end" }, log);
			Assert.False(cancel.Validate(null));
		}

		[Fact]
		public void WaitForWaitContextEndsWhenItsContextHasFinished()
		{
			EnableTimelineSystem();
			MoonTimeline timeline = NewTimeline();
			var loading = timeline.gameObject.AddComponent<Loading>();
			var wait = Add<WaitForWaitContextEntity>(timeline, "Wait", AtStart, Nothing);
			Add<WaitTimelineEntity>(timeline, "After", On(wait.EntityId, EventId.EntityStop), Length(0.2f));
			Play(timeline);

			Frames(5);
			Assert.Same(loading, wait.CurrentWaitContext);
			Assert.DoesNotContain("Stop Wait", Heard);
			loading.Done = true;
			Frames(1);
			// The wait's stop and the dependent entity's start land in the same frame, as the last
			// two heard entries.
			Assert.Equal(new[] { "Stop Wait", "Start After" }, Heard.GetRange(Heard.Count - 2, 2));
		}

		[Fact]
		public void RegistryChunkAndTestFixturesBuildTheirClipsInEachMode()
		{
			EnableTimelineSystem();
			var chunked = new GameObject("Chunked").AddComponent<ChunkTimeline>();
			var chunk = chunked.gameObject.AddComponent<TimelineRegistryChunk>();
			chunk.Items = new();
			TestAnimator Fixture(string name, TestAnimator.TestAnimatorMode mode)
			{
				var animator = new GameObject(name).AddComponent<TestAnimator>();
				animator.Mode = mode;
				// Ids count up from 1 with the list size, so Fixed, Open and Adjustable get 1, 2
				// and 3.
				chunk.Items.Add(new() { TimelineItemRef = new(animator), Id = EntityId.From(chunk.Items.Count + 1), StartConstraint = AtStart, EndConstraint = Nothing });
				return animator;
			}
			Fixture("Fixed", TestAnimator.TestAnimatorMode.DeterministicFixed3Seconds);
			var open = Fixture("Open", TestAnimator.TestAnimatorMode.Indeterministic);
			Fixture("Adjustable", TestAnimator.TestAnimatorMode.DeterministicAdjustable).FixedLength = 0.5f;

			var normal = new GameObject("Normal").AddComponent<TestGroup>();
			Add<WaitTimelineEntity>(normal, "Child", AtStart, Length(0.5f));
			var fixedLength = new GameObject("FixedLength").AddComponent<TestGroup>();
			fixedLength.Mode = TestGroup.TestGroupMode.FixedLength;
			Play(chunked);
			Play(normal);
			Play(fixedLength);

			Frames(10);
			open.PostContentEnd();
			Assert.Contains("Stop Open", Heard);
			Assert.Contains("Stop Child", Heard);
			Assert.True(normal.IsTimelinePlaying());
			Frames(11);
			Assert.Contains("Stop Adjustable", Heard);
			Assert.DoesNotContain("Stop Fixed", Heard);
			// Unity's overloaded equality treats a destroyed component as null: the fixed-length
			// group is still alive here and gone ten frames later.
			Assert.True(fixedLength != null);
			Frames(10);
			// Chunked stops on the entry right after Fixed's stop, so the chunk timeline ends when
			// its 3-second fixture does.
			Assert.Equal(Heard.IndexOf("Stop Fixed") + 1, Heard.IndexOf("Stop Chunked"));
			Assert.True(fixedLength == null);
			Assert.Contains("Stop Bloop", Heard);
		}

		[Fact]
		public void EventTriggerStayStopsAfterItsDuration()
		{
			EnableTimelineSystem();
			MoonTimeline timeline = NewTimeline();
			var trigger = Add<EventTriggerAnimator>(timeline, "Trigger", AtStart, Length(1f));
			trigger.Duration = 0.25f;
			int stays = 0, ends = 0;
			trigger.EventStay += () => stays++;
			trigger.EventEnd += () => ends++;
			Play(timeline);

			Frames(3);
			// Duration 0.25 cuts the callbacks off by 0.3 s, at two stays and one end. The clip
			// itself still runs to 1 s without adding any more.
			Assert.Equal((2, 1), (stays, ends));
			Assert.False(trigger.IsPlaying());
			Frames(10);
			Assert.Contains("Stop Trigger", Heard);
			Assert.Equal((2, 1), (stays, ends));
		}

		[Fact]
		public void AMarkerIsPostedOnce()
		{
			EnableTimelineSystem();
			var posted = new List<int>();
			var post = TimelineEntity.PostEventViaTheLoop;
			TimelineEntity.PostEventViaTheLoop = (handle, id, time) => { posted.Add(id); post(handle, id, time); };
			MoonTimeline timeline = NewTimeline();
			var animator = new GameObject("Rig").AddComponent<MoonAnimator>();
			var s = Player<ScalableAnimationPlayer>(timeline, "S", animator, 2f, Nothing);
			s.MarkerEvents = new() { new() { Id = 201, NormalizedTime = 0.25f } };
			// B starts on S's marker 201, at normalized 0.25 of a 2 s animation, which is 0.5 s.
			var b = Add<WaitTimelineEntity>(timeline, "B", On(s.EntityId, 201), Length(0.1f));
			Play(timeline);

			Frames(4, Dt);
			Assert.Equal(0.5, b.PlaybackHandle.GetStartTime(), 6);
			Frames(16, Dt);
			Assert.Contains("Stop S", Heard);
			// Across S's whole run and its stop, id 201 was posted exactly once.
			Assert.Single(posted, 201);
		}

		[Fact]
		public void AnInterruptionStopsTheOtherTimeline()
		{
			EnableTimelineSystem();
			MoonTimeline target = NewTimeline("Target");
			Add<WaitForKeyTimelineEntity>(target, "Key", AtStart, Nothing).Key = KeyCode.Space;
			MoonTimeline interrupter = NewTimeline("Interrupter");
			var interruption = Add<TimelineInterruptionAnimatorEntity>(interrupter, "Interruption", On(EntityId.Parent, EventId.EntityStart, 0.3f), Length(0.5f));
			interruption.TargetTimeline = new(target);
			Play(target);
			Play(interrupter);

			Frames(2);
			Assert.True(target.IsTimelinePlaying());
			// By 0.4 s the interruption, which began at 0.3 s, has stopped Target and its endless
			// key wait, while the interrupter keeps running its 0.5 s clip.
			Frames(2);
			Assert.Contains("Stop Key", Heard);
			Assert.True(target.IsTimelineStopped());
			Assert.True(interrupter.IsTimelinePlaying());
		}
	}
}
