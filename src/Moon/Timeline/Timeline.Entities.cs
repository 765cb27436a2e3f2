using System;
using UnityEngine;

namespace Moon
{
	public class AnimationPlayer : Moon.Timeline.TimelineEntity, Moon.Timeline.ITimelineItemCreationListener, Moon.Timeline.ITargetProvider
	{
		public UnityEngine.GameObject ExternalTarget
		{
		    get
		    {
			    return null;
		    }
		}
		public bool ApplyRootMotionForPreview
		{
		    get
		    {
			    return default(bool);
		    }
		    set
		    {
		    }
		}
		public AnimationPlayer.StopBehaviourType StopBehaviour;
		[Moon.Timeline.AutoFillOnCreation(Moon.Timeline.AutoFillOnCreationAttribute.ResolveConflict.PickFirst)]
		public MoonReference<MoonAnimator> Animator;
		[UnityEngine.HideInInspector, UnityEngine.SerializeField]
		private MoonAnimation Animation;
		[Moon.Timeline.AutoFillOnCreation(Moon.Timeline.AutoFillOnCreationAttribute.ResolveConflict.PickFirst)]
		public MoonReference<MoonAnimation> MoonAnimation;
		public int Priority;
		public float Speed;
		public MoonFloat AdditiveWeight;
		public bool ClipIsStartingPositionForPreview;
		[UnityEngine.HideInInspector]
		public bool IsRecordingPlayback;
		[UnityEngine.HideInInspector]
		public UnityEngine.GameObject PreviewRig;
		public MoonAnimation EffectiveAnimation
		{
		    get
		    {
			    return null;
		    }
		}
		public IActiveAnimation ActiveAnimation
		{
		    get
		    {
			    return null;
		    }
		}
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
			    bool result;
			    result = default;
			    return result;
		    }
		}
		public float ResolvedAdditiveWeight
		{
		    get
		    {
			    float result;
			    result = default;
			    return result;
		    }
		}
		private System.Nullable<MoonAnimatorLayerName> m_layerName;
		private float m_additiveStrengthMultiplier;
		protected override void OnDestroy()
		{
		}
		private void Clear()
		{
		}
		protected override void OnStartPlayback()
		{
		}
		public override void OnUpdateEntity(float deltaTime)
		{
		}
		protected override void OnStopPlayback()
		{
		}
		public override void Do(Moon.Timeline.EntityAction action)
		{
		}
		protected virtual void Play()
		{
		}
		protected virtual void OnActiveAnimationStopEvent()
		{
		}
		public void OnEntityCreated()
		{
		}
		private void SubscribeToMoonAnimatorEnableCallback()
		{
		}
		private void UnsubscribeToMoonAnimatorEnableCallback()
		{
		}
		private void LateAnimationStart()
		{
		}
		public enum StopBehaviourType
		{
			StopAnimation = 0,
			None = 1,
		}
	}
	public class DynamicAnimationPlayer : AnimationPlayer, Moon.Timeline.IIndeterminateLengthTimelineEntity
	{
		public void Clone(AnimationPlayer player)
		{
		}
		protected override void OnActiveAnimationStopEvent()
		{
		}
		public override void SynchronizeData(Moon.Timeline.MoonTimeline timeline, Moon.Timeline.TimelineItemRecord record)
		{
		}
		public override void MakeTimeline(Moon.Timeline.ClipIndex self, ref Moon.Timeline.ConstraintsTreeBuilder fn, ref global::ContextNode ctx)
		{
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
		[UnityEngine.HideInInspector]
		public UnityEngine.GameObject PreviewRig;
		private MoonAnimator m_animator;
		private IActiveAnimation m_activeAnimation;
		private float m_additiveStrengthMultiplier;
		private bool m_delayedAnimation;
		private float m_time;
		public IActiveAnimation ActiveAnimation
		{
		    get
		    {
			    return null;
		    }
		}
		protected override void OnStartPlayback()
		{
		}
		public override void OnUpdateEntity(float deltaTime)
		{
		}
		protected override void OnStopPlayback()
		{
		}
		public override void Do(Moon.Timeline.EntityAction action)
		{
		}
		private void Play()
		{
		}
		public override void SynchronizeData(Moon.Timeline.MoonTimeline timeline, Moon.Timeline.TimelineItemRecord record)
		{
		}
		public enum StopBehaviourType
		{
			StopAnimation = 0,
			None = 1,
		}
	}
}
