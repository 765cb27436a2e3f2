using System.Collections.Generic;

namespace Moon.Timeline
{
	public interface ILoopInterested
	{
		bool LoopContext { get; set; }
		void OnLoopExit();
	}

	public interface ITimelineItemCreationListener
	{
		void OnEntityCreated();

		/// <summary>
		/// The objects that [AutoFillOnCreation] fields are filled from: by default the children of the listener's
		/// GameObject (each child object and its Transform), then the GameObject itself and its Transform.
		/// </summary>
		IEnumerable<UnityEngine.Object> TimelineCreationTargets
		{
			get
			{
				// A listener that is not a Component yields nothing.
				if (this is not UnityEngine.Component self || self.transform == null)
					yield break;

				// Only direct children, not deeper descendants. Each child's GameObject comes
				// before its Transform.
				for (int i = 0; i < self.transform.childCount; i++)
				{
					yield return self.transform.GetChild(i).gameObject;
					yield return self.transform.GetChild(i);
				}

				yield return self.gameObject;
				yield return self.transform;
			}
		}
	}
}
