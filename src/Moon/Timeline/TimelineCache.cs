/*
 * Groups the clip, node and event arrays; copies of this struct refer to the same arrays.
 */
using Moon;
using UnityEngine;

namespace Moon.Timeline
{
	public readonly struct TimelineCache
	{
		public TimelineCache(ClipData[] clipsBuffer, TimelineNode[] nodesBuffer, TimelineEvent[] eventsBuffer)
		{
			this.ClipsBuffer = clipsBuffer;
			this.NodesBuffer = nodesBuffer;
			this.EventsBuffer = eventsBuffer;
		}

		public readonly ClipData[] ClipsBuffer;

		public readonly TimelineNode[] NodesBuffer;

		public readonly TimelineEvent[] EventsBuffer;
	}
}
