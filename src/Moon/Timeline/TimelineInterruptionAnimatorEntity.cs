/*
 * Stops another timeline on every update while this entity plays. The target is resolved through a
 * cache, and it is stopped only if it is currently playing or paused.
 */
using System.Runtime.CompilerServices;
using Il2CppDummyDll;

namespace Moon.Timeline
{
	[Token(Token = "0x200005C")]
	public class TimelineInterruptionAnimatorEntity : TimelineEntity
	{
		[Token(Token = "0x4000137")]
		[FieldOffset(Offset = "0x58")]
		public MoonReference<MoonTimeline> TargetTimeline;

		/// <summary>
		/// ResolvedTimeline resolves TargetTimeline through this cache on every read.
		/// </summary>
		[Token(Token = "0x4000138")]
		[FieldOffset(Offset = "0x60")]
		private MoonReferenceCache<MoonTimeline> m_resolvedTimeline;

		[Token(Token = "0x1700006E")]
		public MoonTimeline ResolvedTimeline
		{
			[Token(Token = "0x60001E8")]
			[Address(RVA = "0x7F3F620", Offset = "0x7F3E420", VA = "0x187F3F620")]
			get
			{
				return m_resolvedTimeline.Resolve(TargetTimeline);
			}
		}

		[Token(Token = "0x60001E9")]
		[Address(RVA = "0x7F3F670", Offset = "0x7F3E470", VA = "0x187F3F670", Slot = "25")]
		public override void OnUpdateEntity(float deltaTime)
		{
			// while it plays, its target timeline doesn't
			MoonTimeline timeline = ResolvedTimeline;
			// A null target does nothing, and a timeline that is already stopped is not stopped
			// again.
			if (timeline != null && timeline.IsPlayingOrPaused)
				timeline.StopPlayback();
		}

		[Token(Token = "0x60001EA")]
		[Address(RVA = "0x7F3F730", Offset = "0x7F3E530", VA = "0x187F3F730")]
		public TimelineInterruptionAnimatorEntity()
		{
		}
	}
}
