using System.Collections.Generic;
using JetBrains.Annotations;
using Moon.Timeline.Constraints;

namespace Moon.Timeline
{
	public static class TimelineScopeExtensionsConstraints
	{
		public static TimelineConstraint GetConstraintForEntity(this ITimelineScope timeline, EntityId entity, Constraint constraint)
		{
			// The result is null when the scope has no record for the entity, or when the record
			// is not constrainable.
			return (timeline.GetItemRecordFor(entity) as ITimelineItemConstrainableRecord)?.GetConstraint(constraint);
		}

		/// <summary>Whether the time of <paramref name="constraint"/> follows <paramref name="other"/>, directly or through the constraints of the entities in between.</summary>
		public static bool ConstraintReliesOn(this ITimelineScope timeline, IConstraint constraint, TimelineConstraint other)
		{
			// The visited set ends the walk on a cycle already in the scope, so the search always
			// terminates.
			var visited = new HashSet<IConstraint>();
			var pending = new Stack<IConstraint>();
			pending.Push(constraint);
			while (pending.Count > 0)
			{
				var current = pending.Pop();
				if (current == null || !visited.Add(current))
					continue;
				// The match is by reference: an equal copy of other does not count.
				if (ReferenceEquals(current, other))
					return true;
				// a constraint on no record (a copy being checked to replace other) is on other's record
				var target = current.ConstrainedTo == EntityId.Self ? OwnerOf(timeline, current) ?? OwnerOf(timeline, other) : timeline.GetItemRecordFor(current.ConstrainedTo) as TimelineItemRecord;
				if (target == null)
					continue;
				// a stop follows the end constraint (or the start when there is none); any other event follows the start
				var followsEnd = current.EventId == EventId.EntityStop && target.EndConstraint != null && target.EndConstraint.ConstrainedTo != EntityId.Nothing;
				pending.Push(followsEnd ? target.EndConstraint : target.StartConstraint);
			}
			return false;
		}

		private static TimelineItemRecord OwnerOf(ITimelineScope timeline, IConstraint constraint)
		{
			for (int i = 0, count = timeline?.Count ?? 0; i < count; i++)
				if (timeline[i] is TimelineItemRecord record && (ReferenceEquals(record.StartConstraint, constraint) || ReferenceEquals(record.EndConstraint, constraint)))
					return record;
			return null;
		}

		/// <summary>Whether the entity is a pad: one of its constraints carries <see cref="ConstraintFlag.Pad"/>.</summary>
		public static bool IsEntityPadding(this ITimelineScope timeline, EntityId entityId)
		{
			// A missing start or end constraint contributes no flags.
			var flags = (timeline.GetConstraintForEntity(entityId, Constraint.Start)?.Flags ?? ConstraintFlag.None) | (timeline.GetConstraintForEntity(entityId, Constraint.End)?.Flags ?? ConstraintFlag.None);
			return (flags & ConstraintFlag.Pad) != 0;
		}

		/// <summary>
		/// Constrains <paramref name="fromConstraint"/> of <paramref name="fromEntity"/> to event <paramref name="toEvent"/> of <paramref name="toEntity"/> plus
		/// <paramref name="timeOffset"/>. Refused (logged, null) for a missing record, a read-only constraint, or a change that would make the constraint follow itself.
		/// </summary>
		public static IConstraint ModifyConstraint(this ITimelineScope timeline, EntityId fromEntity, Constraint fromConstraint, EntityId toEntity, int toEvent, float timeOffset)
		{
			if (timeline.GetItemRecordFor(fromEntity) is not ITimelineItemConstrainableRecord record)
			{
				UnityEngine.Debug.LogError($"No record for entity {fromEntity} in {timeline?.Name}");
				return null;
			}
			var constraint = record.GetConstraint(fromConstraint);
			if (constraint != null && (constraint.Flags & ConstraintFlag.Readonly) != 0)
			{
				UnityEngine.Debug.LogError($"The {fromConstraint} constraint of entity {fromEntity} is read-only");
				return null;
			}
			// This works on a copy, so the stored constraint stays untouched until every check
			// passes. An entity without that constraint starts from a new one.
			var modified = constraint?.Copy() ?? new TimelineConstraint();
			modified.ConstrainTo(toEntity, timeOffset, toEvent);
			// With no existing constraint there is nothing for the change to loop back to, so the
			// check is skipped.
			if (constraint != null && timeline.ConstraintReliesOn(modified, constraint))
			{
				UnityEngine.Debug.LogError($"Constraining {fromEntity} to {toEntity} would make its {fromConstraint} follow itself");
				return null;
			}
			// This is the only write, reached only when every check has passed.
			record.SetConstraint(fromConstraint, modified);
			return modified;
		}

		/// <summary>Whether <paramref name="flags"/> can be set on that constraint: it exists, isn't read-only, and only an end may overhang.</summary>
		public static bool CheckPossibleConstraintFlags(this ITimelineScope timeline, EntityId entityId, Constraint type, ConstraintFlag flags)
		{
			var constraint = timeline.GetConstraintForEntity(entityId, type);
			return constraint != null && (constraint.Flags & ConstraintFlag.Readonly) == 0
				&& ((flags & ConstraintFlag.Overhang) == 0 || type == Constraint.End);
		}

		/// <summary>
		/// Results are yielded lazily, one per matching constraint, so an entity whose start and
		/// end both point at the id appears twice.
		/// </summary>
		public static IEnumerable<TimelineScopeExtensionsConstraints.ConstraintWrapper> AllConstraintsConstrainedTo(this ITimelineScope timeline, EntityId recordEntityId)
		{
			for (int i = 0, count = timeline?.Count ?? 0; i < count; i++)
			{
				if (timeline[i] is not TimelineItemRecord record)
					continue;
				foreach (var constraint in record.Constraints)
					if (constraint.Value.ConstrainedTo == recordEntityId)
						yield return new ConstraintWrapper { Constraint = constraint.Key, ConstraintObject = constraint.Value, EntityId = record.ItemId };
			}
		}

		/// <summary>Every record (items and markers) with a constraint on <paramref name="recordEntityId"/>, once each.</summary>
		public static IEnumerable<ITimelineItemRecord> EverythingConstrainedTo(this ITimelineScope timeline, EntityId recordEntityId)
		{
			for (int i = 0, count = timeline?.Count ?? 0; i < count; i++)
			{
				var record = timeline[i];
				// An item matches on any of its constraints; a marker matches on its single
				// ConstrainedTo.
				if (record is TimelineItemRecord item ? item.Constraints.Exists(c => c.Value.ConstrainedTo == recordEntityId)
					: record is TimelineMarkerRecord marker && marker.ConstrainedTo == recordEntityId)
					yield return record;
			}
		}

		public struct ConstraintWrapper
		{
			public Constraint Constraint;

			public TimelineConstraint ConstraintObject;

			public EntityId EntityId;
		}
	}
}
