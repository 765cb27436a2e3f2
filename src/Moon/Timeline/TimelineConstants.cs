/*
 * Aliases two entity id constants: the parent id, which constraints resolve to a clip's container,
 * and the nothing id, which resolves to no clip.
 */
namespace Moon.Timeline
{
	public static class TimelineConstants
	{
		public const int ParentIndex = EntityId.ParentConst;
		public const int NullEntity = EntityId.NothingConst;
	}
}
