/*
 * Describes an event placed at a fixed time, and provides a shared empty descriptor list.
 * Instances come only from the two New factories, which take the id and name from an enum value or
 * directly from the caller.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Moon.Timeline
{
    public class StaticEventDescriptor : IEventDescriptor
    {
        private readonly int m_evtId;
        private readonly float m_staticTime;
        private readonly string m_name;
        /// <summary>
        /// Stays -1 until a caller sets a preview time.
        /// </summary>
        private float m_volatilePreviewTime = -1f;
        private readonly bool m_isConstrainable;
        private readonly bool m_isDeletable;

        public int EventId => m_evtId;
        public bool IsStatic => true;
        public float StaticTime => m_staticTime;
        public string Name => m_name;
        public float VolatilePreviewTime
        {
            get { return m_volatilePreviewTime; }
            set { m_volatilePreviewTime = value; }
        }
        public bool IsConstrainable => m_isConstrainable;
        public bool IsDeletable => m_isDeletable;
        public TimelineItemConstraint? InternalConstraint => null;

        private StaticEventDescriptor(int eventId, float staticTime, string name)
        {
            m_evtId = eventId;
            m_staticTime = staticTime;
            m_name = name;
            // Every instance is constrainable; m_isDeletable is never assigned, so it stays false.
            m_isConstrainable = true;
        }

        /// <summary>An event fired <paramref name="time"/> seconds after its entity starts, named after the enum value.</summary>
        public static StaticEventDescriptor New<TEnum>(TEnum evt, float time) where TEnum : struct, System.Enum
            => new StaticEventDescriptor(evt.GetHashCode(), time, evt.ToString());

        /// <summary>
        /// The full type name is needed because the EventId property hides the EventId class here.
        /// A null name falls back to the standard naming, so id 4 becomes EntityFinish and 150
        /// becomes Event150.
        /// </summary>
        public static StaticEventDescriptor New(int eventId, float time, string name)
            => new StaticEventDescriptor(eventId, time, name ?? Moon.Timeline.EventId.GetName(eventId));
    }

    public static class EventDescritorHelpers
    {
        public static readonly List<IEventDescriptor> EmptyEventsList = new List<IEventDescriptor>(0);
    }
}
