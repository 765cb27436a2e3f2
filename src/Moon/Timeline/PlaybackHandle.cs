using System.Diagnostics.CodeAnalysis;
using Moon.Timeline;


public readonly struct PlaybackHandle
{

  public readonly ClipIndex ClipIndex;


  readonly SolvedTimeline m_playback;


  public PlaybackHandle(SolvedTimeline pb, ClipIndex clipIndex)
  {
    m_playback = pb;
    ClipIndex = clipIndex;
  }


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
    IsValid ? Playback.Timescale[ClipIndex] : 0;


  public bool IsClipPaused() =>
    IsValid && Playback.Status[ClipIndex] == AnimatorPlayState.Paused;


  public bool IsClipPlaying() =>
    IsValid && Playback.Status[ClipIndex] == AnimatorPlayState.Playing;


  public bool IsClipPlayingOrPaused() =>
    IsClipPlaying() || IsClipPaused();


  public bool IsClipStopped() =>
    IsValid && Playback.Status[ClipIndex] == AnimatorPlayState.Stopped;


  public bool IsActive() =>
    IsValid && GetLocalTimeF() < m_playback.Clips[ClipIndex].Duration;


  public float GetLocalTimeF()
  {
    if (!IsValid) return -1f;

    var time = GetLocalTime();
    return time > 3e38 ? 3e38f : (float)time;
  }


  public double GetLocalTime()
  {
    if (!IsValid)
      return -1;

    if (m_playback.Status[ClipIndex] is AnimatorPlayState.Paused)
      return m_playback.FreezeTime[ClipIndex];

    return m_playback.Time;
  }


  public double GetStartTime()
  {
    if (!IsValid) return -1;
    return Playback.StartTime[ClipIndex];
  }

}
