/*
 * Tries a list of Strategy objects in order until one yields enough counter values. For each
 * strategy it builds an SMOP request from the get OIDs and named walks and blocks for the reply.
 * It then converts gets into a name-to-long map and walk columns into per-row maps, and hands both
 * to an RPN calculator. The first result whose key count reaches the strategy's Threshold is
 * returned.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using Selnevel.PelneNex.Protocol.Snmp.Smop;
using Selnevel.BRIDEMEX.MC.Commons.Calc;

namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterPlugin.Agent.CounterReader.Snmp
{
    public static class SnmpReader
    {
        /// <summary>
        /// Rpnを計算し結果を返す
        /// </summary>
        /// <param name="i_strategies">Rpnリスト</param>
        /// <param name="i_target">IPアドレス</param>
        /// <param name="i_parameters">SNMPパラメータ</param>
        /// <returns>Rpn計算結果</returns>
        public static IDictionary<string, long> GetData(Strategy[] i_strategies, IPAddress i_target, SnmpParameters i_parameters)
        {
            // 受け取ったStrategyを順に処理し、ThresholdがMIB取得できた数以下だった場合に結果とみなす
            foreach (var strategy in i_strategies)
            {
                // SmopRequestを作成
                SmopRequest request = new SmopRequest();
                foreach (var gets in strategy.Oids)
                {
                    request.Gets.Add(new RequestOid(gets.Name, gets.Oid));
                }
                // Each walk name becomes one RequestWalk holding all its OIDs; the same name later
                // prefixes that walk's keys in the calculator input.
                foreach (var walkName in strategy.Walks.Keys)
                {
                    RequestWalk walk = new RequestWalk { Name = walkName, Oids = new List<RequestOid>() };
                    foreach (var oid in strategy.Walks[walkName])
                    {
                        walk.Oids.Add(new RequestOid(oid.Name, oid.Oid));
                    }
                    request.Walks.Add(walk);
                }
                // SMOPリクエスト
                var task = request.GetAllResponseAsync(i_target, i_parameters);
                // Wait blocks the caller; a failed request throws an AggregateException out of
                // GetData, so later strategies are not tried.
                task.Wait();
                // パース
                var response = task.Result;
                var inputGets = CreateRpnCalcInputGets(response);
                var inputWalks = CreateRpnCalcInputWalks(response);

                var result = new RpnCalculator(strategy.GetRpnsString()).Calculate(inputGets, inputWalks);
                // With Threshold 2, a result holding 3 keys is returned, while 1 key moves on to
                // the next strategy; Threshold 0 accepts the first result even if empty.
                if (strategy.Threshold <= result.Keys.Count)
                {
                    return result;
                }
            }
            // Empty when there are no strategies or none reached its threshold.
            return new Dictionary<string, long>();
        }

        private static IDictionary<string, long> CreateRpnCalcInputGets(SmopResponse i_response)
        {
            return i_response.Gets.Aggregate(
                new Dictionary<string, long>(),
                ((dic, oid) =>
                {
                    long val;
                    // Values that do not parse as long are dropped, so their names are simply
                    // absent from the calculator input.
                    if (long.TryParse(oid.GetValueAsString(), out val))
                    {
                        // Add throws if two gets share a name.
                        dic.Add(oid.Name, val);
                    }
                    return dic;
                })
            );
        }

        private static IDictionary<string, Dictionary<int, object>> CreateRpnCalcInputWalks(SmopResponse i_response)
        {
            var inputWalks = new Dictionary<string, Dictionary<int, object>>();
            foreach (var walk in i_response.Walks)
            {
                foreach (var oids in walk.Walk)
                {
                    // Walkでは複数Oidを取得しているので一つずつLoop
                    foreach (var oid in oids)
                    {
                        // Oidにnameが付いている方のみ取得しているので、ここでResponseOid.Nameは必ず存在すると仮定して良い
                        var key = walk.Name + "." + oid.Name;
                        // Keys join walk and column names, for example 'alerts.prtAlertCode'.
                        if (!inputWalks.ContainsKey(key))
                        {
                            inputWalks[key] = new Dictionary<int, Object>();
                        }
                        // OIDの一番最後の部分(つまり行IDのはず)を数値に直す
                        var rowId = int.Parse(oid.Oid.Split('.').Last());
                        // The row id is only the last OID arc, so under '1.3.6.1.2.1.43.18.1.1.7'
                        // an OID ending in '.1.5' lands in row 5. Rows sharing a last arc
                        // overwrite each other.
                        inputWalks[key][rowId] = oid.GetValue();
                    }
                }
            }
            return inputWalks;
        }
    }
}
