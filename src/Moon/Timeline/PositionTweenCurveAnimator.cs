/*
 * Moves a target's local position from start to end by following an AnimationCurve over elapsed
 * playback time, instead of a speed. The timer resets at playback start and gains each frame's
 * delta. The curve is evaluated at that time and the result drives an unclamped lerp between the
 * endpoints. The base start still runs and starts its speed-based tween, which now supplies only
 * the normalized value.
 */
using UnityEngine;
using UnityEngine.Serialization;

namespace Moon.Timeline
{
	public class PositionTweenCurveAnimator : PositionTweenAnimator
	{
		public AnimationCurve Tween;
		private float m_time;

		protected override void OnStartPlayback()
		{
			base.OnStartPlayback();

			m_time = 0f;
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

			// Time advances even before m_hasStarted is set; only m_canUpdate stops it.
			m_time += deltaTime;

			if (!m_hasStarted)
			{
				return;
			}

			// Unclamped, so curve values outside 0..1 overshoot: with a start of (0,0,0), an end
			// of (2,0,0) and a curve value of 1.5, the position becomes (3,0,0).
			AnimationUtils.SetPosition(TargetTransform, AlterPosition, Vector3.LerpUnclamped(m_currentStartPos, m_currentEndPos, Tween.Evaluate(m_time)));

			m_lastCurrentPostTweenProvider = TargetTransform.localPosition;
			// This normalized value comes from the base's speed-based tween, not from the curve.
			m_lastTweenProviderValue = GetTweenNormalizedValue();
		}

		public override void SynchronizeData(MoonTimeline timeline, TimelineItemRecord record)
		{
			base.SynchronizeData(timeline, record);

			if (TargetTransform)
			{
				LocalStartPosition.Value = TargetTransform.localPosition;
				LocalEndPosition.Value = TargetTransform.localPosition;
			}
		}

		public override void SynchronizePad(MoonTimeline timeline, TimelineItemRecord record, TimelineEntity entity, Constraint type)
		{
			var snapPoint = TimelineItemSnapPoints.Edge | TimelineItemSnapPoints.CenterCenter | TimelineItemSnapPoints.CenterTop | TimelineItemSnapPoints.CenterBottom;
			TimelineUtil.AddPadMoonReferenceById(timeline, record, ref Target, 0, type);
			TimelineUtil.AddPadMoonVector3(timeline, record, ref LocalStartPosition, 0, snapPoint, type);
			TimelineUtil.AddPadMoonVector3(timeline, record, ref LocalEndPosition, 1, snapPoint, type);
			TimelineUtil.AddPadMoonFloat(timeline, record, ref Speed);

		}

	}
}
