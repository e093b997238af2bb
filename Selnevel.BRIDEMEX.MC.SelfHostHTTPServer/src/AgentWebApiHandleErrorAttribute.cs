using Newtonsoft.Json;
using System;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Web.Http.Filters;

namespace Selnevel.BRIDEMEX.MC.SelfHostHTTPServer
{
    /// <summary>
    /// The class to describe error content.
    /// </summary>
    public class ErrorContent
    {
        /// <summary>
        /// Name of the header the error filter puts on its responses. AuthMessageHandler leaves an
        /// error body alone only if this header holds exactly one GUID.
        /// </summary>
        internal const string AgentResponseHeader = "X-Selnevel-CCA";

        /// <summary>
        /// Constructor of ErrorContent.
        /// </summary>
        /// <param name="status">The status field.</param>
        /// <param name="msg">The message field.</param>
        public ErrorContent(int status, string msg)
        {
            Status = status;
            Message = msg;
        }

        internal ErrorContent(AgentWebApiException e)
        {
            Status = (int)e.Status;
            Message = e.Message;
        }

        internal ErrorContent(HttpStatusCode status, string msg)
        {
            Status = (int)status;
            Message = msg;
        }

        /// <summary>
        /// The JSON field names are lower case: "status" and "message".
        /// </summary>
        [JsonProperty(PropertyName = "status")]
        public int Status { get; private set; }

        [JsonProperty(PropertyName = "message")]
        public string Message { get; private set; }
    }

    /// <summary>
    /// This attribute handles all exceptions on agent HTTP server.
    /// </summary>
    public class AgentWebApiHandleErrorAttribute : ExceptionFilterAttribute
    {
        /// <summary>
        /// This method handle the exceptions.
        /// </summary>
        /// <param name="actionExecutedContext">The execut context of filter.</param>
        public override void OnException(HttpActionExecutedContext actionExecutedContext)
        {
            // Any exception that is not an AgentWebApiException becomes 400 Bad Request with that
            // exception's message.
            AgentWebApiException e = actionExecutedContext.Exception is AgentWebApiException ?
                actionExecutedContext.Exception as AgentWebApiException :
                new AgentWebApiException(HttpStatusCode.BadRequest, actionExecutedContext.Exception.Message);
            actionExecutedContext.Response = new HttpResponseMessage(e.Status);
            actionExecutedContext.Response.Content = new StringContent(
                JsonConvert.SerializeObject(new ErrorContent(e)),
                Encoding.UTF8,
                "application/json"
            );
            // A fresh GUID marks the body as an ErrorContent already, so AuthMessageHandler does
            // not replace it.
            actionExecutedContext.Response.Headers.Add(ErrorContent.AgentResponseHeader, Guid.NewGuid().ToString());
        }
    }
}
