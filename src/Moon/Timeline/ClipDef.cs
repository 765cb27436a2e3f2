using System;

namespace Moon.Timeline
{
	public enum ClipTopic
	{
		None,
		Group,
		VirtualGroup,
		QuantumActionSegment,
		QuantumEntity,
		QuantumStateBranch,
		QuantumActionState,
		QuantumAnimation,
		QuantumRootMotion,
		QuantumColliders,
		Damage,
		QuantumStateTweaks,
		Time,
		Network,
		Instantiate,
		Particles,
		Animation,
		Camera,
		Gameplay,
		Audio,
		Wwise,
		WwiseQ,
		Utility,
		Rendering,
		Transform,
		UI,
		Obsolete,
		Physics,
		Locomotion,
		Setup,
		Math,
		Waiter,
		PostProcess,
		Input,
		Reference,
		GameObjectReference,
		UberState,
		StateController,
		StateModifierData,
		Ai,
		Triggers,
		Scenarios,
		Rigs,
		ScenarioTimelineCall,
		Brain,
		Cinematics,
		Recording,
		PreviewUtility
	}

	/// <summary>
	/// How a clip is made: the item it plays, its id in its timeline and the constraints on its start and end.
	/// </summary>
	public class ClipDef
	{
		public readonly ITimelineItem Content;
		public readonly EntityId EntityId;
		public readonly MoonReference<ITimelineItem> Item;
		public readonly TimelineItemConstraint StartConstraint;
		public readonly TimelineItemConstraint EndConstraint;
		public readonly ContextNode Context;
		/// <summary>
		/// Defaults to one stop and a timescale of 1 until the builder or the item changes them.
		/// </summary>
		public int ExpectedStops = 1;
		public double EstimatedTimescale = 1.0;
		public bool IsInterruptibleGroup;
		public bool IsGlobalMaxTimeGroup;
		public bool HasCustomGroupContentEnd;

		public ClipDef(ITimelineItem content, EntityId entityId, TimelineItemConstraint startConstraint, TimelineItemConstraint endConstraint, ContextNode context = null)
		{
			Content = content;
			EntityId = entityId;
			// Item wraps the same content, so it and Content always resolve to one object.
			Item = new MoonReference<ITimelineItem>(content);
			StartConstraint = startConstraint;
			EndConstraint = endConstraint;
			Context = context;
		}

		/// <summary>
		/// Alias of EntityId; events take their source entity from it.
		/// </summary>
		public EntityId Id => EntityId;

		/// <summary>The clip of a scope's record: a start left unset starts with the parent, an end left unset is unconstrained.</summary>
		public static ClipDef For(TimelineItemRecord record) => new(record.TimelineItem, record.Id,
			record.StartConstraint != null ? TimelineItemConstraint.From(record.StartConstraint) : TimelineItemConstraint.ParentStart,
			record.EndConstraint != null ? TimelineItemConstraint.From(record.EndConstraint) : TimelineItemConstraint.Unconstrained(record.Id));
	}
}
