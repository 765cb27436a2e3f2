/*
 * A context that applies its bindings when asked.
 */
namespace Moon.Timeline
{
	public interface ITimelineBindingContext
	{
		void ApplyBindings();
	}
}
