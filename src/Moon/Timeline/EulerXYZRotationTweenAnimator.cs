/*
 * Tweens a transform's rotation from a start set of Euler angles to an end set at a fixed angular
 * speed. OnStartPlayback calls SetupInitialValues, which reads both angle sets from the animation
 * context and turns them into quaternions. It then derives the tween length from the angle between
 * them and Speed, and resets the timer. Each OnUpdateEntity call advances the timer and writes the
 * slerped rotation until the timer reaches that length. ApproximateEvent estimates the same end
 * time in seconds without starting playback.
 */
using System.Runtime.CompilerServices;
using Il2CppDummyDll;
using UnityEngine;

namespace Moon.Timeline
{
	[Token(Token = "0x2000060")]
	public class EulerXYZRotationTweenAnimator : TransformAnimatorEntity, IIndeterminateLengthTimelineEntity, ITransformTargetOwner, ITargetOwner, ITargetProvider, ITimelineItemCreationListener
	{
		/// <summary>
		/// The transform that gets rotated; while it resolves to null, EffectiveTransform falls
		/// back to this component's own transform.
		/// </summary>
		[Token(Token = "0x400013E")]
		[FieldOffset(Offset = "0x70")]
		[AutoFillOnCreation(AutoFillOnCreationAttribute.ResolveConflict.PickFirst)]
		public MoonReference<Transform> TargetTransform;

		/// <summary>
		/// Degrees, as Quaternion.Euler takes them; read through HandoverReadStart only at playback
		/// start, so edits during a running tween have no effect until the next start.
		/// </summary>
		[Token(Token = "0x400013F")]
		[FieldOffset(Offset = "0x78")]
		public MoonVector3 LocalStartEulerAngles;

		/// <summary>
		/// Degrees; read through HandoverReadEnd at playback start, like the start angles.
		/// </summary>
		[Token(Token = "0x4000140")]
		[FieldOffset(Offset = "0x80")]
		public MoonVector3 LocalEndEulerAngles;

		/// <summary>
		/// Divides the start-to-end angle; a negative Speed gives a negative length, so the tween
		/// shows the end rotation and counts as finished at once.
		/// </summary>
		[Token(Token = "0x4000141")]
		[FieldOffset(Offset = "0x88")]
		public MoonFloat Speed;

		/// <summary>
		/// True advances the timer by deltaTime per update (seconds), false by exactly 1 per update
		/// (frames); a speed of 1.5 per frame equals 90 per second at 60 frames per second.
		/// </summary>
		[Token(Token = "0x4000142")]
		[FieldOffset(Offset = "0x90")]
		[Header("If this flag is set to false, multiply the speed by 60 and check it to true.")]
		public bool ShouldApplyDeltaTimeToSpeed;

		[Token(Token = "0x4000143")]
		[FieldOffset(Offset = "0x94")]
		public HandoverMode HandoverWrite;

		[Token(Token = "0x4000144")]
		[FieldOffset(Offset = "0x98")]
		public HandoverMode HandoverReadStart;

		[Token(Token = "0x4000145")]
		[FieldOffset(Offset = "0x9C")]
		public HandoverMode HandoverReadEnd;

		/// <summary>
		/// Set only by SetupInitialValues; GetCurrentRotation slerps from this to
		/// m_currentLocalEnd.
		/// </summary>
		[Token(Token = "0x4000146")]
		[FieldOffset(Offset = "0xA0")]
		private Quaternion m_currentLocalStart;

		[Token(Token = "0x4000147")]
		[FieldOffset(Offset = "0xB0")]
		private Quaternion m_currentLocalEnd;

		/// <summary>
		/// Stays false until the first SetupInitialValues, so updates before any playback start do
		/// nothing.
		/// </summary>
		[Token(Token = "0x4000148")]
		[FieldOffset(Offset = "0xC0")]
		private bool m_hasStarted;

		/// <summary>
		/// Same unit as m_timer: seconds or update counts, depending on
		/// ShouldApplyDeltaTimeToSpeed.
		/// </summary>
		[Token(Token = "0x4000149")]
		[FieldOffset(Offset = "0xC4")]
		private float m_duration;

		[Token(Token = "0x400014A")]
		[FieldOffset(Offset = "0xC8")]
		private float m_timer;

		[Token(Token = "0x17000076")]
		public override Transform TransformTarget
		{
			[Token(Token = "0x6000203")]
			[Address(RVA = "0x7F40AD0", Offset = "0x7F3F8D0", VA = "0x187F40AD0", Slot = "36")]
			get
			{
				return TargetTransform;
			}
		}

		[Token(Token = "0x17000077")]
		public GameObject ExternalTarget
		{
			[Token(Token = "0x6000204")]
			[Address(RVA = "0x7F40B20", Offset = "0x7F3F920", VA = "0x187F40B20", Slot = "41")]
			get
			{
				return TransformTarget != null ? TransformTarget.gameObject : null;
			}
		}

		[Token(Token = "0x6000205")]
		[Address(RVA = "0x822000", Offset = "0x820E00", VA = "0x180822000", Slot = "42")]
		public void OnEntityCreated()
		{
		}

		[Token(Token = "0x17000078")]
		public override Transform EffectiveTransform
		{
			[Token(Token = "0x6000206")]
			[Address(RVA = "0x7F40C70", Offset = "0x7F3FA70", VA = "0x187F40C70", Slot = "37")]
			get
			{
				return TransformTarget != null ? TransformTarget : transform;
			}
		}

		[Token(Token = "0x6000207")]
		[Address(RVA = "0x7F40D40", Offset = "0x7F3FB40", VA = "0x187F40D40", Slot = "23")]
		protected override void OnStartPlayback()
		{
			base.OnStartPlayback();
			SetupInitialValues();
			// Writes the rotation for timer 0 straight away, so the target shows the start pose
			// before the first update.
			AnimationUtils.SetRotation(EffectiveTransform, AlterRotation, GetCurrentRotation());
		}

		[Token(Token = "0x6000208")]
		[Address(RVA = "0x7F40D50", Offset = "0x7F3FB50", VA = "0x187F40D50")]
		private void SetupInitialValues()
		{
			// Without a context or animation context, the empty instance is passed instead.
			var animationContext = Context?.AnimationContext ?? GraphicUpdateSkipContext.EmptyInstance;
			m_currentLocalStart = Quaternion.Euler(LocalStartEulerAngles.GetValueOrExogenous(HandoverReadStart, animationContext));
			m_currentLocalEnd = Quaternion.Euler(LocalEndEulerAngles.GetValueOrExogenous(HandoverReadEnd, animationContext));
			// Speed is in degrees per second, or per frame without ShouldApplyDeltaTimeToSpeed: the timer counts the same unit.
			m_duration = Quaternion.Angle(m_currentLocalStart, m_currentLocalEnd) / Speed;
			m_timer = 0f;
			m_hasStarted = true;
		}

		[Token(Token = "0x6000209")]
		[Address(RVA = "0x8C0400", Offset = "0x8BF200", VA = "0x1808C0400", Slot = "26")]
		public override bool CanUpdate()
		{
			return base.CanUpdate();
		}

		[Token(Token = "0x600020A")]
		[Address(RVA = "0x7F411A0", Offset = "0x7F3FFA0", VA = "0x187F411A0", Slot = "25")]
		public override void OnUpdateEntity(float deltaTime)
		{
			// On the update where the timer passes m_duration, Slerp clamps its fraction to 1, so
			// the last rotation written is exactly the end rotation.
			if (!m_hasStarted || TweenHasFinished())
			{
				return;
			}

			m_timer += ShouldApplyDeltaTimeToSpeed ? deltaTime : 1f;
			AnimationUtils.SetRotation(EffectiveTransform, AlterRotation, GetCurrentRotation());
		}

		[Token(Token = "0x600020B")]
		[Address(RVA = "0x7F41530", Offset = "0x7F40330", VA = "0x187F41530")]
		private Quaternion GetCurrentRotation()
		{
			// Example: timer 1 and duration 2 give the halfway rotation; a zero angle (duration 0)
			// gives the end rotation directly.
			return m_duration > 0f ? Quaternion.Slerp(m_currentLocalStart, m_currentLocalEnd, m_timer / m_duration) : m_currentLocalEnd;
		}

		[Token(Token = "0x600020C")]
		[Address(RVA = "0x7F41650", Offset = "0x7F40450", VA = "0x187F41650")]
		private bool TweenHasFinished()
		{
			// The negated less-than also makes a NaN duration (zero angle at zero speed) count as
			// finished.
			return !(m_timer < m_duration);
		}

		[Token(Token = "0x600020D")]
		[Address(RVA = "0x7F41670", Offset = "0x7F40470", VA = "0x187F41670")]
		private void OnDrawGizmos()
		{
		}

		[Token(Token = "0x600020E")]
		[Address(RVA = "0x91EA70", Offset = "0x91D870", VA = "0x18091EA70", Slot = "40")]
		public MoonReference<Transform> GetTransformTarget()
		{
			return TargetTransform;
		}

		[Token(Token = "0x600020F")]
		[Address(RVA = "0x7F420B0", Offset = "0x7F40EB0", VA = "0x187F420B0", Slot = "31")]
		public override void SynchronizePad(MoonTimeline timeline, TimelineItemRecord record, TimelineEntity entity, Constraint type)
		{
			// Registers pads for the target, the start angles (index 0), the end angles (index 1)
			// and the speed; both angle pads snap to item edges.
			TimelineUtil.AddPadMoonReferenceById(timeline, record, ref TargetTransform, 0, type);
			TimelineUtil.AddPadMoonVector3(timeline, record, ref LocalStartEulerAngles, 0, TimelineItemSnapPoints.Edge, type);
			TimelineUtil.AddPadMoonVector3(timeline, record, ref LocalEndEulerAngles, 1, TimelineItemSnapPoints.Edge, type);
			TimelineUtil.AddPadMoonFloat(timeline, record, ref Speed);
		}

		[Token(Token = "0x6000210")]
		[Address(RVA = "0x7F42170", Offset = "0x7F40F70", VA = "0x187F42170")]
		public bool ApproximateEvent(int evt, out float time)
		{
			// In the item's local time: the tween ends once it has turned from the start to the end angles at Speed.
			float duration = Quaternion.Angle(Quaternion.Euler(LocalStartEulerAngles.Value), Quaternion.Euler(LocalEndEulerAngles.Value)) / Speed;
			// Frame mode is converted at 60 per second: 90 degrees at Speed 1.5 per frame is 60
			// frames, so 1 second; any other event reports time 0.
			time = evt == TimelineEntityConstants.END_EVENT ? (ShouldApplyDeltaTimeToSpeed ? duration : duration / 60f) : 0f;
			// The start event is always known; the end event only when its time is finite, so a
			// zero Speed with a non-zero angle reports no end.
			return evt == TimelineEntityConstants.START_EVENT || (evt == TimelineEntityConstants.END_EVENT && float.IsFinite(time));
		}

		[Token(Token = "0x6000211")]
		[Address(RVA = "0x7F42350", Offset = "0x7F41150", VA = "0x187F42350", Slot = "33")]
		public override void MakeTimeline(ClipIndex self, ref ConstraintsTreeBuilder fn, ref ContextNode ctx)
		{
			// Default implementation consumes the non-event parameters, the velocity and
			// acceleration functions get a pushed 0, and any other function is marked unsupported.
			switch (fn.Type)
			{
				case Function.DefaultImplementation:
					fn.ConsumeAllNonEventParameters();
					break;

				case Function.FiniteVelocity:
				case Function.FiniteAcceleration:
					fn.Push(0f); // distance is zero
					break;

				default:
					fn.Unsupported();
					break;
			}
		}

		[Token(Token = "0x6000212")]
		[Address(RVA = "0x7F42620", Offset = "0x7F41420", VA = "0x187F42620")]
		public EulerXYZRotationTweenAnimator()
		{
		}
	}
}
