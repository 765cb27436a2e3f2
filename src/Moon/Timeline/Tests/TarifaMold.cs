namespace Moon.Timeline.Tests
{
    /// <summary>
    /// The mold the test fixtures cast their clips from: the animations they play.
    /// </summary>
    public class TarifaMold
    {
        /// <summary>
        /// One shared instance that the test animators read their animations from.
        /// </summary>
        public static TarifaMold Local { get; } = new TarifaMold();

        /// <summary>
        /// Built once with the mold, so every read returns the same animation objects.
        /// </summary>
        public TarifaAnimators Animators { get; } = new TarifaAnimators();

        public class TarifaAnimators
        {
            /// <summary>An animation of a fixed 3 seconds.</summary>
            public MoonAnimation Animator3Seconds { get; } = new MoonAnimation { Length = 3f };

            /// <summary>A one second animation, whose played length the speed adjusts.</summary>
            public MoonAnimation AnimatorAdjustable { get; } = new MoonAnimation { Length = 1f };
        }
    }
}
