using System.Collections.Generic;
using Moon.Timeline;
using UnityEngine;

namespace Moon
{
	/// <summary>An entity whose graphic target may change at runtime.</summary>
	public interface IDynamicGraphicHierarchyTarget
	{
		GameObject GetDynamicGraphicTarget();
	}

	public interface IUpdateWhileDisabled
	{
		/// <summary>
		/// Lets an entity ask to be updated even while it is disabled.
		/// </summary>
		bool ShouldUpdateWhileDisabled { get; }
	}

	public interface ISwitch
	{
		bool IsOn { get; }
	}

	public interface ICondition
	{
		/// <summary>
		/// The condition is checked against the node a timeline runs in.
		/// </summary>
		bool Validate(ContextNode context);
	}

	public enum RecordableParsingGroup
	{
		Default,
		Debug,
	}

	/// <summary>An entity whose playback can be recorded, with the events it exposes.</summary>
	public interface IRecordable
	{
		bool HasCustomEvents { get; }

		float FrameStep { get; }

		RecordableParsingGroup ParsingGroup { get; }

		/// <summary>
		/// Fills the caller's list rather than returning a new one.
		/// </summary>
		void CollectEvents(List<IEventDescriptor> events);

		/// <summary>
		/// Preview times of the events collected above.
		/// </summary>
		float[] GetEventPreviewTimes();
	}
}
