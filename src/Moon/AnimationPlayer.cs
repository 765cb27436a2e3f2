/*
 * Timeline entities that play an animation on an animator while their timeline item plays. On
 * start, a player resolves its animator and animation. It plays at once if the animator is enabled
 * and active in the hierarchy; otherwise it waits. AnimationPlayer waits for the animator's
 * Enabled event, while MoonAnimationPlayer retries on each update. Both count elapsed time in
 * m_time, so a late start jumps to the normalized time the animation would have reached. Pause and
 * Resume set the playing animation's speed to zero and back, and stopping playback stops the
 * animation only under StopAnimation. DynamicAnimationPlayer adds a precomputed length and ends
 * its content when its animation stops.
 */
using System;
using UnityEngine;

namespace Moon
{
	public class AnimationPlayer : Moon.Timeline.TimelineEntity, Moon.Timeline.ITimelineItemCreationListener, Moon.Timeline.ITargetProvider
	{
		public GameObject ExternalTarget
		{
		    get
		    {
			    // Null when the animator reference is missing or does not exist.
			    return Animator != null && Animator.Exists() ? Animator.Value.gameObject : null;
		    }
		}
		private bool m_applyRootMotionForPreview;
		public bool ApplyRootMotionForPreview
		{
		    get
		    {
			    return m_applyRootMotionForPreview;
		    }
		    set
		    {
			    m_applyRootMotionForPreview = value;
		    }
		}
		public AnimationPlayer.StopBehaviourType StopBehaviour;
		[Moon.Timeline.AutoFillOnCreation(Moon.Timeline.AutoFillOnCreationAttribute.ResolveConflict.PickFirst)]
		public MoonReference<MoonAnimator> Animator;
		[HideInInspector, SerializeField]
		private MoonAnimation Animation;
		[Moon.Timeline.AutoFillOnCreation(Moon.Timeline.AutoFillOnCreationAttribute.ResolveConflict.PickFirst)]
		public MoonReference<MoonAnimation> MoonAnimation;
		public int Priority;
		public float Speed;
		public MoonFloat AdditiveWeight;
		public bool ClipIsStartingPositionForPreview;
		[HideInInspector]
		public bool IsRecordingPlayback;
		[HideInInspector]
		public GameObject PreviewRig;
		/// <summary>The animation it plays: its MoonAnimation reference, else the older serialized Animation.</summary>
		public MoonAnimation EffectiveAnimation
		{
		    get
		    {
			    return MoonAnimation != null && MoonAnimation.Exists() ? MoonAnimation.Value : Animation;
		    }
		}
		/// <summary>The animation it plays on its animator, while it plays.</summary>
		public IActiveAnimation ActiveAnimation
		{
		    get
		    {
			    return m_activeAnimation;
		    }
		}
		/// <summary>The speed it plays its animation at.</summary>
		protected virtual float PlaySpeed => Speed;
		protected MoonAnimator m_animator;
		protected MoonAnimation m_animation;
		protected IActiveAnimation m_activeAnimation;
		private bool m_listeningToAnimatorEnableCallback;
		private bool m_isActive;
		private bool m_delayedAnimation;
		private float m_time;
		private bool IsAnimatorActive
		{
		    get
		    {
			    // All three must hold for OnStartPlayback to play at once; otherwise it waits for
			    // the animator's Enabled event.
			    return m_animator != null && m_animator.enabled && m_animator.gameObject.activeInHierarchy;
		    }
		}
		public float ResolvedAdditiveWeight
		{
		    get
		    {
			    // Without an AdditiveWeight the animation plays with weight 0; with no Context, a
			    // null animation context is passed.
			    return AdditiveWeight != null ? AdditiveWeight.GetValueOrExogenous(Context?.AnimationContext) : 0f;
		    }
		}
		private MoonAnimatorLayerName? m_layerName;
		private float m_additiveStrengthMultiplier;
		protected override void OnDestroy()
		{
			// Clearing first removes the Stopped and Enabled handlers before the entity goes away.
			Clear();
			base.OnDestroy();
		}
		private void Clear()
		{
			// Unsubscribing needs m_animator, so it must run before m_animator is set to null
			// below.
			UnsubscribeToMoonAnimatorEnableCallback();
			if (m_activeAnimation != null)
				m_activeAnimation.Stopped -= OnActiveAnimationStopEvent;
			m_activeAnimation = null;
			m_animator = null;
			m_isActive = false;
			m_delayedAnimation = false;
		}
		protected override void OnStartPlayback()
		{
			// Reset on each playback, so a late start catches up from this playback's start only.
			m_time = 0f;
			m_isActive = true;
			// The animator is resolved again on every playback, through the timeline's animation
			// context.
			m_animator = Animator != null ? Animator.GetValueOrMultipurpose<MoonAnimator>(Context?.AnimationContext) : null;
			m_animation = EffectiveAnimation;
			// With nothing to play it only warns; m_isActive stays true, but nothing is ever
			// started.
			if (m_animator == null || m_animation == null)
				Debug.LogWarning($"{name} has no animator or no animation to play.");
			else if (IsAnimatorActive)
				Play();
			else
				SubscribeToMoonAnimatorEnableCallback(); // plays it once the animator gets enabled
		}
		public override void OnUpdateEntity(float deltaTime)
		{
			m_time += deltaTime;
		}
		protected override void OnStopPlayback()
		{
			// Kept before Clear nulls the field, so Stop can still reach it; Clear has already
			// removed the Stopped handler by then.
			IActiveAnimation active = m_activeAnimation;
			Clear();
			if (StopBehaviour == StopBehaviourType.StopAnimation)
				active?.Stop();
		}
		public override void Do(Moon.Timeline.EntityAction action)
		{
			// the animation holds while the timeline is paused
			if (m_activeAnimation != null && (action == Moon.Timeline.EntityAction.Pause || action == Moon.Timeline.EntityAction.Resume))
				m_activeAnimation.Speed = action == Moon.Timeline.EntityAction.Pause ? 0f : PlaySpeed;
			base.Do(action);
		}
		protected virtual void Play()
		{
			// Only reached after OnStartPlayback has checked that the animator and animation are
			// not null.
			m_activeAnimation = m_animator.Play(m_animation, Priority, PlaySpeed, ResolvedAdditiveWeight);
			m_activeAnimation.Stopped += OnActiveAnimationStopEvent;
			// started late: it catches up with the time the entity has played
			if (m_delayedAnimation && m_animation.Length > 0f)
				m_activeAnimation.NormalizedTime = Math.Min(1f, m_time * Speed / m_animation.Length);
			// Cleared so that a later play of this entity starts from the clip's beginning.
			m_delayedAnimation = false;
		}
		protected virtual void OnActiveAnimationStopEvent()
		{
			m_activeAnimation = null;
		}
		public void OnEntityCreated()
		{
		}
		private void SubscribeToMoonAnimatorEnableCallback()
		{
			// Keeps a second call from adding LateAnimationStart to the event twice.
			if (m_listeningToAnimatorEnableCallback)
				return;
			m_animator.Enabled += LateAnimationStart;
			m_listeningToAnimatorEnableCallback = true;
			// Marks the coming play as late, so Play catches up with m_time.
			m_delayedAnimation = true;
		}
		private void UnsubscribeToMoonAnimatorEnableCallback()
		{
			if (!m_listeningToAnimatorEnableCallback)
				return;
			m_animator.Enabled -= LateAnimationStart;
			m_listeningToAnimatorEnableCallback = false;
		}
		private void LateAnimationStart()
		{
			UnsubscribeToMoonAnimatorEnableCallback();
			// Plays only while the entity's playback is still running.
			if (m_isActive)
				Play();
		}
		public enum StopBehaviourType
		{
			StopAnimation = 0,
			None = 1,
		}
	}
	public class DynamicAnimationPlayer : AnimationPlayer, Moon.Timeline.IIndeterminateLengthTimelineEntity
	{
		/// <summary>Takes the other player's settings.</summary>
		public void Clone(AnimationPlayer player)
		{
			StopBehaviour = player.StopBehaviour;
			Animator = player.Animator;
			// Wraps the animation the source would actually play, so a source that uses only the
			// older Animation field still gives the clone its clip.
			MoonAnimation = new MoonReference<MoonAnimation>(player.EffectiveAnimation);
			(Priority, Speed, AdditiveWeight, ClipIsStartingPositionForPreview, PreviewRig) = (player.Priority, player.Speed, player.AdditiveWeight, player.ClipIsStartingPositionForPreview, player.PreviewRig);
		}
		/// <summary>Its content ends with its animation.</summary>
		protected override void OnActiveAnimationStopEvent()
		{
			base.OnActiveAnimationStopEvent();
			// Base clears m_activeAnimation before the content end is posted.
			PostContentEnd();
		}
		/// <summary>Its record knows its length: its animation's at its speed.</summary>
		public override void SynchronizeData(Moon.Timeline.MoonTimeline timeline, Moon.Timeline.TimelineItemRecord record)
		{
			// -1 when there is no animation or the speed is not positive; for example, Length 3 at
			// Speed 1.5 gives 2.
			record.PreCalculatedLength = EffectiveAnimation != null && Speed > 0f ? EffectiveAnimation.Length / Speed : -1f;
		}
		/// <summary>Declares its content end (the end of its animation), expected at its animation's length at its speed after its start.</summary>
		public override void MakeTimeline(Moon.Timeline.ClipIndex self, ref Moon.Timeline.ConstraintsTreeBuilder fn, ref ContextNode ctx)
		{
			float length = EffectiveAnimation != null && Speed > 0f ? EffectiveAnimation.Length / Speed : -1f;
			// With a negative length no event is added, and the content end stays open until the
			// animation stops.
			if (length >= 0f)
				fn.AddConstrainedEvent(self, new Moon.Timeline.EventInfo(Moon.Timeline.EntityEvent.ContentEnd, length, true),
					new Moon.Timeline.TimelineItemConstraint(Moon.Timeline.EntityId.Self, Moon.Timeline.EntityEvent.Start, length, Moon.Timeline.ConstraintFlag.None));
		}
	}
	public class MoonAnimationPlayer : Moon.Timeline.TimelineEntity, Moon.Timeline.ITimelineItemCreationListener
	{
		public void OnEntityCreated()
		{
		}
		public MoonAnimationPlayer.StopBehaviourType StopBehaviour;
		[Moon.Timeline.AutoFillOnCreation(Moon.Timeline.AutoFillOnCreationAttribute.ResolveConflict.PickFirst)]
		public MoonReference<MoonAnimator> Animator;
		[Moon.Timeline.AutoFillOnCreation(Moon.Timeline.AutoFillOnCreationAttribute.ResolveConflict.PickFirst)]
		public MoonReference<MoonAnimation> Animation;
		public int Priority;
		public float Speed;
		[HideInInspector]
		public GameObject PreviewRig;
		private MoonAnimator m_animator;
		private IActiveAnimation m_activeAnimation;
		private float m_additiveStrengthMultiplier;
		private bool m_delayedAnimation;
		private float m_time;
		public IActiveAnimation ActiveAnimation
		{
		    get
		    {
			    return m_activeAnimation;
		    }
		}
		protected override void OnStartPlayback()
		{
			m_time = 0f;
			m_animator = Animator != null ? Animator.GetValueOrMultipurpose<MoonAnimator>(Context?.AnimationContext) : null;
			// Set before the first try, so if the animator is inactive, each update retries until
			// Play succeeds and clears it.
			m_delayedAnimation = true;
			Play();
		}
		public override void OnUpdateEntity(float deltaTime)
		{
			m_time += deltaTime;
			// m_time has already advanced, so a late play starts at the point the timeline has
			// reached.
			if (m_delayedAnimation)
				Play();
		}
		protected override void OnStopPlayback()
		{
			if (StopBehaviour == StopBehaviourType.StopAnimation)
				m_activeAnimation?.Stop();
			// No Stopped handler is used here, so the reference is dropped only on stop.
			m_activeAnimation = null;
			m_delayedAnimation = false;
		}
		public override void Do(Moon.Timeline.EntityAction action)
		{
			// the animation holds while the timeline is paused
			if (m_activeAnimation != null && (action == Moon.Timeline.EntityAction.Pause || action == Moon.Timeline.EntityAction.Resume))
				m_activeAnimation.Speed = action == Moon.Timeline.EntityAction.Pause ? 0f : Speed;
			base.Do(action);
		}
		/// <summary>Plays the animation once its animator is active, caught up with the time the entity has played.</summary>
		private void Play()
		{
			// The reference's value is read on each attempt; there is no fallback animation.
			MoonAnimation animation = Animation != null ? Animation.Value : null;
			if (m_animator == null || animation == null || !m_animator.enabled || !m_animator.gameObject.activeInHierarchy)
				return;
			// Additive weight is always 0 for this player.
			m_activeAnimation = m_animator.Play(animation, Priority, Speed, 0f);
			if (animation.Length > 0f)
				m_activeAnimation.NormalizedTime = Math.Min(1f, m_time * Speed / animation.Length);
			m_delayedAnimation = false;
		}
		/// <summary>Its record knows its length: its animation's at its speed.</summary>
		public override void SynchronizeData(Moon.Timeline.MoonTimeline timeline, Moon.Timeline.TimelineItemRecord record)
		{
			// Both the reference and its value must be set, and the speed positive; otherwise the
			// length is -1.
			record.PreCalculatedLength = Animation != null && Animation.Value != null && Speed > 0f ? Animation.Value.Length / Speed : -1f;
		}
		public enum StopBehaviourType
		{
			StopAnimation = 0,
			None = 1,
		}
	}
}
