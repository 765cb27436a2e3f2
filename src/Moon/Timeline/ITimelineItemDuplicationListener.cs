/*
 * A callback for items that are told they were duplicated.
 */
namespace Moon.Timeline
{
	public interface ITimelineItemDuplicationListener
	{
		void OnEntityDuplicated();
	}
}
