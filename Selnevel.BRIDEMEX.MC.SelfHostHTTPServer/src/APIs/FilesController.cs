using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using Selnevel.BRIDEMEX.MC.Commons;

namespace Selnevel.BRIDEMEX.MC.SelfHostHTTPServer.APIs
{
    /// <summary>
    /// Serves the files under a document root for the controllers that own the routes. A file of
    /// the request's language ("root/ja-JP/path", then "root/ja/path") is preferred to the plain
    /// one; a folder or the empty path serves its index.html. Paths that leave the root and missing
    /// files are 404.
    /// </summary>
    public class FilesController
    {
        private const string DefaultFile = "index.html";
        private readonly string m_root;

        public FilesController(string i_root)
        {
            m_root = Path.GetFullPath(i_root.Replace('\\', '/'));
        }

        /// <summary>
        /// The debug flag of the Manager's pages: no separate debug files ship, so the same files are served.
        /// </summary>
        public HttpResponseMessage Get(string i_path, string i_language, bool i_debug)
        {
            return Get(i_path, i_language);
        }

        public HttpResponseMessage Get(string i_path, string i_language = null)
        {
            var path = (i_path ?? "").Replace('\\', '/');
            if (path.Split('/').Any(s => s == ".." || s == "."))
                throw new AgentWebApiException(HttpStatusCode.NotFound, i_path + " not found.");

            var languages = string.IsNullOrEmpty(i_language) ? new string[0] : new[] { i_language, i_language.Split('-')[0] };
            var file = languages.Select(l => Path.Combine(m_root, l, path)).Concat(new[] { Path.Combine(m_root, path) })
                .Select(f => Directory.Exists(f) ? Path.Combine(f, DefaultFile) : f)
                .FirstOrDefault(File.Exists);
            if (file == null)
                throw new AgentWebApiException(HttpStatusCode.NotFound, i_path + " not found.");

            var response = new HttpResponseMessage(HttpStatusCode.OK) { Content = new ByteArrayContent(File.ReadAllBytes(file)) };
            response.Content.Headers.ContentType = NetUtils.GetMediaTypeOf(Path.GetExtension(file));
            return response;
        }
    }
}
