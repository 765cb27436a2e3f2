/*
 * Supplies points in local and world space, and whether they are closed.
 */
using UnityEngine;

namespace Moon.Timeline
{
	public interface IPositionAnimatorPointProvider
	{
		Vector3[] GetLocalSpacePoints();
		Vector3[] GetWorldSpacePoints();
		bool IsClosed();
	}
}
