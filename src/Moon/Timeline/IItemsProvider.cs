/*
 * Countable, indexed read and write access to items of T.
 */
namespace Moon.Timeline
{
	public interface IItemsProvider<T>
	{
		int Count { get; }
		T this[int i] { get; set; }
	}
}
