using System;

namespace Moon
{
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
	public class DynamicDataResolver
	{
	}

	public interface IDynamicDataProvider
	{
	}

	public interface IMoonTypeResolver
	{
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

		public HelpAttribute(string text, MessageType type = MessageType.Info)
		{
			Text = text;
			Type = type;
		}
	}
}
