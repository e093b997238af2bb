using System.Collections.Generic;
using Newtonsoft.Json;

namespace Selnevel.BRIDEMEX.MC.DTO.MA
{
    public class ServicePeriodDTO
    {
        [JsonProperty(PropertyName = "weeklyPlan")]
        public List<DailyPlan> WeeklyPlan { get; set; } = new List<DailyPlan>();

        public class DailyPlan
        {
            [JsonProperty(PropertyName = "weekday")]
            public int Weekday { get; set; }

            [JsonProperty(PropertyName = "periods")]
            public List<Period> Periods { get; set; }
        }

        public class Period
        {
            [JsonProperty(PropertyName = "start")]
            public string Start { get; set; }

            [JsonProperty(PropertyName = "end")]
            public string End { get; set; }
        }
    }
}
