/*
 * Tweens a target transform's rotation angle from a start value to an end value at a set speed
 * during timeline playback. At playback start the two angles are read through the handover modes,
 * the transform is snapped to the start angle and a move-towards float tween is started. Each
 * later update advances that tween by the frame's delta and writes the new angle. In the editor,
 * gizmos mark the start and end angles as small spheres on a circle around the target.
 */
using System;
using UnityEngine;

namespace Moon.Timeline
{
	public class EulerZRotationTweenAnimator : TransformAnimatorEntity, IIndeterminateLengthTimelineEntity
	{
		public override Transform TransformTarget => TargetTransform;

		public override Transform EffectiveTransform => TargetTransform;

		public Transform TargetTransform;
		public MoonFloat LocalStartEulerAngle;
		public MoonFloat LocalEndEulerAngle;
		public float Speed;

		public HandoverMode HandoverWrite = HandoverMode.Fill;
		public HandoverMode HandoverReadStart = HandoverMode.Fill;
		public HandoverMode HandoverReadEnd = HandoverMode.Fill;

		private float m_currentLocalStartEulerAngles;
		private float m_currentLocalEndEulerAngles;
		private float m_currentAngle;
		private MoveTowardsFloatTweenable m_floatTween;

		protected override void OnStartPlayback()
		{
			base.OnStartPlayback();
			SetupInitialValues();

			// The start angle is written at once, so the first frame shows it before any
			// UpdateTween call has run.
			m_currentAngle = m_currentLocalStartEulerAngles;
			SetRotation(m_currentAngle);

			m_floatTween.StartTweening(m_currentLocalStartEulerAngles, m_currentLocalEndEulerAngles, Speed);
		}

		private void SetupInitialValues()
		{
			// With no Context, an empty context is used, so the reads below always get a context
			// object.
			var animationContext = Context?.AnimationContext ?? GraphicUpdateSkipContext.EmptyInstance;
			m_currentLocalStartEulerAngles = LocalStartEulerAngle.GetValueOrExogenous(HandoverReadStart, animationContext);
			m_currentLocalEndEulerAngles = LocalEndEulerAngle.GetValueOrExogenous(HandoverReadEnd, animationContext);
		}

		private void SetRotation(float angle)
		{
			AnimationUtils.SetRotation(TargetTransform, AlterRotation, angle);
		}

		public override bool CanUpdate()
		{
			return true;
		}

		public override void OnUpdateEntity(float deltaTime)
		{
			// m_canUpdate is inherited state; while it is false the transform keeps its last
			// written angle.
			if (!m_canUpdate)
			{
				return;
			}

			m_currentAngle = m_floatTween.UpdateTween(deltaTime);
			SetRotation(m_currentAngle);
		}

		private void OnDrawGizmos()
		{
			Gizmos.color = Color.cyan;

			// Degrees become radians here: 90 gives π/2, so cos is 0 and sin is 1, and the sphere
			// lands 0.1 above the target in y.
			var startRadians = LocalStartEulerAngle.GetValueOrExogenous(HandoverReadStart, AnimationUtils.EmptyTwoPhasedPairsContext) * Math.PI / 180;
			var endRadians = LocalEndEulerAngle.GetValueOrExogenous(HandoverReadEnd, AnimationUtils.EmptyTwoPhasedPairsContext) * Math.PI / 180;

			// With no target the circle is centred on the world origin; z is always 0 because the
			// two-argument Vector3 constructor is used.
			var positionX = TargetTransform != null ? TargetTransform.position.x : 0f;
			var positionY = TargetTransform != null ? TargetTransform.position.y : 0f;
			var denominator = 10f;

			Gizmos.DrawWireSphere(new Vector3(positionX + (float)Math.Cos(startRadians) / denominator, positionY + (float)Math.Sin(startRadians) / denominator), 0.005f);
			Gizmos.color = Color.white;
			Gizmos.DrawWireSphere(new Vector3(positionX + (float)Math.Cos(endRadians) / denominator, positionY + (float)Math.Sin(endRadians) / denominator), 0.005f);
		}
	}
}
