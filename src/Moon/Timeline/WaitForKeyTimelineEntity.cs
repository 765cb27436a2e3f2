/*
 * Indeterminate-length entity that ends its content on the frame the configured key goes down. The
 * key is polled on each update.
 */
using UnityEngine;

namespace Moon.Timeline;

public class WaitForKeyTimelineEntity : TimelineEntity, IIndeterminateLengthTimelineEntity
{
    public KeyCode Key;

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
        // GetKeyDown is true only on the frame of the press.
        if (Input.GetKeyDown(Key))
            PostContentEnd();
    }
}
