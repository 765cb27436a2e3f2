using Moon;
using Moon.Animation;
using Moon.Core;
using Moon.Core.Collections;
using UnityEngine;
using UnityEngine.Playables;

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
