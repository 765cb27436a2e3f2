using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

namespace Moon
{
	/// <summary>How a value reads (or writes) the value handed over by the animation context.</summary>
	public enum HandoverMode
	{
		/// <summary>Use the authored value only.</summary>
		None,
		/// <summary>Take the handed-over value when the context holds one, else the authored value.</summary>
		Fill,
	}

	/// <summary>
	/// Values handed over to the animated values of an animation context from outside (exogenous values), keyed by the value object.
	/// </summary>
	public class GraphicUpdateSkipContext
	{
		/// <summary>
		/// A shared instance with no dictionary: reads find nothing, and SetExogenous throws.
		/// </summary>
		public static GraphicUpdateSkipContext EmptyInstance { get; } = new GraphicUpdateSkipContext(true);

		private readonly Dictionary<object, object> m_exogenous;

		public GraphicUpdateSkipContext() : this(false)
		{
		}

		private GraphicUpdateSkipContext(bool empty)
		{
			m_exogenous = empty ? null : new Dictionary<object, object>();
		}

		/// <summary>
		/// True for the shared empty instance and for a context whose values were all removed.
		/// </summary>
		public bool IsEmpty => m_exogenous == null || m_exogenous.Count == 0;

		/// <summary>Hands a value over to the given value object (a MoonFloat, MoonVector3, MoonReference…).</summary>
		public void SetExogenous(object valueObject, object value)
		{
			if (m_exogenous == null)
				throw new InvalidOperationException("The empty animation context holds no values.");
			// Keyed by the value object itself; MoonFloat, MoonVector3, MoonQuaternion and
			// MoonReference don't override Equals, so two holding the same number are separate
			// keys. Setting the same object again replaces its value.
			m_exogenous[valueObject] = value;
		}

		public bool RemoveExogenous(object valueObject) => m_exogenous != null && m_exogenous.Remove(valueObject);

		public bool TryGetExogenous<T>(object valueObject, out T value)
		{
			// A stored value of another type counts as absent: a boxed double stored for a
			// MoonFloat isn't read as float. A stored null is absent too.
			if (m_exogenous != null && valueObject != null && m_exogenous.TryGetValue(valueObject, out var stored) && stored is T typed)
			{
				value = typed;
				return true;
			}
			value = default;
			return false;
		}
	}

	/// <summary>A serialized reference to an object (a UnityEngine.Object, or any instance implementing T).</summary>
	[Serializable]
	public class MoonReference<T>
	{
		[SerializeField]
		private T m_value;

		public MoonReference()
		{
		}

		public MoonReference(T value)
		{
			m_value = value;
		}

		public T Value
		{
			get => m_value;
			set => m_value = value;
		}

		public object Object => m_value;

		/// <summary>Whether the reference points at a live object (a destroyed UnityEngine.Object does not exist).</summary>
		public bool Exists()
		{
			return IsAlive(m_value);
		}

		/// <summary>
		/// The value (or the one the context hands over for this reference) as TOut, going from a GameObject to its component
		/// or from a component to its GameObject or sibling component when needed; default when it can't be resolved.
		/// </summary>
		public TOut GetValueOrMultipurpose<TOut>(GraphicUpdateSkipContext context)
		{
			object value = m_value;
			// Read as object, so a handed-over value of any type replaces the authored one; a
			// handed-over null leaves the authored value.
			if (context != null && context.TryGetExogenous(this, out object exogenous))
				value = exogenous;
			if (!IsAlive(value))
				return default;
			if (value is TOut direct)
				return direct;

			object resolved = null;
			// A component gives its GameObject; a non-Unity instance can't resolve to a GameObject
			// and gives default.
			if (typeof(TOut) == typeof(GameObject))
				resolved = (value as Component)?.gameObject;
			else if (value is GameObject gameObject)
				resolved = gameObject.GetComponent(typeof(TOut));
			else if (value is Component component)
				resolved = component.GetComponent(typeof(TOut));
			return IsAlive(resolved) && resolved is TOut result ? result : default;
		}

		public static implicit operator T(MoonReference<T> reference)
		{
			// A null reference converts to default(T) instead of throwing.
			return reference == null ? default : reference.m_value;
		}

		internal static bool IsAlive(object value)
		{
			return value is UnityEngine.Object unityObject ? unityObject != null : value != null;
		}
	}

	/// <summary>Resolves a <see cref="MoonReference{T}"/> once and keeps the result while it stays alive.</summary>
	public struct MoonReferenceCache<T>
	{
		private MoonReference<T> m_source;
		private T m_value;

		/// <summary>
		/// False for a default struct, after Reset, and once the cached object is destroyed.
		/// </summary>
		public bool HasValue => m_source != null && MoonReference<T>.IsAlive(m_value);

		public T Resolve(MoonReference<T> reference)
		{
			// Re-reads only when another reference object is passed or the cached object died;
			// with the same reference, a changed Value isn't picked up while the old object lives.
			if (!ReferenceEquals(m_source, reference) || !MoonReference<T>.IsAlive(m_value))
			{
				m_source = reference;
				m_value = reference != null ? reference.Value : default;
			}
			return m_value;
		}

		public void Reset()
		{
			m_source = null;
			m_value = default;
		}
	}

	/// <summary>
	/// Serializable float; the instance itself is the key a context hands a value over by.
	/// </summary>
	[Serializable]
	public class MoonFloat
	{
		public float Value;

		public MoonFloat()
		{
		}

		public MoonFloat(float value)
		{
			Value = value;
		}

		public float GetValueOrExogenous(GraphicUpdateSkipContext context)
		{
			return GetValueOrExogenous(HandoverMode.Fill, context);
		}

		public float GetValueOrExogenous(HandoverMode mode, GraphicUpdateSkipContext context)
		{
			// Only Fill reads the context, and only a value stored as float: a handed-over double
			// or int gives Value.
			return mode == HandoverMode.Fill && context != null && context.TryGetExogenous(this, out float exogenous) ? exogenous : Value;
		}

		/// <summary>
		/// Throws NullReferenceException on a null MoonFloat.
		/// </summary>
		public static implicit operator float(MoonFloat value) => value.Value;

		/// <summary>
		/// Each conversion makes a new instance, so it is a new key, never one already in a
		/// context.
		/// </summary>
		public static implicit operator MoonFloat(float value) => new MoonFloat(value);

		/// <summary>
		/// Invariant culture: 1.5 gives "1.5" whatever the current locale.
		/// </summary>
		public override string ToString() => Value.ToString(CultureInfo.InvariantCulture);
	}

	[Serializable]
	public class MoonVector3
	{
		public Vector3 Value;

		public MoonVector3()
		{
		}

		public MoonVector3(Vector3 value)
		{
			Value = value;
		}

		public Vector3 GetValueOrExogenous(HandoverMode mode, GraphicUpdateSkipContext context)
		{
			return mode == HandoverMode.Fill && context != null && context.TryGetExogenous(this, out Vector3 exogenous) ? exogenous : Value;
		}
	}

	[Serializable]
	public class MoonQuaternion
	{
		/// <summary>
		/// Starts at identity, a valid rotation; the struct default (0,0,0,0) isn't one.
		/// </summary>
		public Quaternion Value = Quaternion.identity;

		public MoonQuaternion()
		{
		}

		public MoonQuaternion(Quaternion value)
		{
			Value = value;
		}

		/// <summary>"x,y,z,w" in the invariant culture.</summary>
		public string ToInvariantString()
		{
			// Identity gives "0,0,0,1".
			return string.Format(CultureInfo.InvariantCulture, "{0},{1},{2},{3}", Value.x, Value.y, Value.z, Value.w);
		}
	}
}
