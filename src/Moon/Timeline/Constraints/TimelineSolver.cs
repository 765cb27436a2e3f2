/*
 * Estimates when an event of an entity happens within a scope, taking the live playhead when the
 * scope is the one currently playing and otherwise the time the entity's record gives for that
 * event.
 */
using Moon.Timeline;

namespace Moon.Timeline.Constraints
{
    public static class TimelineSolver
    {
        public static float ApproximateEvent(this ITimelineEntity scope, EntityId id, int eventId)
        {
            float pickedTime = 0;

            // When the scope is its own handle's running scope, the playhead is returned and id
            // and eventId are ignored; otherwise a missing record gives NaN, both for a
            // PlaybackScope and for any other scope.
            var container = scope as PlaybackScope;
            if (container != null && container == scope.PlaybackHandle.RunningScope)
            {
                pickedTime = scope.PlaybackHandle.Playhead;
            }
            else if (container != null)
            {
                pickedTime = container.GetTimelineItemRecordFor(id)?.GetEventIdTime(eventId) ?? float.NaN;
            }
            else
            {
                pickedTime = scope.GetTimelineItemRecordFor(id)?.GetEventIdTime(eventId) ?? float.NaN;
            }

            return pickedTime;
        }
    }
}
