using UnityEngine;

namespace Moon.Timeline
{
	public interface IConvertibleToTimeline
	{
		ITimelineEntity ToTimeline();
	}

	public interface ITrimController
	{
		bool ShouldTrim { get; }
	}

	public interface ITimelineItem
	{
		int Hash { get; }
		string Name { get; }
		string VeryExpensiveFullNameDontUseForAnythingOtherThanDebugPlease { get; }
	}

	public interface ITimelineEntity : ITimelineItem
	{
		PlaybackHandle PlaybackHandle { get; set; }
		void Do(EntityAction action);
		void MakeTimeline(ClipIndex self, ref ConstraintsTreeBuilder fn, ref ContextNode ctx);
	}

	public interface ITimelineEntityDoubleClickListener
	{
		void OnDoubleClick(Vector2 mousePos);
	}
}
