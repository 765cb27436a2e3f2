/*
 * Builds a ConstraintsTree of clips, nodes and events by writing into the three arrays of a
 * TimelineCache, taking each new index from a running counter. Each clip gets a start and a stop
 * node. Events hang off a clip both as a linked event list and as nodes spliced into the clip's
 * node chains. BuildRoot binds the context, collects the root group's content, then wraps the
 * arrays with their filled counts. All builders share one static pool of ClipData objects.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using Moon;
using UnityEngine;

namespace Moon.Timeline
{
	[UsageRestriction(UsageRestrictionFlags.Required)]
	public ref partial struct ConstraintsTreeBuilder
	{
		/// <summary>
		/// Counters start at zero, so the first clip, node and event each get index 0. The dedup
		/// dictionary starts null, which turns off content sharing in CreateClip.
		/// </summary>
		public ConstraintsTreeBuilder(ITimelineEntity rootGroup, ContextNode context, TimelineCache cache)
		{
			this.m_dedupTempDic = null;
			this.m_cache = cache;
			this.m_rootGroup = rootGroup;
			this.m_context = context;
			this.m_solutionContext = SolutionContext.s_Main;
			this.m_clipCount = 0;
			this.m_nodeCount = 0;
			this.m_eventCount = 0;
		}

		private void IncrementNodeCount()
		{
			this.m_nodeCount++;
		}

		private void IncrementEventCount()
		{
			this.m_eventCount++;
		}

		private void IncrementClipCount()
		{
			this.m_clipCount++;
		}

		public ClipData this[ClipIndex i]
		{
			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			get
			{
				return this.m_cache.ClipsBuffer[i];
			}
		}

		/// <summary>
		/// Creates the child clip under parentIndex with the builder context merged with extension,
		/// then collects the child definition's contents into the new index.
		/// </summary>
		public ClipIndex AddClip(ClipIndex parentIndex, ClipDef childDef, ContextNode extension = null)
		{
			ClipIndex clipIndex = this.CreateClip(childDef, parentIndex, this.m_context.MergeWith(extension));
			this.Collect(childDef, extension, clipIndex);
			return clipIndex;
		}

		/// <summary>
		/// Passing a null constraint makes CreateEvent derive one through
		/// InteractionFactory.Constrain.
		/// </summary>
		public EventIndex AddEvent(ClipIndex clipIndex, EventInfo eventDef)
		{
			return this.CreateEvent(clipIndex, eventDef.Event, null);
		}

		public EventIndex AddConstrainedEvent(ClipIndex clipIndex, EventInfo eventDef, TimelineItemConstraint constraint)
		{
			return this.CreateEvent(clipIndex, eventDef.Event, constraint);
		}

		/// <summary>
		/// The double is narrowed to float, and WithTimescale's result is written back into the
		/// buffer slot.
		/// </summary>
		public void SetStaticTimescale(ClipIndex clipIndex, double ts)
		{
			this.m_cache.ClipsBuffer[clipIndex] = this.m_cache.ClipsBuffer[clipIndex].WithTimescale((float)ts);
		}

		/// <summary>
		/// Dispatches on the runtime type of e, not on T. The static delegate defaults to a no-op,
		/// so nothing is injected unless it is replaced.
		/// </summary>
		public void InjectEditorExtensions<T>(T e, ClipIndex ndx, ref ContextNode ctx) where T : ITimelineEntity
		{
			Type type = e.GetType();
			ConstraintsTreeBuilder.InjectEditorExtensionsImpl(type, e, ndx, ref this, ref ctx);
		}

		/// <summary>
		/// The root clip is collected with the default clip index as its parent, and its end node
		/// is handed to the tree as the final node. Each array is paired with the count of entries
		/// written.
		/// </summary>
		public ConstraintsTree BuildRoot()
		{
			this.m_context.BindToContext(this.m_solutionContext);
			ClipIndex clipIndex = this.Collect(this.m_rootGroup.Factory(), this.m_context, default(ClipIndex));
			// Clearing lets a later build start without stale content-to-clip entries.
			if (this.m_dedupTempDic != null)
			{
				this.m_dedupTempDic.Clear();
			}
			return new ConstraintsTree(new ValueTuple<ClipData[], int>(this.m_cache.ClipsBuffer, this.m_clipCount), new ValueTuple<TimelineNode[], int>(this.m_cache.NodesBuffer, this.m_nodeCount), new ValueTuple<TimelineEvent[], int>(this.m_cache.EventsBuffer, this.m_eventCount), this.m_cache.ClipsBuffer[clipIndex].EndNodeIndex);
		}

		/// <summary>
		/// Creates the event and puts one node for it at the head of the clip's start chain via
		/// ParentEvent. It then makes a second node which, unless skipParentingCreatedNode is set,
		/// goes right after the clip's end node; that second node is returned.
		/// </summary>
		public NodeIndex CreateEventAndNode(ClipIndex sourceClipIndex, EventInfo eventInfo, bool skipParentingCreatedNode = false, TimelineItemConstraint? constraint = null)
		{
			// The scope is disposed in finally, so it closes even when a step throws.
			Profiler profiler = Profiler.Scope("ConstraintsTreeBuilder.CreateEventAndNode", 9);
			NodeIndex nodeIndex;
			try
			{
				EntityEvent @event = eventInfo.Event;
				ClipData clipData = this.m_cache.ClipsBuffer[sourceClipIndex];
				EventIndex eventIndex = this.CreateEvent(sourceClipIndex, @event, constraint);
				Debug.Assert(eventIndex != default(EventIndex));
				this.ParentEvent(clipData, eventIndex);
				nodeIndex = this.CreateNode(sourceClipIndex, EntityAction.Event(eventIndex), default(ClipIndex));
				if (!skipParentingCreatedNode)
				{
					this.ParentNode(clipData.EndNodeIndex, nodeIndex);
				}
			}
			finally
			{
				profiler.Dispose();
			}
			return nodeIndex;
		}

		private void LinkNodes(ClipIndex clipIndex)
		{
			ClipData clipData = this.m_cache.ClipsBuffer[clipIndex];
			TimelineNode timelineNode = this.m_cache.NodesBuffer[clipData.StartNodeIndex];
			NodeIndex nodeIndex = default(NodeIndex);
			while (timelineNode.Next.Exists)
			{
				this.m_cache.NodesBuffer[timelineNode.Next].Parent = nodeIndex;
				nodeIndex = timelineNode.Next;
				timelineNode = this.m_cache.NodesBuffer[nodeIndex];
			}
		}

		/// <summary>
		/// Each clip takes the next clip index and, unless its content was already seen, two new
		/// nodes: start then stop. Example: with 3 clips and 7 nodes written, the clip gets index
		/// 3, start node 7 and stop node 8, and the counts become 4 and 9.
		/// </summary>
		private ClipIndex CreateClip(ClipDef def, ClipIndex parent, ContextNode context)
		{
			ClipData[] clipsBuffer = this.m_cache.ClipsBuffer;
			ClipIndex clipIndex = (ClipIndex)this.m_clipCount;
			this.IncrementClipCount();
			ClipIndex dedup = default(ClipIndex);
			NodeIndex startNodeIndex = default(NodeIndex);
			NodeIndex endNodeIndex = default(NodeIndex);
			// On a dedup hit no nodes are made: start and end stay default, and Dedup holds the
			// earlier clip with the same content.
			if (this.m_dedupTempDic == null || !this.m_dedupTempDic.TryGetValue(def.Content, out dedup))
			{
				startNodeIndex = (NodeIndex)this.m_nodeCount;
				this.IncrementNodeCount();
				endNodeIndex = (NodeIndex)this.m_nodeCount;
				this.IncrementNodeCount();
				this.m_cache.NodesBuffer[startNodeIndex] = new TimelineNode(startNodeIndex, clipIndex, EntityAction.Start, parent) { Kind = TimelineNodeKind.Start };
				this.m_cache.NodesBuffer[endNodeIndex] = new TimelineNode(endNodeIndex, clipIndex, EntityAction.Stop, parent) { Kind = TimelineNodeKind.Stop, StartNode = startNodeIndex };
				if (this.m_dedupTempDic != null)
				{
					this.m_dedupTempDic[def.Content] = clipIndex;
				}
			}
			// The clip index doubles as the runtime id, and the clip shares the cache's events
			// array.
			ClipData clipData = ConstraintsTreeBuilder.S_ClipDataCache.Acquire(clipIndex, startNodeIndex, endNodeIndex, def, clipIndex);
			clipData.Dedup = dedup;
			clipData.Container = parent;
			clipData.Context = context;
			clipData.Timescale = 1f;
			clipData.m_events = this.m_cache.EventsBuffer;
			clipsBuffer[clipIndex] = clipData;
			return clipIndex;
		}

		private NodeIndex CreateNode(ClipIndex clip, EntityAction action, ClipIndex container)
		{
			TimelineNode[] nodesBuffer = this.m_cache.NodesBuffer;
			NodeIndex nodeIndex = (NodeIndex)this.m_nodeCount;
			this.IncrementNodeCount();
			nodesBuffer[nodeIndex] = new TimelineNode
			{
				Index = nodeIndex,
				Kind = TimelineNodeKind.Event,
				StartNode = this.m_cache.ClipsBuffer[clip].StartNodeIndex,
				Action = action,
				Clip = clip,
				Container = container,
				Parent = default(NodeIndex),
				Next = default(NodeIndex)
			};
			return nodeIndex;
		}

		/// <summary>
		/// A clip's events form a list, newest first: the new event links to the clip's old
		/// FirstEventIndex and then becomes it.
		/// </summary>
		private EventIndex CreateEvent(ClipIndex sourceClipIndex, EntityEvent evt, TimelineItemConstraint? internalConstraint = null)
		{
			ClipData clipData = this.m_cache.ClipsBuffer[sourceClipIndex];
			ClipIndex container = clipData.Container;
			// By default the event spans from the clip definition's id to the event's own id. When
			// the container reads as a container and IsSect is false, it starts at the event's id
			// with a default end.
			EntityId eventStart = clipData.Def.Id;
			EntityId eventEnd = evt.Id;
			uint containerIndex;
			if (container.TryReadContainer(this.m_cache, out containerIndex) && !InteractionFactory.IsSect(evt))
			{
				eventStart = evt.Id;
				eventEnd = default(EntityId);
			}
			EventIndex eventIndex = (EventIndex)this.m_eventCount;
			this.IncrementEventCount();
			this.m_cache.EventsBuffer[eventIndex] = new TimelineEvent
			{
				Index = eventIndex,
				SourceClipIndex = sourceClipIndex,
				NextAssociatedIndex = clipData.FirstEventIndex,
				Advanced = RuntimeEvents.CreateRawNotRunning(evt),
				Event = evt,
				EventStart = eventStart,
				EventEnd = eventEnd
			};
			clipData.FirstEventIndex = eventIndex;
			// A given constraint is stored as is; otherwise InteractionFactory.Constrain sets one
			// from the event.
			if (internalConstraint != null)
			{
				this.m_cache.EventsBuffer[eventIndex].Constraint = internalConstraint.GetValueOrDefault();
			}
			else
			{
				InteractionFactory.Constrain(evt, this.m_cache.EventsBuffer[eventIndex], this.m_cache);
			}
			return eventIndex;
		}

		private void AssignScopes(NodeIndex nodeIndex, ScopeBitmask scope)
		{
			while (nodeIndex.Exists)
			{
				TimelineEvent timelineEvent;
				TimelineNode timelineNode = nodeIndex.ReadNode(this.m_cache, out timelineEvent);
				if (timelineEvent.Constraint.ConstraintScope != scope)
				{
					timelineEvent.Constraint = timelineEvent.Constraint.WithConstraintScope(scope);
				}
				this.AssignScopes(timelineNode.Next, scope);
				nodeIndex = timelineNode.Action.NodeIndex;
			}
		}

		/// <summary>
		/// After both insertions, the start node is followed by the new event node, then by the end
		/// node.
		/// </summary>
		private void ParentEvent(ClipData sourceClip, EventIndex eventIndex)
		{
			this.ParentNodeAsFirst(sourceClip.StartNodeIndex, sourceClip.EndNodeIndex);
			this.ParentNode(sourceClip.StartNodeIndex, this.CreateNode(sourceClip.Index, EntityAction.Event(eventIndex), default(ClipIndex)));
		}

		private void ParentNode(in NodeIndex parent, NodeIndex child)
		{
			this.ParentNode(ref this.m_cache.NodesBuffer[parent], child);
		}

		private void ParentNodeAsFirst(in NodeIndex parent, NodeIndex child)
		{
			this.ParentNodeAsFirst(ref this.m_cache.NodesBuffer[parent], child);
		}

		/// <summary>
		/// Splices child directly after parent and keeps the old successor behind it: parent → A
		/// becomes parent → child → A.
		/// </summary>
		private void ParentNode(ref TimelineNode parent, NodeIndex child)
		{
			if (parent.Next.Exists)
			{
				NodeIndex next = parent.Next;
				parent.Next = child;
				child.WriteNode(this.m_cache).Next = next;
				return;
			}
			parent.Next = child;
		}

		private void ParentNodeAsFirst(ref TimelineNode parent, NodeIndex nodeIndex)
		{
			this.ParentNode(ref parent, nodeIndex); // ParentNode already puts the node first
		}

		private readonly Dictionary<ITimelineItem, ClipIndex> m_dedupTempDic;

		private readonly TimelineCache m_cache;

		private readonly ITimelineEntity m_rootGroup;

		private readonly ContextNode m_context;

		private readonly SolutionContext m_solutionContext;

		private int m_clipCount;

		private int m_nodeCount;

		private int m_eventCount;

		public static readonly ClipDataPooledCache S_ClipDataCache = new ClipDataPooledCache();

		public static MakeTimelineDelegateWithType InjectEditorExtensionsImpl = delegate
		{
		};
	}
}
