/*
 * Tests the authoring side of timelines. They build virtual timelines in code, ask a timeline for
 * start and end times and durations worked out along the constraint chain, and drive a single
 * record by hand. Each test builds its own timeline through the Scene helpers. Each then checks
 * its results against the Errors log as well, clearing the log where a known error would upset a
 * later count.
 */
using System.Linq;
using Moon.Timeline;
using Moon.Timeline.Constraints;
using UnityEngine;
using Xunit;

namespace Moon.Timeline.Tests
{
	/// <summary>
	/// Scene supplies the helpers used here (NewTimeline, Add, On, Length, Nothing, Play, Frames,
	/// EnableTimelineSystem) and the Errors and Heard logs.
	/// </summary>
	public class AuthoringTests : Scene
	{
		/// <summary>A child item that a virtual timeline drives (IDriven) or clears (IAnimator).</summary>
		private sealed class Driven : ITimelineItem, IDriven, IAnimator
		{
			public string Name { get; init; }
			public int Hash => Name.GetHashCode();
			public string VeryExpensiveFullNameDontUseForAnythingOtherThanDebugPlease => Name;
			public EntityId EntityId { get; set; }
			public ITimelineScope ITimelineEntityParent { get; set; }
			public bool ShouldUpdate { get; set; }
			/// <summary>
			/// Only Clear sets this, so a true value shows that the scope called Clear on this
			/// child.
			/// </summary>
			public bool Cleared { get; private set; }
			public void Clear() => Cleared = true;
		}

		[Fact]
		public void VirtualTimelineAddsLooksUpPostsAndRemovesChildren()
		{
			var scope = new VirtualMoonTimeline();
			var first = new Driven { Name = "First" };
			var second = new Driven { Name = "Second" };
			// AddChild returns the new child's id and sets the child's EntityId and
			// ITimelineEntityParent, as the asserts on second and first show.
			EntityId firstId = scope.AddChild(first);
			EntityId secondId = scope.AddChild(second);
			// The nested timeline hangs under the first child. Late starts when inner stops and
			// ends when the nested timeline itself stops.
			VirtualMoonTimeline nested = scope.AddVirtualTimeline(first, "Nested");
			var inner = new Driven { Name = "Inner" };
			EntityId innerId = nested.AddChild(inner);
			var late = new Driven { Name = "Late" };
			nested.AddChild(late);
			nested.GetTimelineItemRecordFor(late).StartConstraint = On(innerId, EventId.EntityStop);
			nested.GetTimelineItemRecordFor(late).EndConstraint = On(EntityId.Parent, EventId.EntityStop);

			// First ends 1 s after it starts, and second ends 2 s after first stops. The three
			// children counted below are first, second and nested.
			scope.GetTimelineItemRecordFor(first).SetConstraint(Constraint.End, Length(1f));
			scope.GetTimelineItemRecordFor(second).SetConstraint(Constraint.End, On(firstId, EventId.EntityStop, 2f));
			Assert.Equal(3, scope.Count);
			Assert.Same(scope, second.ITimelineEntityParent);
			Assert.Equal(firstId, scope.GetEntityConstrainedTo(secondId, Constraint.End));
			Assert.Equal(EventId.EntityStop, scope.GetEventId(secondId, Constraint.End));
			Assert.Equal(2f, scope.GetTimeOffset(secondId, Constraint.End));
			Assert.Equal(secondId, scope.GetEtityId(second));
			// GetAnimators lists the children of the given type in the order they were added, so
			// the nested timeline is not among them.
			Assert.Equal(new[] { first, second }, scope.GetAnimators<Driven>());

			// Posting EntityStop on the scope marks only second for update. First and the nested
			// inner stay unmarked.
			scope.PostEvent(EventId.EntityStop);
			Assert.Equal((false, true, false), (first.ShouldUpdate, second.ShouldUpdate, inner.ShouldUpdate));
			// Posting first's stop with a timeline context reaches the nested timeline. Inner is
			// marked, while late, which waits on inner's stop, is not.
			Assert.True(scope.PostEvent(NewTimeline(), firstId, EventId.EntityStop));
			Assert.Equal((true, false), (inner.ShouldUpdate, late.ShouldUpdate));
			Assert.Empty(Errors);
			// Id 9 was never added, so the estimate is NaN and exactly one error with this text is
			// logged. The log is then cleared so that the count below starts from zero.
			Assert.True(float.IsNaN(scope.ApproximateEvent(EntityId.From(9), EventId.EntityStart)));
			Assert.Equal("Couldn't find entity record 9", Assert.Single(Errors));
			Errors.Clear();

			// ClearAllEntities calls Clear on each child that is an IAnimator.
			scope.ClearAllEntities();
			Assert.True(first.Cleared && second.Cleared);

			// Removing first drops its record and resets its id and parent, leaving second as the
			// only Driven animator. One error is expected between the clear above and the end of
			// the removal.
			scope.RemoveChild(firstId);
			Assert.Null(scope.GetTimelineItemRecordForSafe(firstId));
			Assert.Equal(EntityId.Nothing, first.EntityId);
			Assert.Null(first.ITimelineEntityParent);
			Assert.Single(Errors);
			Assert.Equal(new[] { second }, scope.GetAnimators<Driven>());
		}

		[Fact]
		public void ScopeQueriesFollowTheConstraintChain()
		{
			MoonTimeline timeline = NewTimeline();
			// A starts 0.5 s after the parent and lasts 1 s, so it runs from 0.5 to 1.5. B starts
			// 0.25 s after A stops and lasts 2 s, so it runs from 1.75 to 3.75. Tail starts when
			// the parent stops.
			var a = Add<WaitTimelineEntity>(timeline, "A", On(EntityId.Parent, EventId.EntityStart, 0.5f), Length(1f));
			var b = Add<WaitTimelineEntity>(timeline, "B", On(a.EntityId, EventId.EntityStop, 0.25f), Length(2f));
			var tail = Add<WaitTimelineEntity>(timeline, "Tail", On(EntityId.Parent, EventId.EntityStop), Length(5f));

			Assert.Equal((1.75f, 3.75f), (timeline.GetTimelineItemStartTime(b), timeline.GetTimelineItemEndTime(b)));
			// The duration is 3.75, B's end. Tail starts at the parent's stop, so its 5 s length
			// does not add to it.
			Assert.Equal(3.75f, timeline.CalculateTimelineDurationSlow());
			Assert.Equal(timeline.Duration, timeline.CalculateTimelineDurationSlow());
			Assert.Equal(2f, timeline.CalculateClipDurationSlow(b));
			Assert.Equal(3.75f, timeline.GetTimelineItemStartTime(tail));
			Assert.Equal(1.75f, timeline.ApproximateEvent(b.EntityId, EventId.EntityStart));

			Assert.Equal(b.EntityId, timeline.GetEntityId(b));
			Assert.True(timeline.HasRecordFor(b.EntityId));
			// After three entities have been added, the next id handed out is 4.
			Assert.Equal(EntityId.From(4), timeline.GetNextEntityId());
			Assert.Equal(a.EntityId, timeline.GetConstraintForEntity(b.EntityId, Constraint.Start).ConstrainedTo);
			// Only B is constrained to A, and B's start relies on A's end because B follows A's
			// stop.
			Assert.Equal(new[] { b.EntityId }, timeline.AllConstraintsConstrainedTo(a.EntityId).Select(c => c.EntityId));
			Assert.True(timeline.ConstraintReliesOn(timeline.GetConstraintForEntity(b.EntityId, Constraint.Start), timeline.GetConstraintForEntity(a.EntityId, Constraint.End)));

			// B's end is a length from its start, so its start may not follow its own stop
			Assert.Null(timeline.ModifyConstraint(b.EntityId, Constraint.Start, EntityId.Self, EventId.EntityStop, 0f));
			// The rejected change returns null, leaves B's start on A and logs one error.
			Assert.Equal(a.EntityId, timeline.GetConstraintForEntity(b.EntityId, Constraint.Start).ConstrainedTo);
			Assert.Single(Errors);
		}

		[Fact]
		public void VirtualTimelineChildrenPlayWhenTheQueriesSayAndReplayFromFreshRecords()
		{
			EnableTimelineSystem();
			MoonTimeline holder = NewTimeline("Holder");
			var scope = new VirtualMoonTimeline();
			// The scope starts 2 s after the holder. Inside it, first runs from 0 to 1 and wait
			// from 1.5 to 3.5. So wait starts at 2 + 1.5 = 3.5 holder time, and the holder lasts 2
			// + 3.5 = 5.5 s.
			holder.AddEntity(scope, On(EntityId.Parent, EventId.EntityStart, 2f), Nothing);
			var first = new GameObject("D1").AddComponent<WaitTimelineEntity>();
			var wait = new GameObject("W").AddComponent<WaitTimelineEntity>();
			scope.AddChild(first);
			scope.AddChild(wait);
			scope.GetTimelineItemRecordFor(first).EndConstraint = Length(1f);
			scope.GetTimelineItemRecordFor(wait).StartConstraint = On(first.EntityId, EventId.EntityStop, 0.5f);
			scope.GetTimelineItemRecordFor(wait).EndConstraint = Length(2f);
			float start = holder.GetTimelineItemStartTime(scope) + scope.GetTimelineItemStartTime(wait);
			Assert.Equal((3.5f, 5.5f), (start, holder.CalculateTimelineDurationSlow()));

			Play(holder);
			// Fifteen frames of 0.25 s reach 3.75 s, past wait's start, which is recorded at
			// exactly 3.5.
			Frames(15, 0.25f);
			Assert.Equal(start, wait.PlaybackHandle.GetStartTime(), 6);
			// Seven more frames reach 5.5 s, the holder's duration, so the holder has stopped and
			// wait is Finished.
			Frames(7, 0.25f);
			Assert.True(holder.IsTimelineStopped());
			Assert.Equal(TimelineItemRecordUtils.EntityPlayState.Finished, scope.GetTimelineItemRecordFor(wait).PlayState);

			// Stopping 2 s into the replay, before wait's 3.5 s start, finds wait NotStarted with
			// no EntityStop left over from the first run.
			Play(holder);
			Frames(8, 0.25f);
			holder.StopPlayback();
			Assert.Equal(TimelineItemRecordUtils.EntityPlayState.NotStarted, scope.GetTimelineItemRecordFor(wait).PlayState);
			Assert.False(scope.GetTimelineItemRecordFor(wait).GetEvent(EventId.EntityStop, out _));
		}

		[Fact]
		public void RecordsKeepTheirPlayStateAndEventHistory()
		{
			MoonTimeline timeline = NewTimeline();
			var a = Add<WaitTimelineEntity>(timeline, "A", Nothing, Nothing);
			TimelineItemRecord record = timeline.Records[0];

			// The record is played by hand: 0.5 s playing, then 1 s paused that does not count,
			// then 0.25 s more. Its content end is therefore recorded at 0.75 s.
			record.Play(timeline.TimelineContext, false);
			Host.Step(0.5f);
			record.Pause();
			Host.Step(1f);
			record.Resume();
			Host.Step(0.25f);
			record.RecordEvent(EventId.ContentEnd);
			Assert.True(record.IsContentEnd());
			Assert.True(record.GetEvent(EventId.ContentEnd, out float contentEnd));
			Assert.Equal(0.75f, contentEnd, 4);

			// A parent stop finishes the record and records ParentEnd. Reset then clears both the
			// events and the play state.
			record.ParentStopped();
			Assert.Equal(TimelineItemRecordUtils.EntityPlayState.Finished, record.PlayState);
			Assert.True(record.GetEvent(EventId.ParentEnd, out _));
			record.Reset();
			Assert.False(record.GetEvent(EventId.EntityStart, out _));
			Assert.Equal(TimelineItemRecordUtils.EntityPlayState.NotStarted, record.PlayState);

			// The marker's EventId reads back as 200, the number given as its id, and not the
			// EntityStart it is anchored to. Its static time is the 0.4 given.
			var marker = new TimelineMarkerRecord(EntityId.From(200), a.EntityId, EventId.EntityStart, 0.4f);
			Assert.Equal((RecordType.Marker, 200, 0.4f), (marker.RecordType, marker.EventId, marker.StaticTime));
		}
	}
}
