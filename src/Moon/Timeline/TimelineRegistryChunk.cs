using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using JetBrains.Annotations;
using Photon.Deterministic;
using UnityEngine;

namespace Moon.Timeline
{
	public class TimelineRegistryChunk : MonoBehaviour
	{
		/// <summary>Adds a clip per item under the clip <paramref name="self"/>, in the context extended by <paramref name="ctx"/>.</summary>
		public void ActiveClips(ClipIndex self, ref ConstraintsTreeBuilder fn, [CanBeNull] ContextNode ctx)
		{
			// A null Items list acts as empty. Null records and records without an item add no
			// clip.
			foreach (TimelineRegistryChunkRecord record in Items ?? new List<TimelineRegistryChunkRecord>())
			{
				if (record?.TimelineItem != null)
					fn.AddClip(self, ClipDef.For(record), ctx);
			}
		}

		public List<TimelineRegistryChunkRecord> Items;
	}
}
