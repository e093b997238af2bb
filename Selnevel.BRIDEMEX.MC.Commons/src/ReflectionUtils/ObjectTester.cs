using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Selnevel.BRIDEMEX.MC.Commons.ReflectionUtils
{
	/// <summary>
	/// Tests one value of an object, found by a dotted property path (e.g. "NewStatus.Status"), against Values.
	/// Values are strings: numbers compare as numbers, enums by name or by number, the rest as text.
	/// </summary>
	public class ValueTester
	{
		/// <summary>
		/// GREATER_THAN, LESS_THAN, GREATER_EQUAL and LESS_EQUAL name the operators by the wording the notification mails give them.
		/// </summary>
		public enum Op
		{
			Eeq, Neq, Gt, Lt, Gteq, Lteq, Contain, StartWith, EndWith, Between, In,
			GREATER_THAN = Gt, LESS_THAN = Lteq, GREATER_EQUAL = Gteq, LESS_EQUAL = Lt
		}

		public string Name { get; set; }

		public Op Operator { get; set; }

		public string[] Values { get; set; }

		public bool Test(object i_obj)
		{
			object value = i_obj;
			foreach (var name in (Name ?? "").Split('.'))
			{
				if (value == null) return false;
				var prop = value.GetType().GetProperty(name);
				if (prop == null) return false;
				value = prop.GetValue(value);
			}
			if (value == null || Values == null || Values.Length == 0) return false;
			switch (Operator)
			{
				case Op.Eeq: return Compare(value, Values[0]) == 0;
				case Op.Neq: return Compare(value, Values[0]) != 0;
				case Op.Gt: return Compare(value, Values[0]) > 0;
				case Op.Lt: return Compare(value, Values[0]) < 0;
				case Op.Gteq: return Compare(value, Values[0]) >= 0;
				case Op.Lteq: return Compare(value, Values[0]) <= 0;
				case Op.Contain: return value.ToString().Contains(Values[0]);
				case Op.StartWith: return value.ToString().StartsWith(Values[0]);
				case Op.EndWith: return value.ToString().EndsWith(Values[0]);
				case Op.Between: return Values.Length > 1 && Compare(value, Values[0]) >= 0 && Compare(value, Values[1]) <= 0;
				case Op.In: return Values.Any(v => Compare(value, v) == 0);
				default: return false;
			}
		}

		private static int Compare(object i_value, string i_text)
		{
			if (i_value is Enum)
			{
				if (Enum.GetNames(i_value.GetType()).Contains(i_text))
					return string.CompareOrdinal(i_value.ToString(), i_text) == 0 ? 0 : 1;
				i_value = Convert.ToInt64(i_value);
			}
			if (double.TryParse(Convert.ToString(i_value, CultureInfo.InvariantCulture), NumberStyles.Float, CultureInfo.InvariantCulture, out var a)
				&& double.TryParse(i_text, NumberStyles.Float, CultureInfo.InvariantCulture, out var b))
				return a.CompareTo(b);
			return string.CompareOrdinal(i_value.ToString(), i_text);
		}
	}

	/// <summary>
	/// Tests the elements of the collection the property Name of an object holds: AndAlso passes when one element passes every tester.
	/// </summary>
	public class CollectionTester
	{
		public enum Op
		{
			AndAlso
		}

		public string Name { get; set; }

		public Op Operator { get; set; }

		public ValueTester[] Testers { get; set; }

		public bool Test(object i_obj)
		{
			var items = i_obj?.GetType().GetProperty(Name ?? "")?.GetValue(i_obj) as IEnumerable;
			return items != null && items.Cast<object>().Any(item => (Testers ?? new ValueTester[0]).All(t => t.Test(item)));
		}
	}

	/// <summary>
	/// Passes when all its value testers and all its collection testers pass.
	/// </summary>
	public class ObjectTester
	{
		public ValueTester[] ValueTesters { get; set; }

		public CollectionTester[] CollectionTesters { get; set; }

		public bool Test(object i_obj)
		{
			return (ValueTesters ?? new ValueTester[0]).All(t => t.Test(i_obj))
				&& (CollectionTesters ?? new CollectionTester[0]).All(t => t.Test(i_obj));
		}
	}
}
