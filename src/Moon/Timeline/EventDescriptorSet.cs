/*
 * Collects the event descriptors of one item and keeps their ids unique. Every Add records the id
 * in a hash set before appending, so a duplicate throws InvalidOperationException and leaves the
 * list unchanged. Lookups then scan the list in insertion order.
 */
using System;
using System.Collections.Generic;

namespace Moon.Timeline
{
    public class EventDescriptorSet
    {
        private readonly HashSet<int> m_idSet = new HashSet<int>();
        private readonly List<IEventDescriptor> m_descriptors = new List<IEventDescriptor>();

        private HashSet<int> m_ids => m_idSet;

        public List<IEventDescriptor> Descriptors => m_descriptors;
        public bool HasEvents => m_descriptors?.Count > 0;

        public EventDescriptorSet Add(IEventDescriptor descriptor)
        {
            if (!m_ids.Add(descriptor.EventId))
                throw new InvalidOperationException("duplicated event registration");
            m_descriptors.Add(descriptor);
            return this;
        }

        public EventDescriptorSet Add<TEnum>(TEnum evt, float time) where TEnum : struct, Enum
        {
            // The enum's hash code becomes the id; for an int-based enum that is its numeric
            // value, the same id that StaticEventDescriptor.New gives the descriptor.
            if (!m_ids.Add(evt.GetHashCode()))
                throw new InvalidOperationException("duplicated event registration");

            m_descriptors.Add(StaticEventDescriptor.New(evt, time));
            return this;
        }

        public EventDescriptorSet Add(int eventId, float time, string name)
        {
            if (!m_ids.Add(eventId))
                throw new InvalidOperationException("duplicated event registration");

            m_descriptors.Add(StaticEventDescriptor.New(eventId, time, name));
            return this;
        }

        public bool GetStaticTime(int id, out float time)
        {
            // Non-static descriptors fail the cast and, like a missing id, yield false with time
            // 0.
            var desc = Get(id) as StaticEventDescriptor;

            if (desc == null)
            {
                time = default;
                return false;
            }

            time = desc.StaticTime;

            return true;
        }

        public IEventDescriptor Get(int id)
        {
            // Linear scan; ids are unique, so the first match is the only one.
            foreach (var desc in m_descriptors)
                if (desc.EventId == id)
                    return desc;

            return null;
        }
    }
}
