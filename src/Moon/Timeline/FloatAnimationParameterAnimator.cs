using UnityEngine;

namespace Moon.Timeline
{
	/// <summary>
	/// Animator for float animation parameter.
	/// </summary>
	public class FloatAnimationParameterAnimator : TimelineEntity
	{
		/// <summary>
		/// The default curve is 0 across times 0 to 1.
		/// </summary>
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
		private float m_defaultValue;

		/// <summary>The animator whose parameter it drives (null without one, or without a parameter).</summary>
		private MoonAnimator Target => MoonAnimator != null && FloatAnimationParameter != null ? MoonAnimator.GetValueOrMultipurpose<MoonAnimator>(Context?.AnimationContext) : null;

		public float Time
		{
			get { return m_time; }
			set { m_time = value; }
		}

		/// <inheritdoc/>
		protected override void OnStartPlayback()
		{
			MoonAnimator animator = Target;
			// Captured before the first sample, so the restore value is the parameter as it was
			// before this entity. It is 0 without an animator.
			m_defaultValue = animator != null ? animator.GetFloat(FloatAnimationParameter.Name) : 0f;
			SampleAtTime(0f);
		}

		/// <inheritdoc/>
		protected override void OnStopPlayback()
		{
			// aborted: stopped before the end of its clip (its timeline interrupted, its condition failed)
			var clip = new TimelineClip(PlaybackHandle.Playback, PlaybackHandle.ClipIndex);
			MoonAnimator animator = Target;
			// The 1E-4 margin keeps a stop at the clip's end from counting as an abort. Example:
			// duration 2 and local time 1.99995 is not an abort.
			if (ResetToDefaultOnAborted && animator != null && clip.Play.LocalTime < clip.Duration - 1E-4)
				animator.SetFloat(FloatAnimationParameter.Name, m_defaultValue, BypassParamterBlending);
		}

		/// <inheritdoc/>
		public override void OnUpdateEntity(float deltaTime)
		{
			// Time advances only by update deltas, or when Time or SampleAtTime set it.
			SampleAtTime(m_time + deltaTime);
		}

		/// <summary>Sets the parameter to the curve's value at that time of the entity.</summary>
		public void SampleAtTime(float time)
		{
			// Stored even without an animator, so later updates continue from this time.
			m_time = time;
			MoonAnimator animator = Target;
			if (animator != null)
				animator.SetFloat(FloatAnimationParameter.Name, Curve.Evaluate(time), BypassParamterBlending);
		}

		/// <inheritdoc/>
		public override void SynchronizeData(MoonTimeline timeline, TimelineItemRecord record)
		{
			// Stored as bool.ToString(), i.e. "True" or "False".
			record.Data["ResetToDefaultOnAborted"] = ResetToDefaultOnAborted.ToString();
		}
	}
}
