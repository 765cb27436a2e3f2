/*
 * Describes an entity event at a point in time. Name falls back to the event's own name, and a
 * time of exactly -1.0 marks the info invalid.
 */
namespace Moon.Timeline
{
	public readonly struct EventInfo
	{
		public readonly string Name;
        public readonly bool IsAuthored;
        public readonly bool IsValid;
        public readonly bool IsApproximation;
        public readonly double Time;
        public readonly EntityEvent Event;

		public EventInfo(
            EntityEvent evt,
            double time,
            bool isApproximation = false,
            string name = null!,
            bool isAuthored = false)
        {
            Name = name ?? evt.ToString();
            Time =  time;
            Event = evt;
            IsAuthored = isAuthored;
            IsApproximation = isApproximation;
            // Only exactly -1.0 counts as invalid; another negative time such as -0.5 stays valid.
            IsValid = time != -1.0;
        }

        // Root
        public static EventInfo RootStart => new(EntityEvent.Start, 0.0);

    }
}
