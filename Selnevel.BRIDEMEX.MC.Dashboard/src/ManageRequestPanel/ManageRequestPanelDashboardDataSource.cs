/*
 * Builds the JSON for the manage-request dashboard panel. The public GetData reads the panel
 * settings to choose a request type. The private overload then takes the latest request-statistics
 * samples and turns each into a time-stamped set of stacked bars, built from either its request
 * counts or its response counts. The resulting list is serialized to JSON.
 */
namespace Selnevel.BRIDEMEX.MC.Dashboard.ManageRequestPanel
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Model;
    using Newtonsoft.Json;

    /// <summary>
    /// Class ManageRequestPanelDashboardDataSource.
    /// Implements the <see cref="DashboardDataSource" />
    /// </summary>
    /// <seealso cref="DashboardDataSource" />
    public class ManageRequestPanelDashboardDataSource : DashboardDataSource
    {
        /// <summary>
        /// The data counter
        /// </summary>
        private readonly int DATA_COUNTER = 25;

        /// <summary>
        /// Initializes a new instance of the <see cref="ManageRequestPanelDashboardDataSource"/> class.
        /// </summary>
        /// <param name="lang">The language name.</param>
        /// <param name="userName">The user name.</param>
        public ManageRequestPanelDashboardDataSource(string lang, string userName)
            : base(lang, userName)
        {
        }

        /// <summary>
        /// Gets the data in the JSON format.
        /// </summary>
        /// <param name="request">The data source request.</param>
        /// <returns>The data in the JSON format.</returns>
        public override string GetData(DataSourceRequest request)
        {
            // If the settings JSON is the literal null, settings is null and the next line throws
            // NullReferenceException.
            var settings = JsonConvert.DeserializeObject<ManageRequestPanelSettings>(request.Settings);
            return GetData(settings.ReqType);
        }

        private string GetData(RequestType type)
        {
            var result = new List<ManageRequestPanelData>();
            var dataSamples = GetSamples();

            switch (type)
            {
                case RequestType.UserAuthority:
                    dataSamples.ForEach(d => { result.Add(ConvertUserAuthorityData(d)); });
                    break;
                case RequestType.StatusCode:
                    dataSamples.ForEach(d => { result.Add(ConvertStatusCodeData(d)); });
                    break;
                // For any other request type the list stays empty, so the method returns "[]".
                default:
                    break;
            }

            return JsonConvert.SerializeObject(result);
        }


        private ManageRequestPanelData ConvertUserAuthorityData(RequestsStatistics.RequestsSample requestsSample)
        {
            // Each key/value pair of Requests becomes one bar segment, labelled with the key's
            // ToString and with its value cast to int.
            return new ManageRequestPanelData()
            {
                Time = requestsSample.Start,
                Series = requestsSample.Requests.Select(r => { return new StackedVerticalBarData(r.Key.ToString(), (int)r.Value); }).ToList()
            };
        }

        private ManageRequestPanelData ConvertStatusCodeData(RequestsStatistics.RequestsSample requestsSample)
        {
            // This has the same shape as ConvertUserAuthorityData, but it reads the Responses
            // counts instead of Requests.
            return new ManageRequestPanelData()
            {
                Time = requestsSample.Start,
                Series = requestsSample.Responses.Select(r => { return new StackedVerticalBarData(r.Key.ToString(), (int)r.Value); }).ToList()
            };
        }

        private List<RequestsStatistics.RequestsSample> GetSamples()
        {
            // This keeps the DATA_COUNTER newest samples by Start. With 30 samples, the 25 latest
            // are kept; with fewer than 25, all are kept.
            var result = RequestsStatistics.GetSamples().OrderByDescending(d => d.Start).Take(DATA_COUNTER);
            // The newest-first order is reversed so the chart runs oldest to newest.
            return result.Reverse().ToList();
        }
    }
}
