/*
 * Thin wrappers over System.Reflection that fix the binding flags to public members, instance or
 * static, including members inherited from base types.
 */
using System;
using System.Reflection;

internal static class Reflection {
	/// <summary>
	/// Throws AmbiguousMatchException when more than one public property has this name, such as
	/// overloaded indexers.
	/// </summary>
	internal static PropertyInfo GetProperty(Type type, string name) {
		return type.GetProperty(name, BindingFlags.Public | BindingFlags.Instance | BindingFlags.FlattenHierarchy);
	}

	internal static PropertyInfo[] GetProperties(Type type) {
		return type.GetProperties(BindingFlags.Public | BindingFlags.Instance | BindingFlags.FlattenHierarchy);
	}

	internal static bool IsSubclassOf(Type type, Type baseType) {
		return type.IsSubclassOf(baseType);
	}

	internal static object[] GetCustomAttributes(PropertyInfo property, Type type, bool inherit) {
		return property.GetCustomAttributes(type, inherit);
	}

	internal static object InvokeMember(Type type, string name, object target, object[] args) {
		return InvokeMember(type, name, target, null, args);
	}

	/// <summary>
	/// Uses the default binder, which picks the overload from the runtime types of args; a missing
	/// or ambiguous method throws from Type.InvokeMember.
	/// </summary>
	internal static object InvokeMember(Type type, string name, object target, Type[] argTypes, object[] args) {
		return type.InvokeMember(name, BindingFlags.Public | BindingFlags.Instance | BindingFlags.FlattenHierarchy | BindingFlags.InvokeMethod, null, target, args);
	}

	internal static object InvokeStaticMember(Type type, string name, object[] args) {
		return InvokeStaticMember(type, name, null, args);
	}

	/// <summary>
	/// FlattenHierarchy lets this find public static methods declared on base types.
	/// </summary>
	internal static object InvokeStaticMember(Type type, string name, Type[] argTypes, object[] args) {
		return type.InvokeMember(name, BindingFlags.Public | BindingFlags.Static | BindingFlags.FlattenHierarchy | BindingFlags.InvokeMethod, null, null, args);
	}
}
