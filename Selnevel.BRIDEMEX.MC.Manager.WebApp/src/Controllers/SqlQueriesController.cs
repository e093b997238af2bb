/*
 * Exposes stored SQL queries that are grouped by category and name. Callers can list categories,
 * list the queries in a category, run one query, store one or delete one. Each action creates a
 * new SqlQueryProvider and disposes it before the response leaves. Running a query forwards the
 * request's query-string pairs to the provider and returns its string result unchanged as a JSON
 * body. Storing a query first passes it through SqlQueryProvider.VerifyQueryString and stores
 * nothing when that check fails.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Http.Formatting;
using System.Web.Http;
using Selnevel.BRIDEMEX.MC.Commons.DbUtils;
using Selnevel.BRIDEMEX.MC.Manager.WebApp.Libraries;
using Selnevel.BRIDEMEX.MC.Manager.SqlQuery;
using Newtonsoft.Json;

namespace Selnevel.BRIDEMEX.MC.Manager.WebApp.Controllers
{
    [McWebApiHandleError]
    [RoutePrefix("api/v1/sqlqueries")]
    public class SqlQueriesController : ApiController
    {

        /// <summary>
        /// A single static header instance is shared by every query response to label the body as
        /// JSON.
        /// </summary>
        private static readonly MediaTypeHeaderValue MediaTypeJSON = new MediaTypeHeaderValue("application/json");

        [Authorize(Roles = "Admin, Manager, User, API")]
        [HttpGet]
        [Route("{category}/{name}")]
        public HttpResponseMessage Query(string category, string name)
        {
            // Every query-string pair is handed to ExecuteQuery as-is; this action neither filters
            // nor renames any of them.
            IEnumerable<KeyValuePair<string, string>> querysting = Request.GetQueryNameValuePairs();
            try
            {
                using (SqlQueryProvider provider = new SqlQueryProvider())
                {
                    var response = new HttpResponseMessage(HttpStatusCode.OK);
                    // The provider's string result becomes the body directly with no
                    // re-serialisation, so it is sent exactly as the provider produced it.
                    response.Content = new StringContent(provider.ExecuteQuery(category, name, querysting));
                    response.Content.Headers.ContentType = MediaTypeJSON;
                    return response;
                }
            }
            catch (Exception e)
            {
                // Any exception, including one thrown while constructing the provider, becomes a
                // 500 whose text is the exception message.
                throw new McWebApiException(HttpStatusCode.InternalServerError, e.Message);
            }
        }

        [Authorize(Roles = "Admin, Manager, API")]
        [HttpGet]
        [Route("{category}")]
        public IDictionary<string, string> GetQueries(string category)
        {
            using (SqlQueryProvider provider = new SqlQueryProvider())
            {
                // Keys are converted with ToString, so two keys with the same text would make
                // ToDictionary throw an ArgumentException.
                return provider.GetQueries(category).ToDictionary(p => p.Key.ToString(), p => p.Value);
            }
        }

        [Authorize(Roles = "Admin, Manager, API")]
        [HttpGet]
        [Route("")]
        public ICollection<string> GetCategories()
        {
            using (SqlQueryProvider provider = new SqlQueryProvider())
            {
                return provider.GetCategories().ToList();
            }
        }

        [Authorize(Roles = "Admin, Manager, API")]
        [HttpDelete]
        [Route("{category}/{name}")]
        public HttpResponseMessage DeleteQuery(string category, string name)
        {
            using (SqlQueryProvider provider = new SqlQueryProvider())
            {
                // No existence check is made here; the action returns 200 as soon as the provider
                // call completes without throwing.
                provider.DeleteQuery(category, name);
            }
            return new HttpResponseMessage(HttpStatusCode.OK);
        }

        [Authorize(Roles = "Admin, Manager, API")]
        [HttpPost]
        [Route("{category}/{name}")]
        public HttpResponseMessage SetQuery(string category, string name, [FromBody] string query)
        {
            // The check runs before a provider is opened, so a rejected query gives 403 and
            // touches no storage.
            if (!SqlQueryProvider.VerifyQueryString(query))
            {
                throw new HttpResponseException(HttpStatusCode.Forbidden);
            }

            using (SqlQueryProvider provider = new SqlQueryProvider())
            {
                provider.SetQuery(category, name, query);
            }
            return new HttpResponseMessage(HttpStatusCode.OK);
        }

    }
}
