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
        public readonly EntityEvent Event;
        public readonly EventIndex Index;
        public readonly ClipIndex SourceClipIndex;
        public EventIndex NextSiblingIndex;
        public NodeIndex AssociatedNode;
        public TimelineItemConstraint? InternalConstraint;

        public TimelineEvent(EventIndex eventIndex, ClipIndex sourceClipIndex, EntityEvent evt, TimelineItemConstraint? internalConstraint = null) {
            Index = eventIndex;
            SourceClipIndex = sourceClipIndex;
            Event = evt;

            NextSiblingIndex = EventIndex.Null;
            AssociatedNode = NodeIndex.Null;
            InternalConstraint = internalConstraint;
        }

        public bool Next(Span<TimelineEvent> events, out TimelineEvent? evt) {
            evt = default;
            if (Index == events[Index].NextSiblingIndex) return true;

            evt = events[Index.Value];
            return false;
        }
    }
}
