/*
 * Reads a multipart HTTP request body into memory and exposes its first part as a named stream,
 * plus an optional text part as QueryString. The static ReceiveAsync is the way to get an
 * instance, and Receive blocks on it. Dispose releases the stream, so callers should dispose the
 * receiver once they are done reading FileStream.
 */
using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;

namespace Selnevel.BRIDEMEX.MC.Manager
{
	public class FileReceiver : IDisposable
	{
		private bool disposedValue;

		/// <summary>
		/// Protected so that instances come only from ReceiveAsync or from subclasses.
		/// </summary>
		protected FileReceiver()
		{
		}

		public Stream FileStream { get; private set; }

		public string FileName { get; private set; }

		public string QueryString { get; private set; }

		#region Functions

		protected virtual void Dispose(bool disposing)
		{
			if (!disposedValue)
			{
				if (disposing)
				{
					// The stream comes from the buffered multipart content, so disposing the
					// receiver also disposes it.
					FileStream?.Dispose();
				}

				disposedValue = true;
			}
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		#endregion

		#region Static functions

		public static async Task<FileReceiver> ReceiveAsync(HttpRequestMessage request, bool enableGetQueryString = false)
		{
			// A request that is not multipart is rejected with ArgumentException before any
			// content is read.
			if (!request.Content.IsMimeMultipartContent())
			{
				throw new ArgumentException("Not Mime Multipart Content");
			}

			MultipartMemoryStreamProvider filesUpload = await request.Content.ReadAsMultipartAsync();

			string queryString = string.Empty;
			// The first part is taken as the file. Enumerable.First throws
			// InvalidOperationException when the body has no parts.
			var content = filesUpload.Contents.First();

			// The text part is looked for only when it is asked for and the body has exactly two
			// parts. The first part that has no Content-Type header is read as a string.
			if (enableGetQueryString && 2 == filesUpload.Contents.Count)
			{
				foreach (HttpContent sContent in filesUpload.Contents)
				{
					if (null == sContent.Headers.ContentType)
					{
						queryString = sContent.ReadAsStringAsync().Result;
						break;
					}
				}
			}

			return new FileReceiver()
			{
				FileName = (content.Headers.ContentDisposition.Name ?? content.Headers.ContentDisposition.FileName)?.Trim('"'),
				FileStream = await content.ReadAsStreamAsync(),
				QueryString = queryString
			};
		}

		public static FileReceiver Receive(HttpRequestMessage request, bool enableGetQueryString = false)
		{
			return ReceiveAsync(request, enableGetQueryString).Result;
		}

		#endregion
	}
}
