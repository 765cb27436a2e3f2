/*
 * Declares, inside the System namespaces, attribute types that the C# compiler recognises by full
 * name: nullable member analysis, compiler feature requirements and caller argument text. This
 * lets those features work where the runtime library lacks the types.
 */
#pragma warning disable

#region Attributes

namespace System.Diagnostics.CodeAnalysis
{
	[System.AttributeUsage(System.AttributeTargets.Method | System.AttributeTargets.Property, Inherited = false, AllowMultiple = true)]
	internal sealed class MemberNotNullAttribute(string member, params string[] members) : Attribute {
		/// <summary>
		/// Joins the first name with the rest, so the list always holds at least one member name.
		/// </summary>
		public string[] Members { get; } = [member, .. members];
	}
	[System.AttributeUsage(System.AttributeTargets.Method | System.AttributeTargets.Property, Inherited = false, AllowMultiple = true)]
	internal sealed class MemberNotNullWhenAttribute(bool returnValue, string member, params string[] members) : Attribute {
		public bool ReturnValue { get; } = returnValue;
		public string[] Members { get; } = [member, .. members];
	}
}

namespace System.Runtime.CompilerServices
{
	[System.AttributeUsage(System.AttributeTargets.All, AllowMultiple = true, Inherited = false)]
	internal sealed class CompilerFeatureRequiredAttribute(string featureName) : Attribute {
		public string FeatureName { get; } = featureName;
		public bool IsOptional { get; set; }
		public const string RefStructs = nameof(RefStructs);
		public const string RequiredMembers = nameof(RequiredMembers);
	}
	[System.AttributeUsage(System.AttributeTargets.Parameter, AllowMultiple = false, Inherited = false)]
	internal sealed class CallerArgumentExpressionAttribute(string parameterName) : Attribute {
		public string ParameterName { get; } = parameterName;
	}
}

#endregion
