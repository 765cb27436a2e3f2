namespace Moon.Timeline
{
    /// <summary>
    /// A scope that playback runs (see <c>PlaybackHandle.RunningScope</c>): while it is the running one, its events
    /// are at the playhead; otherwise their times come from its records.
    /// </summary>
    public abstract class PlaybackScope
    {
        /// <summary>
        /// The record whose times stand in for an entity's events while this scope is not the
        /// running one.
        /// </summary>
        public abstract TimelineItemRecord GetTimelineItemRecordFor(EntityId entityId);
    }
}
