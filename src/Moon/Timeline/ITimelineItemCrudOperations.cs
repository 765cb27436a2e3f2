/*
 * Creates a timeline entity from a type, an optional local time and an optional length, returning
 * its GameObject, item and id, and deletes entities by id.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Moon.Timeline
{
	public interface ITimelineItemCrudOperations
	{
		MoonTimeline AsMoonTimeline { get; }
		(GameObject timelineGameObject, ITimelineItem timelineItem, EntityId id) CreateTimelineEntity(Type entityType, float? localTime, float? desiredLength);
		void DeleteTimelineEntities(List<EntityId> itemsToRemove, bool doPhysicalDelete, SolvedTimeline solvedTimeline);
	}
}
