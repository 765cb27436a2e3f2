/*
 * Base for animators that write into a transform. Subclasses supply the target and the effective
 * transform. The base chooses the update category: Physics when AnimateDynamicBody is set, Normal
 * otherwise. When a dynamic body is animated, it makes the Rigidbody kinematic with zero
 * velocities during playback and non-kinematic again at stop. Subclasses that override
 * OnStartPlayback or OnStopPlayback have to call the base for this.
 */
using System.Runtime.CompilerServices;
using Il2CppDummyDll;
using UnityEngine;

namespace Moon.Timeline
{
	[Token(Token = "0x200005E")]
	public abstract class TransformAnimatorEntity : TimelineEntity, ISerializationCallbackReceiver
	{
		/// <summary>
		/// Read in Awake and at each playback start for the update category, and at start and stop
		/// to take or release the Rigidbody.
		/// </summary>
		[Token(Token = "0x400013A")]
		[FieldOffset(Offset = "0x58")]
		public bool AnimateDynamicBody;

		/// <summary>Which parts of the target's local transform this animator writes.</summary>
		public bool AlterPosition = true;
		public bool AlterRotation = true;
		public bool AlterScale = true;

		/// <summary>
		/// Set by PrepareBodyForMovement; null when the effective transform has no Rigidbody, which
		/// makes StopBodyMovement a no-op.
		/// </summary>
		[Token(Token = "0x400013B")]
		[FieldOffset(Offset = "0x60")]
		protected Rigidbody m_rigidbody;

		/// <summary>
		/// Refreshed in Awake and at each playback start, so toggling AnimateDynamicBody takes
		/// effect at the next start.
		/// </summary>
		[Token(Token = "0x400013C")]
		[FieldOffset(Offset = "0x68")]
		private UpdateCategory m_updateCategory;

		[Token(Token = "0x17000071")]
		public override UpdateCategory UpdateCategory
		{
			[Token(Token = "0x60001F1")]
			[Address(RVA = "0x4929A20", Offset = "0x4928820", VA = "0x184929A20", Slot = "20")]
			get
			{
				return m_updateCategory;
			}
		}

		/// <summary>
		/// The object to animate or follow, before any fallback.
		/// </summary>
		[Token(Token = "0x17000072")]
		public abstract Transform TransformTarget
		{
			[Token(Token = "0x60001F2")]
			get;
		}

		/// <summary>
		/// The transform actually written; the subclasses shown fall back to their own transform.
		/// </summary>
		[Token(Token = "0x17000073")]
		public abstract Transform EffectiveTransform
		{
			[Token(Token = "0x60001F3")]
			get;
		}

		[Token(Token = "0x60001F4")]
		[Address(RVA = "0x7F3FD40", Offset = "0x7F3EB40", VA = "0x187F3FD40", Slot = "27")]
		protected override void Awake()
		{
			base.Awake();
			// Sets the category before any playback, so it is valid from the first update.
			RefreshUpdateCategory();
		}

		/// <summary>The effective transform's body, at rest, is moved by the animation instead of physics until StopBodyMovement.</summary>
		[Token(Token = "0x60001F5")]
		[Address(RVA = "0x7F3FDC0", Offset = "0x7F3EBC0", VA = "0x187F3FDC0")]
		protected void PrepareBodyForMovement()
		{
			m_rigidbody = EffectiveTransform != null ? EffectiveTransform.GetComponent<Rigidbody>() : null;
			if (m_rigidbody != null)
			{
				m_rigidbody.velocity = Vector3.zero;
				m_rigidbody.angularVelocity = Vector3.zero;
				m_rigidbody.isKinematic = true;
			}
		}

		[Token(Token = "0x60001F6")]
		[Address(RVA = "0x7F400D0", Offset = "0x7F3EED0", VA = "0x187F400D0")]
		protected void StopBodyMovement()
		{
			if (m_rigidbody != null)
			{
				// Always leaves the body non-kinematic, even if it was kinematic before playback.
				m_rigidbody.isKinematic = false;
				// Zeroing afterwards makes the body start from rest when physics takes over again.
				m_rigidbody.velocity = Vector3.zero;
				m_rigidbody.angularVelocity = Vector3.zero;
			}
		}

		[Token(Token = "0x60001F7")]
		[Address(RVA = "0x7F402D0", Offset = "0x7F3F0D0", VA = "0x187F402D0", Slot = "23")]
		protected override void OnStartPlayback()
		{
			RefreshUpdateCategory();
			if (AnimateDynamicBody)
			{
				PrepareBodyForMovement();
			}
		}

		[Token(Token = "0x60001F8")]
		[Address(RVA = "0x7F3BEC0", Offset = "0x7F3ACC0", VA = "0x187F3BEC0", Slot = "24")]
		protected override void OnStopPlayback()
		{
			if (AnimateDynamicBody)
			{
				StopBodyMovement();
			}
		}

		[Token(Token = "0x60001F9")]
		[Address(RVA = "0x7F403D0", Offset = "0x7F3F1D0", VA = "0x187F403D0", Slot = "25")]
		public override void OnUpdateEntity(float deltaTime)
		{
		}

		[Token(Token = "0x60001FA")]
		[Address(RVA = "0x7F404D0", Offset = "0x7F3F2D0", VA = "0x187F404D0")]
		protected void RefreshUpdateCategory()
		{
			m_updateCategory = AnimateDynamicBody ? UpdateCategory.Physics : UpdateCategory.Normal;
		}

		[Token(Token = "0x60001FB")]
		[Address(RVA = "0x822000", Offset = "0x820E00", VA = "0x180822000", Slot = "38")]
		public virtual void OnBeforeSerialize()
		{
		}

		[Token(Token = "0x60001FC")]
		[Address(RVA = "0x822000", Offset = "0x820E00", VA = "0x180822000", Slot = "39")]
		public virtual void OnAfterDeserialize()
		{
		}

		[Token(Token = "0x60001FD")]
		[Address(RVA = "0x7F40510", Offset = "0x7F3F310", VA = "0x187F40510")]
		protected TransformAnimatorEntity()
		{
		}
	}
}
