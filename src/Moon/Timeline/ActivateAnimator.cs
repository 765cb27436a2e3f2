/*
 * Timeline entity that, when playback starts, resolves its referenced GameObject and sets that
 * object's active state to Enabled. Per-frame updates do nothing, so the state is applied only at
 * playback start. SynchronizePad ties Target to the pad's record, and the game-object and
 * graphic-target getters return that same reference.
 */
using Moon.Attributes;
using Moon.Timeline;
using UnityEngine;

namespace Moon.Timeline
{
    [TimelineAnimatorTooltip(@"Will toggle an object's Active state.")]
    public class ActivateAnimator : TimelineEntity, IGameObjectTargetOwner, ITargetOwner, IUpdateWhileDisabled, IDynamicGraphicHierarchyTarget, ITimelineItemCreationListener, ITargetProvider
    {
        [AutoFillOnCreation(AutoFillOnCreationAttribute.ResolveConflict.PickFirst)]

        public MoonReference<GameObject> Target;

        /// <summary>
        /// Active state given to the target at playback start; false deactivates it.
        /// </summary>
        public bool Enabled = false;
        private GameObject m_targetGameObject;
        public GameObject ExternalTarget => null;

        public void OnEntityCreated()
        {

        }

        public override bool CanUpdate()
        {
            return true;
        }

        public override void OnUpdateEntity(float deltaTime)
        {
        }

        public MoonReference<GameObject> GetGameObjectTarget()
        {
            return Target;
        }

        public bool ShouldUpdateWhileDisabled => false;

        public override void SynchronizePad(MoonTimeline timeline, TimelineItemRecord record, TimelineEntity entity, Constraint type)
        {
            TimelineUtil.AddPadMoonReferenceById(timeline, record, ref Target, 0, type);
        }

        public GameObject GetDynamicGraphicTarget()
        {
            return Target?.Value;
        }

        protected override void OnStartPlayback()
        {
            // Uses GraphicUpdateSkipContext.EmptyInstance when there is no animation context; a
            // null Target or an unresolved object leaves nothing changed.
            m_targetGameObject = Target?.GetValueOrMultipurpose<GameObject>(Context?.AnimationContext ?? GraphicUpdateSkipContext.EmptyInstance);
            if (m_targetGameObject != null)
                m_targetGameObject.SetActive(Enabled);
        }
    }
}
