using System;
using System.Reflection;

namespace Moon
{
	/// <summary>
	/// Combine flags with |; None is the empty set.
	/// </summary>
	[Flags]
	public enum UsageRestrictionFlags
	{
		None = 0,
		Static = 1 << 0,
		Dynamic = 1 << 1,
		UnitTest = 1 << 2,
		SimulationEvent = 1 << 3,
		Required = 1 << 4,
	}

	/// <summary>Declares in which contexts a type may be used.</summary>
	[AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct, Inherited = false)]
	public sealed class UsageRestrictionAttribute : Attribute
	{
		public UsageRestrictionFlags Flags { get; }

		public UsageRestrictionAttribute(UsageRestrictionFlags flags)
		{
			Flags = flags;
		}
	}

	public enum DataProviderID
	{
		FloatAnimator,
	}

	/// <summary>Marks a class whose members export values under a data provider id.</summary>
	[AttributeUsage(AttributeTargets.Class, Inherited = false)]
	public sealed class DynamicDataExportClassAttribute : Attribute
	{
		public DataProviderID ProviderId { get; }

		public DynamicDataExportClassAttribute(DataProviderID providerId)
		{
			ProviderId = providerId;
		}
	}

	/// <summary>Exports a member's value under an index of its class' data provider.</summary>
	[AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
	public sealed class DynamicDataExportAttribute : Attribute
	{
		public int Index { get; }

		public DynamicDataExportAttribute(int index)
		{
			Index = index;
		}
	}

	/// <summary>Serialized resolver of a provider's exported data.</summary>
	[Serializable]
	public class DynamicDataResolver : IMoonTypeResolver
	{
		/// <summary>Index of the export it reads.</summary>
		public int Index;

		/// <summary>The value of the provider's member exported under <see cref="Index"/>; null when it exports none there.</summary>
		public object Resolve(IDynamicDataProvider provider)
		{
			// Scans public and non-public instance members on each call. A null provider scans
			// nothing and yields null. If several members share an index, the first one reflection
			// returns wins, and reflection does not define that order.
			foreach (MemberInfo member in provider?.GetType().GetMembers(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance) ?? Array.Empty<MemberInfo>())
			{
				if (member.GetCustomAttribute<DynamicDataExportAttribute>()?.Index == Index)
					return member is PropertyInfo property ? property.GetValue(provider) : (member as FieldInfo)?.GetValue(provider);
			}
			return null;
		}
	}

	public interface IDynamicDataProvider
	{
	}

	public interface IMoonTypeResolver
	{
		/// <summary>The value a provider exports, as this resolver reads it.</summary>
		object Resolve(IDynamicDataProvider provider);
	}

	public interface IMoonTypeResolveGetter
	{
		IMoonTypeResolver GetResolverForType<T>();
	}
}

namespace Moon.Attributes
{
	/// <summary>Shows a help box with the message above the field in the inspector.</summary>
	[AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
	public sealed class HelpAttribute : Attribute
	{
		public enum MessageType
		{
			None,
			Info,
			Warning,
			Error,
		}

		public string Text { get; }
		public MessageType Type { get; }

		/// <summary>
		/// Without a type, the message is shown as Info.
		/// </summary>
		public HelpAttribute(string text, MessageType type = MessageType.Info)
		{
			Text = text;
			Type = type;
		}
	}
}
