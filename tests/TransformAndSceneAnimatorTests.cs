/*
 * Plays transform and scene-effect entities from time 0 and reads the result straight off their
 * targets after a number of 0.1 s frames. Each expected value is elapsed time traced through a
 * speed or a curve. The checks cover holding the end value, behaviour at and after the stop,
 * restoring original values, and entities with no target.
 */
using Moon;
using Moon.Timeline;
using UnityEngine;
using UnityEngine.Rendering.PostProcessing;
using Xunit;

namespace Moon.Timeline.Tests
{
	/// <summary>Jobs 12 and 13: each entity played in a timeline from its start (time 0) and its effect read on its target.</summary>
	public class TransformAndSceneAnimatorTests : Scene
	{
		private static TimelineConstraint Start => On(EntityId.Parent, EventId.EntityStart);

		/// <summary>
		/// Wraps a value in the MoonReference that the entities' target fields take.
		/// </summary>
		private static MoonReference<T> Ref<T>(T value) => new(value);

		private static Transform NewTarget(string name = "Target") => new GameObject(name).transform;

		/// <summary>
		/// Reports speed 2, which the uniform scale tween follows: from 1 to 2 in 0.5 s.
		/// </summary>
		private sealed class SpeedProvider : MonoBehaviour, ITweenSpeedProvider
		{
			public float GetTweenSpeed() => 2f;
		}

		[Fact]
		public void PositionTweenMovesAtSpeedThenHoldsItsEndUntilItsStop()
		{
			EnableTimelineSystem();
			MoonTimeline timeline = NewTimeline();
			Transform target = NewTarget();
			var tween = Add<PositionTweenAnimator>(timeline, "Tween", Start, Length(3f));
			(tween.Target, tween.LocalStartPosition, tween.LocalEndPosition, tween.Speed) = (Ref(target.gameObject), new MoonVector3(Vector3.zero), new MoonVector3(new Vector3(2f, 0f, 0f)), 1f);
			Play(timeline);

			// At speed 1 the tween moves 1 unit a second, so 0.5 s gives x = 0.5, a quarter of the
			// 2-unit path; by 2.5 s it has reached x = 2 and holds there.
			Frames(5);
			Assert.Equal(0.5f, target.localPosition.x, 4);
			Assert.Equal(0.25f, tween.GetTweenNormalizedValue(), 4);
			Frames(20);
			Assert.Equal(new Vector3(2f, 0f, 0f), target.localPosition);
			Assert.Equal(1f, tween.GetTweenNormalizedValue());

			// At 3.1 s the 3 s clip has stopped, and a position set afterwards is no longer
			// overwritten.
			Frames(6);
			Assert.Contains("Stop Tween", Heard);
			target.localPosition = Vector3.zero;
			Frames(3);
			Assert.Equal(Vector3.zero, target.localPosition);
			Assert.Empty(Errors);
		}

		[Fact]
		public void PositionTweenCurveMovesAlongItsCurve()
		{
			EnableTimelineSystem();
			MoonTimeline timeline = NewTimeline();
			Transform target = NewTarget();
			var tween = Add<PositionTweenCurveAnimator>(timeline, "Curve", Start, Length(2f));
			(tween.Target, tween.LocalStartPosition, tween.LocalEndPosition, tween.Speed) = (Ref(target.gameObject), new MoonVector3(Vector3.zero), new MoonVector3(new Vector3(0f, 4f, 0f)), 1f);
			tween.Tween = new AnimationCurve(new Keyframe(0f, 0f, 2f, 2f), new Keyframe(0.5f, 1f, 0f, 0f), new Keyframe(1f, 0.5f, 0f, 0f));
			Play(timeline);

			// The curve is read at elapsed seconds, not at normalized clip time. At 0.5 s it gives
			// 1, the full 4-unit span; at 1.0 s it gives 0.5, so y = 2.
			Frames(5);
			Assert.Equal(4f, target.localPosition.y, 4);
			Frames(5);
			Assert.Equal(2f, target.localPosition.y, 4);
		}

		[Fact]
		public void ScaleTweensScaleAtTheirSpeeds()
		{
			EnableTimelineSystem();
			MoonTimeline timeline = NewTimeline();
			Transform axisTarget = NewTarget("Axis"), uniformTarget = NewTarget("Uniform");
			var axis = Add<ScaleAxisTweenAnimator>(timeline, "Axis", Start, Length(5f));
			(axis.TargetTransform, axis.LocalStartScale, axis.LocalEndScale, axis.Speed) = (Ref(axisTarget), new MoonVector3(Vector3.one), new MoonVector3(new Vector3(2f, 3f, 1f)), 1f);
			var uniform = Add<ScaleTweenAnimator>(timeline, "Uniform", Start, Length(5f));
			(uniform.TargetTransform, uniform.LocalStartUniformScale, uniform.LocalEndUniformScale) = (Ref(uniformTarget), 1f, 3f);
			uniform.TweenSpeedProvider = Ref<ITweenSpeedProvider>(new GameObject("Speed").AddComponent<SpeedProvider>());
			Play(timeline);

			// Axis scale moves each component 1 per second toward (2, 3, 1): 0.5 s gives (1.5,
			// 1.5, 1), and at 1.5 s x has capped at 2 while y is at 2.5. Uniform scale goes from 1
			// to 2 in 0.5 s at speed 2 and caps at 3.
			Frames(5);
			AssertNear(new Vector3(1.5f, 1.5f, 1f), axisTarget.localScale);
			Assert.Equal(2f, uniformTarget.localScale.y, 4);
			Frames(10);
			AssertNear(new Vector3(2f, 2.5f, 1f), axisTarget.localScale);
			Assert.Equal(Vector3.one * 3f, uniformTarget.localScale);
			Assert.Empty(Errors);
		}

		[Fact]
		public void RotationTweensTurnFromStartToEndAtSpeed()
		{
			EnableTimelineSystem();
			MoonTimeline timeline = NewTimeline();
			Transform zTarget = NewTarget("Z"), xyzTarget = NewTarget("XYZ");
			var z = Add<EulerZRotationTweenAnimator>(timeline, "Z", Start, Length(5f));
			(z.TargetTransform, z.LocalStartEulerAngle, z.LocalEndEulerAngle, z.Speed) = (zTarget, 10f, 90f, 100f);
			var xyz = Add<EulerXYZRotationTweenAnimator>(timeline, "XYZ", Start, Length(5f));
			(xyz.TargetTransform, xyz.LocalStartEulerAngles, xyz.LocalEndEulerAngles, xyz.Speed) = (Ref(xyzTarget), new MoonVector3(Vector3.zero), new MoonVector3(new Vector3(0f, 90f, 0f)), 15f);
			var own = Add<EulerXYZRotationTweenAnimator>(timeline, "Own", Start, Length(5f));
			(own.LocalStartEulerAngles, own.LocalEndEulerAngles, own.Speed) = (new MoonVector3(Vector3.zero), new MoonVector3(new Vector3(0f, 90f, 0f)), 15f);
			Play(timeline);

			// 0.3 s at 100 degrees a second adds 30 to the start angle of 10.
			Frames(3);
			Assert.Equal(40f, zTarget.localRotation.eulerAngles.z, 3);
			Assert.Equal(45f, xyzTarget.localRotation.eulerAngles.y, 3); // per frame: 3 frames at 15 degrees
			Assert.Equal(45f, own.transform.localRotation.eulerAngles.y, 3); // without a target, its own transform turns
			// By 0.8 s, Z has turned exactly to 90, and XYZ, at 120 unclamped, is held at its end
			// of 90.
			Frames(5);
			Assert.Equal(90f, zTarget.localRotation.eulerAngles.z, 3);
			Assert.Equal(90f, xyzTarget.localRotation.eulerAngles.y, 3);

			xyz.ShouldApplyDeltaTimeToSpeed = true;
			// With delta time applied, the speed is 15 degrees a second, so the 90-degree turn is
			// estimated to stop at 90 / 15 = 6 s.
			Assert.True(xyz.ApproximateEvent(EventId.EntityStop, out float end));
			Assert.Equal(6f, end, 4);
		}

		[Fact]
		public void EulerRotationAnimatorAddsItsCurvesInSelfOrWorldSpaceAndLoops()
		{
			EnableTimelineSystem();
			MoonTimeline timeline = NewTimeline();
			Transform parent = NewTarget("Parent");
			parent.localRotation = Quaternion.Euler(0f, 90f, 0f);
			// Each target sits under a parent turned 90 degrees on Y and starts rolled 30 degrees
			// on Z; the curve adds 60 degrees of X over 1 s.
			EulerXYZRotationAnimatorEntity Animate(string name, Space space, bool loop)
			{
				Transform target = NewTarget(name);
				target.SetParent(parent, false);
				target.localRotation = Quaternion.Euler(0f, 0f, 30f);
				var animator = Add<EulerXYZRotationAnimatorEntity>(timeline, name, Start, Length(3f));
				(animator.TargetTransform, animator.EnabledX, animator.Space, animator.Loop) = (Ref(target), true, space, loop);
				animator.RotationX = AnimationCurve.Linear(0f, 0f, 1f, 60f);
				return animator;
			}
			Transform self = Animate("Self", Space.Self, false).TargetTransform, world = Animate("World", Space.World, false).TargetTransform;
			EulerXYZRotationAnimatorEntity loop = Animate("Loop", Space.Self, true);
			Transform looped = loop.TargetTransform;
			Assert.Equal(1f, loop.GetAnimationCurveDuration()); // the keyed span, not the key count
			Play(timeline);

			// At 0.5 s the curve gives 30 degrees. In Self space it is applied after the local
			// rotation; in World space it is applied before the world rotation Euler(0, 90, 30).
			Frames(5);
			AssertRotation(Quaternion.Euler(0f, 0f, 30f) * Quaternion.Euler(30f, 0f, 0f), self.localRotation);
			AssertRotation(Quaternion.Euler(30f, 0f, 0f) * Quaternion.Euler(0f, 90f, 30f), world.rotation);
			// At 1.5 s the non-looping curve holds its last key, 60 degrees, while the looping one
			// wraps to 0.5 s of its 1 s span and is back at 30.
			Frames(10);
			AssertRotation(Quaternion.Euler(0f, 0f, 30f) * Quaternion.Euler(60f, 0f, 0f), self.localRotation);
			AssertRotation(Quaternion.Euler(0f, 0f, 30f) * Quaternion.Euler(30f, 0f, 0f), looped.localRotation);
		}

		private static void AssertNear(Vector3 expected, Vector3 actual) => Assert.True((expected - actual).magnitude < 1e-4f, $"{expected} != {actual}");

		private static void AssertRotation(Quaternion expected, Quaternion actual) => Assert.True(Quaternion.Angle(expected, actual) < 0.01f, $"{expected} != {actual}");

		[Fact]
		public void TransformFollowFollowsItsTargetWhileItPlays()
		{
			EnableTimelineSystem();
			MoonTimeline timeline = NewTimeline();
			Transform leader = NewTarget("Leader");
			UberTransformFollow follow = new GameObject("Follower").AddComponent<UberTransformFollow>();
			follow.Target = leader;
			Add<TransformFollowAnimator>(timeline, "Follow", On(EntityId.Parent, EventId.EntityStart, 0.5f), Length(1f)).UberTransformFollow = follow;
			Play(timeline);

			leader.position = new Vector3(1f, 2f, 3f);
			// The follow runs from 0.5 s to 1.5 s; at 0.3 s it has not started, so the follower
			// stays at the origin.
			Frames(3);
			Assert.Equal(Vector3.zero, follow.transform.position);
			Frames(4);
			(leader.position, leader.rotation) = (new Vector3(4f, 0f, 0f), Quaternion.Euler(0f, 45f, 0f));
			// At 0.8 s the follower takes the leader's new position and rotation in the same
			// frame.
			Frames(1);
			AssertNear(new Vector3(4f, 0f, 0f), follow.transform.position);
			AssertRotation(leader.rotation, follow.transform.rotation);
			Frames(10);
			leader.position = Vector3.one;
			Frames(1);
			// At 1.9 s the follow has ended, so the leader's last move is not copied.
			AssertNear(new Vector3(4f, 0f, 0f), follow.transform.position);
		}

		[Fact]
		public void AnimatedDynamicBodyIsKinematicWhileItPlaysAndLeftAtRestAtItsStop()
		{
			EnableTimelineSystem();
			MoonTimeline timeline = NewTimeline();
			Transform target = NewTarget();
			Rigidbody body = target.gameObject.AddComponent<Rigidbody>();
			body.velocity = Vector3.one;
			var tween = Add<EulerZRotationTweenAnimator>(timeline, "Tween", Start, Length(1f));
			(tween.TargetTransform, tween.LocalStartEulerAngle, tween.LocalEndEulerAngle, tween.Speed, tween.AnimateDynamicBody) = (target, 0f, 90f, 10f, true);
			Assert.Equal(UpdateCategory.Normal, tween.UpdateCategory);
			Play(timeline);

			// While the tween plays, the body is kinematic with zero velocity and the entity
			// updates in the Physics category. After its 1 s stop, the body is dynamic again and
			// the velocity set during play has been cleared.
			Frames(2);
			Assert.True(body.isKinematic);
			Assert.Equal(Vector3.zero, body.velocity);
			Assert.Equal(UpdateCategory.Physics, tween.UpdateCategory);
			body.velocity = Vector3.one;
			Frames(10);
			Assert.False(body.isKinematic);
			Assert.Equal(Vector3.zero, body.velocity);
		}

		[Fact]
		public void ActivateAnimatorsSetTheirTargetsActive()
		{
			EnableTimelineSystem();
			MoonTimeline timeline = NewTimeline();
			GameObject shown = new GameObject("Shown"), hidden = new GameObject("Hidden");
			shown.SetActive(false);
			var show = Add<ActivateAnimator>(timeline, "Show", Start, Length(1f));
			(show.Target, show.Enabled) = (Ref(shown), true);
			Add<ActivateAnimator>(timeline, "Hide", On(EntityId.Parent, EventId.EntityStart, 0.5f), Length(0.1f)).Target = Ref(hidden);
			Light light = new GameObject("Light").AddComponent<Light>();
			light.enabled = false;
			// A virtual entity that switches the light component on from 0.2 s to 0.7 s.
			timeline.AddEntity(new VirtualActivateAnimator(7, "Virtual", light), On(EntityId.Parent, EventId.EntityStart, 0.2f), Length(0.5f));
			Play(timeline);

			// At 0.1 s Show has activated its target, and Hide, which starts at 0.5 s, has not
			// acted yet. By 0.4 s the light is on; by 0.8 s Hide has deactivated its target and
			// the light is off again.
			Frames(1);
			Assert.True(shown.activeSelf);
			Assert.True(hidden.activeSelf);
			Assert.False(light.enabled);
			Frames(3);
			Assert.True(light.enabled);
			Frames(4);
			Assert.False(hidden.activeSelf);
			Assert.False(light.enabled);
			Assert.Contains("Stop Virtual", Heard);
		}

		[Fact]
		public void LightAndProbeIntensitiesFollowTheCurveTimesTheOriginalAndAreRestoredAtStop()
		{
			EnableTimelineSystem();
			MoonTimeline timeline = NewTimeline();
			Light light = new GameObject("Light").AddComponent<Light>(), child = new GameObject("Child").AddComponent<Light>();
			child.transform.SetParent(light.transform);
			(light.intensity, child.intensity) = (2f, 4f);
			light.gameObject.SetActive(false);
			ReflectionProbe probe = new GameObject("Probe").AddComponent<ReflectionProbe>();
			probe.intensity = 3f;
			var lights = Add<LightIntensityAnimator>(timeline, "Lights", Start, Length(2f));
			(lights.Targets, lights.Curve, lights.ToggleLightsOn) = (new[] { light }, AnimationCurve.Linear(0f, 0.5f, 1f, 0f), true);
			var probes = Add<ReflectionProbeIntensityAnimator>(timeline, "Probes", Start, Length(2f));
			(probes.Targets, probes.Curve) = (new[] { probe }, AnimationCurve.Linear(0f, 0.5f, 1f, 0f));
			Play(timeline);

			// The curve is read at elapsed seconds and multiplies each original value: at 0.5 s it
			// gives 0.25, so 2 becomes 0.5, the child's 4 becomes 1 and the probe's 3 becomes
			// 0.75. ToggleLightsOn has activated the light's object.
			Frames(5);
			Assert.True(light.gameObject.activeSelf);
			Assert.Equal(0.5f, light.intensity, 4);
			Assert.Equal(1f, child.intensity, 4);
			Assert.Equal(0.75f, probe.intensity, 4);
			// By 1.2 s the curve is at 0: the light's object is inactive again, while the probe
			// stays active at intensity 0.
			Frames(7);
			Assert.False(light.gameObject.activeSelf);
			Assert.True(probe.gameObject.activeSelf);
			Assert.Equal(0f, probe.intensity);
			Frames(10);
			// After the 2 s clips stop, all three original intensities are back.
			Assert.Equal((2f, 4f, 3f), (light.intensity, child.intensity, probe.intensity));
		}

		[Fact]
		public void PostprocessAnimatorDrivesRadialBlurOnTheOverrideOrGlobalVolumeAndRestoresIt()
		{
			EnableTimelineSystem();
			RadialBlur NewVolume(string name, bool global, out PostProcessVolume volume)
			{
				volume = new GameObject(name).AddComponent<PostProcessVolume>();
				volume.isGlobal = global;
				var blur = new RadialBlur { active = false };
				volume.profile.settings.Add(blur);
				return blur;
			}
			RadialBlur globalBlur = NewVolume("Global", true, out _), overrideBlur = NewVolume("Override", false, out PostProcessVolume overrideVolume);
			overrideBlur.intensity.value = 0.2f;
			MoonTimeline timeline = NewTimeline();
			Add<PostprocessAnimator>(timeline, "Global", Start, Length(1f)).IntensityCurve = AnimationCurve.Linear(0f, 0f, 1f, 1f);
			var overriding = Add<PostprocessAnimator>(timeline, "Override", Start, Length(2f));
			(overriding.IntensityCurve, overriding.overridePost) = (AnimationCurve.Linear(0f, 1f, 2f, 0f), overrideVolume);
			Play(timeline);

			// At 0.5 s the global blur stands at 0.5 on its rising curve and is active; the
			// override volume's falling curve gives 0.75.
			Frames(5);
			Assert.Equal(0.5f, globalBlur.intensity.value, 4);
			Assert.True(globalBlur.active);
			Assert.Equal(0.75f, overrideBlur.intensity.value, 4);
			Frames(7);
			// After its 1 s clip, the global blur is 0 and inactive; after 2 s the override blur
			// is back at its 0.2 but left active.
			Assert.Equal((0f, false), (globalBlur.intensity.value, globalBlur.active));
			Frames(10);
			Assert.Equal((0.2f, true), (overrideBlur.intensity.value, overrideBlur.active));
		}

		[Fact]
		public void TrailIsOnWhileTheClipPlays()
		{
			EnableTimelineSystem();
			MoonTimeline timeline = NewTimeline();
			MoonTrail trail = new GameObject("Trail").AddComponent<MoonTrail>();
			trail.enabled = false;
			Add<TrailAnimatorEntity>(timeline, "Trail", On(EntityId.Parent, EventId.EntityStart, 0.3f), Length(0.5f)).TargetTrail = Ref(trail);
			Play(timeline);

			// The trail is on only inside its clip, from 0.3 s to 0.8 s.
			Frames(2);
			Assert.False(trail.enabled);
			Frames(3);
			Assert.True(trail.enabled);
			Frames(5);
			Assert.False(trail.enabled);
		}

		[Fact]
		public void ParticleSystemTargetIsScaledByTheCurveWhilePlaying()
		{
			EnableTimelineSystem();
			MoonTimeline timeline = NewTimeline();
			Transform target = NewTarget();
			var particles = Add<ScenariosParticleSystemAnimator>(timeline, "Particles", Start, Length(1f));
			(particles.TargetTransform, particles.Curve) = (Ref(target), AnimationCurve.Linear(0f, 1f, 1f, 3f));
			Play(timeline);

			// The curve from 1 to 3 gives 2 at 0.5 s, applied as a uniform scale and also reported
			// under the Curve name.
			Frames(5);
			AssertNear(Vector3.one * 2f, target.localScale);
			Assert.Equal(2f, particles.GetCurrentValueAssociatedWithCurve("Curve").Value.Value, 4);
			Frames(10);
			// After the 1 s clip stops, the scale set by the test is no longer overwritten.
			target.localScale = Vector3.one;
			Frames(2);
			Assert.Equal(Vector3.one, target.localScale);
		}

		[Fact]
		public void EntitiesWithoutTargetsPlayThroughChangingNothing()
		{
			EnableTimelineSystem();
			MoonTimeline timeline = NewTimeline();
			var position = Add<PositionTweenAnimator>(timeline, "Position", Start, Length(0.5f));
			(position.Target, position.LocalStartPosition, position.LocalEndPosition, position.Speed) = (Ref<GameObject>(null), new MoonVector3(Vector3.one), new MoonVector3(Vector3.zero), 1f);
			var rotation = Add<EulerXYZRotationAnimatorEntity>(timeline, "Rotation", Start, Length(0.5f));
			(rotation.TargetTransform, rotation.EnabledZ, rotation.RotationZ) = (Ref<Transform>(null), true, AnimationCurve.Linear(0f, 0f, 1f, 90f));
			Add<ActivateAnimator>(timeline, "Activate", Start, Length(0.5f)).Target = Ref<GameObject>(null);
			Add<LightIntensityAnimator>(timeline, "Lights", Start, Length(0.5f)).Curve = AnimationCurve.Constant(0f, 1f, 0f);
			Add<PostprocessAnimator>(timeline, "Postprocess", Start, Length(0.5f)).IntensityCurve = AnimationCurve.Constant(0f, 1f, 1f);
			Add<TrailAnimatorEntity>(timeline, "Trail", Start, Length(0.5f)).TargetTrail = Ref<MoonTrail>(null);
			Play(timeline);

			Frames(8);
			Assert.True(timeline.IsTimelineStopped());
			// Unlike the Own rotation tween, a null target reference here leaves the entity's own
			// transform unchanged, and all six entities stop by 0.8 s without logging errors.
			Assert.Equal(Vector3.zero, position.transform.localPosition);
			Assert.Equal(Quaternion.identity, rotation.transform.localRotation);
			Assert.Empty(Errors);
		}
	}
}
