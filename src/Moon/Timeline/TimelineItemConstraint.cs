/*
 * Ties an item's time to an event of some entity, shifted by TimeOffset, with Flags adjusting how
 * the link is applied. From copies a TimelineConstraint field for field, and the static presets
 * give the parent-start, parent-end and unconstrained cases. The With methods return changed
 * copies and never alter the original. ConstraintScope is init-only, so it is set only through the
 * with expression in WithConstraintScope. Every value built by the constructor, From or a preset
 * keeps the default scope.
 */
namespace Moon.Timeline
{
    public readonly struct TimelineItemConstraint
    {
        public readonly EntityId EntityId;
        public readonly EntityEvent Event;
        public readonly float TimeOffset;
        public readonly ConstraintFlag Flags;

        public TimelineItemConstraint(
            EntityId entityId,
            EntityEvent @event,
            float timeOffset,
            ConstraintFlag flags
            )
        {
            EntityId = entityId;
            Event = @event;
            TimeOffset = timeOffset;
            Flags = flags;
        }

        public static TimelineItemConstraint From(TimelineConstraint constraint)
        {
            return new(
                constraint.EntityId,
                constraint.Event,
                constraint.TimeOffset,
                constraint.Flags
                );
        }

        public bool IsConstrainedToParentEnd()
        {
            return EntityId == NodeIndex.NodeEntity_ParentEnd;
        }

        /// <summary>
        /// ParentStart and ParentEnd both have a zero offset and the same flags, Absolute and
        /// HasOverrideDuration; only the entity id and event differ.
        /// </summary>
        public static TimelineItemConstraint ParentStart => new TimelineItemConstraint(
            entityId: NodeIndex.NodeEntity_ParentStart,
            @event: EntityEvent.Start,
            timeOffset: 0f,
            flags: ConstraintFlag.Absolute | ConstraintFlag.HasOverrideDuration);

        public static TimelineItemConstraint ParentEnd => new TimelineItemConstraint(
            entityId: NodeIndex.NodeEntity_ParentEnd,
            @event: EntityEvent.End,
            timeOffset: 0f,
            flags: ConstraintFlag.Absolute | ConstraintFlag.HasOverrideDuration);

        public static TimelineItemConstraint Unconstrained(EntityId self) => new TimelineItemConstraint(
            entityId: NodeIndex.NodeEntity_Unconstrained,
            @event: default,
            timeOffset: 0f,
            flags: ConstraintFlag.Custom);

        /// <summary>
        /// The copy is rebuilt through the constructor, so its ConstraintScope returns to the
        /// default. Apply WithConstraintScope after this call, not before, to keep a scope.
        /// </summary>
        public TimelineItemConstraint WithTimeOffset(float timeOffset)
        {
            return new TimelineItemConstraint(
                EntityId,
                Event,
                timeOffset,
                Flags);
        }

        /// <summary>
        /// True whenever the ReadOnlyTimelineTime bit is set, whatever other flags are present.
        /// </summary>
        public bool IsReadOnly => (Flags & ConstraintFlag.ReadOnlyTimelineTime) != 0;

        /// <summary>Scopes the constraint applies in.</summary>
        public ScopeBitmask ConstraintScope { get; init; }

        public TimelineItemConstraint WithConstraintScope(ScopeBitmask scope) => this with { ConstraintScope = scope };
    }
}
