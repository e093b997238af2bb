using Selnevel.BRIDEMEX.MC.Manager.WebHook;
using Selnevel.BRIDEMEX.MC.Manager.WebHook.Model;
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using Xunit;

namespace Manager.Tests
{
	/// <summary>
	/// The test's webhook receiver on loopback, subscribed to one event.
	/// </summary>
	internal sealed class WebhookSink : IDisposable
	{
		private static readonly Lazy<bool> s_started = new Lazy<bool>(() => { SendWebhookService.Instance.Start(); return true; });
		private readonly HttpListener m_listener = new HttpListener();

		public WebhookSink(string i_event, string i_token)
		{
			var probe = new TcpListener(IPAddress.Loopback, 0);
			probe.Start();
			var url = "http://127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port + "/hook/";
			probe.Stop();
			m_listener.Prefixes.Add(url);
			m_listener.Start();
			_ = s_started.Value;
			using (var provider = new WebHookProvider())
			{
				provider.AddOrUpdateWebHookConfig(new WebHookConfig { Name = i_event, Url = url, SecretToken = i_token, Events = new[] { i_event } });
			}
		}

		/// <summary>The next request: its event and token headers and its body.</summary>
		public (string Event, string Token, string Body) Receive()
		{
			var context = m_listener.GetContextAsync();
			Assert.True(context.Wait(10000), "no webhook request");
			var request = context.Result.Request;
			string body;
			using (var reader = new StreamReader(request.InputStream))
			{
				body = reader.ReadToEnd();
			}
			context.Result.Response.Close();
			return (request.Headers["X-Mc-Event"], request.Headers["X-Mc-Token"], body);
		}

		public void Dispose() => m_listener.Close();
	}
}
