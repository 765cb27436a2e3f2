/*
 * Describes a timeline event by id and name, with a fixed time when static and flags for
 * constraining and deleting; other interfaces add a settable normalized time or a color.
 */
using System.CodeDom.Compiler;
using UnityEngine;

namespace Moon.Timeline
{
	public interface IDragableEventDescriptor : IEventDescriptor
	{
		bool CanBeDragged { get; }

		float EventNormalizedTime { get; set; }

		bool Snap { get; }
	}

	public interface IEventDescriptor
	{
		int EventId { get; }
		bool IsStatic { get; }
		float StaticTime { get; }
		string Name { get; }
		bool IsConstrainable { get; }
		bool IsDeletable { get; }
		TimelineItemConstraint? InternalConstraint { get; }
	}

	public interface IEventDescriptorWithColor
	{
		Color Color { get; set; }
	}
}
