using System;
using System.Runtime.CompilerServices;

namespace Moon.Timeline
{
    public class ClipData : IPooledItem
    {
        public EntityId EntityId;
        public ClipIndex Index;
        public MoonReference<ITimelineItem> ItemRef;
        public NodeIndex StartNodeIndex;
        public NodeIndex StopNodeIndex;
        public TimelineItemConstraint StartConstraint;
        public TimelineItemConstraint EndConstraint;
        public int RuntimeId;
        public ContextNode SolutionContext;
        public int ExpectedStops;
        public double StaticTimescale;
        public bool IsInterruptibleGroup;
        public bool IsMaxConstrainedGroup;
        public bool HasCustomGroupContentEnd;
        public EventIndex FirstEventIndex;

        public ClipIndex ParentIndex;
        public ClipIndex NextSiblingIndex;
        public ClipIndex FirstChildIndex;
        public ClipIndex LastChildIndex;
        public ScopeBitmask OwnedScope;
        public bool IsGroup;

        public void Reinitialize(
            ClipIndex index,
            NodeIndex startNode,
            NodeIndex stopNode,
            ClipDef def,
            int runtimeId
        )
        {
            Index = index;
            StartNodeIndex = startNode;
            StopNodeIndex = stopNode;
            EntityId = def.EntityId;
            ItemRef = def.Item;
            StartConstraint = def.StartConstraint;
            EndConstraint = def.EndConstraint;
            RuntimeId = runtimeId;
            SolutionContext = def.Context;
            ExpectedStops = def.ExpectedStops;
            StaticTimescale = def.EstimatedTimescale;
            IsInterruptibleGroup = def.IsInterruptibleGroup;
            IsMaxConstrainedGroup = def.IsGlobalMaxTimeGroup;
            HasCustomGroupContentEnd = def.HasCustomGroupContentEnd;
            FirstEventIndex = default;
        }

        /// <summary>The clip's end may pass its parent's end (its end constraint overhangs).</summary>
        public bool IsOverhanging =>
            (EndConstraint.Flags & ConstraintFlag.Overhang) != 0;
        public bool IsEndConstrainedLegacy()
        {
            return
                EndConstraint.EntityId != NodeIndex.NodeEntity_Unconstrained &&
                EndConstraint.Event != EntityEvent.ContentEnd;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public T ResolveItemAs<T>() where T : class => (T)ItemRef.Object;

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public bool IsEndedByContentEnd()
        {
#if DEBUG
            bool hasEnd = TryGetEvent(EntityEvent.ContentEnd, out _);
            if (hasEnd && ResolveItemAs<ITimelineItem>().Ref.IsAlive == false)
                return false;

            return hasEnd;
#endif
            return TryGetEvent(EntityEvent.ContentEnd, out _);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public bool EndIsConstrained()
        {
            return EndConstraint.EntityId != NodeIndex.NodeEntity_Unconstrained &&
                !(EndConstraint.EntityId == EntityId.Self && EndConstraint.Event == EntityEvent.ContentEnd);
        }

        public bool TryGetEvent(EntityEvent evt, Span<TimelineEvent> events, out EventIndex eventIndex)
        {
            for (int i = FirstEventIndex; i != -1; i = events[i].NextAssociatedIndex)
            {
                TimelineEvent ev = events[i];
                if (ev.Event == evt)
                {
                    eventIndex = ev.EventIndex;
                    return true;
                }
            }

            eventIndex = default;
            return false;
        }

        public string GetName()
        {
            return
                IsGroup ? (
                    string.IsNullOrEmpty(ResolveItemAs<TimelineEntityGroup>().Name) ?
                    $"{IsInterruptibleGroup}LayeredGroup" :
                    $"{IsInterruptibleGroup}LayeredGroup {ResolveItemAs<TimelineEntityGroup>().Name}"
                ):
                ResolveItemAs<ICall>().GetType().ToString();
        }
        
        public bool IsRoot() => StartNodeIndex == NodeIndex.Root;

        public void Reset()
        {
            Def = null;
            Context = null;
            ItemRef = null;
            IsGroup = false;
            Container = Dedup = ClipIndex.Invalid;
            Timescale = 1.0;
            Duration = double.PositiveInfinity;
            Cause = default;
            FirstEventIndex = EventIndex.Invalid;
            ReadBuffer.Reset();
            ReadFlag.Reset();
        }

        public ClipDef Def;
        public ClipIndex Container;
        public ClipIndex Dedup;
        public double Timescale = 1.0;
        public double Duration = double.PositiveInfinity;
        public ClipConstraintCause Cause;
        public NodeIndex DonorNode;
        public NodeIndex SubIndex;
        public ClipTime Time;
        public ResettableBuffer ReadBuffer = new();
        public ResettableBuffer ReadFlag = new();
        internal TimelineEvent[] m_events;

        public ClipIndex ThisIndex => Index;
        public NodeIndex EndNodeIndex { get => StopNodeIndex; set => StopNodeIndex = value; }
        public ContextNode Context { get => SolutionContext; set => SolutionContext = value; }
        public Parent<ITimelineEntity> Parent => new(ItemRef?.Value as ITimelineEntity, EntityId);

        public static ClipData Create() => new();

        public bool TryGetEvent(EntityEvent evt, out EventIndex eventIndex)
        {
            if (m_events != null)
                return TryGetEvent(evt, m_events, out eventIndex);
            eventIndex = EventIndex.Invalid;
            return false;
        }

        public ClipData WithTimescale(float timescale)
        {
            StaticTimescale = timescale;
            Timescale = timescale;
            return this;
        }

        public void Dispose()
        {
            Reset();
            ConstraintsTreeBuilder.S_ClipDataCache.Release(this);
        }

        public struct ClipTime
        {
            /// <summary>Clip whose start this clip's time counts from.</summary>
            public ClipIndex ConstraintBase;
        }

        /// <summary>Scratch values a clip gathers while it is read; emptied when the clip is (re)used.</summary>
        public sealed class ResettableBuffer
        {
            public readonly System.Collections.Generic.List<double> Values = new();

            public void Reset() => Values.Clear();
        }
    }

    public static class ClipDataExtensions
    {
        extension(ClipData clip)
        {
            /// <summary>True for no clip: the queries return null when nothing matches.</summary>
            public bool IsNull => clip is null;
        }
    }
}
