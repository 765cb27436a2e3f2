/*
 * Test timeline that builds nothing in Normal mode. In FixedLength mode it creates three
 * instances, names the first two, gives the second two named virtual entities, registers it
 * through SetUpPipeline and fixes its record's length at 3. It also marks that instance as having
 * a custom content end and attaches a finish call that destroys the argument's GameObject.
 * HasCustomContentEnd returns true for this group in every case.
 */
using Moon.Timeline;
using Moon.Timeline.Constraints;
using UnityEngine;

namespace Moon.Timeline.Tests
{
    public class TestGroup : MoonTimeline
    {
        public TestGroupMode Mode;

        public enum TestGroupMode
        {
            Normal,
            FixedLength,
        }

        public override void MakeTimeline(ClipIndex self, ref ConstraintsTreeBuilder fn, ref ContextNode ctx)
        {
            switch (Mode)
            {
                case TestGroupMode.FixedLength:
                    var root = fn.TimelineInstance();
                    var bloop = fn.TimelineInstance();
                    fn.TimelineInstance();
                    
                    root.Name = "Root";
                    bloop.Name = "Bloop";
                    var bump = bloop.AddTimelineEntityVirtual();
                    var grump = bloop.AddTimelineEntityVirtual();
                    bump.Name = "Bump";
                    grump.Name = "Grump";

                    // The id returned by SetUpPipeline for the second instance is looked up in the
                    // root's records, and that record's PreCalculatedLength is set to 3.
                    var bloopRecord = root.GetTimelineItemRecordForSafe(MoonTimeline.SetUpPipeline(fn.On(bloop), ctx).TimelineId);
                    bloopRecord.PreCalculatedLength = 3;

                    bloop.HasCustomContentEnd = (a) => true;
                    // The finish call's callback destroys arg.GameObject; 2f is then added to the
                    // Float of the value FinishCall returns.
                    bloop.Contents.FinishCall(arg => { GameObject.Destroy(arg.GameObject); }, 0).Float.Add(2f);
                    break;
                case TestGroupMode.Normal:
                    break;
            }
        }

        public override bool HasCustomContentEnd(ContextNode a)
        {
            return true;
        }
    }
}
