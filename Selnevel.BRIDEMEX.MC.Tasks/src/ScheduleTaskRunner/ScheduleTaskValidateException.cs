/*
 * Declares a serializable exception that adds no members and passes its message, inner exception
 * or serialization data straight to Exception.
 */
using System;

namespace Selnevel.BRIDEMEX.MC.Tasks.ScheduleTaskRunner
{
    [Serializable]
    public class ScheduleTaskValidateException : Exception
    {
        public ScheduleTaskValidateException() { }
        public ScheduleTaskValidateException(string message) : base(message) { }
        public ScheduleTaskValidateException(string message, Exception inner) : base(message, inner) { }
        /// <summary>
        /// Rebuilds the exception from serialized data. Serialization calls this constructor
        /// because of the Serializable attribute, and being protected keeps it for that and for
        /// subclasses.
        /// </summary>
        protected ScheduleTaskValidateException(
          System.Runtime.Serialization.SerializationInfo serializationInfo,
          System.Runtime.Serialization.StreamingContext streamingContext) : base(serializationInfo, streamingContext) { }
    }
}
