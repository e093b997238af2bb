/*
 * Builds a map from filter keys to DbColumn entries for the public properties of a type, and
 * optionally a parallel map from the same keys to string converters. Properties marked NotMapped
 * are skipped. A key comes from a FilterDataMapAttribute name or the property name. The column
 * type comes from the attribute or from a table of CLR types. A foreign-key property whose type
 * yields no column is mapped recursively, and its entries are merged in under dotted keys and
 * dotted property paths. On a duplicate key the first entry added is kept.
 */
using Selnevel.BRIDEMEX.MC.Commons.DbUtils;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations.Schema;
using System.Linq;
using System.Reflection;

namespace Selnevel.BRIDEMEX.MC.Commons.DbUtils {
	public static class MapFactory {


		/// <summary>
		/// Only exact keys match, except that TypeToDataType sends enum types to Int before it
		/// looks here. uint and ulong share Long, and float widens to Double.
		/// </summary>
		private static Dictionary<Type, DataType> TypeToDataTypeMap = new Dictionary<Type, DataType>() {
          {typeof(int) , DataType.Int},
          {typeof(uint) , DataType.Long},
		  {typeof(long) , DataType.Long},
          {typeof(ulong) , DataType.Long},
          {typeof(float) , DataType.Double},
          {typeof(double) , DataType.Double},
          {typeof(DateTime) , DataType.DateTime},
          {typeof(string) , DataType.String},
          {typeof(bool) , DataType.Boolean},
          {typeof(Guid) , DataType.Id},
          {typeof(Enum) , DataType.Int},
          {typeof(byte) , DataType.Byte},
        };

		/// <summary>
		/// Adds to the dictionaries the caller passes and never clears them. Keys already present
		/// are not overwritten. When o_converters is null, no converters are collected at any
		/// depth.
		/// </summary>
		public static void CreateMap(Type type, IDictionary<string, DbColumn> o_map,
			IDictionary<string, Func<string, string>> o_converters = null) {
			CreateMap(type, o_map, o_converters, new HashSet<Type>());
		}

		private static void CreateMap(Type type, IDictionary<string, DbColumn> o_map,
			IDictionary<string, Func<string, string>> o_converters, HashSet<Type> visiting) {
			if (o_map == null || type == null)
				return;
			visiting.Add(type);
			foreach (var prop in type.GetProperties()) {
				if (prop.GetCustomAttributes(typeof(NotMappedAttribute), true).Any())
					continue;
				var key = GetFilterKey(prop);
				var col = GetFilterDbColumn(prop);
				// Only unmappable foreign-key properties are recursed into, so a foreign key of a
				// mapped scalar type stays a plain column. A type already on the current path is
				// not entered again.
				if (col == null && prop.GetCustomAttributes<ForeignKeyAttribute>(true).Any() && !visiting.Contains(prop.PropertyType)) {
					var map = new Dictionary<string, DbColumn>();
					// A nested converter map is created only when the caller asked for converters,
					// so recursion collects converters only then.
					var converters = o_converters == null ? null : new Dictionary<string, Func<string, string>>();
					CreateMap(prop.PropertyType, map, converters, visiting);
					MergeMap(prop, key, o_map, o_converters, map, converters);
				} else {
					if (col != null && !o_map.ContainsKey(key))
						o_map.Add(key, col);
					if (o_converters != null) {
						var converter = GetFilterConverter(prop);
						if (converter != null && !o_converters.ContainsKey(key))
							o_converters.Add(key, converter);
					}
				}
			}
			// The type is removed once its properties are done, so two sibling properties of the
			// same type each get their nested columns; only a type that recurs on one path is cut
			// off.
			visiting.Remove(type);
		}

		/// <summary>
		/// The first FilterDataMapAttribute's DataType wins unless it is _unknown, in which case
		/// the CLR type decides. The column Name is always the property name, never the filter key.
		/// A null result is what makes CreateMap recurse into foreign-key properties.
		/// </summary>
		public static DbColumn GetFilterDbColumn(PropertyInfo pi) {
			if (pi == null)
				return null;
			var type = DataType._unknown;
			var attrs = pi.GetCustomAttributes<FilterDataMapAttribute>(true);
			if (attrs.Any())
				type = attrs.ElementAt(0).DataType;
			if (type == DataType._unknown)
				type = TypeToDataType(pi.PropertyType);
			if (type != DataType._unknown) {
				return new DbColumn {
					Name = pi.Name,
					Type = type
				};
			}
			return null;
		}

		/// <summary>
		/// For example, a property Title with an attribute Name of "t" gets the key "t" but, from
		/// GetFilterDbColumn, the column Name "Title". An empty or missing attribute name falls
		/// back to "Title".
		/// </summary>
		public static string GetFilterKey(PropertyInfo pi) {
			if (pi == null)
				return null;
			string key = null;
			var attrs = pi.GetCustomAttributes<FilterDataMapAttribute>(true);
			if (attrs.Any())
				key = attrs.ElementAt(0).Name;
			if (!string.IsNullOrEmpty(key))
				return key;
			return pi.Name;
		}

		/// <summary>
		/// Uses the first FilterConverterAttribute only. A null member or a member with no such
		/// attribute yields null.
		/// </summary>
		public static Func<string, string> GetFilterConverter(MemberInfo mi) {
			var attrs = mi?.GetCustomAttributes<FilterConverterAttribute>(true);
			if (attrs != null && attrs.Any())
				return attrs.ElementAt(0).Converter;
			return null;
		}

		/// <summary>
		/// Prefixes nested keys with the outer key and nested column names with the outer property
		/// name. For example, key "owner" on property Owner with a nested entry "name" whose column
		/// is Name becomes key "owner.name" and column "Owner.Name". Deeper levels chain, because
		/// inner maps are already prefixed when they are merged.
		/// </summary>
		private static void MergeMap(PropertyInfo prop, string key, IDictionary<string, DbColumn> o_map,
			IDictionary<string, Func<string, string>> o_converters, Dictionary<string, DbColumn> map,
			Dictionary<string, Func<string, string>> converters) {
			if (o_map != null)
				map?.Keys.ToList().ForEach(k => {
					DbColumn col = map[k];
					// The nested DbColumn is renamed in place. It was created fresh by the
					// recursive call and belongs only to this merge.
					col.Name = prop.Name + '.' + col.Name;
					var name = key + '.' + k;
					if (!o_map.ContainsKey(name))
						o_map.Add(name, col);
				});
			if (o_converters != null)
				converters?.Keys.ToList().ForEach(k => {
					var name = key + '.' + k;
					if (!o_converters.ContainsKey(name))
						o_converters.Add(key + '.' + k, converters[k]);
				});
		}

		public static DataType TypeToDataType(Type type) {
			// An enum type's BaseType is System.Enum, so every enum maps to Int whatever its
			// underlying type.
			if (type?.BaseType == typeof(Enum))
				return DataType.Int;
			if (!TypeToDataTypeMap.ContainsKey(type))
				return DataType._unknown;
			return TypeToDataTypeMap[type];
		}
	}
}
