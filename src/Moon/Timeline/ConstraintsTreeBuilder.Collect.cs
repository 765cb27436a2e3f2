using System.Collections.Generic;
using UnityEngine;

namespace Moon.Timeline
{
	public ref partial struct ConstraintsTreeBuilder
	{
		private List<float> m_parameters;

		/// <summary>What the clip being described is asked for; clips describe their default implementation unless told otherwise.</summary>
		public Function Type { get; set; }

		public IReadOnlyList<float> Parameters => m_parameters;

		/// <summary>
		/// The parameter list is created on the first push, so Parameters is null until then.
		/// </summary>
		public void Push(float value)
		{
			m_parameters ??= new List<float>();
			m_parameters.Add(value);
		}

		public void ConsumeAllNonEventParameters()
		{
			m_parameters?.Clear();
		}

		public void Unsupported()
		{
			Debug.LogError($"The clip does not support the function {Type}.");
		}

		/// <summary>
		/// Describes the clip of a definition: creates it if it is the root (no index yet), gives it its start and end
		/// events with their constraints, adds a clip per record of a scope, then lets the item describe itself.
		/// </summary>
		private ClipIndex Collect(ClipDef def, ContextNode context, ClipIndex clipIndex)
		{
			// Only the root arrives without an index. On a fresh builder it becomes clip 0, which
			// On relies on.
			if (!clipIndex.IsValid)
				clipIndex = this.CreateClip(def, ClipIndex.Invalid, context ?? this.m_context);

			// The start and end events are made before any children are added, so the clip's own
			// events come first in the buffers.
			this.CreateEventAndNode(clipIndex, new EventInfo(EntityEvent.Start, 0.0), false, def.StartConstraint);
			this.CreateEventAndNode(clipIndex, new EventInfo(EntityEvent.End, 0.0), false, def.EndConstraint);
			// A ContentEnd event is added only when the end is unconstrained. A root with both
			// constraints unset therefore uses 8 nodes (2 + 3 × 2) and 3 events.
			if (!this.m_cache.ClipsBuffer[clipIndex].EndIsConstrained())
				this.CreateEventAndNode(clipIndex, new EventInfo(EntityEvent.ContentEnd, 0.0)); // the clip ends when its content does

			if (def.Content is ITimelineScope scope)
			{
				ClipData clip = this.m_cache.ClipsBuffer[clipIndex];
				clip.IsGroup = true;
				clip.HasCustomGroupContentEnd = scope is ITimelineGroup group && group.HasCustomContentEnd(context ?? this.m_context);
				for (int i = 0; i < scope.Count; i++)
				{
					// Records with no timeline item are skipped and get no clip.
					if (scope[i] is TimelineItemRecord record && record.TimelineItem != null)
						this.AddClip(clipIndex, ClipDef.For(record));
				}
			}

			if (def.Content is ITimelineEntity entity)
			{
				ContextNode ctx = context ?? this.m_context;
				entity.MakeTimeline(clipIndex, ref this, ref ctx);
			}

			return clipIndex;
		}
	}
}
