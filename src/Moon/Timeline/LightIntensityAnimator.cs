/*
 * Scales the intensity of a set of Lights by a curve over the entity's playing time. Starting
 * playback restarts the clock, collects each Light on or below Targets, records its intensity and
 * activates it. Each update then multiplies that recorded intensity by the curve, and stopping
 * writes the recorded intensities back.
 */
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
    /// <summary>
    /// Created by GatherLightTargets, so updates and resets need a gather to have run first.
    /// </summary>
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
            // The same value for every light in this update, since m_time does not change inside
            // the loop.
            var intensity = Curve.Evaluate(m_time);
            LightAnimTargets[i].Light.intensity = LightAnimTargets[i].OriginalIntensity * intensity;

            // A light is switched off only when ToggleLightsOn is set; otherwise it stays active
            // at near-zero intensity. For example, an original intensity of 2.0 and a curve value
            // of 0.5 give 1.0.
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
        // Restores intensity only; each GameObject keeps the active state the last update left it
        // in.
        foreach (var target in LightAnimTargets)
            target.Light.intensity = target.OriginalIntensity;
    }

    /// <summary>Restarts the curve's time.</summary>
    public void Reset()
    {
        m_time = 0f;
    }

    /// <summary>Adds the targets and the Lights below them, with their intensity at that frame.</summary>
    private void InternalFetchRecurse(ClipEntity frame, Light[] targets)
    {
        if (targets == null)
            return;
        foreach (var target in targets)
        {
            if (target == null)
                continue;
            // Includes inactive children and the target itself. The Exists check records a Light
            // that overlapping targets share only once.
            foreach (var found in target.GetComponentsInChildren<Light>(true))
                if (!LightAnimTargets.Exists(t => t.Light == found))
                    LightAnimTargets.Add(new LightAnimTarget { Light = found, OriginalIntensity = found.intensity });
        }
    }

    public bool HasCustomContentEnd(ContextNode ctx) => true;

    public string GetName()
    {
        return name;
    }
}
