/*
 * A context that answers whether recording should happen.
 */
namespace Moon.Timeline
{
	public interface IRecordingContext
	{
		bool ShouldRecord { get; }
	}
}
