using System;
using UnityEngine;

namespace Moon
{
	public static class AnimationUtils
	{
		/// <summary>A context without handed-over values, for previews outside playback.</summary>
		public static GraphicUpdateSkipContext EmptyTwoPhasedPairsContext => GraphicUpdateSkipContext.EmptyInstance;

		public static void SetPosition(Transform transform, bool alter, Vector3 localPosition)
		{
			// Every setter writes only when alter is true and skips a null transform. A destroyed
			// Unity object also compares as null here.
			if (alter && transform != null)
				transform.localPosition = localPosition;
		}

		/// <summary>Sets the local rotation to a rotation of <paramref name="zDegrees"/> around the Z axis.</summary>
		public static void SetRotation(Transform transform, bool alter, float zDegrees)
		{
			if (alter && transform != null)
				transform.localRotation = Quaternion.Euler(0f, 0f, zDegrees);
		}

		public static void SetRotation(Transform transform, bool alter, Quaternion localRotation)
		{
			if (alter && transform != null)
				transform.localRotation = localRotation;
		}

		public static void SetScale(Transform transform, bool alter, Vector3 localScale)
		{
			if (alter && transform != null)
				transform.localScale = localScale;
		}

		public static void SetScale(Transform transform, bool alter, float uniformScale)
		{
			// e.g. 2 becomes (2, 2, 2).
			SetScale(transform, alter, new Vector3(uniformScale, uniformScale, uniformScale));
		}
	}

	public enum VectorInterpolatorSpace
	{
		Local,
		World,
	}

	/// <summary>Moves a float towards a target at a constant speed (units per second).</summary>
	public struct MoveTowardsFloatTweenable
	{
		private float m_current;
		private float m_target;
		private float m_speed;

		public float Current => m_current;

		public void StartTweening(float from, float to, float speed)
		{
			m_current = from;
			m_target = to;
			m_speed = speed;
		}

		public float UpdateTween(float deltaTime)
		{
			float maxDelta = m_speed * deltaTime;
			float remaining = m_target - m_current;
			// Snaps to the target once it is within one step, so it never overshoots. E.g. at 5
			// toward 7 with speed 4 and deltaTime 0.25: 6, then 7.
			m_current = Math.Abs(remaining) <= maxDelta ? m_target : m_current + Math.Sign(remaining) * maxDelta;
			return m_current;
		}
	}

	/// <summary>
	/// Moves a vector towards a target at a constant speed: along the straight line (one speed) or on each axis (per-axis speeds).
	/// </summary>
	public class MoveTowardsVector3Tweenable
	{
		private sealed class Transition
		{
			public Vector3 From;
			public Vector3 To;
			public Vector3 Speed;
			public bool PerAxis;
		}

		private Transition m_transition;
		private Vector3 m_current;

		public MoveTowardsVector3Tweenable() : this(VectorInterpolatorSpace.Local)
		{
		}

		public MoveTowardsVector3Tweenable(VectorInterpolatorSpace space)
		{
			Space = space;
		}

		/// <summary>The space the tweened vectors are expressed in.</summary>
		public VectorInterpolatorSpace Space { get; }

		/// <summary>The tween set up by the last StartTweening; null before.</summary>
		public object TransitionInterpolator => m_transition;

		public Vector3 Current => m_current;

		public void StartTweening(Vector3 from, Vector3 to, float speed)
		{
			// A single speed uses only Speed.x along the straight line, so all axes arrive
			// together.
			m_transition = new Transition { From = from, To = to, Speed = new Vector3(speed, speed, speed), PerAxis = false };
			m_current = from;
		}

		public void StartTweening(Vector3 from, Vector3 to, Vector3 perAxisSpeed)
		{
			// Each axis arrives on its own, so the path bends when the axes have different
			// distances to cover.
			m_transition = new Transition { From = from, To = to, Speed = perAxisSpeed, PerAxis = true };
			m_current = from;
		}

		public Vector3 UpdateTween(float deltaTime)
		{
			var transition = m_transition;
			// Before any StartTweening the value stays at its default, the zero vector.
			if (transition == null)
				return m_current;
			if (transition.PerAxis)
			{
				m_current = new Vector3(
					MoveTowards(m_current.x, transition.To.x, transition.Speed.x * deltaTime),
					MoveTowards(m_current.y, transition.To.y, transition.Speed.y * deltaTime),
					MoveTowards(m_current.z, transition.To.z, transition.Speed.z * deltaTime));
			}
			else
			{
				m_current = Vector3.MoveTowards(m_current, transition.To, transition.Speed.x * deltaTime);
			}
			return m_current;
		}

		/// <summary>The travelled fraction of the distance from start to target, 0..1 (1 when there is nothing to travel).</summary>
		public float GetTweenNormalizedValue()
		{
			var transition = m_transition;
			if (transition == null)
				return 0f;
			float total = (transition.To - transition.From).magnitude;
			// When start equals target it counts as done, which also avoids dividing by zero.
			if (total <= 0f)
				return 1f;
			// Measures the distance left, not the path travelled. E.g. from (0,0,0) to (10,0,0),
			// at (4,0,0) it gives 1 - 6/10 = 0.4.
			return Math.Clamp(1f - (transition.To - m_current).magnitude / total, 0f, 1f);
		}

		private static float MoveTowards(float current, float target, float maxDelta)
		{
			float remaining = target - current;
			return Math.Abs(remaining) <= maxDelta ? target : current + Math.Sign(remaining) * maxDelta;
		}
	}

	/// <summary>A float parameter of a MoonAnimator, by name.</summary>
	[Serializable]
	public class FloatAnimationParameter
	{
		public string Name;
	}
}

namespace Moon.Timeline
{
	/// <summary>Points of a timeline item that pads and handles snap to.</summary>
	[Flags]
	public enum TimelineItemSnapPoints
	{
		/// <summary>
		/// Flags combine with |, e.g. Edge | CenterTop = 9.
		/// </summary>
		None = 0,
		Edge = 1 << 0,
		CenterBottom = 1 << 1,
		CenterCenter = 1 << 2,
		CenterTop = 1 << 3,
	}
}
