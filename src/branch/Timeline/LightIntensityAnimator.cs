using System.Collections.Generic;
using UnityEngine;
using Moon.Internal;

namespace Moon.Timeline;

public class LightIntensityAnimator : TimelineEntity, ITimelineGroup, ITimelineEntity, ITimelineItem
{
    public struct LightAnimTarget
    {
        public Light Light;
        public float OriginalIntensity;
    }

    public Light[] Targets;
    public bool ToggleLightsOn;
    public AnimationCurve Curve;

    private float m_time;
    [System.NonSerialized] public List<LightAnimTarget> LightAnimTargets;

    protected override void OnStartPlayback()
    {
        GatherLightTargets();
    }

    protected override void OnStopPlayback()
    {
        ResetLightTargets();
    }

    public override void OnUpdateEntity(float deltaTime)
    {
        m_time += deltaTime;

        for (var i = 0; i < LightAnimTargets.Count; i++)
        {
            var intensity = Curve.Evaluate(m_time);
            LightAnimTargets[i].Light.intensity = LightAnimTargets[i].OriginalIntensity * intensity;

            if (intensity > 0.01f)
                LightAnimTargets[i].Light.gameObject.SetActive(true);
            else if (ToggleLightsOn)
                LightAnimTargets[i].Light.gameObject.SetActive(false);
        }
    }

    public override void MakeTimeline(ClipIndex self, ref ConstraintsTreeBuilder fn, ref ContextNode ctx)
    {
    }

    public void GatherLightTargets()
    {
        Reset();
        LightAnimTargets = new List<LightAnimTarget>();
        InternalFetchRecurse(ClipEntity.StartFrame, Targets);
        foreach (var target in LightAnimTargets)
            target.Light.gameObject.SetActive(true);
    }

    public void ResetLightTargets()
    {
        foreach (var target in LightAnimTargets)
            target.Light.intensity = target.OriginalIntensity;
    }

    public bool HasCustomContentEnd(ContextNode ctx) => true;

    public string GetName()
    {
        return name;
    }
}
