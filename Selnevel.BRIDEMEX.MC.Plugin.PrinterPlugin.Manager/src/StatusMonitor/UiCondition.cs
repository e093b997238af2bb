/*
 * Binds a condition sent from the UI, an event plus filter rows, and turns it into one
 * ObjectTester by splitting the rows into Status value testers and collection testers.
 */
using Selnevel.BRIDEMEX.MC.Commons.ReflectionUtils;
using Newtonsoft.Json;
using System.Linq;

namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterPlugin.Manager.StatusMonitor
{
    /// <summary>
    /// the definition of condition is transferred from UI
    /// </summary>
    public class UiCondition
    {
        /// <summary>
        /// the const error code of the event
        /// </summary>
        [JsonProperty(PropertyName = "event")]
        public ErrorEvent Event { get; set; }

        [JsonProperty(PropertyName = "filters")]
        public ConditionItem[] Conditions { set; get; }

        /// <summary>
        /// An explicit ev overrides the stored Event, and the chosen event must be non-null
        /// whenever a row reaches a builder. Rows that build nothing, such as unknown names or
        /// supply and input rows under Continuation, return null and are dropped. A null Conditions
        /// array makes Where throw ArgumentNullException.
        /// </summary>
        public ObjectTester ToTester(ErrorEvent ev = null)
        {
            return new ObjectTester()
            {
                ValueTesters = Conditions
                    .Where(x => x.IsValueTester())
                    .Aggregate(new System.Collections.Generic.List<ValueTester>(),
                        (list, x) => { list.Add(x.ToValueTester(ev ?? Event)); return list; })
                    .Where(x => x != null)
                    .ToArray(),
                CollectionTesters = Conditions
                    .Where(x => x.IsCollectionTester())
                    .Aggregate(new System.Collections.Generic.List<CollectionTester>(),
                        (list, x) => { list.Add(x.ToCollectionTester(ev ?? Event)); return list; })
                    .Where(x => x != null)
                    .ToArray()
            };
        }
    }
}
