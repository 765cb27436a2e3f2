/*
 * Two field attributes each carry a string array of curve names, and ClipColors holds colour
 * constants for curves written as hex strings.
 */
using System;

namespace Moon.Timeline
{
	/// <summary>
	/// Both attributes can be put only on fields, and Inherited is false.
	/// </summary>
	[AttributeUsage(AttributeTargets.Field, Inherited = false)]
	public sealed class ClipCurveColorsAttribute : Attribute
	{
		public string[] Curves;
	}

	[AttributeUsage(AttributeTargets.Field, Inherited = false)]
	public sealed class ClipCurvesAttribute : Attribute
	{
		public string[] Curves;
	}

	public class ClipColors
	{
		public const string White = "#ffffff";
		public const string Red = "#ff0000";
		public const string Green = "#00ff00";
		public const string Blue = "#0000ff";
	}
}
