using System;
using System.Linq;
using System.Reflection;

namespace Selnevel.BRIDEMEX.MC.Commons.DbUtils
{
	/// <summary>
	/// Kind of value a filterable column holds; _unknown marks a property that cannot be filtered.
	/// </summary>
	public enum DataType
	{
		_unknown,
		Int,
		Long,
		Double,
		DateTime,
		String,
		Boolean,
		Id,
		Byte
	}

	/// <summary>
	/// A filterable column: Name is the (dotted) property path, Type its kind.
	/// </summary>
	public class DbColumn
	{
		public string Name { get; set; }

		public DataType Type { get; set; }
	}

	/// <summary>
	/// Gives a property another filter key (Name) and/or data type than its own.
	/// </summary>
	[AttributeUsage(AttributeTargets.Property)]
	public class FilterDataMapAttribute : Attribute
	{
		public string Name { get; set; }

		public DataType DataType { get; set; } = DataType._unknown;
	}

	/// <summary>
	/// Names a static string-to-string method of a type that turns filter values into the
	/// property's stored form (e.g. an IPv4 address into its number).
	/// </summary>
	[AttributeUsage(AttributeTargets.Property)]
	public class FilterConverterAttribute : Attribute
	{
		public FilterConverterAttribute(Type i_type, string i_methodName)
		{
			var method = i_type.GetMethod(i_methodName, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static,
				null, new[] { typeof(string) }, null);
			Converter = (Func<string, string>)Delegate.CreateDelegate(typeof(Func<string, string>), method);
		}

		public Func<string, string> Converter { get; }
	}
}
