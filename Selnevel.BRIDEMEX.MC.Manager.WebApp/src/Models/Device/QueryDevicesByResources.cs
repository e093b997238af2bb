/*
 * Request models that pair a device query with typed resource filters; the JsonProperty attributes
 * set the camel-case JSON names that Newtonsoft.Json uses.
 */
using Selnevel.BRIDEMEX.MC.Commons.DbUtils;
using Newtonsoft.Json;

namespace Selnevel.BRIDEMEX.MC.Manager.WebApp.Models.Device
{
    public class QueryDevicesByResources
    {
        /// <summary>
        /// The empty constructor lets the JSON reader create the object before setting its
        /// properties.
        /// </summary>
        public QueryDevicesByResources()
        {
        }

        public QueryDevicesByResources(Query deviceQuery, ResourceFilters resourceWithType)
        {
            QueryParam = deviceQuery;
            Resource = resourceWithType;
        }


        [JsonProperty(PropertyName = "queryParam")]
        public Query QueryParam { get; set; }

        [JsonProperty(PropertyName = "resource")]
        public ResourceFilters Resource { get; set; }
    }

    public class ResourceFilters
    {
        public ResourceFilters()
        {
        }

        public ResourceFilters(string type, Filter[] filters)
        {
            Type = type;
            Filters = filters;
        }

        /// <summary>
        /// Gets or sets type of location resource
        /// </summary>
        [JsonProperty(PropertyName = "type")]
        public string Type { get; set; }

        /// <summary>
        /// The filters that apply to resources of the kind named by Type.
        /// </summary>
        [JsonProperty(PropertyName = "filters")]
        public Filter[] Filters { get; set; }
    }
}
