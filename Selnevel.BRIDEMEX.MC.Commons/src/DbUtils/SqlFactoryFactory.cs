/*
 * Creates the SqlFactory registered under SqlConnectionString.InstanceName. Any exception,
 * including one from reading that name, yields null instead of propagating.
 */
using System;

using Selnevel.BRIDEMEX.MC.Commons.ReflectionUtils;

namespace Selnevel.BRIDEMEX.MC.Commons.DbUtils {
	static class SqlFactoryFactory {

		private static NamedInstanceFactory<SqlFactory> s_factory =
			new NamedInstanceFactory<SqlFactory>("Factory");

		public static SqlFactory CreateFactory() {
			try {
				return s_factory.Create(SqlConnectionString.InstanceName);
			} catch (Exception) {
				return default(SqlFactory);
			}
		}
	}
}
