using System;
using NLog;

namespace Selnevel.BRIDEMEX.MC.CdsService.WS.Common
{
    /// <summary>
    /// The log of one SOAP call: every line carries the serial number of the device that called.
    /// </summary>
    public class CdsLogger
    {
        private static Logger s_logger = LogManager.GetLogger("CdsLogger");
        private readonly string m_prefix;

        public CdsLogger(string i_serialNumber)
        {
            m_prefix = "[" + i_serialNumber + "] ";
        }

        public void Trace(string i_message, params object[] i_args) { s_logger.Trace(m_prefix + i_message, i_args); }

        public void Info(string i_message, params object[] i_args) { s_logger.Info(m_prefix + i_message, i_args); }

        public void Warn(string i_message, params object[] i_args) { s_logger.Warn(m_prefix + i_message, i_args); }

        public void Warn(Exception i_exception) { s_logger.Warn(i_exception, m_prefix + i_exception?.Message); }

        public void Error(string i_message, params object[] i_args) { s_logger.Error(m_prefix + i_message, i_args); }

        public void Error(Exception i_exception) { s_logger.Error(i_exception, m_prefix + i_exception?.Message); }

        public void Error(Exception i_exception, string i_message, params object[] i_args) { s_logger.Error(i_exception, m_prefix + i_message, i_args); }
    }
}
