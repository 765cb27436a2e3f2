using System;
using System.Collections.Generic;

namespace Moon.Timeline
{
	/// <summary>An entity that groups child entities (a layered group clip).</summary>
	public class TimelineEntityGroup : TimelineEntity
	{
	}

	/// <summary>A nested timeline of animation entities that a timeline keeps as its animation pad.</summary>
	public class AnimationPad : MoonTimeline
	{
		/// <summary>The entities of the pad's records that are T and match the predicate, in record order.</summary>
		public List<T> FindEntities<T>(Predicate<T> match) where T : class
		{
			var found = new List<T>();
			foreach (TimelineItemRecord record in Records)
			{
				if (record?.TimelineItem is T entity && match(entity))
				{
					found.Add(entity);
				}
			}
			return found;
		}
	}

	/// <summary>A track of the application (outside any timeline scope) that timeline items can stand for.</summary>
	public class ApplicationTrack : UnityEngine.Object
	{
	}

	/// <summary>A clip registered in a <see cref="TimelineRegistryChunk"/>.</summary>
	[Serializable]
	public class TimelineRegistryChunkRecord : TimelineItemRecord
	{
	}
}

namespace Moon
{
	/// <summary>Layers of a MoonAnimator.</summary>
	public enum MoonAnimatorLayerName
	{
		Undefined,
	}
}
