using System;

namespace Moon.Timeline
{
	public enum Constraint
	{
		Start,
		End,
		Marker,
		Animation,
		Gameplay,
		Multimedia,
		Position,
		Shader
	}

	public static class ConstraintEventIdExtensions
	{
		extension(Constraint constraint)
		{
			/// <summary>The event of an entity that a constraint kind stands for: Start -> EntityStart, End -> EntityStop, -1 for kinds without one.</summary>
			public int EventId => constraint switch
			{
				Constraint.Start => Moon.Timeline.EventId.EntityStart,
				Constraint.End => Moon.Timeline.EventId.EntityStop,
				_ => -1
			};
		}
	}

	[Flags]
	public enum ConstraintFlag
	{
		None = 0,
		Pad = 1,
		Overhang = 2,
		Readonly = 4,
		Absolute = 8,
		Custom = 16,
		HasOverrideDuration = 32,
		ReadOnlyTimelineTime = 64
	}
}
