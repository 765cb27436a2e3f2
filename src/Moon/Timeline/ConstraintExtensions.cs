using JetBrains.Annotations;
using Moon.Timeline.Constraints;
using UnityEngine;

namespace Moon.Timeline
{
	public static class ConstraintExtensions
	{
		/// <summary>Whether the item may outlast its parent, read from its end constraint's flags (no timing computed).</summary>
		public static bool IsOverhangingFast(this TimelineItemRecord record)
		{
			return record?.EndConstraint != null && (record.EndConstraint.Flags & ConstraintFlag.Overhang) != 0;
		}

		/// <summary>Whether an end constraint follows another entity's or the parent's event: false when unset or a fixed length (its owner's own start).</summary>
		public static bool IsEndConstraintDependentOnAnything(this IConstraint constraint, EntityId owningEntityId)
		{
			// For example, Self with EntityStart gives false (a fixed length), and Self with
			// ContentEnd gives true.
			if (constraint == null || constraint.ConstrainedTo == EntityId.Nothing)
				return false;
			var ownStart = (constraint.ConstrainedTo == EntityId.Self || constraint.ConstrainedTo == owningEntityId) && constraint.EventId == EventId.EntityStart;
			return !ownStart;
		}
	}
}
