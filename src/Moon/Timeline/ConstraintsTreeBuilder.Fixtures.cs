using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Moon.Timeline
{
	/// <summary>
	/// What the test fixtures (TestAnimator, TestGroup) describe their clips with.
	/// </summary>
	public ref partial struct ConstraintsTreeBuilder
	{
		private VirtualTimelineInstance m_instanceRoot;

		/// <summary>
		/// Gives the entity's clip a fixed length: an end event at its own start plus the animation's length over the speed.
		/// The slot receives the node of that end.
		/// </summary>
		public void DeterministicAnimation(ITimelineEntity entity, MoonAnimation animation, ContextNodeIntValue slot, float speed = 1f)
		{
			// When no clip is found the error is already logged and nothing is added.
			ClipIndex clipIndex = this.ClipOf(entity);
			if (!clipIndex.IsValid)
				return;
			// For example, a 2 s animation at speed 0.5 ends 4 s after the start. A speed of 0
			// gives an infinite float length.
			float length = animation.Length / speed;
			slot.Value = this.CreateEventAndNode(clipIndex, new EventInfo(EntityEvent.End, length, false, animation.ToString()), false,
				new TimelineItemConstraint(EntityId.Self, EntityEvent.Start, length, ConstraintFlag.None));
		}

		/// <summary>
		/// Gives the entity's clip an end of unknown time: it ends when the entity posts its ContentEnd.
		/// </summary>
		public void IndeterministicAnimation(ITimelineEntity entity, string animationName, int expectedStops)
		{
			ClipIndex clipIndex = this.ClipOf(entity);
			if (!clipIndex.IsValid)
				return;
			this[clipIndex].ExpectedStops = expectedStops;
			// The time of -1 marks the end as unknown until ContentEnd is posted.
			this.CreateEventAndNode(clipIndex, new EventInfo(EntityEvent.End, -1.0, true, animationName), false,
				new TimelineItemConstraint(EntityId.Self, EntityEvent.ContentEnd, 0f, ConstraintFlag.None));
		}

		/// <summary>
		/// A new virtual timeline instance. The first one the builder makes is the root of the others, which it holds as children.
		/// </summary>
		public VirtualTimelineInstance TimelineInstance()
		{
			var instance = new VirtualTimelineInstance();
			// The root instance keeps its default IdInRoot; only later instances get an id from
			// the root.
			if (this.m_instanceRoot == null)
				this.m_instanceRoot = instance;
			else
				instance.IdInRoot = this.m_instanceRoot.AddChild(instance);
			return instance;
		}

		/// <summary>
		/// Adds the instance as a clip under the root clip, starting with it; the pipeline names the clip and the instance's id in the root instance.
		/// </summary>
		public TimelinePipeline On(VirtualTimelineInstance instance)
		{
			EntityId id = instance.IdInRoot;
			// Clip 0 is the root clip when the builder started empty.
			ClipIndex clipIndex = this.AddClip((ClipIndex)0, new ClipDef(instance, id, TimelineItemConstraint.ParentStart, TimelineItemConstraint.Unconstrained(id)));
			return new TimelinePipeline(instance, clipIndex, id);
		}

		private ClipIndex ClipOf(ITimelineItem item)
		{
			// Searches newest first, so if an item has several clips the last one added wins.
			for (int i = this.m_clipCount - 1; i >= 0; i--)
			{
				if (ReferenceEquals(this[(ClipIndex)i].ResolveItemAs<object>(), item))
					return (ClipIndex)i;
			}
			Debug.LogError($"No clip was added for {item.Name}.");
			return ClipIndex.Invalid;
		}
	}

	/// <summary>A timeline instance added as a clip (<see cref="ConstraintsTreeBuilder.On"/>), set up by <see cref="MoonTimeline.SetUpPipeline"/>.</summary>
	public sealed class TimelinePipeline
	{
		public readonly VirtualTimelineInstance Instance;
		public readonly ClipIndex Clip;
		public readonly EntityId TimelineId;

		public TimelinePipeline(VirtualTimelineInstance instance, ClipIndex clip, EntityId timelineId)
		{
			Instance = instance;
			Clip = clip;
			TimelineId = timelineId;
		}
	}

	/// <summary>
	/// A virtual timeline built by the test fixtures: named, holding virtual entities, with the content end they choose
	/// and calls run when it stops.
	/// </summary>
	public class VirtualTimelineInstance : VirtualMoonTimeline, ITimelineGroup, ITimelineEntity
	{
		internal EntityId IdInRoot;

		public new string Name
		{
			get => m_name;
			set => m_name = value;
		}

		/// <summary>Named as the timeline's entities are: "hash :: name".</summary>
		string ITimelineItem.Name => $"{Hash} :: {m_name}";

		public Func<ContextNode, bool> HasCustomContentEnd { get; set; }

		public TimelineInstanceContents Contents { get; } = new TimelineInstanceContents();

		/// <summary>The context the instance's pipeline was set up in.</summary>
		public ContextNode Context { get; internal set; }

		/// <summary>Adds an empty virtual entity as a child.</summary>
		public VirtualTimelineInstance AddTimelineEntityVirtual()
		{
			var entity = new VirtualTimelineInstance();
			AddChild(entity);
			return entity;
		}

		bool ITimelineGroup.HasCustomContentEnd(ContextNode ctx) => HasCustomContentEnd != null && HasCustomContentEnd(ctx);

		void ITimelineEntity.Do(EntityAction action)
		{
			Do(action);
			// The base action runs before Begin or the finish calls.
			if (action == EntityAction.Start)
				Begin();
			if (action == EntityAction.Stop)
				Contents.Finish(Context);
		}

		/// <summary>
		/// At its start the instance takes what was set up after its clip was added: its custom content end, and a fixed
		/// length from its record in its parent instance (its content then ends that long after its start).
		/// </summary>
		private void Begin()
		{
			// Read at start, so a HasCustomContentEnd set after the clip was built still applies.
			PlaybackHandle.ClipData.HasCustomGroupContentEnd = HasCustomContentEnd != null && HasCustomContentEnd(Context);
			float length = (ITimelineEntityParent as VirtualMoonTimeline)?.GetTimelineItemRecordForSafe(EntityId)?.PreCalculatedLength ?? -1f;
			// A missing record or a negative length posts no ContentEnd, and neither does an unset
			// PostEventAtLocalTimeImpl.
			if (length >= 0f)
				TimelineEntity.PostEventAtLocalTimeImpl?.Invoke(PlaybackHandle, EventId.ContentEnd, length);
		}
	}

	public class TimelineInstanceContents
	{
		private readonly List<FinishCallRecord> m_finishCalls = new List<FinishCallRecord>();

		/// <summary>Registers a call run when the instance stops (lower order first); the record's Float list holds its parameters.</summary>
		public FinishCallRecord FinishCall(Action<FinishCallArg> call, int order)
		{
			var record = new FinishCallRecord(call, order);
			m_finishCalls.Add(record);
			return record;
		}

		internal void Finish(ContextNode ctx)
		{
			// A context with no GameObject or Component gives the calls a null object.
			GameObject gameObject = ctx?.Component switch
			{
				GameObject go => go,
				Component component => component.gameObject,
				_ => null
			};
			// Iterates a sorted copy, so a call that registers another call does not disturb the
			// loop. OrderBy is stable, so calls with equal orders run in the order they were
			// registered.
			foreach (FinishCallRecord record in m_finishCalls.OrderBy(r => r.Order).ToList())
				record.Call(new FinishCallArg(gameObject, record.Float));
		}
	}

	public sealed class FinishCallRecord
	{
		public readonly Action<FinishCallArg> Call;
		public readonly int Order;

		public FinishCallRecord(Action<FinishCallArg> call, int order)
		{
			Call = call;
			Order = order;
		}

		/// <summary>
		/// The call receives this list itself, so values added after registration are still seen
		/// when the instance stops.
		/// </summary>
		public List<float> Float { get; } = new List<float>();
	}

	public readonly struct FinishCallArg
	{
		/// <summary>The object of the context the instance was set up in.</summary>
		public readonly GameObject GameObject;
		public readonly IReadOnlyList<float> Float;

		public FinishCallArg(GameObject gameObject, IReadOnlyList<float> parameters)
		{
			GameObject = gameObject;
			Float = parameters;
		}
	}
}
