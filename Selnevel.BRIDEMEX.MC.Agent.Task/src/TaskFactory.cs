/*
 * Creates task instances by name through one shared static NamedInstanceFactory, built with the
 * "Task" postfix and optionally limited to the given genuses. It also lists the names whose
 * classes carry AutoStartAttribute. Init replaces the factory, and Create or GetAutoStartTaskNames
 * build one without genuses if Init was never called.
 */
using Selnevel.BRIDEMEX.MC.Commons.ReflectionUtils;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Selnevel.BRIDEMEX.MC.Agent.Task
{
    public static class TaskFactory
    {
        public static readonly string TaskClassPostfix = "Task";
        static NamedInstanceFactory<TaskBase> m_factory;
        public static void Init(params string[] genuses)
        {
            if (genuses != null && genuses.Any())
            {
                m_factory = new NamedInstanceFactory<TaskBase>(TaskClassPostfix, genuses);
            }
            else
            {
                m_factory = new NamedInstanceFactory<TaskBase>(TaskClassPostfix);
            }
        }

        public static TaskBase Create(string i_name)
        {
            if (m_factory == null)
            {
                Init(null);
            }

            return m_factory.Create(i_name);
        }

        internal static ICollection<string> GetAutoStartTaskNames()
        {
            if(m_factory == null)
            {
                Init(null);
            }

            var list = (from n in m_factory.Names
                       where HasAutoStartAttribute(m_factory.TypeOf(n))
                       select n).ToList();
            return list;
        }

        private static bool HasAutoStartAttribute(Type t)
        {
            // Attributes are compared by full type name, so an AutoStartAttribute loaded from
            // another copy of its assembly still counts.
            return t.CustomAttributes.Count(a => a.AttributeType.FullName == typeof(AutoStartAttribute).FullName) != 0;
        }
    }
}
