/*
 * Carries an HTTP status code, and optionally an Index, alongside the exception message so
 * controllers can report failures with a chosen status. Constructors without a status leave Status
 * at 0, and Index stays -1 unless the three-argument constructor sets it. Both values survive
 * serialization because GetObjectData writes them under the keys the protected constructor reads
 * back.
 */
using System;
using System.Net;
using System.Runtime.Serialization;
using System.Security.Permissions;
using System.Security.Principal;

namespace Selnevel.BRIDEMEX.MC.Manager.WebApp.Libraries
{
    [Serializable]
    public class McWebApiException : Exception
    {
        public int Index { get; private set; } = -1;

        public McWebApiException()
        {
        }

        public McWebApiException(string message) : base(message)
        {
        }

        public McWebApiException(string message, Exception innerException) : base(message, innerException)
        {
        }

        public McWebApiException(HttpStatusCode status, string msg, int index) : base(msg)
        {
            Status = status;
            Index = index;
        }

        /// <summary>
        /// Delegates with an empty message, so Message is an empty string rather than the base
        /// class's default text.
        /// </summary>
        public McWebApiException(HttpStatusCode code) : this(code, "")
        {
        }

        public McWebApiException(HttpStatusCode code, string msg) : base(msg)
        {
            Status = code;
        }

        [SecurityPermission(SecurityAction.Demand, SerializationFormatter = true)]
        protected McWebApiException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
            // These keys must match those written in GetObjectData, or deserialization fails.
            Status = (HttpStatusCode)info.GetValue("Status", typeof(HttpStatusCode));
            Index = (int)info.GetValue("Index", typeof(int));
        }

        public HttpStatusCode Status { get; private set; }

        [SecurityPermission(SecurityAction.Demand, SerializationFormatter = true)]
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            info.AddValue("Status", Status);
            info.AddValue("Index", Index);
        }
    }
}
