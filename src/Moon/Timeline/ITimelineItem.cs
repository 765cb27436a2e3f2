using UnityEngine;

namespace Moon.Timeline
{
	public interface IConvertibleToTimeline
	{
		ITimelineEntity ToTimeline();
	}

	public interface ITrimController
	{
		bool ShouldTrim { get; }
	}

	public interface ITimelineItem
	{
		int Hash { get; }
		string Name { get; }
		string VeryExpensiveFullNameDontUseForAnythingOtherThanDebugPlease { get; }

		/// <summary>The item's id in its timeline; an item that keeps none answers <see cref="EntityId.Nothing"/>.</summary>
		EntityId EntityId { get => EntityId.Nothing; set { } }

		/// <summary>
		/// By default there is no parent, and setting one is ignored.
		/// </summary>
		ITimelineScope ITimelineEntityParent { get => null; set { } }

		/// <summary>
		/// Item is null when the implementer is not an ITimelineEntity.
		/// </summary>
		Parent<ITimelineEntity> MakeParent() => new(this as ITimelineEntity, EntityId);

		ItemRef Ref => new(this);
	}

	/// <summary>A weak view of an item: alive until it is destroyed.</summary>
	public readonly struct ItemRef
	{
		private readonly ITimelineItem m_item;

		public ItemRef(ITimelineItem item) => m_item = item;

		/// <summary>
		/// For Unity objects, the overloaded != treats destroyed objects as null. Other items stay
		/// alive while the reference is non-null.
		/// </summary>
		public bool IsAlive => m_item is Object obj ? obj != null : m_item != null;
	}

	public interface ITimelineEntity : ITimelineItem
	{
		PlaybackHandle PlaybackHandle { get; set; }
		void Do(EntityAction action);
		void MakeTimeline(ClipIndex self, ref ConstraintsTreeBuilder fn, ref ContextNode ctx);

		/// <summary>The clips of the solution the entity plays in.</summary>
		TimelineClips Clips => new(PlaybackHandle.Playback);

		/// <summary>
		/// Null when the entity is not a UnityEngine.Object.
		/// </summary>
		Object Component => this as Object;

		/// <summary>The entity's built tree when it is a timeline; an entity that is no timeline has none.</summary>
		TimelineRoot Root => null;

		/// <summary>
		/// 0 for an entity with no built tree.
		/// </summary>
		int EventCount => Root?.EventCount ?? 0;

		double Timescale => 1.0;

		/// <summary>How the entity is made as the root clip of its own tree: it starts with its parent and ends with its content.</summary>
		ClipDef Factory() => new(this, EntityId, TimelineItemConstraint.ParentStart,
			new TimelineItemConstraint(EntityId.Self, EntityEvent.ContentEnd, 0f, ConstraintFlag.None));

		/// <summary>
		/// Only for entities that are an ITimelineScope. Also null when the record is not a
		/// TimelineItemRecord.
		/// </summary>
		TimelineItemRecord GetTimelineItemRecordFor(EntityId id) => (this as ITimelineScope).GetItemRecordFor(id) as TimelineItemRecord;

		/// <summary>The entity's playback handle follows its solution's root clip.</summary>
		void SetSolved(SolvedTimeline solved) => PlaybackHandle = solved != null ? new PlaybackHandle(solved, (ClipIndex)0) : default;
	}

	public interface ITimelineEntityDoubleClickListener
	{
		void OnDoubleClick(Vector2 mousePos);
	}
}
