/*
 * Carries an error's HTTP status code, message and index as the JSON body returned on failure. It
 * is built either from a McWebApiException or from explicit values, and the status is stored as
 * its number, so HttpStatusCode.NotFound is serialized as 404.
 */
using System;
using System.Net;
using Newtonsoft.Json;

namespace Selnevel.BRIDEMEX.MC.Manager.WebApp.Libraries
{
	public class ErrorContent
	{
		internal const string MCResponseHeader = "X-Selnevel-MC";

		[JsonProperty(PropertyName = "status")]
		public int Status { get; private set; }

		[JsonProperty(PropertyName = "message")]
		public string Message { get; private set; }

		[JsonProperty(PropertyName = "index")]
		public int Index { get; private set; }

		internal ErrorContent(McWebApiException e)
		{
			Status = (int)e.Status;
			Message = e.Message;
			Index = e.Index;
		}

		internal ErrorContent(HttpStatusCode status, string msg, int index)
		{
			Status = (int)status;
			Message = msg;
			Index = index;
		}
		
		/// <summary>
		/// Sets Index to -1, so a response built without an index shows index -1.
		/// </summary>
		internal ErrorContent(HttpStatusCode status, string msg)
		{
			Status = (int)status;
			Message = msg;
			Index = -1;
		}
	}
}
