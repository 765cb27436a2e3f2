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

        private bool? m_isFinished;
        private double m_previewTime = 0;
        private int m_hash;
        public double PreviewTime
        {
            get { return m_previewTime; }
            set { m_previewTime = value; }
        }

        public void Do(EntityAction action) { }
        private PlaybackHandle m_playback;

        public PlaybackHandle PlaybackHandle
        {
            get => m_playback;
            set => m_playback = value;
        }

        public int Hash => m_hash;
        public string Name => GetType().Name;
        public string VeryExpensiveFullNameDontUseForAnythingOtherThanDebugPlease => GetType().Name;

        public void MakeTimeline(ClipIndex self, ref ConstraintsTreeBuilder fn, ref ContextNode ctx)
        {
        }
        #endregion
    }
}
