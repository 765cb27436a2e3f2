/*
 * A marker entity that carries only an id, a parent scope reference and a finished flag. Start and
 * Stop actions toggle the flag, and MakeTimeline adds nothing when the timeline is built.
 */
using UnityEngine;

namespace Moon.Timeline
{
    [System.Serializable]
    public class MarkerEntity : ITimelineEntity, IIndeterminateLengthTimelineEntity
    {
        [SerializeField]
        private EntityId m_entityId;
        [SerializeField]
        private MoonReference<ITimelineScope> m_entityParent;

        #region ITimelineEntity implementation

        /// <summary>
        /// Null until the first Start or Stop, which IsFinished reads as not finished.
        /// </summary>
        private bool? m_isFinished;
        private double m_previewTime = 0;
        private int m_hash;
        public double PreviewTime
        {
            get { return m_previewTime; }
            set { m_previewTime = value; }
        }

        public EntityId EntityId { get => m_entityId; set => m_entityId = value; }

        public ITimelineScope ITimelineEntityParent
        {
            // Returns null when no reference has been stored; the setter wraps each new value in a
            // fresh MoonReference.
            get => m_entityParent?.Value;
            set => m_entityParent = new MoonReference<ITimelineScope>(value);
        }

        /// <summary>Whether the marker has been passed (stopped) since it last started.</summary>
        public bool IsFinished => m_isFinished == true;

        public void Do(EntityAction action)
        {
            // Actions other than Start and Stop leave the flag unchanged.
            if (action == EntityAction.Start)
                m_isFinished = false;
            else if (action == EntityAction.Stop)
                m_isFinished = true;
        }
        private PlaybackHandle m_playback;

        public PlaybackHandle PlaybackHandle
        {
            get => m_playback;
            set => m_playback = value;
        }

        /// <summary>
        /// Caches the identity hash on first use; 0 marks it as not computed yet.
        /// </summary>
        public int Hash => m_hash != 0 ? m_hash : (m_hash = System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(this));
        public string Name => GetType().Name;
        public string VeryExpensiveFullNameDontUseForAnythingOtherThanDebugPlease => GetType().Name;

        public void MakeTimeline(ClipIndex self, ref ConstraintsTreeBuilder fn, ref ContextNode ctx)
        {
        }
        #endregion
    }
}
