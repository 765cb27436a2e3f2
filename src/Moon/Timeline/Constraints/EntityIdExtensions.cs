/*
 * Extension helpers that classify entity ids and constraints and forward constraint and record
 * properties under shorter or query-style names.
 */
using Moon.Timeline.Constraints;
using Moon.Timeline;

namespace Moon.Timeline.Constraints
{
    public static class EntityIdExtensions
    {
        public static bool IsParentOrNothing(this EntityId id)
        {
            // Three values count as parent-or-nothing: an id of 0, TimelineConstants.ParentIndex
            // and TimelineConstants.NullEntity.
            return id.Id is 0 or TimelineConstants.ParentIndex or TimelineConstants.NullEntity;
        }

        public static bool PointsToCustomEvent(this IConstraint constraint)
        {
            // A negative EventId marks the constraint as pointing at a custom event rather than a
            // built-in one.
            return constraint.EventId < 0;
        }

        public static Constraint GetTargetAction(this IConstraint constraint)
        {
            return constraint.TargetAction;
        }

        public static bool EffectsParentLength(this IConstraint constraint)
        {
            return constraint.EffectsParentLength;
        }

        public static bool IsIndeterminedLength(this ITimelineItemRecord record)
        {
            return record.IndeterminedLength;
        }
    }
}
