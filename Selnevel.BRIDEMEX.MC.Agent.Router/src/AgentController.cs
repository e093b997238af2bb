/*
 * Keeps one shared Routing, built on first read of Instance, where AgentController objects are
 * registered by name through the generic base class's AddInstance.
 */
using Selnevel.BRIDEMEX.MC.Commons.ReflectionUtils;

namespace Selnevel.BRIDEMEX.MC.Agent.Router
{
    public abstract class AgentController
    {
        protected AgentController()
        {
        }
    }

    /// <summary>
    /// class Routing
    /// the singleton to register/dispatch API call
    /// </summary>
    public class Routing : Routing<AgentController>
    {
        private static NLog.Logger s_logger = NLog.LogManager.GetCurrentClassLogger();
        private static Routing s_instance;
        private Routing() : base("Controller")
        {
            s_logger.Info("routing constructor.");
        }

        public static Routing Instance
        {
            get
            {
                // Created on first access; every later read returns the same object.
                if (s_instance == null)
                {
                    s_instance = new Routing();
                }

                return s_instance;
            }
        }

        public void AddController(string name, AgentController controller)
        {
            // Registration is passed straight to the base class, which decides how a repeated name
            // is handled.
            AddInstance(name, controller);
        }
    }
}
