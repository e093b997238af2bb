using System;
using System.Collections.Generic;
using System.Linq;

namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterPlugin.Agent.CounterReader.Snmp
{
    /// <summary>
    /// Snmp経由でカウンタ値を取得する戦略を表すクラス
    /// </summary>
    public class Strategy
    {
        /// <summary>
        /// Get
        /// </summary>
        public IList<OidData> Oids { get; set; } = new List<OidData>();

        /// <summary>
        /// Rpn
        /// </summary>
        public IList<string> Rpns { get; set; }

        /// <summary>
        /// Rpnの生文字列を返す
        /// </summary>
        /// <returns>Rpnの生文字列</returns>
        public string GetRpnsString()
        {
            // One RPN expression per line; Rpns must be set, since it has no default and Join
            // throws on null.
            return String.Join("\n", Rpns);
        }

        /// <summary>
        /// Walk
        /// </summary>
        public IDictionary<string, IList<OidData>> Walks { get; set; } = new Dictionary<string, IList<OidData>>();

        /// <summary>
        /// Threshold
        /// </summary>
        public int Threshold { get; set; }
    }
}
