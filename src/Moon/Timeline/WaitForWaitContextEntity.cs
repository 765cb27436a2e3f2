namespace Moon.Timeline;

public class WaitForWaitContextEntity : TimelineEntity, IIndeterminateLengthTimelineEntity
{
    private IWaitContext m_waitContext;

    public IWaitContext CurrentWaitContext => m_waitContext;

    /// <summary>Its wait context: the object its timeline plays for, else the first one on its GameObject or above.</summary>
    protected override void OnStartPlayback()
    {
        // Context may be null. The as cast also gives null when its component is not an
        // IWaitContext, and then the parent walk runs.
        m_waitContext = Context?.Component as IWaitContext;
        for (UnityEngine.Transform t = transform; m_waitContext == null && t != null; t = t.parent)
            m_waitContext = t.GetComponent<IWaitContext>();
    }

    protected override void OnStopPlayback()
    {
        // Cleared on stop, so an update without a new start ends at once.
        m_waitContext = null;
    }

    protected override void OnPausePlayback()
    {
    }

    protected override void OnResumePlayback()
    {
    }

    /// <summary>Ends once its wait context has finished (at once without one).</summary>
    public override void OnUpdateEntity(float deltaTime)
    {
        if (m_waitContext == null || m_waitContext.HasWaitFinished())
            PostContentEnd();
    }
}
