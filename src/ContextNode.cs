using System.Collections.Generic;
using Moon;
using Moon.Timeline;

/// <summary>
/// The context a timeline is built, solved and played in: the component that parents its items, the animation
/// context its tweens read, and the scope it is bound to in a <see cref="SolutionContext"/>.
/// </summary>
public class ContextNode
{
	private static int s_nextScope;

	public readonly UnityEngine.Object Component;
	public readonly GraphicUpdateSkipContext AnimationContext;
	public readonly int Scope;
	public readonly ContextNodeIntChannel Int = new();

	public ContextNode(UnityEngine.Object component, GraphicUpdateSkipContext animationContext = null)
	{
		Component = component;
		AnimationContext = animationContext;
		// Every node, merged ones included, takes the next scope, so the first node gets 1 and no
		// two nodes made here share one.
		Scope = ++s_nextScope;
	}

	/// <summary>
	/// This context, with what the extension sets laid over it.
	/// </summary>
	public ContextNode MergeWith(ContextNode extension)
	{
		if (extension == null || extension == this)
			return this;
		// Merging makes a new node, so the result has a new scope and an empty Int channel. The
		// extension's non-null fields win.
		return new ContextNode(extension.Component ?? Component, extension.AnimationContext ?? AnimationContext);
	}

	public void BindToContext(SolutionContext solutionContext)
	{
		solutionContext.Bind(this);
	}
}

/// <summary>
/// Integer slots that clips reserve in a context (<see cref="ContextNode.Int"/>).
/// </summary>
public class ContextNodeIntChannel
{
	public readonly List<int> Values = new();

	public ContextNodeIntValue AddIn()
	{
		Values.Add(0);
		// A slot's index is its position in Values. Slots are never removed here, so an index
		// stays valid for the channel's life.
		return new ContextNodeIntValue(this, Values.Count - 1);
	}
}

public readonly struct ContextNodeIntValue
{
	private readonly ContextNodeIntChannel m_channel;
	private readonly int m_index;

	public ContextNodeIntValue(ContextNodeIntChannel channel, int index)
	{
		m_channel = channel;
		m_index = index;
	}

	public int Value
	{
		get => m_channel.Values[m_index];
		set => m_channel.Values[m_index] = value;
	}

	public void Clear() => Value = 0;
}
