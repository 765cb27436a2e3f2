using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Text;
using UnityEngine;

namespace Moon
{
	/// <summary>
	/// A profiling scope: <see cref="Scope"/> takes a timestamp, <see cref="Dispose"/> adds the elapsed ticks to the name's total.
	/// </summary>
	public struct Profiler : IDisposable
	{
		/// <summary>
		/// Totals last for the whole process. All scopes with the same name add to one entry.
		/// </summary>
		private static readonly Dictionary<string, long> s_totalTicks = new Dictionary<string, long>();

		private string m_name;
		private long m_startTimestamp;

		public int Category { get; private set; }

		public static Profiler Scope(string name, int category)
		{
			return new Profiler { m_name = name, Category = category, m_startTimestamp = Stopwatch.GetTimestamp() };
		}

		/// <summary>Stopwatch ticks spent in the scopes of that name so far.</summary>
		public static long TotalTicks(string name)
		{
			return s_totalTicks.TryGetValue(name, out var ticks) ? ticks : 0L;
		}

		public void Dispose()
		{
			// A default Profiler has no name, so disposing it, or disposing a scope twice, adds
			// nothing.
			if (m_name == null)
				return;
			s_totalTicks.TryGetValue(m_name, out var ticks);
			// Totals are Stopwatch ticks; divide by Stopwatch.Frequency to get seconds.
			s_totalTicks[m_name] = ticks + (Stopwatch.GetTimestamp() - m_startTimestamp);
			m_name = null;
		}
	}

	public static class NumberCache
	{
		public static class Converter
		{
			/// <summary>The numeric value of an enum constant, whatever its underlying type.</summary>
			public static int ToInt32<TEnum>(TEnum value) where TEnum : struct, Enum
			{
				// Reads the enum's storage as its underlying type without boxing. 64-bit values
				// keep their low 32 bits, and a uint of 0xFFFFFFFF becomes -1.
				switch (Type.GetTypeCode(typeof(TEnum)))
				{
					case TypeCode.SByte: return Unsafe.As<TEnum, sbyte>(ref value);
					case TypeCode.Byte: return Unsafe.As<TEnum, byte>(ref value);
					case TypeCode.Int16: return Unsafe.As<TEnum, short>(ref value);
					case TypeCode.UInt16: return Unsafe.As<TEnum, ushort>(ref value);
					case TypeCode.Int32: return Unsafe.As<TEnum, int>(ref value);
					case TypeCode.UInt32: return unchecked((int)Unsafe.As<TEnum, uint>(ref value));
					case TypeCode.Int64: return unchecked((int)Unsafe.As<TEnum, long>(ref value));
					// Covers UInt64, the remaining underlying type an enum can have.
					default: return unchecked((int)Unsafe.As<TEnum, ulong>(ref value));
				}
			}
		}
	}

	public static class InstanceBag
	{
		/// <summary>The application's context object (used as the context of logged errors); null until set.</summary>
		public static UnityEngine.Object Application { get; set; }
	}

	public static class GameObjectExtensions
	{
		/// <summary>The "/"-joined names from the root of the hierarchy down to this object.</summary>
		public static string ExpensiveFullName(this GameObject gameObject)
		{
			if (gameObject == null)
				return "null";
			var builder = new StringBuilder(gameObject.name);
			for (var parent = gameObject.transform.parent; parent != null; parent = parent.parent)
				builder.Insert(0, '/').Insert(0, parent.name);
			return builder.ToString();
		}
	}

	public static class TransformScaleExtensions
	{
		/// <summary>The world scale of the parent (product of the ancestors' local scales); one at the root.</summary>
		public static Vector3 GetParentScaleIndependentOfOwnScale(this Transform transform)
		{
			var parent = transform.parent;
			// The componentwise product of the ancestors' local scales, ignoring rotation and the
			// object's own scale. Example: root (2,1,1) above parent (3,1,1) gives (6,1,1).
			return parent == null ? Vector3.one : Vector3.Scale(parent.GetParentScaleIndependentOfOwnScale(), parent.localScale);
		}
	}
}

namespace Moon.Diagnostics
{
	public static class Log
	{
		public static void Error(string message)
		{
			UnityEngine.Debug.LogError(message);
		}
	}
}

namespace Moon.Internal
{
	public enum ClipEntity
	{
		StartFrame,
	}
}
