/*
 * A serializable constraint that ties an item to an entity event by storing an entity id, an event
 * id, a time offset and flags. It derives its event, target action and parent-length effect from
 * these values through IConstraint helpers. ConstrainTo sets the three main fields together, and
 * Copy builds a fresh instance with the same values.
 */
using System;
using Moon;
using Moon.Timeline;
using Moon.Timeline.Constraints;
using UnityEngine;
using UnityEngine.Serialization;

namespace Moon.Timeline {
	[Serializable]
	public class TimelineConstraint : IConstraint {
		[SerializeField] private float m_timeOffset;
		/// <summary>
		/// FormerlySerializedAs lets data saved under the older field name load into this field.
		/// </summary>
		[SerializeField, FormerlySerializedAs("m_constraintType")] private int m_eventId;
		[SerializeField, FormerlySerializedAs("m_EntityId")] private EntityId m_entityId;
		[SerializeField] private ConstraintFlag m_flags;

		private float m_lastValue;

		public ConstraintFlag Flags {
			get => m_flags;
			set => m_flags = value;
		}

		public int EventId {
			get => m_eventId;
			set => m_eventId = value;
		}

		public EntityId ConstrainedTo {
			get => m_entityId;
			set => m_entityId = value;
		}

		public float TimeOffset {
			get => m_timeOffset;
			set => m_timeOffset = value;
		}

		public EntityId ConstraitedToEntityId => ConstrainedTo;

		public EntityId EntityId => ConstrainedTo;

		public EntityEvent Event => new EntityEvent(EventId);

		public Constraint TargetAction => IConstraint.TargetActionOf(EventId);

		public bool EffectsParentLength => IConstraint.EffectsParentLengthOf(this);

		public void ConstrainTo(EntityId entity, float offset, int eventId) {
			ConstrainedTo = entity;
			TimeOffset = offset;
			EventId = eventId;
		}

		public void SetConstraintToUnsafe(EntityId id) {
			ConstrainedTo = id;
		}

		public void SetTimeOffset(float timeOffset) {
			TimeOffset = timeOffset;
		}

		/// <summary>
		/// Flags are copied separately after ConstrainTo, because ConstrainTo sets only the entity,
		/// the offset and the event id.
		/// </summary>
		public TimelineConstraint Copy() {
			var constraint = new TimelineConstraint();
			constraint.ConstrainTo(ConstrainedTo, TimeOffset, EventId);
			constraint.Flags = Flags;
			return constraint;
		}
	}
}
