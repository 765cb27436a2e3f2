/*
 * Accumulates the update deltas it receives into a clock that restarts at zero on each playback
 * start, and posts no content end itself.
 */
namespace Moon.Timeline;

public class WaitTimelineEntity : TimelineEntity
{
    private float m_time;

    public float CurrentTime => m_time;

    protected override void OnStartPlayback()
    {
        m_time = 0f;
    }

    protected override void OnStopPlayback()
    {
    }

    protected override void OnPausePlayback()
    {
    }

    protected override void OnResumePlayback()
    {
    }

    public override void OnUpdateEntity(float deltaTime)
    {
        m_time += deltaTime;
    }
}
