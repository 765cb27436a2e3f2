/*
 * Tweens a target transform's local scale toward an end scale, axis by axis, at a speed during
 * timeline playback. At playback start the start and end scales are read through the handover
 * modes and the scale is snapped to the start value. A local-space move-towards tween is then
 * started with the same speed on all three axes. Each update writes the tween's current value
 * while m_hasStarted is set. SynchronizeData resets both endpoints to the current local scale.
 * Gizmos draw the scale vectors as points offset from the target's world position.
 */
using UnityEngine;
using Moon.Attributes;

namespace Moon.Timeline
{
	[TimelineAnimatorTooltip("Scale transforms in a speed based, relative way. Use when end or start point are dynamic.")]
	public class ScaleAxisTweenAnimator : TransformAnimatorEntity, IIndeterminateLengthTimelineEntity, ITimelineItemCreationListener, ITargetProvider
	{
		[AutoFillOnCreation(AutoFillOnCreationAttribute.ResolveConflict.PickFirst)]
		public MoonReference<Transform> TargetTransform;
		public HandoverMode HandoverWrite = HandoverMode.Fill;
		public HandoverMode HandoverReadStart = HandoverMode.Fill;
		public HandoverMode HandoverReadEnd = HandoverMode.Fill;
		public MoonVector3 LocalStartScale;
		public MoonVector3 LocalEndScale;
		public MoonFloat Speed = 1f;

		private Vector3 m_velocity;

		public override Transform TransformTarget => TargetTransform;
		public override Transform EffectiveTransform => TargetTransform;

		public GameObject ExternalTarget { get => TargetTransform.Value.gameObject; }

		protected bool m_hasStarted = false;
		protected Vector3 m_currentStartScale;
		protected Vector3 m_currentEndScale;
		protected readonly MoveTowardsVector3Tweenable m_tweenScale = new MoveTowardsVector3Tweenable(VectorInterpolatorSpace.Local);

		public void OnEntityCreated()
		{
		}

		protected override void OnStartPlayback()
		{
			base.OnStartPlayback();
			SetupInitialValues();
			AnimationUtils.SetScale(TargetTransform.Value, AlterScale, m_currentStartScale);
			// One speed is used on every axis: a Speed of 2 becomes (2,2,2).
			m_tweenScale.StartTweening(m_currentStartScale, m_currentEndScale, new Vector3(Speed, Speed, Speed));
		}

		private void SetupInitialValues()
		{
			var animationContext = Context?.AnimationContext ?? GraphicUpdateSkipContext.EmptyInstance;
			m_currentStartScale = LocalStartScale.GetValueOrExogenous(HandoverReadStart, animationContext);
			m_currentEndScale = LocalEndScale.GetValueOrExogenous(HandoverReadEnd, animationContext);

			// Nothing in this class clears this flag again, so once one playback has started,
			// later updates keep writing the scale.
			m_hasStarted = true;
		}

		public override bool CanUpdate()
		{
			return true;
		}

		public override void OnUpdateEntity(float deltaTime)
		{
			if (!m_canUpdate)
			{
				return;
			}

			if (m_hasStarted)
			{
				AnimationUtils.SetScale(TargetTransform, AlterScale, m_tweenScale.UpdateTween(deltaTime));
			}
		}

		protected override void OnStopPlayback()
		{
			base.OnStopPlayback();
		}

		private void OnDrawGizmos()
		{
			var transform = TargetTransform.Value;
			if (transform == null)
			{
				return;
			}

			Gizmos.color = Color.yellow;

			// Until the tween has an interpolator, the stored start and end scales are drawn.
			// After that, the current tweened scale and the end scale are drawn, each joined to
			// the target by a line. Example: a scale of (1,1,1) on a target at the origin draws a
			// point at (1,1,1).
			if (m_tweenScale.TransitionInterpolator == null)
			{
				Gizmos.DrawWireSphere(m_currentStartScale + transform.position, 0.005f);
				Gizmos.DrawWireSphere(m_currentEndScale + transform.position, 0.005f);
			}
			else
			{
				var start = GetLocalPoint();
				Gizmos.DrawWireSphere(start, 0.005f);
				// The line is skipped when the point coincides with the target, which happens for
				// a zero scale vector.
				if (start != transform.position)
				{
					Gizmos.DrawLine(start, transform.position);
				}

				Gizmos.color = Color.white;
				var end = GetWorldPointEnd();
				Gizmos.DrawWireSphere(end, 0.005f);
				if (end != transform.position)
				{
					Gizmos.DrawLine(end, transform.position);
				}
			}
		}

		/// <summary>The gizmo point of the current tweened scale, offset from the target's position.</summary>
		private Vector3 GetLocalPoint()
		{
			return TargetTransform.Value.position + m_tweenScale.Current;
		}

		/// <summary>The gizmo point of the end scale, offset from the target's position.</summary>
		private Vector3 GetWorldPointEnd()
		{
			return TargetTransform.Value.position + m_currentEndScale;
		}

		public override void SynchronizeData(MoonTimeline timeline, TimelineItemRecord record)
		{
			base.SynchronizeData(timeline, record);

			// False when the reference is empty or the transform has been destroyed.
			if (TargetTransform.Value)
			{
				LocalStartScale.Value = TargetTransform.Value.localScale;
				LocalEndScale.Value = TargetTransform.Value.localScale;
			}
		}

		public override void MakeTimeline(ClipIndex self, ref ConstraintsTreeBuilder fn, ref ContextNode ctx)
		{
			// Same pattern as the position tween, with FiniteScale in place of FinitePosition.
			switch (fn.Type)
			{
				case Function.DefaultImplementation:
				case Function.FiniteScale:
					fn.ConsumeAllNonEventParameters();
					break;

				case Function.FiniteVelocity:
					fn.Push(0f); // distance is zero
					break;

				case Function.FiniteAcceleration:
					fn.Push(0f); // distance is zero
					break;
				default:
					fn.Unsupported();
					break;
			}
		}
	}
}
