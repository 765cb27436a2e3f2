/*
 * Global flags and time shared by all timeline code through static members.
 */
using Moon;
using UnityEngine;

namespace Moon.Timeline
{
	public class TimelineState
	{
		public static bool InPreview;

		public static float CurrentTime;

		public static bool ShouldTimelineAnimateCamera { get; set; }

		public static bool IsScrubbing { get; set; }

		public static bool IsClothEnabled { get; set; }
	}
}
