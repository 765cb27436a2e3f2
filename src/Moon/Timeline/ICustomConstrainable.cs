/*
 * Optional custom start and end times; null means none is set.
 */
namespace Moon.Timeline
{
	public interface ICustomConstrainable
	{
		float? CustomStart { get; set; }
		float? CustomEnd { get; set; }
	}
}
