/*
 * An item that can be put back into a starting state.
 */
namespace Moon.Timeline
{
	public interface IPooledItem
	{
		void Reset();
	}
}
