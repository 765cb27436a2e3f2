/*
 * Holds one scheduled action on a clip: which clip, which action, the scopes it covers, the node
 * that scheduled it and an offset in time from that node. The formatting methods look the clip and
 * node up by index in a SolvedTimeline, so their output only makes sense against the solution the
 * record was built from. Equality and hashing use ClipIndex, Action, Scope, SourceNodeIndex and
 * TimeOffset. Two records that differ only in Time, Type or Speed are therefore equal.
 */
using System;
using System.Runtime.CompilerServices;

namespace Moon.Timeline
{
    public struct ActionRecord : IEquatable<ActionRecord>
    {
        public readonly ClipIndex ClipIndex;
        public readonly EntityAction Action;
        public readonly ScopeBitmask Scope;
        public NodeIndex SourceNodeIndex;
        private double m_timeOffset;

        public ActionRecord(
            ClipIndex clipIndex,
            NodeIndex sourceNodeIndex,
            EntityAction action,
            double timeOffset,
            ScopeBitmask scope)
        {
            ClipIndex = clipIndex;
            SourceNodeIndex = sourceNodeIndex;
            Action = action;
            m_timeOffset = timeOffset;
            Scope = scope;
        }

        /// <summary>
        /// Elapsed is the node's time moved by the offset in the node's direction. For example, a
        /// node at Time 2.0 with offset 0.5 prints 2.5000 when forward and 1.5000 when running
        /// backward.
        /// </summary>
        public string ToString(SolvedTimeline solution)
        {
            var clip = solution.Clips[ClipIndex];
            if (!NodeIndex.IsValid(SourceNodeIndex)) // a posted event: no node scheduled it
                return $"Record(Action({Action}), Scope({Scope}), Clip({clip.GetName()}), Offset({TimeOffset:F4}))";
            var node = solution.Nodes[SourceNodeIndex];

            return $"Record(Action({Action}), Scope({Scope}), Clip({clip.GetName()}), {node}, Offset({TimeOffset:F4}), Elapsed({node.Time + (node.IsForward ? TimeOffset : -TimeOffset):F4}))";
        }

        public override string ToString()
        {
            return $"Record(Action({Action}), Scope({Scope}), ClipIndex({ClipIndex}), SourceNodeIndex({SourceNodeIndex}), Offset({TimeOffset:F4}))";
        }

        public string ToCodeInstantiationString(SolvedTimeline solution)
        {
            const double gte = +1.0;
            // GTE and LEQ sort the source node's Speed: at least 1.0 sets GTE, and at most -0.9999
            // sets LEQ. This bound is a float constant, so its double value is not exactly
            // -0.9999. A speed such as 0.5 sets neither.
            const double leq = -0.9999f;
            var clip = solution.Clips[ClipIndex];
            var node = NodeIndex.IsValid(SourceNodeIndex) ? solution.Nodes[SourceNodeIndex] : default; // a posted event: no node scheduled it

            return
                $"record(TEST_ARG(Action({Action}), Scope({Scope.D1:X16}, {Scope.D2:X16}), Clip(\"{clip.GetName()}\"), Source(\"{node.ToString(false)}\"), Offset({TimeOffset:F4}), GTE({(node.Speed >= gte ? "true" : "false")}), LEQ({(node.Speed <= leq ? "true" : "false")})))";
        }

        public string ToTestInstantiationString(SolvedTimeline solution)
        {
            const double gte = +1.0;
            const double leq = -0.9999f;
            var clip = solution.Clips[ClipIndex];
            var node = NodeIndex.IsValid(SourceNodeIndex) ? solution.Nodes[SourceNodeIndex] : default; // a posted event: no node scheduled it

            // Holds the same fields as ToCodeInstantiationString, laid out as positional
            // arguments, with the clip written as a member of clips.
            return
                $"record(COM_Action({Action}, {Scope.D1:X16}, {Scope.D2:X16}), clips.{clip.GetName()}, \"{node.ToString(false)}\", {TimeOffset:F4}, {(node.Speed >= gte ? "true" : "false")}, {(node.Speed <= leq ? "true" : "false")}),";
        }

        public ActionRecordTime Time;
        public ActionRecordType Type;

        /// <summary>Timescale the record's clip runs at.</summary>
        public double Speed;

        public NodeIndex NodeIndex { get => SourceNodeIndex; set => SourceNodeIndex = value; }
        public int OwnerClipIndex => ClipIndex;
        public object ActionTarget => Action;
        public object Value => Speed;
        /// <summary>
        /// Both flags come from Action alone. A record is first or last on its node by being a
        /// Start or Stop action, whatever else the node holds.
        /// </summary>
        public bool FirstRecordOnNode => Action == EntityAction.Start;
        public bool LastRecordOnNode => Action == EntityAction.Stop;

        public void SetValues(NodeIndex nodeIndex, double speed)
        {
            SourceNodeIndex = nodeIndex;
            Speed = speed;
        }

        public struct ActionRecordTime
        {
            public int Index;
            public int RangeIndex;
        }

        public bool Equals(ActionRecord other)
        {
            return ClipIndex == other.ClipIndex && Action == other.Action && Scope.Equals(other.Scope) && SourceNodeIndex == other.SourceNodeIndex && TimeOffset == other.TimeOffset;
        }

        public override int GetHashCode()
        {
            return HashCode.Combine(ClipIndex, (int)Action, Scope.GetHashCode(), SourceNodeIndex, TimeOffset);
        }

        /// <summary>
        /// The readonly getter lets Equals, GetHashCode and the formatters read the offset without
        /// changing the struct.
        /// </summary>
        public double TimeOffset { [MethodImpl(MethodImplOptions.AggressiveInlining)] readonly get => m_timeOffset; [MethodImpl(MethodImplOptions.AggressiveInlining)] set => m_timeOffset = value; }
    }
}
