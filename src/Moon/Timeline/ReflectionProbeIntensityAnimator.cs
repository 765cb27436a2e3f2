/*
 * Scales the intensity of a set of ReflectionProbes by a curve over the entity's playing time.
 * Starting playback restarts the clock, collects each probe on or below Targets, and records its
 * intensity and whether its GameObject was active before activating it. Each update multiplies the
 * recorded intensity by the curve, and stopping restores both recorded values.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Moon.Internal;

namespace Moon.Timeline;

public class ReflectionProbeIntensityAnimator : TimelineEntity, ITimelineGroup, ITimelineEntity, ITimelineItem
{
    public struct ProbeAnimTarget
    {
        public ReflectionProbe Probe;
        public float OriginalIntensity;
        public bool OriginalActive;
    }

    public ReflectionProbe[] Targets;
    public bool ToggleProbesOn;
    public AnimationCurve Curve;

    private float m_time;
    /// <summary>
    /// Created by GatherProbeTargets, so updates and resets need a gather to have run first.
    /// </summary>
    [System.NonSerialized] public List<ProbeAnimTarget> ProbeAnimTargets;

    protected override void OnStartPlayback()
    {
        GatherProbeTargets();
    }

    protected override void OnStopPlayback()
    {
        ResetProbeTargets();
    }

    public override void OnUpdateEntity(float deltaTime)
    {
        m_time += deltaTime;

        for (var i = 0; i < ProbeAnimTargets.Count; i++)
        {
            // The same value for every probe in this update.
            var intensity = Curve.Evaluate(m_time);
            ProbeAnimTargets[i].Probe.intensity = ProbeAnimTargets[i].OriginalIntensity * intensity;

            // A probe is switched off only when ToggleProbesOn is set; otherwise it stays active
            // at near-zero intensity. For example, 1.5 with a curve value of 0.2 gives 0.3.
            if (intensity > 0.01f)
                ProbeAnimTargets[i].Probe.gameObject.SetActive(true);
            else if (ToggleProbesOn)
                ProbeAnimTargets[i].Probe.gameObject.SetActive(false);
        }
    }

    public override void MakeTimeline(ClipIndex self, ref ConstraintsTreeBuilder fn, ref ContextNode ctx)
    {
    }

    public void GatherProbeTargets()
    {
        Reset();
        ProbeAnimTargets = new List<ProbeAnimTarget>();
        InternalFetchRecurse(ClipEntity.StartFrame, Targets);
        // Activation follows the fetch, so OriginalActive holds each probe's state from before
        // playback.
        foreach (var target in ProbeAnimTargets)
            target.Probe.gameObject.SetActive(true);
    }

    public void ResetProbeTargets()
    {
        foreach (var target in ProbeAnimTargets)
        {
            target.Probe.intensity = target.OriginalIntensity;
            // Undoes both the gather's activation and any toggling done during updates.
            target.Probe.gameObject.SetActive(target.OriginalActive);
        }
    }

    /// <summary>Restarts the curve's time.</summary>
    public void Reset()
    {
        m_time = 0f;
    }

    /// <summary>Adds the targets and the ReflectionProbes below them, with their intensity and active state at that frame.</summary>
    private void InternalFetchRecurse(ClipEntity frame, ReflectionProbe[] targets)
    {
        if (targets == null)
            return;
        foreach (var target in targets)
        {
            if (target == null)
                continue;
            // Includes inactive children and the target itself. The Exists check keeps the first
            // record of a probe that overlapping targets share.
            foreach (var found in target.GetComponentsInChildren<ReflectionProbe>(true))
                if (!ProbeAnimTargets.Exists(t => t.Probe == found))
                    ProbeAnimTargets.Add(new ProbeAnimTarget { Probe = found, OriginalIntensity = found.intensity, OriginalActive = found.gameObject.activeSelf });
        }
    }

    public bool HasCustomContentEnd(ContextNode ctx) => true;

    public string GetName()
    {
        return name;
    }
}
