using NLog;

namespace Selnevel.BRIDEMEX.MC.Manager.Usage
{
    public abstract class UsageLogger
    {
        public const string LogPrefix = "#usage: ";
        public const string LogFormat = LogPrefix + "{0}";

        private static Logger s_logger { get; } = LogManager.GetLogger("Renrilio_Usage");

        public abstract void Log();

        /// <summary>
        /// Logs at Info level on the shared "Renrilio_Usage" logger, with klass and message separated by
        /// one space.
        /// </summary>
        public void Write(string klass, string message)
        {
            s_logger.Info(klass + " " + message);
        }
    }
}
