namespace Moon.Timeline
{
	public interface ILoopInterested
	{
		bool LoopContext { get; set; }
		void OnLoopExit();
	}

	public interface ITimelineItemCreationListener
	{
		void OnEntityCreated();
	}
}
