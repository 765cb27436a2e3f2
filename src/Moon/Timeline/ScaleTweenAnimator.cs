/*
 * Tweens a target transform's uniform scale from a start value to an end value, taking the speed
 * from a provider resolved at playback start. The start and end values are read from the context
 * without handover modes. If no speed provider resolves, a warning is logged, m_canUpdate is
 * cleared and no tween starts. Otherwise the scale is snapped to the start value and a
 * move-towards float tween is started. Each update advances a timer and writes the tween's value.
 */
using Moon.Attributes;
using UnityEngine;

namespace Moon.Timeline
{
	[TimelineAnimatorTooltip("Let's deprecate this animator please. I don't really a point, ScaleAxis has the same functionality but with a Vector value")]
	public class ScaleTweenAnimator : TransformAnimatorEntity, IIndeterminateLengthTimelineEntity, ITimelineItemCreationListener, ITargetProvider
	{
		[AutoFillOnCreation(AutoFillOnCreationAttribute.ResolveConflict.PickFirst)]
		[Help("Let's deprecate this animator please. I don't really a point, ScaleAxis has the same functionality but with a Vector value", HelpAttribute.MessageType.Warning)]
		public MoonReference<Transform> TargetTransform;
		public MoonFloat LocalStartUniformScale;
		public MoonFloat LocalEndUniformScale;

		[AutoFillOnCreation(AutoFillOnCreationAttribute.ResolveConflict.PickFirst)]
		public MoonReference<ITweenSpeedProvider> TweenSpeedProvider;
		/// <summary>
		/// Resolved again at every playback start; stays null when no provider resolves.
		/// </summary>
		private ITweenSpeedProvider m_tweenSpeed;
		private float m_CurrentLocalStartScale;
		private float m_CurrentLocalEndScale;
		private float m_CurrentLocalScale;
		private float m_time = 0f;

		public override Transform TransformTarget => TargetTransform;

		private MoveTowardsFloatTweenable m_tweenScale = new MoveTowardsFloatTweenable();

		public GameObject ExternalTarget { get => TargetTransform.Value.gameObject; }

		public void OnEntityCreated()
		{
		}

		public override Transform EffectiveTransform
		{
			get
			{
				// Falls back to this component's own transform when no target resolves.
				if (TransformTarget == null)
				{
					return transform;
				}

				return TransformTarget;
			}
		}

		protected override void OnStartPlayback()
		{
			base.OnStartPlayback();
			SetupInitialValues();
			if (m_tweenSpeed == null)
			{
				Debug.LogWarning($"{name}: no TweenSpeedProvider, the scale is not tweened.");
				// The start scale is not applied on this path, so the target keeps whatever scale
				// it had.
				m_canUpdate = false;
				return;
			}
			AnimationUtils.SetScale(TargetTransform.Value, AlterScale, m_CurrentLocalStartScale);
			m_tweenScale.StartTweening(m_CurrentLocalStartScale, m_CurrentLocalEndScale, m_tweenSpeed.Speed);
		}

		private void SetupInitialValues()
		{
			var animationContext = Context?.AnimationContext ?? GraphicUpdateSkipContext.EmptyInstance;
			m_CurrentLocalStartScale = LocalStartUniformScale.GetValueOrExogenous(animationContext);
			m_CurrentLocalEndScale = LocalEndUniformScale.GetValueOrExogenous(animationContext);
			m_tweenSpeed = TweenSpeedProvider.GetValueOrMultipurpose<ITweenSpeedProvider>(animationContext);
		}

		public override void OnUpdateEntity(float deltaTime)
		{
			m_time += deltaTime;
			AnimationUtils.SetScale(TargetTransform, AlterScale, m_tweenScale.UpdateTween(deltaTime));
		}

		private void OnDrawGizmos()
		{
			if (TargetTransform.Value == null)
			{
				return;
			}

			Gizmos.color = Color.grey;
			// Both spheres share a centre offset by (0.5,0.5,0) from the target, and each radius
			// is its scale divided by 10: a start of 2 and an end of 5 draw radii 0.2 and 0.5.
			Gizmos.DrawWireSphere(new Vector3(0.5f, 0.5f, 0f) + TargetTransform.Value.position, m_CurrentLocalStartScale / 10f);
			Gizmos.DrawWireSphere(new Vector3(0.5f, 0.5f, 0f) + TargetTransform.Value.position, m_CurrentLocalEndScale / 10f);
		}
	}
}
