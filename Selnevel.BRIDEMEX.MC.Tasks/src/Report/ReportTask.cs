/*
 * Defines the data shapes and the base type for report tasks. ReportTaskDto and
 * ReportTaskReportDef map their properties to lower-case JSON names through Newtonsoft attributes.
 * CommonSettings carries the language, format and region scope that every report shares. Concrete
 * reports derive from ReportTaskReportBase to give a localized name and to build their output as
 * an in-memory stream.
 */
using Selnevel.BRIDEMEX.MC.Manager.Notice.Destination;
using Newtonsoft.Json;
using Selnevel.BRIDEMEX.MC.Manager.TableUtils;
using Selnevel.BRIDEMEX.MC.Tasks.ScheduleTaskRunner;
using Selnevel.BRIDEMEX.MC.TaskControl;
using Selnevel.BRIDEMEX.MC.Node;
using Selnevel.BRIDEMEX.MC.ManagerCore;
using Selnevel.BRIDEMEX.MC.Node.Model;
using Selnevel.BRIDEMEX.MC.Manager.Mail.Model;
using System;
using System.Collections.Generic;
using System.IO;

namespace Selnevel.BRIDEMEX.MC.Tasks.Report
{
    public class CommonSettings
    {
        public string Language { get; set; }
        public string Format { get; set; }
        public bool AnyRegion { get; set; }
        public IEnumerable<Guid> RegionIds { get; set; }
    }

    /// <summary>
    /// Subclasses receive their own settings as a raw JSON string and the shared values already
    /// parsed into CommonSettings, and return the finished report in a MemoryStream.
    /// </summary>
    public abstract class ReportTaskReportBase
    {
        public abstract string GetName(string lang);
        public abstract MemoryStream CreateReport(string settingsJson, CommonSettings commons);

        /// <summary>
        /// Forwards to TableExportResult so that a report maps a format string to ExportAs the same
        /// way the table export code does.
        /// </summary>
        protected static ExportAs ConvertFileFormatToExportAs(string fileFormat)
        {
            return TableExportResult.ConvertFileFormatToExportAs(fileFormat);
        }
    }

    /// <summary>
    /// Settings is a string rather than an object, so report-specific settings stay as serialized
    /// JSON inside this DTO.
    /// </summary>
    public class ReportTaskDto
    {
        [JsonProperty(PropertyName = "ownerClass")]
        public string OwnerClass { get; set; }

        [JsonProperty(PropertyName = "format")]
        public string Format { get; set; }

        [JsonProperty(PropertyName = "destination")]
        public string MailDestination { get; set; }

        [JsonProperty(PropertyName = "subject")]
        public string Subject { get; set; }

        [JsonProperty(PropertyName = "settings")]
        public string Settings { get; set; }
    }

    public class ReportTaskReportDef
    {
        [JsonProperty(PropertyName = "ownerClass")]
        public string OwnerClass { get; set; }
        [JsonProperty(PropertyName = "resource")]
        public string Resource { get; set; }
        [JsonProperty(PropertyName = "key")]
        public string Key { get; set; }

        [JsonProperty(PropertyName = "function")]
        public string Function { get; set; }

        [JsonProperty(PropertyName = "role")]
        public string Role { get; set; }
    }
}
