using System;
using System.Collections.Generic;
using Moon.Timeline;
using UnityEngine;

namespace Moon
{
    public class ScalableAnimationPlayer : AnimationPlayer,IIndeterminateLengthTimelineEntity, ITimelineEventProviderWithTime, ITimelineEventProvider, IRecordable
    {


        /// <summary>
        /// Pairs a scenario time with where the animation was at that time.
        /// </summary>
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
            /// <summary>
            /// Ids below the first available id are kept for the timeline's own events.
            /// </summary>
            [Min(Moon.Timeline.EventId.FirstAvailableEventId)] public int Id;
            public string Title;

            private float m_simulatedTime;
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
                // Can exceed 1 until UpdateIntervals clamps the duration.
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

        /// <summary>The speed of the scaling intervals (set by <see cref="SetSpeed"/>); the player's Speed until set.</summary>
        public float EffectiveSpeed { get; private set; }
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

        /// <summary>
        /// Needs a loaded animation.
        /// </summary>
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
            // Runs on every inspector change, so intervals are re-sorted and clamped as they are
            // edited.
            UpdateIntervals();
        }

        /// <summary>Its animation ended (or was stopped): the markers it reached are posted, and its content ends.</summary>
        protected override void OnActiveAnimationStopEvent()
        {
            // Reads the time before the base clears m_activeAnimation. Markers up to the stop
            // point are posted before the content end.
            SetCurrentNormalizedTime(m_activeAnimation.NormalizedTime);
            UpdateMarkers();
            base.OnActiveAnimationStopEvent();
            PostContentEnd();
        }

        public void SetSpeed(float speed)
        {
            EffectiveSpeed = speed;
            UpdatePreviewDuration();
        }

        /// <summary>
        /// Depends on the current normalized time, so Resume restores the speed of the interval the
        /// animation is in.
        /// </summary>
        protected override float PlaySpeed => GetSpeedForNormalizedTime(m_currentNormalizedTime);

        protected override void OnStartPlayback()
        {
            // Clears IsSent so every marker can post once per playback.
            foreach (Event marker in MarkerEvents ?? new List<Event>())
                marker.IsSent = false;
            base.OnStartPlayback();
        }

        /// <summary>Follows its animation: the speed of the interval it is in, and the markers it passes.</summary>
        public override void OnUpdateEntity(float deltaTime)
        {
            base.OnUpdateEntity(deltaTime);
            // Null while waiting for the animator, or after the animation stopped.
            if (m_activeAnimation == null)
                return;
            SetCurrentNormalizedTime(m_activeAnimation.NormalizedTime);
            MoonTimelineNotifier.NotifyScalableAnimationTime(this, m_currentNormalizedTime);
            // Set on each update so that crossing into or out of an interval changes the speed.
            m_activeAnimation.Speed = PlaySpeed;
            UpdateMarkers();
        }

        /// <summary>Posts, once per playback, the marker events the animation has passed.</summary>
        private void UpdateMarkers()
        {
            foreach (Event marker in MarkerEvents ?? new List<Event>())
            {
                // Markers at or before the current time are posted; several passed in one update
                // are posted in list order.
                if (marker.IsSent || marker.NormalizedTime > m_currentNormalizedTime)
                    continue;
                marker.IsSent = true;
                PostEvent(new EntityEvent(marker.Id));
            }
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
            if (MarkerEvents != null)
                events.AddRange(MarkerEvents);
        }

        /// <summary>Seconds from its start to each marker, at the speeds of the intervals.</summary>
        public float[] GetEventPreviewTimes()
        {
            if (MarkerEvents == null || LoadedAnimationData == null)
                return Array.Empty<float>();
            // ConvertAll also stores each marker's result in its VolatilePreviewTime.
            return MarkerEvents.ConvertAll(marker => marker.VolatilePreviewTime = PlayedTimeOf(marker.NormalizedTime)).ToArray();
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

            // a marker, or the end, at the speeds of the intervals
            if (!found && LoadedAnimationData != null)
            {
                // EntityStop maps to the end of the animation. An unknown id keeps -1 and is not
                // found; with duplicate ids the last marker wins.
                float normalized = evt == EventId.EntityStop ? 1f : -1f;
                foreach (Event marker in MarkerEvents ?? new List<Event>())
                    if (marker.Id == evt)
                        normalized = marker.NormalizedTime;
                found = normalized >= 0f;
                if (found)
                    time = PlayedTimeOf(normalized);
            }

            return found;
        }

        public override void MakeTimeline(ClipIndex self, ref ConstraintsTreeBuilder fn, ref ContextNode ctx)
        {
            base.MakeTimeline(self, ref fn, ref ctx);

            if (m_scenarioPlaybackData != null && m_scenarioPlaybackData.Count > 0)
            {
                // The first recorded sample gives the starting normalized time.
                float normalizedAnimationTime = m_scenarioPlaybackData[0].NormalizedAnimationTime;
                SetCurrentNormalizedTime(normalizedAnimationTime);
            }
        }

        /// <summary>Orders the scaling intervals and keeps them apart, within the animation.</summary>
        public void UpdateIntervals()
        {
            if (ScalingAllowedIntervals == null)
                return;
            // Sorted by start, then each start is clamped to the previous end so intervals never
            // overlap. Example: A 0.1+0.5 and B 0.4+0.5 give B a start of 0.6 and a duration of
            // 0.4.
            ScalingAllowedIntervals.Sort((a, b) => a.NormalizedStart.CompareTo(b.NormalizedStart));
            float end = 0f;
            foreach (ScalingInterval interval in ScalingAllowedIntervals)
            {
                interval.NormalizedStart = Math.Clamp(interval.NormalizedStart, end, 1f);
                interval.NormalizedDuration = Math.Clamp(interval.NormalizedDuration, 0f, 1f - interval.NormalizedStart);
                end = interval.NormalizedEnd;
            }
            // Intervals changed, so the played duration changes too.
            UpdatePreviewDuration();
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
                    // Searches back for the latest sample at or before animTime, which relies on
                    // samples being registered in time order. Example: sample (1 s, 0.5), length 4
                    // s and value 0.5 give 0.5 + 1/4 = 0.75.
                    for (int i = m_scenarioPlaybackData.Count - 1; i >= 0; i--)
                    {
                        var data = m_scenarioPlaybackData[i];
                        if (animTime >= data.Time)
                        {
                            float scaledTimeOffset = animTime - data.Time;
                            return data.NormalizedAnimationTime + scaledTimeOffset * normalizedModifier;
                        }
                    }
                }
            }

            // With no samples, a zero length, or a time before the first sample, the value is
            // unchanged.
            return value;
        }


        /// <summary>The played duration: the animation's length at the speeds of the intervals.</summary>
        private void UpdatePreviewDuration()
        {
            // Without an animation the previous duration is kept.
            if (LoadedAnimationData == null)
                return;
            m_previewDuration = PlayedTimeOf(1f);
            m_shouldUpdatePreviewDuration = false;
        }

        /// <summary>Seconds the animation takes from its start to that normalized time, at the speeds of the intervals.</summary>
        private float PlayedTimeOf(float normalizedTime)
        {
            float time = 0f;
            // Adds up one piece per speed. Example: length 4 s, Speed 1 and interval [0.5, 0.75)
            // at EffectiveSpeed 2 give 2 + 0.5 + 1 = 3.5 s. normalizedTime must not exceed 1,
            // because nothing moves t past the end.
            for (float t = 0f; t < normalizedTime;)
            {
                GetNextIntervalFrom(t, out _, out float end, out _);
                end = Math.Min(end, normalizedTime);
                time += (end - t) * AnimationOriginalDuration / GetSpeedForNormalizedTime(t);
                t = end;
            }
            return time;
        }

        /// <summary>The interval at a normalized time: the scaling interval holding it, else the span from it to the next one (or the end).</summary>
        public void GetNextIntervalFrom(float time, out float start, out float end, out bool scalable)
        {
            start = time;
            end = 1f;
            scalable = false;
            foreach (ScalingInterval interval in ScalingAllowedIntervals ?? new List<ScalingInterval>())
            {
                // Intervals are half-open, [start, end), so a zero-length interval never holds a
                // time.
                if (time >= interval.NormalizedStart && time < interval.NormalizedEnd)
                {
                    (start, end, scalable) = (interval.NormalizedStart, interval.NormalizedEnd, true);
                    return;
                }
                // Outside every interval, end shrinks to the nearest later start.
                if (interval.NormalizedStart > time && interval.NormalizedStart < end)
                    end = interval.NormalizedStart;
            }
        }

        public float GetSpeedForNormalizedTime(float time)
        {
            GetNextIntervalFrom(time, out _, out _, out bool scalable);
            // Outside an interval, or before SetSpeed gives a positive speed, the player's Speed
            // applies.
            return scalable && EffectiveSpeed > 0f ? EffectiveSpeed : Speed;
        }

        /// <summary>Adds a marker event under a new id (from 200 on).</summary>
        public EntityId AddNewEvent()
        {
            MarkerEvents ??= new List<Event>();
            // One above the highest id in use, and never below the first available id. Example:
            // ids 200 and 205 give 206.
            int id = EventId.FirstAvailableEventId;
            foreach (Event marker in MarkerEvents)
                id = Math.Max(id, marker.Id + 1);
            MarkerEvents.Add(new Event { Id = id, Title = $"Event {id}" });
            return EntityId.From(id);
        }

        public void RemoveEventById(EntityId id)
        {
            MarkerEvents?.RemoveAll(marker => marker.Id == id.Value);
        }

        /// <summary>Records where the animation was at a time of the scenario (playback data for previews and snapping).</summary>
        public void RegisterCustomPreview(float time, float normalizedTime)
        {
            (m_scenarioPlaybackData ??= new List<ScenarioPlaybackData>()).Add(new ScenarioPlaybackData(time, normalizedTime));
            m_currentPlaybackDataVersion++;
        }

        public float GetNormalizedPreviewTimeForTime(float time)
        {
            // Converts seconds to a normalized time against the unscaled length before snapping.
            return SnapNormalizedTime(time / AnimationOriginalDuration);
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

                // Left ends on the last sample at or before the time and right on the one after
                // it. If none qualifies, left is 0 and right is the last sample.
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
