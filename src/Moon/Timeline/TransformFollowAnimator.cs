/*
 * Makes one transform copy another's world position and rotation while the clip plays. Both
 * transforms come from the UberTransformFollow field: its Target is copied, and its own transform
 * receives the copy. The copy runs once at playback start and then on every update, each part only
 * when its Alter flag is set. Scale is never copied.
 */
using System.Runtime.CompilerServices;
using Il2CppDummyDll;
using UnityEngine;

namespace Moon.Timeline
{
	[Token(Token = "0x200005F")]
	public class TransformFollowAnimator : TransformAnimatorEntity
	{
		/// <summary>
		/// While this is null, TransformTarget is null and updates write nothing.
		/// </summary>
		[Token(Token = "0x400013D")]
		[FieldOffset(Offset = "0x70")]
		public UberTransformFollow UberTransformFollow;

		[Token(Token = "0x17000074")]
		public override Transform TransformTarget
		{
			[Token(Token = "0x60001FE")]
			[Address(RVA = "0x7F405A0", Offset = "0x7F3F3A0", VA = "0x187F405A0", Slot = "36")]
			get
			{
				return UberTransformFollow != null ? UberTransformFollow.Target : null;
			}
		}

		[Token(Token = "0x17000075")]
		public override Transform EffectiveTransform
		{
			[Token(Token = "0x60001FF")]
			[Address(RVA = "0x7F405C0", Offset = "0x7F3F3C0", VA = "0x187F405C0", Slot = "37")]
			get
			{
				// The fallback to this component's transform is never written, since
				// TransformTarget is null in the same case.
				return UberTransformFollow != null ? UberTransformFollow.transform : transform;
			}
		}

		[Token(Token = "0x6000200")]
		[Address(RVA = "0x822000", Offset = "0x820E00", VA = "0x180822000", Slot = "23")]
		protected override void OnStartPlayback()
		{
			base.OnStartPlayback();
			// A zero-delta update snaps the follower onto the target right at start.
			OnUpdateEntity(0f);
		}

		/// <summary>While the clip plays, the follower (the UberTransformFollow's transform) takes the position and rotation of its target.</summary>
		public override void OnUpdateEntity(float deltaTime)
		{
			if (TransformTarget == null)
			{
				return;
			}

			if (AlterPosition)
			{
				// World-space position and rotation are copied, not local values.
				EffectiveTransform.position = TransformTarget.position;
			}

			if (AlterRotation)
			{
				EffectiveTransform.rotation = TransformTarget.rotation;
			}
		}

		[Token(Token = "0x6000201")]
		[Address(RVA = "0x7F40740", Offset = "0x7F3F540", VA = "0x187F40740")]
		private void OnDrawGizmos()
		{
		}

		[Token(Token = "0x6000202")]
		[Address(RVA = "0x7F40AC0", Offset = "0x7F3F8C0", VA = "0x187F40AC0")]
		public TransformFollowAnimator()
		{
		}
	}
}
