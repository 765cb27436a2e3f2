/*
 * Unit tests that fix the expected behaviour of the timeline value types: constraints and their
 * copies and conversions, event descriptor sets and event id names, auto-filling of component
 * targets, entity ids and scope bitmasks, the linked list of playing clips, common-parent lookup,
 * and event info. Each test builds its own inputs from scratch. The auto-fill and common-parent
 * tests also use members inherited from Scene: Errors, NewTimeline, Add and Nothing.
 */
using System;
using Moon;
using Moon.Timeline;
using UnityEngine;
using Xunit;

namespace Moon.Timeline.Tests
{
	public class ValueTests : Scene
	{
		/// <summary>
		/// Cue.Hit is 7, so adding it registers event id 7, and the later
		/// GetStaticTime((int)Cue.Hit) lookup depends on that value.
		/// </summary>
		private enum Cue { Hit = 7 }

		[Fact]
		public void ConstraintValuesCopyAndConvert()
		{
			var constraint = new TimelineConstraint { Flags = ConstraintFlag.ReadOnlyTimelineTime };
			constraint.ConstrainTo(EntityId.From(4), 1.5f, EventId.EntityStop);
			// The copy is taken before SetTimeOffset(9f), and the asserts expect it to keep 1.5f,
			// so Copy must produce an independent value.
			TimelineConstraint copy = constraint.Copy();
			constraint.SetTimeOffset(9f);

			Assert.Equal((EntityId.From(4), 1.5f, EventId.EntityStop, ConstraintFlag.ReadOnlyTimelineTime),
				(copy.ConstrainedTo, copy.TimeOffset, copy.EventId, copy.Flags));

			// The conversion is expected to map EventId.EntityStop to EntityEvent.End and carry
			// the ReadOnlyTimelineTime flag through as IsReadOnly.
			TimelineItemConstraint item = TimelineItemConstraint.From(copy);
			Assert.Equal((EntityId.From(4), EntityEvent.End, 1.5f), (item.EntityId, item.Event, item.TimeOffset));
			Assert.True(item.IsReadOnly);
			// WithTimeOffset changes only the offset, to 0.25f; the entity id stays the same.
			Assert.Equal(0.25f, item.WithTimeOffset(0.25f).TimeOffset);
			Assert.Equal(item.EntityId, item.WithTimeOffset(0.25f).EntityId);

			var custom = new CustomTimelineConstraint(EntityId.From(2), EventId.EntityStop, 0.75f);
			Assert.Equal((EntityId.From(2), EventId.EntityStop, 0.75f), (custom.ConstrainedTo, custom.EventId, custom.TimeOffset));
			Assert.Equal(Constraint.End, ((IConstraint)custom).TargetAction);

			Assert.False(TimelineItemConstraint.ParentStart.IsConstrainedToParentEnd());
			Assert.True(TimelineItemConstraint.ParentEnd.IsConstrainedToParentEnd());
			Assert.Equal(EntityEvent.Start, TimelineItemConstraint.ParentStart.Event);
			Assert.False(TimelineItemConstraint.ParentEnd.IsReadOnly);
		}

		[Fact]
		public void EventDescriptorsRefuseDuplicates()
		{
			// Add returns the set, so calls chain. One descriptor is keyed by the enum (id 7) and
			// one by the raw id 150, named Burst.
			var set = new EventDescriptorSet().Add(Cue.Hit, 0.5f).Add(150, 2f, "Burst");

			// Adding id 150 again, or Cue.Hit again, throws, and the count stays at 2, so a
			// rejected add leaves the set unchanged.
			Assert.Throws<InvalidOperationException>(() => set.Add(150, 3f, "Again"));
			Assert.Throws<InvalidOperationException>(() => set.Add(Cue.Hit, 1f));
			Assert.Equal(2, set.Descriptors.Count);
			Assert.Equal("Burst", set.Get(150).Name);
			Assert.True(set.GetStaticTime((int)Cue.Hit, out float time));
			Assert.Equal(0.5f, time);
			Assert.False(set.GetStaticTime(151, out _));

			Assert.Equal("EntityStop", EventId.GetName(EventId.EntityStop));
			// ContentEnd is expected to print as LastChildStop, not under its field name. An
			// unregistered id such as 150 falls back to "Event" followed by the number.
			Assert.Equal("LastChildStop", EventId.GetName(EventId.ContentEnd));
			Assert.Equal("Event150", EventId.GetName(150));
			Assert.True(EventId.IsSectionEvent(EventId.SectionEventIdsStart));
			Assert.False(EventId.IsSectionEvent(EventId.RequireRootScopeStopCallback));
		}

		[Fact]
		public void AutoFillTakesTargetsFromTheListenersObjectAndChildren()
		{
			var trail = new GameObject("Trail").AddComponent<TrailAnimatorEntity>();
			// No MoonTrail exists under Trail yet, so AutoFill is expected to leave TargetTrail
			// null and record exactly one error.
			trail.AutoFill();
			Assert.Single(Errors);
			Assert.Null(trail.TargetTrail);

			var first = new GameObject("First").AddComponent<MoonTrail>();
			var second = new GameObject("Second").AddComponent<MoonTrail>();
			var deep = new GameObject("Deep");
			first.transform.SetParent(deep.transform);
			deep.transform.SetParent(trail.transform);
			second.transform.SetParent(trail.transform);
			// Deep is parented to Trail before Second, so it comes first in child order. That is
			// why first is picked even though it sits one level deeper than second.
			trail.AutoFill();
			Assert.Same(first, trail.TargetTrail.Value);

			var targets = new System.Collections.Generic.List<UnityEngine.Object> { first.gameObject, second.gameObject };
			// PickFirst and PickLast choose between the two matching candidates by their position
			// in the list.
			Assert.Same(first.gameObject, new AutoFillOnCreationAttribute(AutoFillOnCreationAttribute.ResolveConflict.PickFirst).FindObjectOfType(targets, typeof(GameObject)));
			Assert.Same(second.gameObject, new AutoFillOnCreationAttribute(AutoFillOnCreationAttribute.ResolveConflict.PickLast).FindObjectOfType(targets, typeof(GameObject)));
		}

		[Fact]
		public void EntityIdsAndScopes()
		{
			Assert.True(EntityId.Parent.IsRoot);
			Assert.False(EntityId.From(3).IsRoot);
			Assert.Equal("<self-3>", EntityId.Self.ToString());
			Assert.Equal(5, (int)EntityId.From(5));
			Assert.Equal(EntityId.Nothing, EntityId.Invalid);

			// The combined scope overlaps with (0, 1) until that mask is removed. Removing the
			// whole scope from itself leaves it empty.
			ScopeBitmask scope = ScopeBitmask.Root.Add(new ScopeBitmask(0b100, 1));
			Assert.True(scope.OverlapsWith(new ScopeBitmask(0, 1)));
			Assert.False(scope.Remove(new ScopeBitmask(0, 1)).OverlapsWith(new ScopeBitmask(0, 1)));
			Assert.True(scope.Remove(scope).IsEmpty);
			Assert.True((ScopeBitmask)0 == ScopeBitmask.Empty);
			Assert.True(scope != ScopeBitmask.Root);

			// LockNext returns the locked mask through its out parameter, and the returned
			// tracker's Current is expected to equal it.
			var tracker = new ScopeBitmaskTracker(ScopeBitmask.Root).LockNext(out ScopeBitmask locked);
			Assert.Equal(locked, tracker.Current);
			Assert.Equal(new ScopeBitmask(1, 128), locked);
		}

		[Fact]
		public void PlayingClipsFormALinkedList()
		{
			// Every slot's links start as ClipIndex.Invalid, and a head of Invalid means the list
			// is empty.
			Span<ClipState> states = new ClipState[4];
			for (int i = 0; i < states.Length; i++)
				states[i].NextPlayingClip = states[i].PrevPlayingClip = ClipIndex.Invalid;
			ClipIndex head = ClipIndex.Invalid;
			// Each call pushes at the head, so adding 1, 3, 2 yields the order 2, 3, 1.
			states.SetClipPlaying((ClipIndex)1, ref head);
			states.SetClipPlaying((ClipIndex)3, ref head);
			states.SetClipPlaying((ClipIndex)2, ref head);

			Assert.Equal((ClipIndex)2, head);
			Assert.Equal((ClipIndex)3, states[2].NextPlayingClip);
			Assert.Equal((ClipIndex)1, states[3].NextPlayingClip);
			Assert.True(states[1].IsActive);

			// Removing 3 from the middle links 2 directly to 1, both forward and back. Removing
			// the head 2 then makes 1 the head, and 3 is left inactive.
			states.SetClipNotPlaying((ClipIndex)3, ref head);
			Assert.Equal((ClipIndex)1, states[2].NextPlayingClip);
			Assert.Equal((ClipIndex)2, states[1].PrevPlayingClip);
			states.SetClipNotPlaying((ClipIndex)2, ref head);
			Assert.Equal((ClipIndex)1, head);
			Assert.False(states[3].IsActive);

			states.SetClipPlaying((ClipIndex)3, ref head);
			states.SetClipPlaying((ClipIndex)2, ref head);
			states.SetClipPlaying((ClipIndex)3, ref head); // already linked: moves to the head
			// The three calls give the order 3, 2, 1. Moving 3 also unlinks it from between 2 and
			// 1, so it appears only once in the list.
			Assert.Equal(((ClipIndex)3, (ClipIndex)2, (ClipIndex)1), (head, states[3].NextPlayingClip, states[2].NextPlayingClip));
			Assert.Equal((ClipIndex)2, states[1].PrevPlayingClip);

			// Both events belong to clip 0, and the Start event links to the End event through
			// NextSiblingIndex. Next is expected to return false while still handing back that
			// sibling.
			Span<TimelineEvent> events = new TimelineEvent[] { new((EventIndex)0, (ClipIndex)0, EntityEvent.Start) { NextSiblingIndex = (EventIndex)1 }, new((EventIndex)1, (ClipIndex)0, EntityEvent.End) };
			Assert.False(events[0].Next(events, out TimelineEvent? sibling));
			Assert.Equal((EventIndex)1, sibling.Value.Index);
		}

		[Fact]
		public void CommonParentOfTwoEntities()
		{
			MoonTimeline outer = NewTimeline("Outer");
			MoonTimeline inner = NewTimeline("Inner");
			inner.transform.SetParent(outer.transform);
			var a = Add<WaitTimelineEntity>(inner, "A", Nothing, Nothing).GetComponent<TimelineEntity>();
			var b = Add<WaitTimelineEntity>(outer, "B", Nothing, Nothing).GetComponent<TimelineEntity>();
			var c = Add<WaitTimelineEntity>(inner, "C", Nothing, Nothing).GetComponent<TimelineEntity>();

			// a and c share Inner, while b and a meet only at Outer. An entity outside both
			// timelines has no common parent, so the result is null.
			Assert.Same(inner, TransformExtensions.GetCommonParent<TimelineEntity>(a, c));
			Assert.Same(outer, TransformExtensions.GetCommonParent<TimelineEntity>(b, a));
			Assert.Null(TransformExtensions.GetCommonParent<TimelineEntity>(a, new GameObject("Alone").AddComponent<WaitTimelineEntity>()));
		}

		[Fact]
		public void EventInfoNamesAndValidity()
		{
			Assert.Equal("EntityStart", EventInfo.RootStart.Name);
			Assert.True(EventInfo.RootStart.IsValid);
			// A negative time makes the event invalid, and a custom EntityEvent takes the name
			// passed to the constructor.
			Assert.False(new EventInfo(EntityEvent.End, -1.0).IsValid);
			Assert.Equal("Peak", new EventInfo(new EntityEvent(120), 2.0, name: "Peak").Name);
		}
	}
}
