/*
 * Lets an entity add items into a timeline root while it is built.
 */
namespace Moon.Timeline
{
	public interface ITimelineRootInjector
	{
		void InjectItemsIntoTimelineRoot(ClipIndex self, ref ConstraintsTreeBuilder fn, ClipDef clipDef, ContextNode ctx);
	}
}
