/*
 * Declares name aliases for properties and a reflection helper that gathers public instance
 * properties along a type's base chain.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace dorsato.ToolBox
{
	/// <summary>
	/// AllowMultiple lets one property carry several aliases, which FindPropertyForName matches
	/// ignoring case.
	/// </summary>
	[AttributeUsage(AttributeTargets.Property, AllowMultiple = true)]
	public class PropertyNamesAttribute : Attribute
	{
		string _name;
		public PropertyNamesAttribute(string name)
		{
			_name = name;
		}

		public string Name { get { return _name; } set { _name = value; } }
	}

	public static class ReflectionHelpers
	{
		/// <summary>
		/// Derived properties come first; recursion stops at the first base type from a global
		/// assembly cache assembly, so those framework base classes add nothing.
		/// </summary>
		public static PropertyInfo[] GetPublicPropertiesForTypeHierarchy(this Type type)
		{
			List<PropertyInfo> infos = new List<PropertyInfo>();
			if (type == null) return infos.ToArray();
			Type parentType = type.BaseType;

			infos.AddRange(type.GetProperties(BindingFlags.DeclaredOnly | BindingFlags.Public | BindingFlags.Instance));

			if (parentType != null && ! parentType.Assembly.GlobalAssemblyCache)
				infos.AddRange(GetPublicPropertiesForTypeHierarchy(parentType));

			return infos.ToArray();
		}
	}
}
