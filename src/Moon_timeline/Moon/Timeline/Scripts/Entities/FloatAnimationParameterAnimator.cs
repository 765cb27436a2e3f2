using UnityEngine;

namespace Moon.Timeline
{
	/// <summary>
	/// Animator for float animation parameter.
	/// </summary>
	public class FloatAnimationParameterAnimator : TimelineEntity
	{
		public AnimationCurve Curve = AnimationCurve.Constant(0f, 1.0f, 0);
		public MoonReference<MoonAnimator> MoonAnimator;
		public FloatAnimationParameter FloatAnimationParameter;
		public bool BypassParamterBlending;
		/// <summary>
		/// In case, timeline gets interrupted or blackboard condition fails but this entity was played
		/// this flag indicates if the original animation state should be restored.
		/// </summary>
		public bool ResetToDefaultOnAborted;

		private float m_time;

		public float Time
		{
			get { return m_time; }
			set { m_time = value; }
		}

		/// <inheritdoc/>
		protected override void OnStartPlayback()
		{
		}

		/// <inheritdoc/>
		protected override void OnStopPlayback()
		{
		}

		/// <inheritdoc/>
		public override void OnUpdateEntity(float deltaTime)
		{
		}

		public void SampleAtTime(float time)
		{
		}

		/// <inheritdoc/>
		public override void SynchronizeData(MoonTimeline timeline, TimelineItemRecord record)
		{
			record.Data["ResetToDefaultOnAborted"] = ResetToDefaultOnAborted.ToString();
		}
	}
}
