/*
 * Plain timeline item, not a scene entity, that enables a set of Behaviours when its playback
 * starts and disables them when it stops. Its hash is the id, and its name is built once in the
 * constructor.
 */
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

    /// <summary>An item that enables its behaviours while it plays; named as entities are ("id :: name").</summary>
    public VirtualActivateAnimator(int id, string name, params Behaviour[] targets)
    {
        m_id = id;
        m_name = $"{id} :: {name}";
        // Stores the passed array itself, not a copy.
        Targets = targets;
    }

    public int Hash => m_id;

    public string Name => m_name;

    public string VeryExpensiveFullNameDontUseForAnythingOtherThanDebugPlease => Name;

    public void Do(EntityAction action)
    {
        // Any other action leaves the targets untouched, and null targets are skipped.
        if (action != EntityAction.Start && action != EntityAction.Stop)
            return;
        foreach (var target in Targets)
            if (target != null)
                target.enabled = action == EntityAction.Start;
    }

    public void MakeTimeline(ClipIndex self, ref ConstraintsTreeBuilder fn, ref ContextNode ctx)
    {
    }

    public UpdateType UpdateType => UpdateType.Tick;

    public void OnUpdate(float delta)
    {
    }
}
