/*
 * Drives a radial blur's intensity from a curve over the clip's local time. Awake caches the
 * scene's global post-process volume. OnStartPlayback looks up the RadialBlur settings in the
 * override volume, or else in that global volume, and remembers their intensity before applying
 * the curve at time 0. Each update adds its delta to the time and reapplies the curve. Stopping
 * restores the remembered intensity and drops the settings, so Set does nothing until the next
 * start.
 */
using System.Runtime.CompilerServices;
using Il2CppDummyDll;
using UnityEngine;
using UnityEngine.Rendering.PostProcessing;

namespace Moon.Timeline
{
	[Token(Token = "0x200005A")]
	public class PostprocessAnimator : TimelineEntity
	{
		[Token(Token = "0x200005B")]
		public enum PostProcessEffectEnum
		{
			[Token(Token = "0x4000136")]
			RadialBlur
		}

		/// <summary>
		/// Seconds since playback start, summed from update deltas; the curve is evaluated at this
		/// time.
		/// </summary>
		[Token(Token = "0x4000130")]
		[FieldOffset(Offset = "0x78")]
		protected float m_time;

		/// <summary>
		/// Null when no RadialBlur was found, which turns Set and RestoreOriginal into no-ops.
		/// </summary>
		[Token(Token = "0x4000131")]
		[FieldOffset(Offset = "0x80")]
		[HideInInspector]
		public PostProcessEffectSettings m_resolvedPostprocessEffect;

		/// <summary>
		/// Array.Find returns the first global volume FindObjectsOfType reports, or null if there
		/// is none.
		/// </summary>
		[Token(Token = "0x400012C")]
		[FieldOffset(Offset = "0x58")]
		private PostProcessVolume m_globalPost;

		/// <summary>
		/// When set, this volume is used even if its profile has no RadialBlur; there is then no
		/// fallback to the global volume.
		/// </summary>
		[Token(Token = "0x400012D")]
		[FieldOffset(Offset = "0x60")]
		public PostProcessVolume overridePost;

		[Token(Token = "0x400012E")]
		[FieldOffset(Offset = "0x68")]
		public PostprocessAnimator.PostProcessEffectEnum PostProcessType;

		[Token(Token = "0x400012F")]
		[FieldOffset(Offset = "0x70")]
		public AnimationCurve IntensityCurve;

		/// <summary>
		/// Captured at playback start, before Set overwrites the intensity.
		/// </summary>
		[Token(Token = "0x4000132")]
		[FieldOffset(Offset = "0x88")]
		protected float m_originalIntensity;

		/// <summary>
		/// Last intensity Set wrote; a curve value of 0 or less also switches the effect off.
		/// </summary>
		[Token(Token = "0x4000133")]
		[FieldOffset(Offset = "0x8C")]
		private float totalAmount;

		[Token(Token = "0x4000134")]
		[FieldOffset(Offset = "0x90")]
		private bool isAmountAboveZero;

		[Token(Token = "0x60001E0")]
		[Address(RVA = "0x7F3ED30", Offset = "0x7F3DB30", VA = "0x187F3ED30", Slot = "25")]
		public override void OnUpdateEntity(float delta)
		{
			m_time += delta;
			Set(m_time);
		}

		[Token(Token = "0x60001E1")]
		[Address(RVA = "0x7F3ED80", Offset = "0x7F3DB80", VA = "0x187F3ED80")]
		/// <summary>The effect's intensity is the curve's value at that time; the effect is active while it is above zero.</summary>
		public void Set(float time)
		{
			if (m_resolvedPostprocessEffect is RadialBlur radialBlur)
			{
				totalAmount = IntensityCurve.Evaluate(time);
				isAmountAboveZero = totalAmount > 0f;
				radialBlur.intensity.value = totalAmount;
				radialBlur.active = isAmountAboveZero;
			}
		}

		[Token(Token = "0x60001E2")]
		[Address(RVA = "0x7F3EFD0", Offset = "0x7F3DDD0", VA = "0x187F3EFD0", Slot = "27")]
		protected override void Awake()
		{
			base.Awake();
			// FindObjectsOfType returns only active objects, so a global volume that is inactive
			// during Awake is never found.
			m_globalPost = System.Array.Find(FindObjectsOfType<PostProcessVolume>(), volume => volume.isGlobal);
		}

		[Token(Token = "0x60001E3")]
		[Address(RVA = "0x7F3EFF0", Offset = "0x7F3DDF0", VA = "0x187F3EFF0", Slot = "23")]
		protected override void OnStartPlayback()
		{
			m_time = 0f;
			TryResolvePostprocessEffect(out m_resolvedPostprocessEffect);
			// Must run before Set, which overwrites the intensity being saved here.
			m_originalIntensity = m_resolvedPostprocessEffect is RadialBlur radialBlur ? radialBlur.intensity.value : 0f;
			Set(m_time);
		}

		[Token(Token = "0x60001E4")]
		[Address(RVA = "0x7F3F030", Offset = "0x7F3DE30", VA = "0x187F3F030")]
		public void TryResolvePostprocessEffect(out PostProcessEffectSettings resolvedPostprocessEffect)
		{
			resolvedPostprocessEffect = null;
			// The override volume takes precedence whenever it is assigned.
			PostProcessVolume volume = overridePost != null ? overridePost : m_globalPost;
			if (volume != null && volume.profile != null && PostProcessType == PostProcessEffectEnum.RadialBlur && volume.profile.TryGetSettings(out RadialBlur radialBlur))
			{
				resolvedPostprocessEffect = radialBlur;
			}
		}

		[Token(Token = "0x60001E5")]
		[Address(RVA = "0x7F3F440", Offset = "0x7F3E240", VA = "0x187F3F440")]
		public void RestoreOriginal()
		{
			if (m_resolvedPostprocessEffect is RadialBlur radialBlur)
			{
				radialBlur.intensity.value = m_originalIntensity;
				// Active is derived from the saved intensity, so an effect that was active at
				// intensity 0 comes back inactive.
				radialBlur.active = m_originalIntensity > 0f;
			}
		}

		[Token(Token = "0x60001E6")]
		[Address(RVA = "0x7F3F4D0", Offset = "0x7F3E2D0", VA = "0x187F3F4D0", Slot = "24")]
		protected override void OnStopPlayback()
		{
			RestoreOriginal();
			m_resolvedPostprocessEffect = null;
		}

		[Token(Token = "0x60001E7")]
		[Address(RVA = "0x7F3F570", Offset = "0x7F3E370", VA = "0x187F3F570")]
		public PostprocessAnimator()
		{
		}
	}
}
