namespace Moon.Timeline
{
	/// <summary>"At TimeOffset seconds after event <see cref="EventId"/> of entity <see cref="ConstrainedTo"/>".</summary>
	public interface IConstraint
	{
		int EventId { get; }
		EntityId ConstrainedTo { get; }
		ConstraintFlag Flags { get; }

		/// <summary>Which side of the target entity the constraint follows: its start, its stop, or another (marker/custom) event.</summary>
		Constraint TargetAction => TargetActionOf(EventId);

		/// <summary>False when the constrained time cannot push the parent's end: it follows the parent's end itself, or overhangs it.</summary>
		bool EffectsParentLength => EffectsParentLengthOf(this);

		/// <summary>
		/// Any event other than entity start or stop counts as a marker.
		/// </summary>
		static Constraint TargetActionOf(int eventId) => eventId switch
		{
			Moon.Timeline.EventId.EntityStart => Constraint.Start,
			Moon.Timeline.EventId.EntityStop => Constraint.End,
			_ => Constraint.Marker
		};

		/// <summary>
		/// All must hold: no Overhang flag, not tied to the parent's end by event or by the
		/// ParentEndConst id, and not the parent's own stop or content end.
		/// </summary>
		static bool EffectsParentLengthOf(IConstraint c) => (c.Flags & ConstraintFlag.Overhang) == 0
			&& c.EventId != Moon.Timeline.EventId.ParentEnd && c.ConstrainedTo.Id != EntityId.ParentEndConst
			&& !(c.ConstrainedTo == EntityId.Parent && c.EventId is Moon.Timeline.EventId.EntityStop or Moon.Timeline.EventId.ContentEnd);
	}
}
