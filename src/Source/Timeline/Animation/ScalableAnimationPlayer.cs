using System;
using System.Collections.Generic;
using Moon.Timeline;
using UnityEngine;

namespace Moon
{
    public class ScalableAnimationPlayer : AnimationPlayer,IIndeterminateLengthTimelineEntity, ITimelineEventProviderWithTime, ITimelineEventProvider, IRecordable
    {


        public struct ScenarioPlaybackData
        {
            public float Time;

            public float NormalizedAnimationTime;

            public ScenarioPlaybackData(float time, float normalizedAnimationTime)
            {
                Time = time;
                NormalizedAnimationTime = normalizedAnimationTime;
            }
        }

        [Serializable]
        public class Event:IDragableEventDescriptor, IEventDescriptor
        {
            [Range(0,1)] public float NormalizedTime;
            [UnityEngine.Min(200)] public int Id;
            public string Title;

            private Single m_simulatedTime;
            private bool m_isSent;
            private float m_customPreviewTime;

            public float SimulatedTime
            {
                get => m_simulatedTime;
                set => m_simulatedTime = value;
            }

            public bool IsSent
            {
                get => m_isSent;
                set => m_isSent = value;
            }

            public int EventId => Id;
            public bool IsStatic => false;
            public float StaticTime => -1;
            public string Name => Title;

            public float VolatilePreviewTime
            {
                get => m_customPreviewTime;
                set => m_customPreviewTime = value;
            }
            public bool IsConstrainable => true;
            public bool IsDeletable => true;

            public TimelineItemConstraint? InternalConstraint => null;

            #region IDraggableEvent
            /// <summary>
            /// Events should always update while dragged.
            /// </summary>
            public bool CanBeDragged => true;
            /// <summary>
            /// Normalized time from 0..1 along the item's constraint pad bounds.
            /// </summary>
            public float EventNormalizedTime
            {
                get => NormalizedTime;
                set => NormalizedTime = value;
            }
            /// <summary>
            /// If an event is dragged, should it snap to the pad grid?
            /// </summary>
            public bool Snap => true;
            #endregion
        }

        [Serializable]
        public class ScalingInterval
        {
            [Range(0,1)]public float NormalizedStart;

            [Range(0,1)]public float NormalizedDuration;

            public float NormalizedEnd
            {
                get { return NormalizedStart + NormalizedDuration; }
            }
        }

        /// <summary>
        /// Define a list of normalized events and optional timings that are easy to set up in the editor.
        /// These will generate events that also need to be pushed to the clients.
        /// </summary>
        [HideInInspector]
        public List<Event> MarkerEvents;

        /// <summary>
        /// Define a range of sub intervals for scaling the animation.
        /// This can be used for supporting different framerates in your animations.
        /// </summary>
        [HideInInspector] public List<ScalingInterval> ScalingAllowedIntervals;

        private List<ScenarioPlaybackData> m_scenarioPlaybackData;
        private int m_currentPlaybackDataVersion;
        float         m_previewDuration;
        private bool  m_shouldUpdatePreviewDuration;
        private bool m_useSimulationDataForPreview;

        public float EffectiveSpeed { get; }
        public float PreviewDuration =>m_previewDuration;
        public bool ShouldUpdatePreviewDuration
        {
            get => m_shouldUpdatePreviewDuration;
            set => m_shouldUpdatePreviewDuration = value;
        }

        public bool UseSimulationDataForPreview
        {
            get => m_useSimulationDataForPreview;
            set => m_useSimulationDataForPreview = value;
        }

        public float AnimationOriginalDuration => LoadedAnimationData.Length;

        private float m_currentNormalizedTime;

        /// <summary>The animation the player has loaded to play.</summary>
        public MoonAnimation LoadedAnimationData => EffectiveAnimation;

        public void SetCurrentNormalizedTime(float normalizedTime)
        {
            m_currentNormalizedTime = Math.Clamp(normalizedTime, 0f, 1f);
        }

        public float GetSnappedNormalizedTime()
        {
            return SnapNormalizedTime(m_currentNormalizedTime);
        }

        protected override void OnValidate()
        {
        }

        protected override void OnActiveAnimationStopEvent()
        {
        }

        public void SetSpeed(float speed)
        {
        }

        protected override void OnStartPlayback()
        {
        }

        public override void OnUpdateEntity(float deltaTime)
        {
        }

        private void UpdateMarkers()
        {
        }

        #region IRecordable

        public bool HasCustomEvents => MarkerEvents.Count > 0;

        public float FrameStep { get; }

        public RecordableParsingGroup ParsingGroup
        {
            get { return RecordableParsingGroup.Debug; }
        }

        public void CollectEvents(List<IEventDescriptor> events)
        {
        }

        public float[] GetEventPreviewTimes()
        {
            return null;
        }
        #endregion

        public bool ApproximateEvent(int evt, out float time)
        {
            bool found = false;
            time = -1;
            if (m_scenarioPlaybackData != null)
            {
                foreach (var data in m_scenarioPlaybackData)
                {
                    if (data.GetHashCode() == evt)
                    {
                        time = data.Time;
                        found = true;
                        break;
                    }
                }
            }

            return found;
        }

        public override void MakeTimeline(ClipIndex self, ref ConstraintsTreeBuilder fn, ref ContextNode ctx)
        {
            base.MakeTimeline(self, ref fn, ref ctx);

            if (m_scenarioPlaybackData != null && m_scenarioPlaybackData.Count > 0)
            {
                float normalizedAnimationTime = m_scenarioPlaybackData[0].NormalizedAnimationTime;
                SetCurrentNormalizedTime(normalizedAnimationTime);
            }
        }

        public void UpdateIntervals()
        {
        }

        public float SnapNormalizedTime(float value)
        {
            float anim_duration = LoadedAnimationData.Length;

            if (anim_duration > 0)
            {
                float normalizedModifier = 1f / anim_duration;
                float animTime = value * anim_duration;

                if (m_scenarioPlaybackData != null && m_scenarioPlaybackData.Count > 0)
                {
                    foreach (var data in m_scenarioPlaybackData)
                    {
                        if (animTime >= data.Time)
                        {
                            float scaledTimeOffset = animTime - data.Time;
                            return data.NormalizedAnimationTime + scaledTimeOffset * normalizedModifier;
                        }
                    }
                }
            }

            return value;
        }


        private void UpdatePreviewDuration()
        {
        }

        public void GetNextIntervalFrom(float time, out float start, out float end, out bool scalable)
        {
            start = time;
            end = 1f;
            scalable = false;
        }

        public float GetSpeedForNormalizedTime(float time)
        {
            return 1f;
        }

        public EntityId AddNewEvent()
        {
            return EntityId.Invalid;
        }

        public void RemoveEventById(EntityId id)
        {
            
        }

        public void RegisterCustomPreview(float time, float normalizedTime)
        {
        }

        public float GetNormalizedPreviewTimeForTime(float time)
        {
            return GetSnappedNormalizedTime();
        }

        private void GetBestInterval(float time, out int leftIndex, out int rightIndex)
        {
            //We default to left being index 0 and right being the last entry.
            //If we are unable to find an interval, this will be returned.
            leftIndex = 0;
            rightIndex = m_scenarioPlaybackData.Count - 1;
            
            for (int i = 0; i < m_scenarioPlaybackData.Count; ++i)
            {
                ScenarioPlaybackData data = m_scenarioPlaybackData[i];

                if (time >= data.Time)
                {
                    leftIndex = i;

                    if (i + 1 >= m_scenarioPlaybackData.Count)
                        rightIndex = i;
                    else
                        rightIndex = i + 1;
                }
            }
        }
    }
}
