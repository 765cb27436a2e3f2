namespace Moon.Timeline
{
	/// <summary>An item whose length is not known before it plays: it ends when it posts ContentEnd or when its end constraint fires.</summary>
	public interface IIndeterminateLengthTimelineEntity { }

	/// <summary>
	/// These interfaces have no members, so implementing one only tags a type.
	/// </summary>
	public interface ITimelineItemWithBallsOfSteel { }

	public interface ITimelineItemParent { }

	public interface IDispatchFrameEvents { }

	/// <summary>An entity holding animated state that <see cref="VirtualMoonTimeline.ClearAllEntities"/> clears.</summary>
	public interface IAnimator
	{
		void Clear();
	}

	public interface ICall { }

	public interface ITimelineController { }

	public interface ITimelinePlayer { }

	public interface ITimelineStreamBehaviour { }
}
