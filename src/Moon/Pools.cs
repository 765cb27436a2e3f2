using System;
using System.Buffers;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace Moon
{
	/// <summary>
	/// A growable list over an array rented from <see cref="ArrayPool{T}.Shared"/>.
	/// <c>default(PooledList&lt;T&gt;)</c> is an empty list that rents on its first append; <see cref="Dispose"/> returns the array.
	/// </summary>
	public struct PooledList<T> : IDisposable
	{
		/// <summary>
		/// Smallest array ever rented, so the first appends do not rent again each time.
		/// </summary>
		private const int c_minCapacity = 4;

		private T[] m_items;
		private int m_length;

		public int Length => m_length;

		public T this[int index]
		{
			get
			{
				// The uint cast turns a negative index into a huge value, so a single comparison
				// covers both bounds.
				if ((uint)index >= (uint)m_length)
					throw new IndexOutOfRangeException($"Index {index} is out of range [0, {m_length}).");
				// Rented arrays can be longer than Length, and slots past it hold stale data, so
				// the check is against m_length.
				return m_items[index];
			}
		}

		public static PooledList<T> Emplace(int capacity)
		{
			// The pool may hand back a larger array than asked for. Length starts at 0.
			return new PooledList<T> { m_items = ArrayPool<T>.Shared.Rent(Math.Max(capacity, c_minCapacity)) };
		}

		/// <summary>Appends a default slot and returns a reference to it.</summary>
		public ref T Emplace()
		{
			EnsureCapacity(m_length + 1);
			// Reset because a rented array may still hold values from earlier use.
			m_items[m_length] = default;
			// The reference is valid only until the next growth, which moves items to a new array.
			return ref m_items[m_length++];
		}

		public void Add(T item)
		{
			Emplace() = item;
		}

		public void InsertAt(int index, T item)
		{
			if ((uint)index > (uint)m_length)
				throw new ArgumentOutOfRangeException(nameof(index));
			EnsureCapacity(m_length + 1);
			// Shifts the tail right by one; an index equal to Length appends.
			Array.Copy(m_items, index, m_items, index + 1, m_length - index);
			m_items[index] = item;
			m_length++;
		}

		public Span<T> AsSpan() => m_items == null ? Span<T>.Empty : new Span<T>(m_items, 0, m_length);

		/// <summary>A view of the list from index zero: up to <see cref="Length"/> when trimmed, else the whole rented capacity.</summary>
		public ReadOnlySpan<T> AsNativeArrayFromStart(bool trimToLength)
		{
			if (m_items == null)
				return ReadOnlySpan<T>.Empty;
			// Untrimmed, the view includes slots past Length, which can hold stale values.
			return new ReadOnlySpan<T>(m_items, 0, trimToLength ? m_length : m_items.Length);
		}

		public int ArrayIndexOf(T item)
		{
			var comparer = EqualityComparer<T>.Default;
			for (int i = 0; i < m_length; i++)
			{
				if (comparer.Equals(m_items[i], item))
					return i;
			}
			return -1;
		}

		public void Clear()
		{
			// Only arrays that hold references are cleared, so the pool keeps no objects alive.
			// Emplace resets slots for value types.
			if (m_items != null && RuntimeHelpers.IsReferenceOrContainsReferences<T>())
				Array.Clear(m_items, 0, m_length);
			m_length = 0;
		}

		public void Dispose()
		{
			if (m_items != null)
				ArrayPool<T>.Shared.Return(m_items, RuntimeHelpers.IsReferenceOrContainsReferences<T>());
			// After Dispose the list is the default empty list again and can be reused. Copies of
			// this struct share the array, so only one copy should be disposed and none used after
			// that.
			m_items = null;
			m_length = 0;
		}

		private void EnsureCapacity(int capacity)
		{
			if (m_items != null && m_items.Length >= capacity)
				return;
			// Grows to at least double the length. Example: a full list of 4 rents at least 8.
			var grown = ArrayPool<T>.Shared.Rent(Math.Max(capacity, Math.Max(c_minCapacity, m_length * 2)));
			if (m_items != null)
			{
				Array.Copy(m_items, grown, m_length);
				ArrayPool<T>.Shared.Return(m_items, RuntimeHelpers.IsReferenceOrContainsReferences<T>());
			}
			m_items = grown;
		}
	}

	/// <summary>
	/// A pool of reusable items: <see cref="Acquire"/> takes a released item (or creates one) and initializes it.
	/// </summary>
	public abstract class PooledCache<TItem, TArgs> where TItem : class
	{
		private readonly Stack<TItem> m_free = new Stack<TItem>();

		public int FreeCount => m_free.Count;

		public TItem Acquire(TArgs args)
		{
			// Reuse is last-in, first-out. Initialize runs on every acquire, for new and reused
			// items alike.
			var item = m_free.Count > 0 ? m_free.Pop() : CreateNew();
			Initialize(item, args);
			return item;
		}

		public void Release(TItem item)
		{
			// Null is ignored. An item released twice is pushed twice and can then be handed out
			// twice.
			if (item != null)
				m_free.Push(item);
		}

		protected abstract TItem CreateNew();

		protected abstract void Initialize(TItem item, TArgs args);
	}

	/// <summary>
	/// A shared handle to an instance: every copy sees the instance until one of them is disposed.
	/// </summary>
	public struct InstanceRef<T> : IDisposable where T : class
	{
		private sealed class Slot
		{
			public T Target;
		}

		private Slot m_slot;

		public T Value => m_slot?.Target;

		public bool IsAlive => m_slot?.Target != null;

		/// <summary>
		/// Ignores the handle it is called on; each call makes a new slot shared only by copies of
		/// the result.
		/// </summary>
		public InstanceRef<T> MakeRef(T instance)
		{
			return new InstanceRef<T> { m_slot = new Slot { Target = instance } };
		}

		public void Dispose()
		{
			// Clears the shared slot, so every copy now sees null, not just this one.
			if (m_slot != null)
				m_slot.Target = null;
			m_slot = null;
		}
	}

	public static class ListPool<T>
	{
		internal static readonly Stack<List<T>> s_free = new Stack<List<T>>();

		public static List<T> Rent()
		{
			// Lists are cleared when released, not when rented.
			return s_free.Count > 0 ? s_free.Pop() : new List<T>();
		}
	}

	public static class ListPoolExtensions
	{
		/// <summary>Clears a list rented from <see cref="ListPool{T}"/> and gives it back.</summary>
		public static void Release<T>(this List<T> list)
		{
			if (list == null)
				return;
			list.Clear();
			// Any list can join the pool, not only rented ones.
			ListPool<T>.s_free.Push(list);
		}
	}

	/// <summary>Shared scratch instances (sets, builders…) handed out and taken back.</summary>
	public static class SharedHandles
	{
		/// <summary>
		/// The generic nested class gives each T its own stack.
		/// </summary>
		private static class Pool<T> where T : class, new()
		{
			public static readonly Stack<T> Free = new Stack<T>();
		}

		public static T Get<T>() where T : class, new()
		{
			return Pool<T>.Free.Count > 0 ? Pool<T>.Free.Pop() : new T();
		}

		public static void Return<T>(T handle) where T : class, new()
		{
			// Handles are not reset here; a caller clears a handle before returning it or after
			// getting it.
			if (handle != null)
				Pool<T>.Free.Push(handle);
		}
	}
}
