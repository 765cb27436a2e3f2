/*
 * A context polled until its wait finishes, with a reason string.
 */
namespace Moon.Timeline
{
	public interface IWaitContext
	{
		string WaitReason { get; }

		bool HasWaitFinished();
	}
}
