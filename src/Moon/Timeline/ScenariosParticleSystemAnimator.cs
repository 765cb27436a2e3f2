/*
 * Scales a transform uniformly from a curve over the clip's local time. Playback start resets the
 * time and applies the curve at 0 at once. Each update adds deltaTime and writes the curve value
 * to the effective transform, which is the target or, without one, this component's own transform.
 * For the autokey interface, the member named Curve reports the transform's current x scale as its
 * current value.
 */
using System.Runtime.CompilerServices;
using Il2CppDummyDll;
using UnityEngine;

namespace Moon.Timeline
{
	[Token(Token = "0x2000059")]
	public class ScenariosParticleSystemAnimator : TransformAnimatorEntity, ISupportAutokeys, ITargetProvider, ITimelineItemCreationListener
	{
		/// <summary>
		/// While this resolves to null, EffectiveTransform falls back to this component's own
		/// transform.
		/// </summary>
		[Token(Token = "0x400012A")]
		[FieldOffset(Offset = "0x70")]
		[AutoFillOnCreation(AutoFillOnCreationAttribute.ResolveConflict.PickFirst)]
		public MoonReference<Transform> TargetTransform;

		/// <summary>
		/// Keyed by seconds since playback start; the value becomes the scale on all three axes.
		/// </summary>
		[Token(Token = "0x400012B")]
		[FieldOffset(Offset = "0x78")]
		public AnimationCurve Curve;

		/// <summary>Local time of the clip, in seconds.</summary>
		private float m_time;

		[Token(Token = "0x1700006B")]
		public override Transform TransformTarget
		{
			[Token(Token = "0x60001D7")]
			[Address(RVA = "0x7F3EA20", Offset = "0x7F3D820", VA = "0x187F3EA20", Slot = "36")]
			get
			{
				return TargetTransform;
			}
		}

		[Token(Token = "0x1700006C")]
		public GameObject ExternalTarget
		{
			[Token(Token = "0x60001D8")]
			[Address(RVA = "0x7F3EA70", Offset = "0x7F3D870", VA = "0x187F3EA70", Slot = "41")]
			get
			{
				return TransformTarget != null ? TransformTarget.gameObject : null;
			}
		}

		[Token(Token = "0x60001D9")]
		[Address(RVA = "0x822000", Offset = "0x820E00", VA = "0x180822000", Slot = "42")]
		public void OnEntityCreated()
		{
		}

		[Token(Token = "0x1700006D")]
		public override Transform EffectiveTransform
		{
			[Token(Token = "0x60001DA")]
			[Address(RVA = "0x7F3EBC0", Offset = "0x7F3D9C0", VA = "0x187F3EBC0", Slot = "37")]
			get
			{
				return TransformTarget != null ? TransformTarget : transform;
			}
		}

		[Token(Token = "0x60001DB")]
		[Address(RVA = "0x822000", Offset = "0x820E00", VA = "0x180822000", Slot = "23")]
		protected override void OnStartPlayback()
		{
			base.OnStartPlayback();
			m_time = 0f;
			// Running one update with a zero delta applies the curve's value at time 0 before the
			// first frame.
			OnUpdateEntity(0f);
		}

		[Token(Token = "0x60001DC")]
		[Address(RVA = "0x8C0400", Offset = "0x8BF200", VA = "0x1808C0400", Slot = "26")]
		public override bool CanUpdate()
		{
			return base.CanUpdate();
		}

		/// <summary>While the clip plays, the target (the particle system's transform) takes the curve's value as its uniform scale.</summary>
		[Token(Token = "0x60001DD")]
		[Address(RVA = "0x822000", Offset = "0x820E00", VA = "0x180822000", Slot = "25")]
		public override void OnUpdateEntity(float deltaTime)
		{
			m_time += deltaTime;
			AnimationUtils.SetScale(EffectiveTransform, AlterScale, Curve.Evaluate(m_time));
		}

		[Token(Token = "0x60001DE")]
		[Address(RVA = "0x7F3EC90", Offset = "0x7F3DA90", VA = "0x187F3EC90", Slot = "40")]
		public AssociatedCurveValue? GetCurrentValueAssociatedWithCurve(string curve)
		{
			// Only the member named Curve is matched; the local x scale stands for the whole
			// uniform scale, and any other name gives null.
			return curve == nameof(Curve) ? new AssociatedCurveValue(EffectiveTransform.localScale.x, false) : null;
		}

		[Token(Token = "0x60001DF")]
		[Address(RVA = "0x7F3ECF0", Offset = "0x7F3DAF0", VA = "0x187F3ECF0")]
		public ScenariosParticleSystemAnimator()
		{
		}
	}
}
