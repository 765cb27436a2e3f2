using JetBrains.Annotations;
using Moon.Timeline.Constraints;
using UnityEngine;
using UnityEngine.Profiling;

namespace Moon.Timeline
{
	public static class ConstraintExtensions
	{
		public static bool IsOverhangingFast(this TimelineItemRecord record)
		{
			return false;
		}

		public static bool IsEndConstraintDependentOnAnything(this IConstraint constraint, EntityId owningEntityId)
		{
			return false;
		}
	}
}
