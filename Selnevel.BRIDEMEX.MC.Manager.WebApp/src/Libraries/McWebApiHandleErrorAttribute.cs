/*
 * Turns any exception thrown by a Web API action into a JSON ErrorContent response. A
 * McWebApiException keeps its own status; any other exception becomes 400 Bad Request with its
 * message. Every such response carries a new GUID in the X-Selnevel-MC header.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Web.Http.Filters;

using Newtonsoft.Json;

namespace Selnevel.BRIDEMEX.MC.Manager.WebApp.Libraries
{
	public class McWebApiHandleErrorAttribute : ExceptionFilterAttribute
	{
		public override void OnException(System.Web.Http.Filters.HttpActionExecutedContext actionExecutedContext)
		{
			var err = (actionExecutedContext.Exception is McWebApiException) ?
				(actionExecutedContext.Exception as McWebApiException) :
				new McWebApiException(HttpStatusCode.BadRequest, actionExecutedContext.Exception.Message);
			actionExecutedContext.Response = new HttpResponseMessage(err.Status)
			{
				Content = new StringContent(JsonConvert.SerializeObject(new ErrorContent(err)), 
				Encoding.UTF8, "application/json")
			};
			actionExecutedContext.Response.Headers.Add(ErrorContent.MCResponseHeader, Guid.NewGuid().ToString());
		}
	}
}
