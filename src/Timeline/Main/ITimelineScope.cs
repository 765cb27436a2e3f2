namespace Moon.Timeline
{
	public interface ITimelineScope : IItemsProvider<ITimelineItemRecord>, ITimelineItemWithBallsOfSteel, ITimelineEntity, ITimelineItem
	{
		float CurrentTime { get; }
	}
}
