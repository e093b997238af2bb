using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using Newtonsoft.Json;

namespace Selnevel.BRIDEMEX.MC.Commons.ReflectionUtils
{
	/// <summary>
	/// Marks a method that Routing may call.
	/// </summary>
	[AttributeUsage(AttributeTargets.Method)]
	public class RoutableAttribute : Attribute
	{
	}

	/// <summary>
	/// In-process calls by controller name and operation. A controller is an instance added under
	/// a name, or else the T class named name + postfix, created once on first call. Only methods
	/// marked [Routable] are called.
	/// </summary>
	public class Routing<T> where T : class
	{
		private readonly NamedInstanceFactory<T> m_factory;
		private readonly ConcurrentDictionary<string, T> m_instances = new ConcurrentDictionary<string, T>();

		public Routing(string i_postfix)
		{
			m_factory = new NamedInstanceFactory<T>(i_postfix);
		}

		protected void AddInstance(string i_name, T i_instance)
		{
			m_instances[i_name] = i_instance;
		}

		private T InstanceOf(string i_name)
		{
			return m_instances.GetOrAdd(i_name, n => m_factory.Create(n));
		}

		/// <summary>
		/// The method is chosen by name, number of arguments and their types (a null argument fits
		/// any parameter that can be null).
		/// </summary>
		private object Call(string i_controller, string i_operation, params object[] i_args)
		{
			var instance = InstanceOf(i_controller);
			var method = Routables(instance, i_operation, i_args.Length).FirstOrDefault(m =>
				m.GetParameters().Select((p, i) => i_args[i] == null
					? !p.ParameterType.IsValueType || Nullable.GetUnderlyingType(p.ParameterType) != null
					: p.ParameterType.IsAssignableFrom(i_args[i].GetType())).All(b => b));
			if (method == null)
				throw new MissingMethodException(i_controller, i_operation);
			return Invoke(method, instance, i_args);
		}

		private static IEnumerable<MethodInfo> Routables(object i_instance, string i_operation, int i_count)
		{
			return i_instance.GetType().GetMethods(BindingFlags.Public | BindingFlags.Instance)
				.Where(m => m.Name == i_operation && m.GetParameters().Length == i_count
					&& m.IsDefined(typeof(RoutableAttribute), true));
		}

		private static object Invoke(MethodInfo i_method, object i_instance, object[] i_args)
		{
			try
			{
				return i_method.Invoke(i_instance, i_args);
			}
			catch (TargetInvocationException e) when (e.InnerException != null)
			{
				ExceptionDispatchInfo.Capture(e.InnerException).Throw();
				throw;
			}
		}

		public void ActionCall(string i_controller, string i_operation, params object[] i_args)
		{
			Call(i_controller, i_operation, i_args ?? new object[] { null });
		}

		public void ActionCall<T1>(string i_controller, string i_operation, T1 i_arg1)
		{
			Call(i_controller, i_operation, i_arg1);
		}

		public TResult FuncCall<TResult>(string i_controller, string i_operation)
		{
			return (TResult)Call(i_controller, i_operation);
		}

		public TResult FuncCall<T1, TResult>(string i_controller, string i_operation, T1 i_arg1)
		{
			return (TResult)Call(i_controller, i_operation, i_arg1);
		}

		public TResult FuncCall<T1, T2, TResult>(string i_controller, string i_operation, T1 i_arg1, T2 i_arg2)
		{
			return (TResult)Call(i_controller, i_operation, i_arg1, i_arg2);
		}

		public TResult FuncCall<T1, T2, T3, TResult>(string i_controller, string i_operation, T1 i_arg1, T2 i_arg2, T3 i_arg3)
		{
			return (TResult)Call(i_controller, i_operation, i_arg1, i_arg2, i_arg3);
		}

		public TResult FuncCall<T1, T2, T3, T4, TResult>(string i_controller, string i_operation, T1 i_arg1, T2 i_arg2, T3 i_arg3, T4 i_arg4)
		{
			return (TResult)Call(i_controller, i_operation, i_arg1, i_arg2, i_arg3, i_arg4);
		}

		/// <summary>
		/// Each argument is JSON text of one parameter (as sent in agent notifications); a null
		/// array means no arguments. The first routable method whose parameters read them is called.
		/// </summary>
		public void SerializedActionCall(string i_controller, string i_operation, string[] i_args)
		{
			i_args = i_args ?? new string[0];
			var instance = InstanceOf(i_controller);
			foreach (var method in Routables(instance, i_operation, i_args.Length))
			{
				object[] args;
				try
				{
					args = method.GetParameters().Select((p, i) => JsonConvert.DeserializeObject(i_args[i], p.ParameterType)).ToArray();
				}
				catch (JsonException)
				{
					continue;
				}
				Invoke(method, instance, args);
				return;
			}
			throw new MissingMethodException(i_controller, i_operation);
		}
	}
}
