/*
 * Posts one webhook at a time over its own HttpClient, which has a five-second timeout. The body
 * is sent as UTF-8 JSON, with the event name in the X-Mc-Event header and, when present, the token
 * in X-Mc-Token. The result is true once a response arrives, whatever its status code, and false
 * when the event is empty or the request throws. Failures are logged.
 */
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using NLog;

namespace Selnevel.BRIDEMEX.MC.Manager.WebHook
{
	public class WebhookHttpSender : IDisposable
	{
		private static Logger s_logger = LogManager.GetCurrentClassLogger();

		private bool disposed;

		private readonly HttpClient m_client;
		/// <summary>
		/// The timeout is in seconds and is applied to every request this client makes.
		/// </summary>
		private const int timeout = 5;

		private const string X_MC_EVENT = "X-Mc-Event";
		private const string X_MC_TOKEN = "X-Mc-Token";
		/// <summary>
		/// Matches an http or https URL with a dotted host and an optional path.
		/// </summary>
		private const string UrlRex = @"^http(s)?://([\w-]+\.)+[\w-]+(/[\w- ./?%&=]*)?$";

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		protected virtual void Dispose(bool disposing)
		{
			if (!disposed)
			{
				if (disposing)
				{
					if (null != m_client)
					{
						m_client.Dispose();
					}
				}

				disposed = true;
			}
		}

		public WebhookHttpSender()
		{
			m_client = new HttpClient()
			{
				Timeout = new TimeSpan(0, 0, timeout)
			};
		}

		public async Task<bool> Send(string url, string token, string mcevent, string content)
		{
			if (string.IsNullOrEmpty(url) && IsUrl(url))
			{
				s_logger.Warn("No correct url to send webhook");
				return false;
			}

			HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Post, url);
			// The token header is added only when a token is present.
			if (!string.IsNullOrEmpty(token))
			{
				request.Headers.Add(X_MC_TOKEN, token);
			}

			// A missing event name ends the call before anything is sent.
			if (string.IsNullOrEmpty(mcevent))
			{
				s_logger.Warn("No webhook mcevent");
				return false;
			}

			request.Headers.Add(X_MC_EVENT, mcevent);
			request.Content = new StringContent(content, Encoding.UTF8, "application/json");

			try
			{
				// HttpClient.SendAsync does not throw on error status codes, so a 4xx or 5xx still
				// returns true.
				await m_client.SendAsync(request);
				return true;
			}
			catch (Exception e)
			{
				// Timeouts and network errors are logged here and reported as false.
				s_logger.Warn(e);
			}

			return false;
		}

		private bool IsUrl(string str)
		{
			try
			{
				return Regex.IsMatch(str, UrlRex);
			}
			catch
			{
				return false;
			}
		}
	}
}
