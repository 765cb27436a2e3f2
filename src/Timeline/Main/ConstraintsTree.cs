using System;

namespace Moon.Timeline
{
	public enum Constraint
	{
		Start,
		End,
		Marker
	}

	[Flags]
	public enum ConstraintFlag
	{
		None = 0,
		Pad = 1,
		Overhang = 2,
		Readonly = 4
	}
}
