/*
 * Holds a built timeline tree as three arrays, each paired with the count of entries in use, plus
 * the index of the root node. Every tree is made by a ConstraintsTreeBuilder filling a
 * TimelineCache that wraps the arrays: CreateFor hands it new arrays, and the buffer constructor
 * hands it the caller's.
 */
using System;
using Moon;
using UnityEngine;

namespace Moon.Timeline
{
	public readonly struct ConstraintsTree
	{
		public static ConstraintsTree CreateFor(ITimelineEntity root, ContextNode contextNode)
		{
			// The new buffers start at 16 clips, 48 nodes and 48 events.
			return new ConstraintsTreeBuilder(root, contextNode, new TimelineCache(new ClipData[16], new TimelineNode[48], new TimelineEvent[48])).BuildRoot();
		}

		/// <summary>Builds the tree of a timeline into the given buffers.</summary>
		public ConstraintsTree(bool isDuplicateBuild, ITimelineEntity root, ContextNode contextNode, ClipData[] clips, TimelineNode[] nodes, TimelineEvent[] events)
		{
			// Assigning to this copies the whole tree the builder returns into the struct.
			this = new ConstraintsTreeBuilder(root, contextNode, new TimelineCache(clips, nodes, events)).BuildRoot();
		}

		public ConstraintsTree(ValueTuple<ClipData[], int> clips, ValueTuple<TimelineNode[], int> nodes, ValueTuple<TimelineEvent[], int> events, NodeIndex rootNodeIndex)
		{
			this.Clips = clips;
			this.Nodes = nodes;
			this.Events = events;
			this.RootNodeIndex = rootNodeIndex;
		}

		public readonly NodeIndex RootNodeIndex;

		public readonly ValueTuple<ClipData[], int> Clips;

		public readonly ValueTuple<TimelineNode[], int> Nodes;

		public readonly ValueTuple<TimelineEvent[], int> Events;
	}
}
