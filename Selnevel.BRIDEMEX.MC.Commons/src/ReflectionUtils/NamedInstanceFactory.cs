using System;
using System.Linq;

namespace Selnevel.BRIDEMEX.MC.Commons.ReflectionUtils
{
	/// <summary>
	/// Creates implementations of T by short name: a class named "Name" + postfix is found as
	/// "Name" (e.g. "PrinterDiscovery" for PrinterDiscoveryTaskRunner with postfix "TaskRunner").
	/// Classes not ending in the postfix are left out. With genuses given, only classes whose
	/// namespace has one of them as a part are taken.
	/// </summary>
	public class NamedInstanceFactory<T> : InstanceFactory<T> where T : class
	{
		public NamedInstanceFactory(string i_postfix, params string[] i_genuses)
			: base(t => NameOf(t, i_postfix ?? "", i_genuses))
		{
		}

		private static string NameOf(Type i_type, string i_postfix, string[] i_genuses)
		{
			if (!i_type.Name.EndsWith(i_postfix, StringComparison.Ordinal))
				return null;
			if (i_genuses != null && i_genuses.Length != 0
				&& !(i_type.Namespace ?? "").Split('.').Intersect(i_genuses).Any())
				return null;
			return i_type.Name.Substring(0, i_type.Name.Length - i_postfix.Length);
		}
	}
}
