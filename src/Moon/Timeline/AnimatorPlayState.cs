/*
 * The states an animator's playback can be in, plus none and unknown.
 */
namespace Moon.Timeline
{
	public enum AnimatorPlayState
	{
		Stopped,
		Playing,
		Paused,
		None,
		Unknown
	}
}
