/*
 * Holds one entity event with its position in a span of events. Siblings form a singly linked
 * chain through NextSiblingIndex. Next walks that chain one step at a time, using the span passed
 * in to look up entries.
 */
using System;

namespace Moon.Timeline
{
    /// <summary>
    /// Public view of an entity event, with constraints
    /// </summary>
    [UsageRestriction(UsageRestrictionFlags.Static | UsageRestrictionFlags.Dynamic |
        UsageRestrictionFlags.UnitTest | UsageRestrictionFlags.SimulationEvent)]
    public unsafe struct TimelineEvent
    {
        public EntityEvent Event;
        public EventIndex Index;
        public ClipIndex SourceClipIndex;
        public EventIndex NextSiblingIndex;
        public NodeIndex AssociatedNode;
        /// <summary>
        /// Null means the event has no constraint of its own.
        /// </summary>
        public TimelineItemConstraint? InternalConstraint;

        public TimelineEvent(EventIndex eventIndex, ClipIndex sourceClipIndex, EntityEvent evt, TimelineItemConstraint? internalConstraint = null) {
            Index = eventIndex;
            SourceClipIndex = sourceClipIndex;
            Event = evt;

            // Both links start as Null, so a new event is neither chained to a sibling nor tied to
            // a node until a caller sets them.
            NextSiblingIndex = EventIndex.Null;
            AssociatedNode = NodeIndex.Null;
            InternalConstraint = internalConstraint;
        }

        /// <summary>
        /// The constructor does not assign these fields.
        /// </summary>
        public RuntimeEventRaw Advanced;
        public EntityId EventStart;
        public EntityId EventEnd;
        public EventIndex NextAssociatedIndex;

        /// <summary>Set when the event has fired: its key among the solution's active events.</summary>
        public NodeIndex CurrentEvent;
        public bool IsDone;
        public double PlaybackTimeOffset;
        public double Timescale;

        public ClipIndex ClipIndex => SourceClipIndex;
        public EventIndex EventIndex => Index;
        public EventIndex NextEventIndex { get => NextSiblingIndex; set => NextSiblingIndex = value; }
        public NodeIndex NodeIndex => AssociatedNode;
        /// <summary>
        /// Reading with no constraint set yields a default TimelineItemConstraint. Assigning always
        /// stores a non-null value.
        /// </summary>
        public TimelineItemConstraint Constraint { get => InternalConstraint.GetValueOrDefault(); set => InternalConstraint = value; }

        public bool Next(Span<TimelineEvent> events, out TimelineEvent? evt) {
            evt = default;
            // The span's entry for this index linking to itself marks the end of the chain. In
            // that case the method returns true and leaves evt null.
            if (Index == events[Index].NextSiblingIndex) return true;

            // Otherwise the method follows this instance's own NextSiblingIndex into the span and
            // returns false.
            evt = events[NextSiblingIndex.Value];
            return false;
        }
    }
}
