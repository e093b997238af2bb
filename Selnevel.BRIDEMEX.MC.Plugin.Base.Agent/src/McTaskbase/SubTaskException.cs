using System;
using System.Runtime.Serialization;
using System.Security.Permissions;

namespace Selnevel.BRIDEMEX.MC.Plugin.Base.Agent.McTaskbase
{
    /// <summary>
    /// Represents exceptions thrown by Subtasks
    /// </summary>
    [Serializable]
    public class SubTaskException : Exception
    {
        /// <summary>
        /// Initializes a new instance of the SubTaskException class
        /// </summary>
        /// <param name="message">Exception message text</param>
        public SubTaskException(string message)
            : base(message)
        {
        }

        /// <summary>
        /// Initializes a new instance of the SubTaskException class
        /// </summary>
        /// <param name="message">Exception message text</param>
        /// <param name="e">Nested exception</param>
        public SubTaskException(string message, Exception e)
            : base(message, e)
        {
        }

        /// <summary>
        /// Initializes a new instance of the SubTaskException class
        /// </summary>
        /// <param name="info">SerializationInfo</param>
        /// <param name="context">StreamingContext</param>
        [SecurityPermission(SecurityAction.Demand, SerializationFormatter = true)]
        protected SubTaskException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        /// <summary>
        /// Initializes a new instance of the SubTaskException class
        /// </summary>
        public SubTaskException()
        {
        }
    }
}
