/*
 * Every call to Create hands the name unchanged to one static InstanceFactory<SubtaskBase>, which
 * all callers share.
 */
using System.Threading.Tasks;

using Selnevel.BRIDEMEX.MC.Commons.ReflectionUtils;

namespace Selnevel.BRIDEMEX.MC.Agent.Task
{
    public static class SubtaskFactory
    {
        private static InstanceFactory<SubtaskBase> m_factory = new InstanceFactory<SubtaskBase>();

        public static SubtaskBase Create(string i_name)
        {
            return m_factory.Create(i_name);
        }
    }
}
