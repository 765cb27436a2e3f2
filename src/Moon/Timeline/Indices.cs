using System;

namespace Moon.Timeline
{
	/// <summary>
	/// Index of a clip in a constraints tree or a solution. Stored shifted by one, so that default is <see cref="Invalid"/>.
	/// </summary>
	[Serializable]
	public readonly struct ClipIndex : IEquatable<ClipIndex>
	{
		private readonly int m_value;

		/// <summary>
		/// Example: (ClipIndex)0 stores 1 and is valid, and default stores 0 and converts back to
		/// -1.
		/// </summary>
		private ClipIndex(int index) => m_value = index + 1;

		public static ClipIndex Invalid => default;

		public bool IsValid => m_value > 0;

		public bool TryReadContainer(TimelineCache cache, out uint container)
		{
			container = (uint)(m_value - 1);
			// IsValid is tested first, so an invalid index never reads the buffer. container has
			// meaning only when the result is true.
			return IsValid && cache.ClipsBuffer[m_value - 1].IsGroup;
		}

		/// <summary>
		/// "none" for no value. An Invalid index prints as -1.
		/// </summary>
		public static string ToString(ClipIndex? index) => index.HasValue ? index.Value.ToString() : "none";

		/// <summary>
		/// Compares stored values, so Invalid equals default.
		/// </summary>
		public bool Equals(ClipIndex other) => m_value == other.m_value;
		public override bool Equals(object obj) => obj is ClipIndex other && Equals(other);
		public override int GetHashCode() => m_value;
		public override string ToString() => (m_value - 1).ToString();

		public static bool operator ==(ClipIndex lhs, ClipIndex rhs) => lhs.m_value == rhs.m_value;
		public static bool operator !=(ClipIndex lhs, ClipIndex rhs) => lhs.m_value != rhs.m_value;
		public static explicit operator ClipIndex(int value) => new(value);
		public static implicit operator int(ClipIndex index) => index.m_value - 1;
		/// <summary>
		/// The group's integer value is taken as the clip index.
		/// </summary>
		public static implicit operator ClipIndex(TimelineNodeGroup group) => new((int)group);
	}

	/// <summary>
	/// Index of a node in a constraints tree or a solution. Stored shifted by one, so that default is "no node".
	/// </summary>
	[Serializable]
	public readonly struct NodeIndex : IEquatable<NodeIndex>, IComparable<NodeIndex>
	{
		private readonly int m_value;

		private NodeIndex(int index) => m_value = index + 1;

		public static NodeIndex Invalid => default;
		public static NodeIndex Null => Invalid;
		/// <summary>
		/// Root is node 0, stored as 1.
		/// </summary>
		public static NodeIndex Root => new(0);

		/// <summary>Entity ids that a constraint names instead of an item.</summary>
		public static EntityId NodeEntity_ParentStart => EntityId.Parent;
		public static EntityId NodeEntity_ParentEnd => new(EntityId.ParentEndConst);
		public static EntityId NodeEntity_Unconstrained => EntityId.Nothing;

		/// <summary>
		/// Exists and IsValid give the same answer.
		/// </summary>
		public bool Exists => m_value > 0;

		public static bool IsValid(NodeIndex index) => index.m_value > 0;

		public TimelineNode ReadNode(TimelineCache cache, out TimelineEvent evt)
		{
			TimelineNode node = cache.NodesBuffer[this];
			// evt stays default when the node has no associated event.
			evt = node.AssociatedEvent != EventIndex.Invalid ? cache.EventsBuffer[node.AssociatedEvent] : default;
			return node;
		}

		/// <summary>
		/// Returns a reference into the buffer, so assignments through it change the stored node.
		/// </summary>
		public ref TimelineNode WriteNode(TimelineCache cache) => ref cache.NodesBuffer[this];

		/// <summary>
		/// Orders by stored value, so Invalid sorts before Root.
		/// </summary>
		public int CompareTo(NodeIndex other) => m_value.CompareTo(other.m_value);
		public bool Equals(NodeIndex other) => m_value == other.m_value;
		public override bool Equals(object obj) => obj is NodeIndex other && Equals(other);
		public override int GetHashCode() => m_value;
		public override string ToString() => (m_value - 1).ToString();

		public static bool operator ==(NodeIndex lhs, NodeIndex rhs) => lhs.m_value == rhs.m_value;
		public static bool operator !=(NodeIndex lhs, NodeIndex rhs) => lhs.m_value != rhs.m_value;
		public static explicit operator NodeIndex(int value) => new(value);
		public static implicit operator int(NodeIndex index) => index.m_value - 1;
	}

	/// <summary>
	/// Index of an event in a constraints tree or a solution.
	/// </summary>
	[Serializable]
	public readonly struct EventIndex : IEquatable<EventIndex>
	{
		private readonly int m_value;

		private EventIndex(int index) => m_value = index + 1;

		public static EventIndex Invalid => default;
		public static EventIndex Null => Invalid;

		/// <summary>
		/// Invalid gives -1.
		/// </summary>
		public int Value => m_value - 1;

		public bool Equals(EventIndex other) => m_value == other.m_value;
		public override bool Equals(object obj) => obj is EventIndex other && Equals(other);
		public override int GetHashCode() => m_value;
		public override string ToString() => (m_value - 1).ToString();

		public static bool operator ==(EventIndex lhs, EventIndex rhs) => lhs.m_value == rhs.m_value;
		public static bool operator !=(EventIndex lhs, EventIndex rhs) => lhs.m_value != rhs.m_value;
		public static explicit operator EventIndex(int value) => new(value);
		public static implicit operator int(EventIndex index) => index.m_value - 1;
	}

	/// <summary>
	/// What the timeline loop asks an entity to do: start, stop, pause, resume, or reach an event node.
	/// </summary>
	public readonly struct EntityAction : IEquatable<EntityAction>
	{
		/// <summary>
		/// Values 0 and up are event indices, -1 to -4 are playback actions, and -5 and below are
		/// posted events.
		/// </summary>
		private const int c_start = -1, c_stop = -2, c_pause = -3, c_resume = -4, c_posted = -5;

		private readonly int m_value;

		private EntityAction(int value) => m_value = value;

		public static EntityAction Start => new(c_start);
		public static EntityAction Stop => new(c_stop);
		public static EntityAction Pause => new(c_pause);
		public static EntityAction Resume => new(c_resume);

		/// <summary>
		/// Only for valid indices: Event(EventIndex.Invalid) gives -1, the Start code.
		/// </summary>
		public static EntityAction Event(EventIndex eventIndex) => new(eventIndex.Value);

		/// <summary>An event that a clip posted for later (<see cref="TimelineEntity.PostEventInLocalTime"/>): it has no event node.</summary>
		public static EntityAction Posted(int eventId) => new(c_posted - eventId);


		public bool IsEvent => m_value >= 0;

		/// <summary>Event node this action leads to, or <see cref="NodeIndex.Invalid"/> for playback actions.</summary>
		public NodeIndex NodeIndex => IsEvent ? (NodeIndex)m_value : NodeIndex.Invalid;

		public bool Equals(EntityAction other) => m_value == other.m_value;
		public override bool Equals(object obj) => obj is EntityAction other && Equals(other);
		public override int GetHashCode() => m_value;

		public override string ToString() => m_value switch
		{
			c_start => "Start",
			c_stop => "Stop",
			c_pause => "Pause",
			c_resume => "Resume",
			<= c_posted => "Posted" + (c_posted - m_value),
			_ => "Event" + m_value
		};

		public static bool operator ==(EntityAction lhs, EntityAction rhs) => lhs.m_value == rhs.m_value;
		public static bool operator !=(EntityAction lhs, EntityAction rhs) => lhs.m_value != rhs.m_value;
		public static explicit operator int(EntityAction action) => action.m_value;
	}

	/// <summary>
	/// A reference to the item that owns a clip, by its entity id.
	/// </summary>
	public readonly struct Parent<T> where T : class, ITimelineItem
	{
		public readonly T Item;
		public readonly EntityId EntityId;

		public Parent(T item, EntityId entityId)
		{
			Item = item;
			EntityId = entityId;
		}

		/// <summary>
		/// Same value as EntityId.
		/// </summary>
		public EntityId Id => EntityId;
	}
}
