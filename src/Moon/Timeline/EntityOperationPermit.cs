/*
 * How an entity operation may proceed; Allowed equals PerformNormally.
 */
namespace Moon.Timeline
{
	public enum EntityOperationPermit
	{
		PerformNormally,
		AllowWithCustomHandling,
		WontAllow,
		Allowed = PerformNormally
	}
}
