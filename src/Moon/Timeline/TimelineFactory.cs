using System;

namespace Moon.Timeline
{
    public static class TimelineFactory
    {
        const int c_clipPoolCapacity = 8192;
        const int c_nodePoolCapacity = 8192;
        const int c_eventPoolCapacity = 8192;
        static readonly ClipData[] s_clipPool0;
        static readonly ClipData[] s_clipPool1;
        static readonly TimelineNode[] s_nodePool0;
        static readonly TimelineNode[] s_nodePool1;
        static readonly TimelineEvent[] s_eventPool0;
        static readonly TimelineEvent[] s_eventPool1;
        static int s_depth;

        public static ConstraintsTree BuildTimeline(ITimelineEntity root, ContextNode context)
        {
            bool isDuplicateBuild;
            ClipData[] clipPool;
            TimelineNode[] nodePool;
            TimelineEvent[] events;

            if (s_depth == 0)
            {
                isDuplicateBuild = false;
                clipPool = GetClipPool();
                nodePool = GetNodePool();
                events = GetEventPool();
            }
            else
            {
                isDuplicateBuild = true;
                clipPool = new ClipData[c_clipPoolCapacity];
                nodePool = new TimelineNode[c_nodePoolCapacity];
                events = new TimelineEvent[c_eventPoolCapacity];
            }

            using Incrementer dummy = new();

            return new ConstraintsTree(isDuplicateBuild, root, context, clipPool, nodePool, events);

        }

        readonly ref struct Incrementer
        {
            public Incrementer()
            {
                s_depth += 1;
            }

            public void Dispose()
            {
                s_depth -= 1;
#if DEBUG
                if (s_depth < 0)
                    throw new InvalidOperationException();
#endif
            }
        }

        private static TimelineEvent[] GetEventPool()
        {
            return (s_depth % 2 == 0) ? s_eventPool0 : s_eventPool1;
        }

        private static TimelineNode[] GetNodePool()
        {
            return (s_depth % 2 == 0) ? s_nodePool0 : s_nodePool1;
        }

        private static ClipData[] GetClipPool()
        {
            return (s_depth % 2 == 0) ? s_clipPool0 : s_clipPool1;
        }

        static TimelineFactory()
        {
            s_clipPool0 = new ClipData[c_clipPoolCapacity];
            s_clipPool1 = new ClipData[c_clipPoolCapacity];
            s_nodePool0 = new TimelineNode[c_nodePoolCapacity];
            s_nodePool1 = new TimelineNode[c_nodePoolCapacity];
            s_eventPool0 = new TimelineEvent[c_eventPoolCapacity];
            s_eventPool1 = new TimelineEvent[c_eventPoolCapacity];

            for (int i = 0; i < c_clipPoolCapacity; i++)
            {
                s_clipPool0[i] = new ClipData();
                s_clipPool1[i] = new ClipData();
                s_nodePool0[i] = new TimelineNode();
                s_nodePool1[i] = new TimelineNode();
                s_eventPool0[i] = new TimelineEvent();
                s_eventPool1[i] = new TimelineEvent();
            }
        }
    }
}
