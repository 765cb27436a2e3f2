/*
 * Builds small timelines, solves them into a SolvedTimeline and checks its clip and event queries,
 * estimates, printing, disposal and reuse, then its answers while a timeline plays. Build runs
 * before Solve. Disposing clears the timeline's Solved reference, and Spawn then hands back the
 * same instance. A playing solution is disposed in the frame after playback stops.
 */
using System.Collections.Generic;
using System.Text;
using Moon.Timeline;
using UnityEngine;
using Xunit;

namespace Moon.Timeline.Tests
{
	public class SolveTests : Scene
	{
		/// <summary>A wait whose clip runs at twice the speed (a static timescale).</summary>
		public class DoubleSpeedWait : WaitTimelineEntity
		{
			public override void MakeTimeline(ClipIndex self, ref ConstraintsTreeBuilder fn, ref ContextNode ctx) => fn.SetStaticTimescale(self, 2);
		}

		[Fact]
		public void BuildSolveQueryPrintAndDispose()
		{
			MoonTimeline timeline = NewTimeline();
			var a = Add<WaitTimelineEntity>(timeline, "A", On(EntityId.Parent, EventId.EntityStart), Length(1f));
			var b = Add<WaitTimelineEntity>(timeline, "B", On(a.EntityId, EventId.EntityStop, 0.5f), Length(1f));
			var e = Add<DoubleSpeedWait>(timeline, "E", On(EntityId.Parent, EventId.EntityStart, 0.5f), Length(1f));
			// Records follow the order of AddEntity, so index 1 is B; flagging its end as
			// overhanging shows up as IsOverhanging on clipB and not on clipA.
			timeline.Records[1].EndConstraint.Flags = ConstraintFlag.Overhang;
			timeline.Build(timeline.TimelineContext);
			SolvedTimeline solution = SolvedTimeline.Solve(timeline, timeline.TimelineContext);

			Assert.Same(solution, timeline.Solved);
			// Four clips: the root group plus A, B and E.
			Assert.Equal((4, 9), (solution.GetClipCount(), solution.GetEventCount()));
			// A ends at 1 s, and B starts 0.5 s later and runs 1 s, so the root spans 2.5 s, which
			// the timeline's Duration reports too.
			Assert.Equal(2.5, solution.Clips[0].Duration, 6);
			Assert.Equal(2.5f, timeline.Duration, 4);

			ClipData clipB = solution.Query.GetClipDataFor(b);
			Assert.Same(b, clipB.ResolveItemAs<WaitTimelineEntity>());
			Assert.Same(clipB, solution.FindMatchingClip(b.EntityId));
			Assert.Null(solution.FindMatchingClip(EntityId.From(99)));
			Assert.Null(solution.Query.GetClipDataFor(new GameObject("Elsewhere").AddComponent<WaitTimelineEntity>()));
			// Of the three misses, only the entity outside this timeline logs an error; the
			// unknown id just returns null, since exactly one error is recorded.
			Assert.StartsWith("Did not find a match", Assert.Single(Errors));
			ClipData clipA = solution.Query.GetChildClip<WaitTimelineEntity>(solution.Clips[0]);
			ClipData clipE = solution.Query.GetChildClip<DoubleSpeedWait>((ClipIndex)0);
			var children = new List<ClipData>();
			solution.Query.GetChildClips<WaitTimelineEntity>(solution.Clips[0], children);
			// Children come back in the order they were added, and filtering by WaitTimelineEntity
			// includes the DoubleSpeedWait subclass.
			Assert.Equal(new[] { clipA, clipB, clipE }, children);
			Assert.Same(a, clipA.ResolveItemAs<WaitTimelineEntity>());
			Assert.Same(e, clipE.ResolveItemAs<WaitTimelineEntity>());
			Assert.Equal(1.0, solution.GetEstimate(clipE.EndNodeIndex), 3);
			Assert.Equal(1.0, solution.GetEstimate(clipB.EndNodeIndex), 3);
			Assert.Equal(2.5, solution.GetEstimate(solution.FirstStopNodeIndex()), 3);
			Assert.Equal(clipB.StartNodeIndex, solution.FindMatchingStartNodeIndex(b.EntityId));
			Assert.Equal(solution.Clips[0].StartNodeIndex, solution.FirstStartNodeIndex());

			Assert.True(clipB.TryGetEvent(EntityEvent.End, out EventIndex end));
			Assert.Equal(clipB.Index, solution.Events[end].ClipIndex);
			Assert.False(clipB.TryGetEvent(EntityEvent.ContentEnd, out _));
			// B has an End event from its Length constraint but no ContentEnd; the root is the
			// reverse and is ended by its content.
			Assert.Equal((true, false, true), (clipB.EndIsConstrained(), clipB.IsEndedByContentEnd(), clipB.IsOverhanging));
			Assert.Equal((false, true, false), (solution.Clips[0].EndIsConstrained(), solution.Clips[0].IsEndedByContentEnd(), clipA.IsOverhanging));
			Assert.True(solution.Clips[0].IsRoot() && !clipB.IsRoot());
			Assert.EndsWith("LayeredGroup " + timeline.Name, solution.Clips[0].GetName());
			Assert.Equal(typeof(WaitTimelineEntity).ToString(), clipB.GetName());

			var eventNodes = new List<int>();
			foreach (int node in solution.EventsOfClip(clipB))
				eventNodes.Add(node);
			// B's clip yields two event nodes, its start and its stop.
			Assert.Equal(2, eventNodes.Count);
			Assert.False(solution.IsClipActive(clipB.Index));

			var printed = new StringBuilder();
			SolvedTimeline.PrintSolution("Solved", printed, 0, solution);
			Assert.Contains("- Clips (4)", printed.ToString());
			// The printed line for B's stop node refers back to B's start node.
			Assert.Contains($"Node{clipB.EndNodeIndex} (Stop, 1000 of Node{clipB.StartNodeIndex})", printed.ToString());

			solution.Dispose();
			Assert.True(solution.IsDisposed);
			Assert.Null(timeline.Solved);
			Assert.Same(solution, SolvedTimeline.Spawn());

			MoonTimeline unbounded = NewTimeline("Unbounded");
			var key = Add<WaitForKeyTimelineEntity>(unbounded, "Key", On(EntityId.Parent, EventId.EntityStart), Nothing);
			Add<WaitTimelineEntity>(unbounded, "After", On(key.EntityId, EventId.EntityStop), Nothing);
			unbounded.Build(unbounded.TimelineContext);
			SolvedTimeline open = SolvedTimeline.Solve(unbounded, unbounded.TimelineContext);
			// The key wait never ends on its own, and the clip that follows it has no end either,
			// so that clip's estimated duration is TimeSpan.MaxValue.
			Assert.Equal(System.TimeSpan.MaxValue, new TimelineClip(open, (ClipIndex)2).EstimatedDuration);
		}

		[Fact]
		public void NothingToSolveWithoutARootOrEvents()
		{
			MoonTimeline timeline = NewTimeline();
			// Solve returns null both for an empty timeline and for a lone entity that is not a
			// timeline.
			Assert.Null(SolvedTimeline.Solve(timeline, timeline.TimelineContext));
			var entity = new GameObject("Entity").AddComponent<WaitTimelineEntity>();
			Assert.Null(SolvedTimeline.Solve(entity, new ContextNode(entity)));
		}

		[Fact]
		public void PlayingSolutionAnswersThroughItsHandlesAndRecords()
		{
			EnableTimelineSystem();
			MoonTimeline timeline = NewTimeline();
			var a = Add<WaitTimelineEntity>(timeline, "A", On(EntityId.Parent, EventId.EntityStart, 0.2f), Length(1f));
			Play(timeline);
			// After five 0.1 s frames, A, which starts at 0.2 s and is 1 s long, is 0.3 s in, so
			// its normalized time is 0.3.
			Frames(5);

			PlaybackHandle handle = a.PlaybackHandle;
			SolvedTimeline solution = handle.Playback;
			Assert.True(handle.IsClipPlaying());
			Assert.Equal(0.2, handle.GetStartTime(), 6);
			Assert.Equal(0.3f, handle.normalizedTime, 3);
			Assert.True(solution.IsClipActive(handle.ClipIndex));
			Assert.True(handle.IsActive());

			timeline.PausePlayback();
			Assert.True(handle.IsClipPaused());
			Assert.True(solution.IsTimelinePaused());
			// Pausing holds the local time at 0.3.
			Assert.Equal(0.3, handle.GetLocalTime(), 3);
			timeline.ResumePlayback();

			ActionRecord record = solution.ActionHistory[0];
			var printed = new StringBuilder();
			SolvedTimeline.PrintRecord(printed, solution, ref record);
			Assert.StartsWith($"Target{handle.ClipIndex} ", printed.ToString());
			Assert.Contains("(at 0.2", printed.ToString());
			Assert.Contains("Offset(0.2000)", record.ToString());
			Assert.Contains("Clip(Moon.Timeline.WaitTimelineEntity)", record.ToString(solution));

			// Posting an event appends a record at the end of AllRecords, which the next line
			// reads.
			a.PostEventInLocalTime(new EntityEvent(170), 2.0);
			ActionRecord posted = solution.AllRecords[solution.AllRecords.Length - 1];
			Assert.Contains("Action(Posted170)", posted.ToString(solution));

			printed.Clear();
			var records = new List<ActionRecord>(solution.AllRecords.AsSpan().ToArray());
			SolvedTimeline.PrintQueue("Queue", printed, 0, solution, records);
			Assert.Contains($"Event{solution.Events[0].Index} => Node{solution.Events[0].NodeIndex} @Clip0 => (Event", printed.ToString());
			Assert.Contains("has been handled", printed.ToString());
			Assert.Contains($"  - Target{record.Time.Index} {record}", printed.ToString());
			Assert.Equal(solution.GetEventCount() - 2, printed.ToString().Split(" - None").Length - 1);

			timeline.StopPlayback();
			Assert.True(handle.IsClipStopped());
			Frames(1);
			Assert.True(solution.IsDisposed);
			Assert.False(Moon.Play.PlayerSingleton.IsPlaybackActive(solution));
		}
	}
}
