/*
 * Test entity whose timeline depends on Mode: a fixed three-second deterministic animation, an
 * indeterministic animation, or a deterministic animation whose speed is taken from FixedLength.
 * Undefined adds nothing, and Do simply defers to the base entity.
 */
using Moon.Timeline;
using Moon.Timeline.Constraints;
using UnityEngine;

namespace Moon.Timeline.Tests
{
    public class TestAnimator : TimelineEntity, IDispatchFrameEvents
    {
        public float FixedLength;

        public TestAnimatorMode Mode;
        public enum TestAnimatorMode
        {
            Undefined,
            DeterministicFixed3Seconds,
            Indeterministic,
            DeterministicAdjustable,
        }

        public override void MakeTimeline(ClipIndex self, ref ConstraintsTreeBuilder fn, ref ContextNode ctx)
        {
            switch (Mode)
            {
                case TestAnimatorMode.DeterministicFixed3Seconds:
                    // After each animation is added, the value returned by another ctx.Int.AddIn()
                    // call is cleared.
                    fn.DeterministicAnimation(this, TarifaMold.Local!.Animators.Animator3Seconds, ctx.Int.AddIn());
                    ctx.Int.AddIn().Clear(); break;
                case TestAnimatorMode.Indeterministic:
                    fn.IndeterministicAnimation(this, "Bumiere", 1);
                    ctx.Int.AddIn().Clear(); break;
                case TestAnimatorMode.DeterministicAdjustable:
                    // FixedLength is passed here as the speed argument, not as a length.
                    fn.DeterministicAnimation(this, TarifaMold.Local!.Animators.AnimatorAdjustable, ctx.Int.AddIn(), speed: FixedLength);
                    ctx.Int.AddIn().Clear(); break;
            }
        }

        public override void Do(EntityAction action)
        {
            base.Do(action);
        }
    }            
}
