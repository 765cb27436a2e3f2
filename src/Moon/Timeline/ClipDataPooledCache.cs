/*
 * Pools ClipData objects. Acquire packs its arguments into a ClipInitArgs and passes it to the
 * base Acquire. CreateNew supplies fresh items, and Initialize rewrites an item's indices,
 * definition and context from the args.
 */
using System;
using System.Buffers;
using UnityEngine;

namespace Moon.Timeline
{
	public sealed class ClipDataPooledCache : PooledCache<ClipData, ClipInitArgs>
	{
		public ClipData Acquire(ClipIndex index, NodeIndex startNode, NodeIndex stopNode, ClipDef def, int runtimeId)
		{
			return base.Acquire(new ClipInitArgs(index, startNode, stopNode, def, runtimeId));
		}

		protected override ClipData CreateNew()
		{
			return ClipData.Create();
		}

		protected override void Initialize(ClipData item, ClipInitArgs args)
		{
			var (index, startNode, stopNode, def, _) = args;
			item.Reinitialize(index, startNode, stopNode, def, args.RuntimeId);
			item.Index = index;
			item.StartNodeIndex = startNode;
			item.EndNodeIndex = stopNode;
			item.Context = null;
			item.Def = def;
			// Reset read state so a reused item carries nothing from its last use.
			item.ReadBuffer.Reset();
			item.ReadFlag.Reset();
		}
	}
}
