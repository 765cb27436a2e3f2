using System;
using UnityEngine;

namespace Moon.Timeline;

[DynamicDataExportClass(DataProviderID.FloatAnimator)]
public class FloatAnimator : TimelineEntity, IDynamicDataProvider, IMoonTypeResolveGetter
{
    public AnimationCurve Curve;
    [SerializeField] private DynamicDataResolver m_dataResolver;

    /// <summary>
    /// Exported as data value 0.
    /// </summary>
    [DynamicDataExport(0)] public float CurrentValue => Curve.Evaluate(Time);
    public float Time => TickToSeconds(CurrentTime);

    /// <summary>The entity's local time in its playback, in ticks (0 outside a playback).</summary>
    public long CurrentTime => (long)(Math.Clamp(PlaybackHandle.GetLocalTime(), 0.0, long.MaxValue / TimeSpan.TicksPerSecond) * TimeSpan.TicksPerSecond);

    /// <summary>
    /// Divides in double, then narrows to float.
    /// </summary>
    public float TickToSeconds(long ticks) => (float)((double)ticks / TimeSpan.TicksPerSecond);

    /// <summary>The resolver of its exported value (a float); none for other types.</summary>
    public IMoonTypeResolver GetResolverForType<T>() => typeof(T) == typeof(float) ? m_dataResolver ??= new DynamicDataResolver() : null;

    public override void SynchronizeData(MoonTimeline timeline, TimelineItemRecord record)
    {
    }
}
