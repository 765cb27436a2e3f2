/*
 * Records when an event happened: time, frame and global time.
 */
namespace Moon.Timeline
{
	public struct EventHistoryItem
	{
		public float Time;
		public int Frame;
		public float GlobalTime;
	}
}
