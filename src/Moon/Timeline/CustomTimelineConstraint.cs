/*
 * Holds a constraint that ties a timeline item to an event of another entity, plus a fixed time
 * offset and flags. It also keeps a cached float guarded by a dirty flag, which callers read and
 * reset through the properties. The class itself evaluates nothing.
 */
using System;

namespace Moon.Timeline
{
    using Constraints;

    public unsafe class CustomTimelineConstraint: IConstraint
    {
        /// <summary>
        /// Is the constraint dirty or should the cached value be evaluated?
        /// </summary>
        private bool dirty;

        private float cachedValue;

        private int eventId;

        private EntityId constrainedTo;

        /// <summary>
        /// This is assigned only in the constructor and has no setter, unlike the other fields.
        /// </summary>
        private readonly float timeOffset;

        private ConstraintFlag flags;

        /// <summary>
        /// Defaults to no entity, the entity-start event and a zero offset.
        /// </summary>
        public CustomTimelineConstraint() : this(EntityId.Nothing, Moon.Timeline.EventId.EntityStart, 0f) { }

        public CustomTimelineConstraint(EntityId constrainedTo, int eventId, float timeOffset)
        {
            this.constrainedTo = constrainedTo;
            this.eventId = eventId;
            this.timeOffset = timeOffset;
            // Starts dirty so the cached value, still zero, is not used before the first
            // evaluation.
            dirty = true;
        }

        public bool Dirty
        {
            get => dirty;
            set => dirty = value;
        }
        public float CachedValue
        {
            get => cachedValue;
            set => cachedValue = value;
        }

        public int EventId {
            get => eventId;
            set => eventId = value;
        }

        public EntityId ConstrainedTo {
            get => constrainedTo;
            set => constrainedTo = value;
        }

        public float TimeOffset => timeOffset;

        public ConstraintFlag Flags {
            get => flags;
            set => flags = value;
        }
    }
}
