/*
 * Exception that carries the HTTP status a failed request should return; an exception filter turns
 * it into a JSON error response with that status.
 */
using System;
using System.Net;
using System.Runtime.Serialization;
using System.Security.Permissions;

namespace Selnevel.BRIDEMEX.MC.SelfHostHTTPServer
{
    [Serializable]
    public sealed class AgentWebApiException : Exception, ISerializable
    {
        public AgentWebApiException(HttpStatusCode code, string msg)
            : base(msg)
        {
            Status = code;
        }

        public HttpStatusCode Status { get; private set; }

        [SecurityPermissionAttribute(SecurityAction.Demand, SerializationFormatter = true)]
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            // Adds the status beside the base fields so it is kept when the exception is
            // serialized.
            info.AddValue("Status", Status);
        }
    }
}
