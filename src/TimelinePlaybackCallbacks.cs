/*
 * Holds one delegate, OnTornDown, taking a SolvedTimeline; it is null until assigned.
 */
using System;
using Moon.Timeline;

public struct TimelinePlaybackCallbacks
{
    public Action<SolvedTimeline> OnTornDown;
}
