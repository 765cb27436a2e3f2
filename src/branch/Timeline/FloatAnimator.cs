using UnityEngine;

namespace Moon.Timeline;

[DynamicDataExportClass(DataProviderID.FloatAnimator)]
public class FloatAnimator : TimelineEntity, IDynamicDataProvider, IMoonTypeResolveGetter
{
    public AnimationCurve Curve;
    [SerializeField] private DynamicDataResolver m_dataResolver;

    [DynamicDataExport(0)] public float CurrentValue => Curve.Evaluate(Time);
    public float Time => TickToSeconds(CurrentTime);

    public IMoonTypeResolver GetResolverForType<T>() => null;

    public override void SynchronizeData(MoonTimeline timeline, TimelineItemRecord record)
    {
    }
}
