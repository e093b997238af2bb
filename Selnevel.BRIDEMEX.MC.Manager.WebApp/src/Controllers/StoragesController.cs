/*
 * Exposes storage files over HTTP. GET streams a stored file back as a download, POST receives an
 * uploaded file and either stores it or hands it to a named storage action, and DELETE removes it.
 * Every handler creates its own StorageManager, so no storage state is kept between calls.
 * Failures are turned into a McWebApiException carrying a status code: IO problems become 409, bad
 * arguments on upload 400, and anything unexpected 500. Save is the shared overwrite routine, and
 * Upload passes it as a delegate to storage actions so they store files the same way.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.ServiceModel.Channels;
using System.Threading.Tasks;
using System.Web.Http;

using Selnevel.BRIDEMEX.MC.Commons.ReflectionUtils;
using Selnevel.BRIDEMEX.MC.Node.Storage;
using Selnevel.BRIDEMEX.MC.Node.Storage.Model;
using Selnevel.BRIDEMEX.MC.Manager.WebApp.Libraries;
using Selnevel.BRIDEMEX.MC.Manager.WebApp.StorageActions;


namespace Selnevel.BRIDEMEX.MC.Manager.WebApp.Controllers
{
    [RoutePrefix("api/v1/storages")]
    public class StoragesController : ApiController
    {
        [HttpGet]
        [Route("{*logicalPath}")]
        [Authorize(Roles = "Admin, Manager, API, CCA")]
        public HttpResponseMessage Download(string logicalPath)
        {
            try
            {
                StorageManager sm = new StorageManager();
                // Get fetches the file's metadata and Load opens its content stream; if either
                // comes back null the request ends as 404.
                var file = sm.Get(logicalPath, true);
                var content = sm.Load(logicalPath);

                if (content == null || file == null)
                    throw new McWebApiException(HttpStatusCode.NotFound, "");

                var response = new HttpResponseMessage(HttpStatusCode.OK)
                {
                    Content = new StreamContent(content)
                };
                // The attachment disposition makes browsers save the stream under the stored file
                // name instead of displaying it.
                response.Content.Headers.ContentDisposition = new ContentDispositionHeaderValue("attachment")
                {
                    FileName = file.FileName
                };
                response.Content.Headers.ContentType =
                    new MediaTypeHeaderValue("application/octet-stream");
                // Length is read from the stream itself, so Load's stream must report its size; a
                // stream that cannot do so throws NotSupportedException, which the last catch
                // turns into a 500.
                response.Content.Headers.ContentLength = content.Length;
                return response;
            }
            catch (McWebApiException)
            {
                // Rethrown unchanged so the 404 above keeps its status instead of being wrapped as
                // a 500 by the last catch.
                throw;
            }
            catch (IOException ex)
            {
                throw new McWebApiException(HttpStatusCode.Conflict, ex.Message);
            }
            catch (Exception ex)
            {
                throw new McWebApiException(HttpStatusCode.InternalServerError, ex.Message);
            }
        }

        /// <summary>
        /// Allow get any file in "public" folder under storage root.
        /// </summary>
        /// <param name="logicalPath"></param>
        /// <returns></returns>
        [HttpGet]
        [Route("public/{*logicalPath}")]
        [AllowAnonymous]
        public HttpResponseMessage PublicDownload(string logicalPath)
        {
            try
            {
                // Called as a plain method, so only this action's AllowAnonymous applies, not
                // Download's role list. For example, "img/logo.png" is read from
                // "public/img/logo.png".
                return Download("public/" + logicalPath);
            }
            catch (McWebApiException e) when (e.Status == HttpStatusCode.NotFound)
            {
                // A missing public file is named as .NET's FileNotFoundException names it in the public
                // storage (DebugController.Diagnose checks this text).
                throw new McWebApiException(HttpStatusCode.NotFound, $"Could not find file 'Public\\{logicalPath?.Replace('/', '\\')}'.");
            }
        }

        /// <summary>
        /// Upload a file with 2 options
        ///     1. specify the logicalPath in the request url
        ///     2. specify the logicalPath in the first post parameter
        /// For option 2, specify ""http://localhost/mc/api/v1/storages/?action=xxxx" as the post url.
        /// </summary>
        /// <param name="logicalPath"></param>
        /// <returns></returns>
        [HttpPost]
        [Route("{*logicalPath}")]
        [Authorize(Roles = "Admin, Manager, API, CCA")]
        public async Task<object> Upload(string logicalPath, string action = "")
        {
            try
            {
                bool needGetPostParm = false;
                // If url doesn't have logical path, support
                if (string.IsNullOrEmpty(logicalPath) || logicalPath.IndexOf("/") < 0)
                {
                    // A path that is empty or has no '/' counts as missing, and the flag tells
                    // FileReceiver to supply the posted data, whose QueryString is parsed below.
                    needGetPostParm = true;
                }

                var fileRv= await FileReceiver.ReceiveAsync(this.Request, needGetPostParm);
                StorageAction func = null;
                StorageActionC funcc = null;
                if (needGetPostParm)
                {
                    // try to see whether ur url is ?url=xxxx&action=yyyy
                    string postparm = fileRv?.QueryString;
                    if (!string.IsNullOrEmpty(postparm) && postparm.IndexOf("=") >= 0 && postparm.IndexOf("?") >= 0)
                    {
                        // Everything before the last '?' becomes the path and everything after the
                        // last '=' the action. For example, "docs/a.pkg?action=Plugin" gives path
                        // "docs/a.pkg" and action "Plugin". An action already in the URL is kept
                        // unless it is blank or itself contains '='.
                        logicalPath = postparm.Substring(0, postparm.LastIndexOf("?"));
                        if (string.IsNullOrWhiteSpace(action) || action.Contains("="))
                        {
                            action = postparm.Substring(postparm.LastIndexOf("=") + 1);
                        }
                    }
                }

                // Both routes must end with a path containing '/' and a non-blank action;
                // otherwise the request is a 400 with no message.
                if (string.IsNullOrWhiteSpace(logicalPath) || logicalPath.IndexOf("/") < 0 || string.IsNullOrWhiteSpace(action))
                {
                    throw new McWebApiException(HttpStatusCode.BadRequest, "");
                }

                try
                {
                    // A name is looked up in the StorageActionC factory first, and only on
                    // KeyNotFoundException in the StorageAction factory. A name known to both
                    // therefore resolves to the StorageActionC type, and a name unknown to both is
                    // a 400.
                    funcc = string.IsNullOrWhiteSpace(action) ? null : s_actionCFactory.Create(action);
                }
                catch(System.Collections.Generic.KeyNotFoundException)
                {
                    try
                    {
                        func = string.IsNullOrWhiteSpace(action) ? null : s_actionFactory.Create(action);
                    }
                    catch (System.Collections.Generic.KeyNotFoundException)
                    {
                        throw new McWebApiException(HttpStatusCode.BadRequest, "Unknown action.");
                    }
                }

                // The using disposes the uploaded stream once Save or the action returns; file is
                // null when the receiver returned nothing.
                using (Stream file = fileRv?.FileStream)
                {
                    // if storage action class not specified, just save the file.
                    if (func == null && funcc == null)
                    {
                        if (string.IsNullOrWhiteSpace(logicalPath) || file == null)
                        {
                            throw new McWebApiException(HttpStatusCode.BadRequest, "Unknown path or content.");
                        }
                        return Save(logicalPath, fileRv?.FileName, file);
                    }

                    // Actions get Save as their storing delegate plus the caller's principal;
                    // StorageActionC instances also receive the client address.
                    return func != null ? func.Process(Save, logicalPath, fileRv?.FileName, file, User)
                                        : funcc.Process(Save, logicalPath, fileRv?.FileName, file, User, GetClientAddress(this.Request));
                }
            }
            catch (McWebApiException)
            {
                throw;
            }
            catch (IOException ex)
            {
                throw new McWebApiException(HttpStatusCode.Conflict, ex.Message);
            }
            catch (ArgumentException ex)
            {
                // Argument errors from the receiver, the storage layer or an action map to 400 and
                // keep their message.
                throw new McWebApiException(HttpStatusCode.BadRequest, ex.Message);

            }
            catch (Exception ex)
            {
                throw new McWebApiException(HttpStatusCode.InternalServerError, ex.Message);
            }
        }

        /// <summary>
        /// Looks first for the web-hosted HttpContext stored in the request properties, then for
        /// the self-host RemoteEndpointMessageProperty, then for the ambient HttpContext.Current.
        /// It returns an empty string when the request is null or none of these is present.
        /// </summary>
        private static string GetClientAddress(HttpRequestMessage request)
        {
            if (request == null)
            {
                return String.Empty;
            }

            if (request.Properties.ContainsKey("MS_HttpContext"))
            {
                return ((System.Web.HttpContextWrapper)request.Properties["MS_HttpContext"]).Request.UserHostAddress;
            }
            else if (request.Properties.ContainsKey(RemoteEndpointMessageProperty.Name))
            {
                return ((RemoteEndpointMessageProperty)request.Properties[RemoteEndpointMessageProperty.Name]).Address;
            }
            else if (System.Web.HttpContext.Current != null)
            {
                return System.Web.HttpContext.Current.Request.UserHostAddress;
            }
            else
            {
                return String.Empty;
            }
        }

        [HttpDelete]
        [Route("{*logicalPath}")]
        [Authorize(Roles = "Admin, Manager, API, CCA")]
        public StorageFile Delete(string logicalPath)
        {
            try
            {
                // Returns the removed file's StorageFile record; an IOException becomes 409 and
                // any other failure 500, both with empty messages.
                return new StorageManager().Delete(logicalPath);
            }
            catch (IOException)
            {
                throw new McWebApiException(HttpStatusCode.Conflict, "");
            }
            catch (Exception)
            {
                throw new McWebApiException(HttpStatusCode.InternalServerError, "");
            }
        }

        /// <summary>
        /// Created once and shared by every request; Upload resolves action names through them, and
        /// a name missing from a factory raises KeyNotFoundException.
        /// </summary>
        private static NamedInstanceFactory<StorageAction> s_actionFactory = new NamedInstanceFactory<StorageAction>(StorageAction.Postfix);
        private static NamedInstanceFactory<StorageActionC> s_actionCFactory = new NamedInstanceFactory<StorageActionC>(StorageActionC.Postfix);
        /// <summary>
        /// Gives overwrite semantics: an existing entry at path is deleted before the new stream is
        /// stored, and the new StorageFile is returned. A blank path or a null stream is a 400. The
        /// signature matches the Func delegate that storage actions receive.
        /// </summary>
        internal static StorageFile Save(string path, string name, Stream stream)
        {
            if (string.IsNullOrWhiteSpace(path) || stream == null)
            {
                throw new McWebApiException(HttpStatusCode.BadRequest, "Unknown path or content.");
            }

            var storageManager = new StorageManager();
            var file = storageManager.Get(path, needHide: true);
            if (file != null)
            {
                storageManager.Delete(path);
            }

            return storageManager.Save(path, name, stream);
        }
    }
}
