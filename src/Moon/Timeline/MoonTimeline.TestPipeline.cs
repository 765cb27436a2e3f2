namespace Moon.Timeline {
	public partial class MoonTimeline {
		/// <summary>
		/// Sets a timeline instance's pipeline up in a context: the instance runs its finish calls on the context's object.
		/// </summary>
		public static TimelinePipeline SetUpPipeline(TimelinePipeline pipeline, ContextNode ctx) {
			// Replaces any context the instance already had, and returns the same pipeline object
			// so calls can chain.
			pipeline.Instance.Context = ctx;
			return pipeline;
		}
	}
}
