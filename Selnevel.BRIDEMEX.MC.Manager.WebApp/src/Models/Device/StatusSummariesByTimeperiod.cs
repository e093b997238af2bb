/*
 * Holds one row of the detail table: a category label and a map from yyyy-MM-dd date strings to
 * nullable fractions. The constructor creates a null entry for every period the TimeFrequency
 * produces, so a period with no data still has a key and an empty cell.
 */
using Selnevel.BRIDEMEX.MC.Commons.DbUtils;
using Selnevel.BRIDEMEX.MC.Commons.ASPFilters;
using Selnevel.BRIDEMEX.MC.Node;
using Selnevel.BRIDEMEX.MC.Node.Model;
using Selnevel.BRIDEMEX.MC.Manager.WebApp.Models.Device.Base;
using System;
using System.Collections.Generic;
using System.Linq;
using Selnevel.BRIDEMEX.MC.Manager.TableUtils;

namespace Selnevel.BRIDEMEX.MC.Manager.WebApp.Models.Device
{
    public class StatusSummariesByTimeperiod
    {
        public StatusSummariesByTimeperiod(TimeFrequency timeFrequency)
        {
            PercentByTimeperiod = timeFrequency.MakeTimePeriods()
                    .Aggregate(new Dictionary<string, double?>(),
                    (acc, date) =>
                    {
                        // Dictionary.Add throws if two periods format to the same day string. This
                        // can happen when more than one period falls on the same date.
                        acc.Add(date.ToString("yyyy-MM-dd"), null);
                        return acc;
                    });
        }

        public String Category { get; set; }

        public IDictionary<string, double?> PercentByTimeperiod { get; set; }
    }
}
