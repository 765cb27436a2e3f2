/*
 * Turns a trail component on when playback starts and off when it stops. The trail is resolved
 * from TargetTrail with the current animation context each time it is needed, so start and stop
 * can act on different trails if the reference changes between them.
 */
using System.Runtime.CompilerServices;
using Il2CppDummyDll;

namespace Moon.Timeline
{
	[Token(Token = "0x200005D")]
	public class TrailAnimatorEntity : TimelineEntity, ITimelineItemCreationListener, ITargetProvider
	{
		/// <summary>
		/// When this is null or resolves to nothing, start, stop and ExternalTarget do nothing.
		/// </summary>
		[Token(Token = "0x4000139")]
		[FieldOffset(Offset = "0x58")]
		[AutoFillOnCreation(AutoFillOnCreationAttribute.ResolveConflict.PickFirst)]
		public MoonReference<MoonTrail> TargetTrail;

		[Token(Token = "0x1700006F")]
		public UnityEngine.GameObject ExternalTarget
		{
			[Token(Token = "0x60001EC")]
			[Address(RVA = "0x7F3F800", Offset = "0x7F3E600", VA = "0x187F3F800", Slot = "35")]
			get
			{
				return EffectiveTrail != null ? EffectiveTrail.gameObject : null;
			}
		}

		[Token(Token = "0x17000070")]
		public MoonTrail EffectiveTrail
		{
			[Token(Token = "0x60001ED")]
			[Address(RVA = "0x7F3F950", Offset = "0x7F3E750", VA = "0x187F3F950")]
			get
			{
				// Without a context or animation context, the empty instance is used for the
				// lookup.
				return TargetTrail?.GetValueOrMultipurpose<MoonTrail>(Context?.AnimationContext ?? GraphicUpdateSkipContext.EmptyInstance);
			}
		}

		[Token(Token = "0x60001EB")]
		[Address(RVA = "0x822000", Offset = "0x820E00", VA = "0x180822000", Slot = "34")]
		public void OnEntityCreated()
		{
		}

		[Token(Token = "0x60001EE")]
		[Address(RVA = "0x7F3F9E0", Offset = "0x7F3E7E0", VA = "0x187F3F9E0", Slot = "23")]
		protected override void OnStartPlayback()
		{
			MoonTrail trail = EffectiveTrail;
			if (trail != null)
			{
				trail.enabled = true;
			}
		}

		[Token(Token = "0x60001EF")]
		[Address(RVA = "0x7F3FB70", Offset = "0x7F3E970", VA = "0x187F3FB70", Slot = "24")]
		protected override void OnStopPlayback()
		{
			// The trail is resolved again here instead of being kept from the start.
			MoonTrail trail = EffectiveTrail;
			if (trail != null)
			{
				trail.enabled = false;
			}
		}

		[Token(Token = "0x60001F0")]
		[Address(RVA = "0x7F3FCB0", Offset = "0x7F3EAB0", VA = "0x187F3FCB0")]
		public TrailAnimatorEntity()
		{
		}
	}
}
