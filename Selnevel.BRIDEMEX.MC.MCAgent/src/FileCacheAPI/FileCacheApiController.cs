using System;
using System.IO;
using System.Configuration;
using System.Threading.Tasks;
using System.Net.Http;
using Selnevel.BRIDEMEX.MC.Agent.Router;
using Selnevel.BRIDEMEX.MC.Commons.Pooling;
using Selnevel.BRIDEMEX.MC.Commons.ReflectionUtils;


namespace Selnevel.BRIDEMEX.MC.MCAgent.FileCacheAPI
{
    public class FileCacheApiController : AgentController
    {
        private static readonly Pool<MaHttpClient> s_clientPool 
            = new Pool<MaHttpClient>(ClientPoolSize, () => new MaHttpClient());


        private const string RestAPIVersion = "v1/";
        private const string APIPath = RestAPIVersion + "storages/";
        private const int ClientPoolSize = 3;
        private const string CachePath = @"App_Data\Cache";

        [Routable]
        public FileInfo GetFile(string path, string taskId)
        {
            // Blocks on the download; failures reach the caller wrapped in AggregateException.
            return GetFileUsingHttpClientAsync(path, taskId).Result;
        }
        

        private async Task<FileInfo> GetFileUsingHttpClientAsync(string path, string taskId)
        {
            var client = s_clientPool.Acquire();
            try
            {
                // ResponseHeadersRead lets the body be streamed to disk in 2048-byte reads instead
                // of buffered in memory. The request path is "v1/storages/" followed by path.
                var responseMessage =
                    await client.GetAsync(APIPath + path, null, HttpCompletionOption.ResponseHeadersRead);
                // Checked before a file is created, so an error status leaves nothing on disk.
                responseMessage.EnsureSuccessStatusCode();

                var file = CreateFileToDownload(taskId);

                const int bufferSize = 2048;
                var buffer = new byte[bufferSize];
                using (var stream = await responseMessage.Content.ReadAsStreamAsync())
                using (var writer = file.OpenWrite())
                {
                    var readBytes = 0;
                    while ((readBytes = await stream.ReadAsync(buffer, 0, bufferSize)) > 0)
                    {
                        writer.Write(buffer, 0, readBytes);
                    }
                }

                return file;
            }
            finally
            {
                // Returned to the pool on every path, including failed downloads.
                s_clientPool.Release(client);
            }
        }

        /// <summary>
        /// Create a file to download in Cache folder with GUID as file name
        /// </summary>
        /// <param name="taskId">Task ID</param>
        /// <returns>Created file in Cache folder</returns>
        private static FileInfo CreateFileToDownload(string taskId)
        {
            // subtask shouldn't share a same download file with each other
            // file which can be used for subtask shouldn't be deleted even if it's not done yet
            // if subtask using a deleted file, task status may become wrong (error status)
            var dirPath = Path.Combine(GetCacheDir(), taskId);
            if (!Directory.Exists(dirPath))
            {
                Directory.CreateDirectory(dirPath);
            }
            // A new GUID name per call keeps two downloads from ever writing the same file.
            return new FileInfo(Path.Combine(dirPath, Guid.NewGuid().ToString()));
        }

        /// <summary>
        /// A relative CachePath setting is resolved against the application base directory, an
        /// absolute one is used as it stands, and with no setting the result is App_Data\Cache
        /// under the base directory.
        /// </summary>
        public static string GetCacheDir()
        {
            var cachePath = string.Empty;
            if (ConfigurationManager.AppSettings["CachePath"] != null)
            {
                cachePath = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, ConfigurationManager.AppSettings["CachePath"]));
            }
            else
            {
                cachePath = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, CachePath));
            }
            return cachePath;
        }
    }
}
