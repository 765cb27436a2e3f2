/*
 * Exposes a GameObject outside the item to use as its target.
 */
using UnityEngine;

namespace Moon.Timeline
{
	public interface ITargetProvider
	{
		GameObject ExternalTarget { get; }
	}
}
