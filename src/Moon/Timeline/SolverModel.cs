using System;

namespace Moon.Timeline
{
	/// <summary>A run of action records that one event starts, and the constraint groups it covers.</summary>
	public struct ActionRecordsRange
	{
		public int From;
		public int To;
		public TimelineNodeGroup MinGroup;
		public TimelineNodeGroup MaxGroup;
	}

	public enum ActionRecordType
	{
		Regular,
		FastForward
	}

	/// <summary>An event that has fired in a playing solution, at <see cref="Value"/> seconds of timeline time.</summary>
	public struct ActiveEvent
	{
		public NodeIndex Index;
		public double Value;
		public bool IsStartOrConditionalStartTime;
		public bool IsSolverEvent;
	}

	public enum ClipConstraintCause
	{
		Positive,
		Negative
	}

	public enum TimelineNodeKind
	{
		Start,
		Stop,
		Event,
		ConditionalStart,
		ConditionalRoot
	}

	public enum TimelineNodeGroup
	{
		Regular,
		PositiveConstraint,
		NegativeConstraint
	}

	public static class TimelineNodeKindHelpers
	{
		/// <summary>
		/// ConditionalStart nodes fall in the positive constraint group and ConditionalRoot nodes
		/// in the negative one. Every other kind, Start, Stop and Event included, is Regular.
		/// </summary>
		public static TimelineNodeGroup KindToGroup(TimelineNodeKind kind) => kind switch
		{
			TimelineNodeKind.ConditionalStart => TimelineNodeGroup.PositiveConstraint,
			TimelineNodeKind.ConditionalRoot => TimelineNodeGroup.NegativeConstraint,
			_ => TimelineNodeGroup.Regular
		};
	}

	/// <summary>The built constraints tree of a timeline, and the index of its root clip.</summary>
	public class TimelineRoot
	{
		public readonly ConstraintsTree Tree;

		public TimelineRoot(ConstraintsTree tree) => Tree = tree;

		/// <summary>
		/// The root clip always sits at index 0.
		/// </summary>
		public int Index => 0;
		/// <summary>
		/// The event count is the second item of the tree's Events pair.
		/// </summary>
		public int EventCount => Tree.Events.Item2;
	}

	/// <summary>Where an event's constraint comes from when the builder is not given one.</summary>
	public static class InteractionFactory
	{
		/// <summary>True for a section event (a custom id), which keeps its source clip as its start.</summary>
		public static bool IsSect(EntityEvent evt) => EventId.IsSectionEvent(evt.Value);

		/// <summary>An event without a constraint of its own is tied to its own clip's start.</summary>
		public static void Constrain(EntityEvent evt, TimelineEvent timelineEvent, TimelineCache cache)
		{
			// This overwrites whatever constraint the buffered event held: the entity's own Start,
			// with a zero offset and no flags.
			cache.EventsBuffer[timelineEvent.Index].Constraint = new TimelineItemConstraint(EntityId.Self, EntityEvent.Start, 0f, ConstraintFlag.None);
		}
	}

	/// <summary>The run-time state of one event: whether it has fired and when.</summary>
	public struct RuntimeEventRaw
	{
		public EntityEvent Event;
		public bool IsRunning;
		public double Time;
	}

	public static class RuntimeEvents
	{
		/// <summary>
		/// A not-running event carries -1 as its time placeholder.
		/// </summary>
		public static RuntimeEventRaw CreateRawNotRunning(EntityEvent evt) => new() { Event = evt, IsRunning = false, Time = -1.0 };
	}

	public static class TimelineEvents
	{
		public const int CONTENT_END = EventId.ContentEnd;

		public static TimelineEventConverter Converter { get; } = new();

		public sealed class TimelineEventConverter
		{
			/// <summary>
			/// An event's id is its raw Value, so ids and EntityEvent values map one to one.
			/// </summary>
			public int ToId(EntityEvent evt) => evt.Value;
		}
	}

	public static class TimelineEntityConstants
	{
		public const int START_EVENT = EventId.EntityStart;
		public const int END_EVENT = EventId.EntityStop;
	}

	/// <summary>What a clip's builder function describes it as (see <see cref="ConstraintsTreeBuilder.Type"/>).</summary>
	public enum Function
	{
		DefaultImplementation,
		FinitePosition,
		FiniteScale,
		FiniteVelocity,
		FiniteAcceleration
	}
}
