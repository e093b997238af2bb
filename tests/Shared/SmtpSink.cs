using System;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;

namespace Tests.Shared
{
	/// <summary>Shared by the Manager's in-process and running-service tests.</summary>
	internal static class SmtpSink
	{
		/// <summary>
		/// The test's SMTP peer on loopback: answers one session and returns what the client sent.
		/// </summary>
		public static Task<string> Answer(TcpListener listener)
		{
			return Task.Run(() =>
			{
				var log = new StringBuilder();
				using (var client = listener.AcceptTcpClient())
				using (var stream = client.GetStream())
				using (var reader = new StreamReader(stream, Encoding.ASCII))
				using (var writer = new StreamWriter(stream, Encoding.ASCII) { NewLine = "\r\n", AutoFlush = true })
				{
					writer.WriteLine("220 localhost SMTP sink");
					string line;
					var data = false;
					while ((line = reader.ReadLine()) != null)
					{
						log.AppendLine(line);
						if (data)
						{
							if (line == ".") { data = false; writer.WriteLine("250 queued"); }
							continue;
						}
						var verb = line.Split(' ')[0].ToUpperInvariant();
						if (verb == "DATA") { data = true; writer.WriteLine("354 go ahead"); }
						else if (verb == "QUIT") { writer.WriteLine("221 bye"); break; }
						else writer.WriteLine("250 OK");
					}
				}
				listener.Stop();
				return log.ToString();
			});
		}

		/// <summary>The text of the attachment i_fileName in the session Answer returned (its base64 lines after the part's headers).</summary>
		public static string Attachment(string i_session, string i_fileName)
		{
			var lines = i_session.Split(new[] { "\r\n", "\n" }, StringSplitOptions.None);
			var start = Array.FindIndex(lines, l => l.Contains(i_fileName)) + 1;
			while (lines[start].Length != 0) start++;
			return Encoding.UTF8.GetString(Convert.FromBase64String(string.Concat(lines.Skip(start + 1).TakeWhile(l => l.Length != 0))));
		}
	}
}
