using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Newtonsoft.Json.Linq;
using Selnevel.BRIDEMEX.MC.Commons.CryptUtils;
using Selnevel.BRIDEMEX.MC.DTO.MA;
using Xunit;

namespace Agent.Tests
{
	public class ActivatorCuiTests
	{
		/// <summary>
		/// activatorCui in the Agent's folder, as a user runs it: a key the Manager did not generate
		/// is refused before anything is sent, and no agent id is written.
		/// </summary>
		[Fact]
		public void WrongKeyIsRefused()
		{
			var dir = Path.Combine(Path.GetTempPath(), "activator-" + Guid.NewGuid().ToString("N"));
			AgentFixture.Copy(AgentFixture.OutputDir(), dir);
			File.WriteAllText(Path.Combine(dir, "key.txt"), Convert.ToBase64String(new byte[64]));
			var psi = new ProcessStartInfo("mono", "activatorCui.exe -k key.txt -l") { WorkingDirectory = dir, UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true };
			using (var process = Process.Start(psi))
			{
				Assert.StartsWith("ERROR", process.StandardError.ReadToEnd());
				Assert.True(process.WaitForExit(30000));
				Assert.Equal(1, process.ExitCode);
			}
			Assert.DoesNotContain("AgentId", File.ReadAllText(Path.Combine(dir, "app_data/configs.json")));
			Directory.Delete(dir, true);
		}

		/// <summary>
		/// A key for a Manager at the IPv6 loopback address activates (the ping goes to [::1], the activation to localhost),
		/// and with HttpsPort 8080 and HttpPort 8079 the local LCds ports written are the next two free ones, 8081 and 8082.
		/// </summary>
		[Fact]
		public void KeyForAnIPv6LoopbackManagerActivatesWithTwoDistinctLocalPorts()
		{
			var dir = Path.Combine(Path.GetTempPath(), "activator-" + Guid.NewGuid().ToString("N"));
			AgentFixture.Copy(AgentFixture.OutputDir(), dir);
			var v6 = new TcpListener(IPAddress.IPv6Loopback, 0);
			v6.Start();
			int port = ((IPEndPoint)v6.LocalEndpoint).Port;
			var v4 = new TcpListener(IPAddress.Loopback, port);
			v4.Start();
			try
			{
				AnswerAsManager(v6);
				AnswerAsManager(v4);
				var message = new AgentActivationMessage { AgentID = Guid.NewGuid(), ManagerUrl = $"http://[::1]:{port}/", Key = new byte[32] };
				File.WriteAllText(Path.Combine(dir, "key.txt"), Convert.ToBase64String(So.Pack(message)));
				var psi = new ProcessStartInfo("mono", "activatorCui.exe -k key.txt -p 8080 -h 8079") { WorkingDirectory = dir, UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true };
				using (var process = Process.Start(psi))
				{
					Assert.Equal("SUCCESS", (process.StandardOutput.ReadToEnd() + process.StandardError.ReadToEnd()).Trim());
					Assert.True(process.WaitForExit(30000));
				}
				var configs = JObject.Parse(File.ReadAllText(Path.Combine(dir, "app_data/configs.json")));
				Assert.Equal(message.AgentID.ToString(), (string)configs["AgentId"]);
				Assert.Equal("8081", (string)configs["LCdsHttpsPort"]);
				Assert.Equal("8082", (string)configs["LCdsHttpPort"]);
			}
			finally
			{
				v6.Stop();
				v4.Stop();
				Directory.Delete(dir, true);
			}
		}

		/// <summary>The Manager's side: every request (the ping, the activation) is answered 200 with a new shared key.</summary>
		static void AnswerAsManager(TcpListener i_listener)
		{
			new Thread(() =>
			{
				try
				{
					while (true)
						using (var client = i_listener.AcceptTcpClient())
						using (var stream = client.GetStream())
						{
							var reader = new StreamReader(stream, Encoding.ASCII);
							int length = 0;
							for (string line; !string.IsNullOrEmpty(line = reader.ReadLine());)
								if (line.StartsWith("Content-Length:", StringComparison.OrdinalIgnoreCase))
									length = int.Parse(line.Substring(15).Trim());
							for (var body = new char[length]; length > 0;)
								length -= reader.Read(body, 0, length);
							var reply = Encoding.ASCII.GetBytes("HTTP/1.1 200 OK\r\nContent-Type: application/json\r\nContent-Length: 22\r\nConnection: close\r\n\r\n{\"key\":\"bmV3LWtleQ==\"}");
							stream.Write(reply, 0, reply.Length);
						}
				}
				catch (Exception) { }
			}) { IsBackground = true }.Start();
		}
	}
}
