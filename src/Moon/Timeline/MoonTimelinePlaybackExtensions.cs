/*
 * Extension methods that report a MoonTimeline's playing, playing-or-paused and stopped states by
 * reading its matching properties.
 */
using Moon.Timeline;

namespace Moon.Timeline {
	public static class MoonTimelinePlaybackExtensions {
		public static bool IsTimelinePlaying(this MoonTimeline timeline) => timeline.IsPlaying;

		public static bool IsTimelinePlayingOrPaused(this MoonTimeline timeline) => timeline.IsPlayingOrPaused;

		public static bool IsTimelineStopped(this MoonTimeline timeline) => timeline.IsStopped;
	}
}
