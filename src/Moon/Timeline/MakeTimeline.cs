/*
 * Delegate forms of ITimelineEntity.MakeTimeline, passing the builder and context by ref; one also
 * takes a Type.
 */
namespace Moon.Timeline
{
	public delegate void MakeTimelineDelegateWithType(System.Type type, ITimelineEntity clip, ClipIndex self, ref ConstraintsTreeBuilder fn, ref ContextNode ctx);

	public delegate void MakeTimelineDelegate(ITimelineEntity clip, ClipIndex self, ref ConstraintsTreeBuilder fn, ref ContextNode ctx);
}
