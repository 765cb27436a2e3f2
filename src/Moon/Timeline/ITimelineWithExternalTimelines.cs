/*
 * A scope that also references other timelines, listing them and naming the active one.
 */
using System.Collections.Generic;

namespace Moon.Timeline
{
	public interface ITimelineWithExternalTimelineEntity : ITimelineItemParent, ITimelineScope, IItemsProvider<ITimelineItemRecord>, ITimelineItemWithBallsOfSteel, ITimelineEntity, ITimelineItem
	{
		List<MoonReference<ITimelineItem>> Timelines { get; }

		MoonReference<ITimelineItem> ActiveTimeline { get; }
	}
}
