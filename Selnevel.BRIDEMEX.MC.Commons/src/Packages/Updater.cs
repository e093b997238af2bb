using System.Collections.Generic;
using System.Linq;
using NLog;

namespace Selnevel.BRIDEMEX.MC.Commons.Packages
{
    /// <summary>
    /// Runs the chain of update steps that starts at a package's previous version.
    /// </summary>
    public class Updater
    {
        private static readonly Logger s_logger = LogManager.GetCurrentClassLogger();

        private readonly IEnumerable<UpdateDef> m_updates;

        public Updater(IEnumerable<UpdateDef> i_updates)
        {
            m_updates = i_updates ?? Enumerable.Empty<UpdateDef>();
        }

        /// <summary>
        /// Runs the step from i_version, then the step from its To, and so on until no step
        /// starts at the reached version.
        /// </summary>
        public void Update(string i_version)
        {
            var version = i_version;
            UpdateDef step;
            while ((step = m_updates.FirstOrDefault(u => u.From == version)) != null)
            {
                s_logger.Info("update from {0} to {1}", step.From, step.To);
                step.Action?.Invoke();
                version = step.To;
            }
        }
    }
}
