using System.Collections.Generic;
using __Project__.Code.Objects;
using JetBrains.Annotations;
using Moon.Timeline.Constraints;
using UnityEngine.Profiling;

namespace Moon.Timeline
{
	public static class TimelineScopeExtensionsConstraints
	{
		public static TimelineConstraint GetConstraintForEntity(this ITimelineScope timeline, EntityId entity, Constraint constraint)
		{
			return null;
		}

		public static bool ConstraintReliesOn(this ITimelineScope timeline, IConstraint constraint, TimelineConstraint other)
		{
			return false;
		}

		public static bool IsEntityPadding(this ITimelineScope timeline, EntityId entityId)
		{
			return false;
		}

		public static IConstraint ModifyConstraint(this ITimelineScope timeline, EntityId fromEntity, Constraint fromConstraint, EntityId toEntity, int toEvent, float timeOffset)
		{
			return null;
		}

		public static bool CheckPossibleConstraintFlags(this ITimelineScope timeline, EntityId entityId, Constraint type, ConstraintFlag flags)
		{
			return false;
		}

		public static IEnumerable<TimelineScopeExtensionsConstraints.ConstraintWrapper> AllConstraintsConstrainedTo(this ITimelineScope timeline, EntityId recordEntityId)
		{
			return null;
		}

		public static IEnumerable<ITimelineItemRecord> EverythingConstrainedTo(this ITimelineScope timeline, EntityId recordEntityId)
		{
			return null;
		}

		public struct ConstraintWrapper
		{
			public Constraint Constraint;

			public TimelineConstraint ConstraintObject;

			public EntityId EntityId;
		}
	}
}
