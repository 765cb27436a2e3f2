/*
 * Maps scope numbers to context nodes so a solution finds each scope's context, falling back to
 * its root context. Build makes a new context rooted at the given node and binds that node to it.
 * Dispose returns a context to a shared pool, and Spawn reuses one from there.
 */
namespace Moon.Timeline
{
	public class SolutionContext
	{
		public readonly bool Approximate;
		public readonly bool MergeExternals;
		public readonly ContextNode RootContext;

		private readonly System.Collections.Generic.Dictionary<int, ContextNode> m_scopes = new();

		/// <summary>The context every tree is bound to while it is built.</summary>
		public static SolutionContext s_Main { get; } = new();

		public static SolutionContextPool Pool { get; } = new();

		public SolutionContext() { }

		private SolutionContext(ContextNode rootContext)
		{
			RootContext = rootContext;
			rootContext?.BindToContext(this);
		}

		/// <summary>The context a solution of the timeline keeps: rooted at the given context.</summary>
		public SolutionContext Build(ITimelineEntity timeline, ContextNode context) => new(context);

		/// <summary>
		/// A later Bind for the same scope replaces the earlier node.
		/// </summary>
		public void Bind(ContextNode context) => m_scopes[context.Scope] = context;

		/// <summary>
		/// An unbound scope gets RootContext, which is null for a context made without one.
		/// </summary>
		public SolutionScope GetScope(int scope) => new(m_scopes.TryGetValue(scope, out ContextNode context) ? context : RootContext);

		public void Dispose() => Pool.Despawn(this);

		public readonly struct SolutionScope
		{
			public readonly ContextNode Context;

			public SolutionScope(ContextNode context) => Context = context;
		}

		public sealed class SolutionContextPool
		{
			private readonly System.Collections.Generic.Stack<SolutionContext> m_free = new();

			public SolutionContext Spawn() => m_free.Count > 0 ? m_free.Pop() : new SolutionContext();

			public void Despawn(SolutionContext context)
			{
				// Skipping s_Main keeps the shared context out of the pool. The Contains check
				// stops a context from being pushed twice and later spawned to two callers.
				if (context == null || context == s_Main || m_free.Contains(context))
					return;
				context.m_scopes.Clear();
				m_free.Push(context);
			}
		}
	}
}
