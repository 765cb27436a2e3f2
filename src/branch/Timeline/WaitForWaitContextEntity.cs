namespace Moon.Timeline;

public class WaitForWaitContextEntity : TimelineEntity, IIndeterminateLengthTimelineEntity
{
    private IWaitContext m_waitContext;

    public IWaitContext CurrentWaitContext => m_waitContext;

    protected override void OnStartPlayback()
    {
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
    }
}
