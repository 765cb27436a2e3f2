/*
 * Content filters pair a type test with a label; groups report whether a context gives them a
 * custom content end.
 */
using System;

namespace Moon.Timeline
{
	public interface ISupportedContent
	{
		ValueTuple<Func<Type, bool>, string>[] GetTypeFilters();
	}

	public interface ITimelineGroup : ITimelineEntity, ITimelineItem
	{
		bool HasCustomContentEnd(ContextNode ctx);
	}
}
