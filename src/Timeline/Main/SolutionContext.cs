namespace Moon.Timeline
{
	public class SolutionContext
	{
		public readonly bool Approximate;
		public readonly bool MergeExternals;
		public readonly ContextNode RootContext;
	}
}
