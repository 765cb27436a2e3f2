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
        public ClipIndex Container;

        public NodeIndex Index;

        public ClipIndex ClipIndex;

        public EntityAction Action;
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

        public TimelineNode(NodeIndex nodeIndex, ClipIndex clipIndex, EntityAction action, ClipIndex container) : this() {
            Index = nodeIndex;
            ClipIndex = clipIndex;
            Action = action;
            // Only this constructor sets these defaults. A default(TimelineNode) has
            // ContributeToMaxDuration false and RecordIndex 0.
            ContributeToMaxDuration = true;
            // A value of -1 means the node has no record.
            RecordIndex = -1;
            Container = container;
        }

        public TimelineNodeKind Kind;

        /// <summary>Clip the node belongs to, once the tree is solved.</summary>
        public ClipData Data;

        /// <summary>Start node of the node's clip (invalid for a start node).</summary>
        public NodeIndex StartNode;

        /// <summary>Estimated time of the node after its clip's start, in milliseconds.</summary>
        public int AnimationOffset;

        public double Speed;
        public bool LinksWithCurrentKind;
        public ClipIndex SelfTarget;
        public ClipIndex? Target;
        public TimelineNodeGroup TargetGroup;

        public ClipIndex Clip { get => ClipIndex; set => ClipIndex = value; }
        public NodeIndex Next { get => NextSiblingIndex; set => NextSiblingIndex = value; }
        public NodeIndex Parent { get => ParentIndex; set => ParentIndex = value; }
        public int CreatorClipIndex => ParentIndex;
        /// <summary>
        /// A speed of zero counts as forward.
        /// </summary>
        public bool IsForward => Speed >= 0.0;
        /// <summary>
        /// The solved execution time wins once it is set; until then this is the offset.
        /// </summary>
        public double Time => EffectiveExecutionTime ?? TimeOffset;

        /// <summary>
        /// A start node has an invalid StartNode, so it returns its own index.
        /// </summary>
        public NodeIndex StartNodeIndex() => NodeIndex.IsValid(StartNode) ? StartNode : Index;

        /// <summary>
        /// clip is set to Data even when the result is false.
        /// </summary>
        public bool IsStart(out ClipData clip)
        {
            clip = Data;
            return Kind == TimelineNodeKind.Start;
        }

        /// <summary>
        /// clip is set to Data even when the result is false.
        /// </summary>
        public bool IsStop(out ClipData clip)
        {
            clip = Data;
            return Kind == TimelineNodeKind.Stop;
        }

        /// <summary>Estimated seconds from the clip's start to this node at the given timescale.</summary>
        public double GetEstimate(in double timescale) => AnimationOffset / 1000.0 / (timescale == 0.0 ? 1.0 : timescale);

        /// <summary>
        /// The time is printed with four decimals.
        /// </summary>
        public string ToString(bool withTime) => withTime
            ? $"Node{Index}({Kind} @Clip{ClipIndex}, {Time:F4}s)"
            : $"Node{Index}({Kind} @Clip{ClipIndex})";

        public override string ToString() => ToString(true);
    }
}
