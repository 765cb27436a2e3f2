using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using JetBrains.Annotations;
using Photon.Deterministic;
using UnityEngine;

namespace Moon.Timeline
{
	public class TimelineRegistryChunk : MonoBehaviour
	{
		public void ActiveClips(ClipIndex self, ref ConstraintsTreeBuilder fn, [CanBeNull] global::ContextNode ctx)
		{
		}

		public List<TimelineRegistryChunkRecord> Items;
	}
}
