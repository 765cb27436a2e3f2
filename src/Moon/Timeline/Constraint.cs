/*
 * Enumerates constraint kinds and the combinable flags a timeline constraint can carry.
 */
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

	[Flags]
	public enum ConstraintFlag
	{
		None = 0,
		Pad = 1,
		/// <summary>
		/// When set, the constrained time cannot push the parent's end.
		/// </summary>
		Overhang = 2,
		Readonly = 4,
		Absolute = 8,
		Custom = 16,
		HasOverrideDuration = 32,
		ReadOnlyTimelineTime = 64
	}
}
