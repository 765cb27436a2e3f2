/*
 * Hooks a timeline item can offer: the current value behind a curve for autokeys, its event
 * descriptors, preview times with adding and removing events, and hints on how its clip is shown
 * and sorted.
 */
using System.Collections.Generic;

namespace Moon.Timeline
{
	public interface ISupportAutokeys
	{
		AssociatedCurveValue? GetCurrentValueAssociatedWithCurve(string curve);
	}

	public interface ITimelineEventProvider
	{
		void CollectEvents(List<IEventDescriptor> events);
	}

	public interface ITimelineEventProviderWithTime : ITimelineEventProvider
	{
		float[] GetEventPreviewTimes();

		EntityId AddNewEvent();

		void RemoveEventById(EntityId id);
	}

	public interface ITimelineMockHacker
	{
		bool HasSections { get; }
		bool ShouldDarken { get; }
		bool IsPointClip { get; }
		bool ValidateEventTime(int eventIdx, float normalizedTime, out float newTime);
		int SortWeight { get; }
	}
}
