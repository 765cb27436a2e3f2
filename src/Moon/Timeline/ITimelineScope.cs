namespace Moon.Timeline
{
	/// <summary>
	/// A scope is itself an entity and item, and it provides the records of its items.
	/// </summary>
	public interface ITimelineScope : IItemsProvider<ITimelineItemRecord>, ITimelineItemWithBallsOfSteel, ITimelineEntity, ITimelineItem
	{
		float CurrentTime { get; }
		/// <summary>The scope's own entity id (in its parent).</summary>
		EntityId Id { get; }
		/// <summary>Posts an event of this scope to its children.</summary>
		void PostEvent(int eventId);
		/// <summary>The data the scope lives on (a UnityEngine.Object for a component timeline), or null.</summary>
		object ScopeData { get; }
	}
}
