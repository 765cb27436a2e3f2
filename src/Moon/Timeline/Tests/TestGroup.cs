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
                    var anim1 = fn.TimelineInstance();
                    var anim2 = fn.TimelineInstance();
                    fn.TimelineInstance();
                    
                    anim1.Name = "Root";
                    anim2.Name = "Bloop";
                    var te1 = anim2.AddTimelineEntityVirtual();
                    var te2 = anim2.AddTimelineEntityVirtual();
                    te1.Name = "Bump";
                    te2.Name = "Grump";

                    var rec1 = anim1.GetTimelineItemRecordForSafe(MoonTimeline.SetUpPipeline(fn.On(anim2), ctx).TimelineId);
                    rec1.PreCalculatedLength = 3;

                    anim2.HasCustomContentEnd = (a) => true;
                    anim2.Contents.FinishCall(arg => { GameObject.Destroy(arg.GameObject); }, 0).Float.Add(2f);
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
