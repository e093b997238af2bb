/*
 * Moves files between the agent and the server's storage endpoint for routed callers. GetFile
 * streams a download into a new, uniquely named file under app_data\downloads next to the
 * executable, using one of three pooled clients, and blocks until the file is complete. SaveFile
 * does not upload anything itself; it hands the file to the shared Postman to post under the
 * storage category.
 */
using Selnevel.BRIDEMEX.MC.Agent.Router;
using System;
using System.IO;
using System.Net.Http.Headers;
using System.Net.Http;
using System.Threading.Tasks;
using Selnevel.BRIDEMEX.MC.Agent.Task;
using Selnevel.BRIDEMEX.MC.Commons.ReflectionUtils;
using Selnevel.BRIDEMEX.MC.Commons.Pooling;
using Selnevel.BRIDEMEX.MC.MCAgent.Poster;

namespace Selnevel.BRIDEMEX.MC.MCAgent.StorageAPI
{
    /// <summary>
    /// Storage APIs - /api/v1/storages/b
    /// </summary>
    public class StorageAPIController : AgentController, IStorageApi
    {
        private const string RestAPIVersion = "v1/";
        private const string CategoryStorage = "storage";
        private const string APIPath = RestAPIVersion + "storages/";

        private static readonly Pool<MaHttpClient> s_clientPool = new Pool<MaHttpClient>(ClientPoolSize, () => new MaHttpClient());
        private const int ClientPoolSize = 3;

        private const string DownloadFolderPath = @"app_data\downloads\";

        /// <summary>
        /// Get a file from Storage - /api/v1/storages/b
        /// </summary>
        /// <param name="i_path"></param>
        /// <returns></returns>
        [Routable]
        public FileInfo GetFile(string i_path)
        {
            // Blocks on the async download, so any HTTP or IO failure reaches the caller through
            // Result as an AggregateException.
            var response = GetFileUsingHttpClientAsync(i_path);
            return response.Result;
        }

        private async Task<FileInfo> GetFileUsingHttpClientAsync(string i_path)
        {
            var client = s_clientPool.Acquire();
            try
            {
                // ResponseHeadersRead lets the body be read as a stream, which is then copied to
                // disk in 2048-byte chunks.
                var response = await client.GetAsync(APIPath + i_path, null, HttpCompletionOption.ResponseHeadersRead);
                // A non-success status throws before any local file is created, so a failed
                // download leaves nothing in the downloads folder.
                response.EnsureSuccessStatusCode();
                var file = CreateFileToDownload();

                const int bufferSize = 2048;
                var buffer = new byte[bufferSize];
                using (var stream = await response.Content.ReadAsStreamAsync())
                using (var writer = file.OpenWrite())
                {
                    int bytesRead;
                    while ((bytesRead = await stream.ReadAsync(buffer, 0, buffer.Length)) > 0)
                    {
                        writer.Write(buffer, 0, bytesRead);
                    }
                }
                return file;
            }
            finally
            {
                // The client goes back to the pool on success and on any exception.
                s_clientPool.Release(client);
            }
        }

        private static FileInfo CreateFileToDownload()
        {
            var dir = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, DownloadFolderPath);
            if (!Directory.Exists(dir))
                Directory.CreateDirectory(dir);
            // A new Guid name on each call keeps concurrent downloads from writing to the same
            // file. Nothing in this class deletes the file afterwards.
            return new FileInfo(Path.Combine(dir, Guid.NewGuid().ToString()));
        }

        /// <summary>
        /// Save a file to Storage - /api/v1/storages/b
        /// </summary>
        /// <param name="i_path"></param>
        /// <param name="i_node"></param>
        /// <param name="i_data"></param>
        [Routable]
        public void SaveFile(string i_path, string i_node, Guid i_id, int i_seqNo, FileInfo i_data)
        {
            // Only hands the post to Postman; i_id and i_seqNo are passed through unchanged.
            Postman.Instance.Post(APIPath + i_path, CategoryStorage, i_node, i_data, i_id, i_seqNo);
        }
    }
}
