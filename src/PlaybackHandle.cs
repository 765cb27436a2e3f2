/*
 * Wraps one clip of a solved timeline by pairing the shared SolvedTimeline with a ClipIndex. It
 * reads that clip's entries from the timeline's parallel per-clip arrays: Clips, Status, StartTime
 * and FreezeTime. Most members check IsValid first and return a sentinel (-1, 0, false or default)
 * when the timeline is null or empty, or the index is out of range. A clip's local time is the
 * timeline clock, or its freeze time while paused, minus its start time.
 */
using System.Diagnostics.CodeAnalysis;
using Moon.Timeline;


public readonly struct PlaybackHandle
{

  public readonly ClipIndex ClipIndex;


  readonly SolvedTimeline m_playback;


  public PlaybackHandle(SolvedTimeline playback, ClipIndex clipIndex)
  {
    m_playback = playback;
    ClipIndex = clipIndex;
  }


  /// <summary>
  /// These attributes tell nullable analysis that the listed members are non-null once IsValid
  /// returns true, so callers can use them after the check without warnings.
  /// </summary>
  [MemberNotNullWhen(true, nameof(m_playback))]
  [MemberNotNullWhen(true, nameof(Playback))]
  [MemberNotNullWhen(true, nameof(Context))]
  [MemberNotNullWhen(true, nameof(ClipData))]
  public bool IsValid =>
    m_playback is not null &&
    m_playback.Clips.Length > 0 &&
    m_playback.Clips.Length > ClipIndex &&
    0 <= ClipIndex;


  public SolvedTimeline Playback =>
    m_playback;


  public bool IsRoot =>
    m_playback is not null &&
    0 <= ClipIndex &&
    ClipIndex == 0;


  public ClipData ClipData =>
    m_playback is null ? null : m_playback.Clips[ClipIndex];


  public AnimatorPlayState Status =>
    IsValid ? Playback.Status[ClipIndex] : default;


  public ContextNode Context =>
    m_playback is not null ? Playback.Context : null;


  public double GetTimescale() =>
    IsValid ? Playback.Timescale : 0;


  public bool IsClipPaused() =>
    IsValid && Playback.Status[ClipIndex] == AnimatorPlayState.Paused;


  public bool IsClipPlaying() =>
    IsValid && Playback.Status[ClipIndex] == AnimatorPlayState.Playing;


  public bool IsClipPlayingOrPaused() =>
    IsClipPlaying() || IsClipPaused();


  public bool IsClipStopped() =>
    IsValid && Playback.Status[ClipIndex] == AnimatorPlayState.Stopped;


  /// <summary>
  /// Active while local time is under the clip's Duration, so a paused clip stays active if its
  /// frozen time is still inside the clip.
  /// </summary>
  public bool IsActive() =>
    IsValid && GetLocalTimeF() < m_playback.Clips[ClipIndex].Duration;


  public float GetLocalTimeF()
  {
    if (!IsValid) return -1f;

    var time = GetLocalTime();
    // Caps values above 3e38 so the cast stays under float's maximum of about 3.4e38 rather than
    // becoming infinity; for example, 5e38 becomes 3e38f.
    return time > 3e38 ? 3e38f : (float)time;
  }


  public double GetLocalTime()
  {
    if (!IsValid)
      return -1;

    // A paused clip measures from its freeze time, so its local time stops advancing while the
    // timeline clock keeps running.
    if (m_playback.Status[ClipIndex] is AnimatorPlayState.Paused)
      return m_playback.FreezeTime[ClipIndex] - GetStartTime();

    return m_playback.Time - GetStartTime();
  }


  public double GetStartTime()
  {
    if (!IsValid) return -1;
    return Playback.StartTime[ClipIndex];
  }


  public float Playhead => GetLocalTimeF();


  public PlaybackScope RunningScope => m_playback?.Timeline as PlaybackScope;


  public PlaybackTimeline Timeline => new(m_playback?.Timeline);


  /// <summary>Part of the clip played so far, from 0 to 1 (0 while its length is unknown).</summary>
  public float normalizedTime
  {
    get
    {
      if (!IsValid) return 0f;
      var clip = new TimelineClip(m_playback, ClipIndex);
      // Infinite or zero-length clips return 0 and avoid a division by zero; otherwise LocalTime 2
      // over Duration 4 gives 0.5, and times past the end clamp to 1.
      return clip.IsInfinite || clip.Duration <= 0 ? 0f : (float)System.Math.Clamp(clip.Play.LocalTime / clip.Duration, 0, 1);
    }
  }


  public readonly struct PlaybackTimeline
  {
    readonly ITimelineEntity m_timeline;

    public PlaybackTimeline(ITimelineEntity timeline) => m_timeline = timeline;

    /// <summary>
    /// A null timeline and a null name both yield an empty string.
    /// </summary>
    public string FullAddress => m_timeline?.Name ?? string.Empty;
  }

}
