using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Selnevel.BRIDEMEX.MC.Commons.ReflectionUtils
{
	/// <summary>
	/// Finds every concrete implementation of T (but a class's private helpers) in the assemblies loaded in the AppDomain and
	/// creates them by name; a name is the type's full name.
	/// </summary>
	public class InstanceFactory<T> where T : class
	{
		private readonly Func<Type, string> m_namer;
		private IDictionary<string, Type> m_types;
		private int m_assemblyCount;

		public InstanceFactory() : this(t => t.FullName)
		{
		}

		/// <summary>
		/// The namer gives the name of a type, or null to leave the type out.
		/// </summary>
		protected InstanceFactory(Func<Type, string> i_namer)
		{
			m_namer = i_namer;
		}

		/// <summary>
		/// Looked up again whenever the AppDomain has loaded more assemblies since the last look.
		/// The first type found for a name wins.
		/// </summary>
		private IDictionary<string, Type> Types
		{
			get
			{
				var assemblies = AppDomain.CurrentDomain.GetAssemblies();
				if (m_types != null && assemblies.Length == m_assemblyCount)
					return m_types;
				var types = new Dictionary<string, Type>();
				foreach (var type in assemblies.Where(a => !a.IsDynamic && !a.GlobalAssemblyCache).SelectMany(LoadableTypes))
				{
					if (!type.IsClass || type.IsAbstract || type.IsNestedPrivate || type.ContainsGenericParameters || type == typeof(T)
						|| !Fits(type))
						continue;
					var name = m_namer(type);
					if (name != null && !types.ContainsKey(name))
						types.Add(name, type);
				}
				m_assemblyCount = assemblies.Length;
				return m_types = types;
			}
		}

		/// <summary>
		/// A type whose members need an assembly that isn't here can't be T's.
		/// </summary>
		private static bool Fits(Type i_type)
		{
			try
			{
				return typeof(T).IsAssignableFrom(i_type);
			}
			catch (TypeLoadException)
			{
				return false;
			}
		}

		private static IEnumerable<Type> LoadableTypes(Assembly i_assembly)
		{
			try
			{
				return i_assembly.GetTypes();
			}
			catch (ReflectionTypeLoadException e)
			{
				return e.Types.Where(t => t != null);
			}
		}

		public ICollection<string> Names => Types.Keys;

		/// <summary>
		/// Null for an unknown name.
		/// </summary>
		public Type TypeOf(string i_name)
		{
			Type type;
			return i_name != null && Types.TryGetValue(i_name, out type) ? type : null;
		}

		/// <summary>
		/// The arguments go to the constructor that fits them. An unknown name throws
		/// KeyNotFoundException.
		/// </summary>
		public T Create(string i_name, params object[] i_args)
		{
			var type = TypeOf(i_name);
			if (type == null)
				throw new KeyNotFoundException($"no {typeof(T).Name} named '{i_name}'.");
			return (T)Activator.CreateInstance(type, i_args);
		}
	}
}
