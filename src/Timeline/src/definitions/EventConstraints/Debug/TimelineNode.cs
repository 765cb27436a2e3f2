using System;
using System.Runtime.InteropServices;

namespace Moon.Timeline
{
    /// <summary>
    /// Represents a node in the timeline
    /// </summary>
    [UsageRestriction(UsageRestrictionFlags.Static | UsageRestrictionFlags.Dynamic |
        UsageRestrictionFlags.UnitTest | UsageRestrictionFlags.SimulationEvent)]
    [StructLayout(LayoutKind.Sequential)]
    public unsafe struct TimelineNode
    {
        /// <summary>
        /// Clip that contains this node
        /// </summary>
        public readonly ClipIndex Container;

        public readonly NodeIndex Index;

        public readonly ClipIndex ClipIndex;

        public readonly EntityAction Action;
        public double TimeOffset;

        public TimelineNodeType NodeType;

        public double? EffectiveExecutionTime;

        /// <summary>
        /// Caches the current scope of the node
        /// </summary>
        public ScopeBitmask Scope;

        public NodeIndex ParentIndex, NextSiblingIndex, FirstChildIndex, LastChildIndex;

        public EventIndex AssociatedEvent;

        public bool ContributeToMaxDuration;

        public int RecordIndex;
        public bool SkipActionRecord;

        public TimelineNode(NodeIndex nodeIndex, ClipIndex clipIndex, EntityAction e, ClipIndex container) : this() {
            Index = nodeIndex;
            ClipIndex = clipIndex;
            Action = e;
            ContributeToMaxDuration = true;
            RecordIndex = -1;
            Container = container;
        }
    }
}
