using System.Collections.Generic;

namespace Moon.Timeline
{
    /// <summary>How a container's start was tied when it was built: which of its constraints, to which entity's event.</summary>
    public class ConstraintsMetaData
    {
        public EntityId EntityId;
        public Constraint Constraint;
        public ITimelineItem ConstrainedTo;
        public TimelineConstraint Value;
    }

    /// <summary>Ties a container (already a child of its parent scope) into that scope.</summary>
    public static class ContainerBuilder<T> where T : VirtualMoonTimeline
    {
        /// <summary>
        /// Without <paramref name="constrainStartTo"/> the container stays as added (it starts with its parent);
        /// with it, the container starts when that sibling stops.
        /// </summary>
        public static void Build(ITimelineItem constrainStartTo, T container)
        {
            // Nothing to tie when there is no sibling to follow or when the container has no
            // parent scope; the container then keeps starting with its parent.
            var scope = container.ITimelineEntityParent;
            if (constrainStartTo == null || scope == null)
                return;

            // The cast yields null both when the container is not a child of this scope and when
            // its record is not a TimelineItemRecord.
            var record = scope.GetItemRecordFor(container) as TimelineItemRecord;
            var target = scope.GetItemRecordFor(constrainStartTo);
            if (record == null || target == null)
            {
                UnityEngine.Debug.LogError($"Can't constrain {container.Name} to {constrainStartTo.Name}: both must be children of {scope.Name}");
                return;
            }

            // An existing start constraint is retargeted rather than replaced, so the metadata
            // below refers to that same object.
            record.StartConstraint ??= new TimelineConstraint();
            // Offset 0 makes the start coincide exactly with the sibling's stop.
            record.StartConstraint.ConstrainTo(target.ItemId, 0f, EventId.EntityStop);
            container.ConstraintMetaDatas.Add(new ConstraintsMetaData { EntityId = record.ItemId, Constraint = Constraint.Start, ConstrainedTo = constrainStartTo, Value = record.StartConstraint });
        }
    }
}
