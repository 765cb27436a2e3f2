// The host's part: builds a scene with the timeline system and a timeline of three entities, steps frames, and
// prints each start and stop with its timeline time, and the values the entities change on their targets.
using System;
using Moon;
using Moon.Timeline;
using UnityEngine;

new GameObject("Timeline system").AddComponent<MoonTimelineSystem>();

var door = new GameObject("Door").transform;
var lamp = new GameObject("Lamp").AddComponent<Light>();
lamp.intensity = 2f;

var timeline = new GameObject("Cutscene").AddComponent<MoonTimeline>();

// Slides the door 2 m up at 1 m/s, for a fixed 2.5 s.
var open = Child<PositionTweenAnimator>("Open door");
open.Target = new MoonReference<GameObject>(door.gameObject);
(open.LocalStartPosition, open.LocalEndPosition, open.Speed) = (new MoonVector3(Vector3.zero), new MoonVector3(new Vector3(0f, 2f, 0f)), 1f);
timeline.AddEntity(open, On(EntityId.Parent, EventId.EntityStart), On(EntityId.Self, EventId.EntityStart, 2.5f));

// Dims the lamp along a curve, from 0.5 s after the door is open, for 1 s.
var dim = Child<LightIntensityAnimator>("Dim lamp");
dim.Targets = new[] { lamp };
dim.Curve = new AnimationCurve(new Keyframe(0f, 1f), new Keyframe(1f, 0.25f));
timeline.AddEntity(dim, On(open.EntityId, EventId.EntityStop, 0.5f), On(EntityId.Self, EventId.EntityStart, 1f));

// Waits for the space key: it posts its content end when the key goes down.
var wait = Child<WaitForKeyTimelineEntity>("Wait for key");
wait.Key = KeyCode.Space;
timeline.AddEntity(wait, On(EntityId.Parent, EventId.EntityStart), On(EntityId.Nothing, EventId.EntityStop));

MoonTimelineNotifier.OnTimelineEventFired += (item, context, action) =>
{
	PlaybackHandle handle = ((ITimelineEntity)item).PlaybackHandle;
	double time = action == MoonTimelineNotifier.Action.Start ? handle.GetStartTime() : handle.Playback.FreezeTime[handle.ClipIndex];
	Console.WriteLine($"{time,5:F2}s  {action,-5} {item.Name.Split(" :: ")[1]}");
};

Host.Load<PlayMoonTimeline>(new GameObject("Player"), ("m_timeline", timeline));

for (int frame = 1; frame <= 60 && !timeline.IsTimelineStopped(); frame++)
{
	if (frame == 50)
		Host.PressKey(KeyCode.Space);
	Host.Step(0.1f);
	if (frame % 5 == 0)
		Console.WriteLine($"{timeline.CurrentTime,5:F2}s  door y = {door.localPosition.y:F2}, lamp intensity = {lamp.intensity:F2}");
}

Console.WriteLine(timeline.IsTimelineStopped() ? "The timeline has stopped." : "The timeline is still playing.");

T Child<T>(string name) where T : TimelineEntity
{
	var go = new GameObject(name);
	go.transform.SetParent(timeline.transform);
	return go.AddComponent<T>();
}

static TimelineConstraint On(EntityId entity, int eventId, float offset = 0f)
{
	var constraint = new TimelineConstraint();
	constraint.ConstrainTo(entity, offset, eventId);
	return constraint;
}
