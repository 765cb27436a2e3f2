using UnityEngine;

namespace Moon.Timeline;

public class VirtualActivateAnimator : ITimelineEntity, ITimelineItem, IUpdateHandler, IUpdateHandlerBase
{
    public PlaybackHandle PlaybackHandle
    {
        get => m_playbackHandle;
        set => m_playbackHandle = value;
    }

    public readonly Behaviour[] Targets;
    private readonly int m_id;
    private readonly string m_name;

    private PlaybackHandle m_playbackHandle;

    public int Hash => m_id;

    public string Name => m_name;

    public string VeryExpensiveFullNameDontUseForAnythingOtherThanDebugPlease => Name;

    public void Do(EntityAction action)
    {
    }

    public void MakeTimeline(ClipIndex self, ref ConstraintsTreeBuilder fn, ref ContextNode ctx)
    {
    }

    public UpdateType UpdateType => Moon.UpdateType.Tick;

    public void OnUpdate(float delta)
    {
    }
}
