/*
 * Maps scheduled tasks and their region links to the SYS_ScheduledTasks and
 * SYS_ScheduledTasksNRegions tables. Enum and content values are stored as strings and exposed
 * through unmapped wrapper properties. Target converts to and from the Target column. _Contents
 * encodes on write and decodes on read through GetEncContent and GetDecContent. A task is tied to
 * regions by ScheduledTasksNRegionsEntity rows keyed on task id and region id.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using Selnevel.BRIDEMEX.MC.TaskControl.Model;
using Newtonsoft.Json.Linq;

namespace Selnevel.BRIDEMEX.MC.TaskControl.DBModel
{
    [Table("SYS_ScheduledTasks")]
    public class ScheduledTaskEntity
    {
        /// <summary>
        /// Values of Type (an EditableTask.TaskType stored as int); Registered is a task a user made.
        /// </summary>
        public static class ScheduledTaskType
        {
            public const int Registered = (int)EditableTask.TaskType.Instantiable;
        }

        [Key]
        public Guid TaskId { get; set; }

        [Required]
        [StringLength(200)]
        public string OwnerClass { get; set; }

        [Required]
        [Column("Target")]
        [StringLength(10)]
        public string Target_ { get; set; }

        [NotMapped]
        public ScheduledTask.TaskTarget Target
        {
            // Parsing ignores case, so any casing of a member name gives the same value. A null
            // column throws ArgumentNullException and an unknown name throws ArgumentException.
            // The setter writes the member name, which has to fit the 10-character column.
            get { return (ScheduledTask.TaskTarget)Enum.Parse(typeof (ScheduledTask.TaskTarget), Target_, true); }
            set { this.Target_ = value.ToString(); }
        }

        [Required]
        public bool UseTargetTZ { get; set; }

        public DateTime? LocalDate { get; set; }

        [StringLength(200)]
        public string Name { get; set; }

        [Required]
        public DateTime NextDate { get; set; }

        [StringLength(4000)]
        public string Schedule { get; set; }

        /// <summary>
        /// Task - Not Supported (backward compatible)
        /// </summary>
        public int Type { get; set; }

        [Required]
        public bool TargetSelection { get; set; }

        [Required]
        public bool Active { get; set; }

        #region GRW

        public string Contents { get; set; }

        [NotMapped]
        public string _Contents
        {
            get
            {
                // Null and empty values pass through untouched, so GetDecContent and GetEncContent
                // are never called with null, which would make their StartsWith call throw.
                if (string.IsNullOrEmpty(Contents)) return Contents;
                return GetDecContent(Contents);
            }
            set
            {
                if (string.IsNullOrEmpty(value))
                    Contents = value;
                else
                    Contents = GetEncContent(value);
            }
        }

        public int NotifyConditions { get; set; }

        public string NotifyAddresses { get; set; }

        public bool NotifyAttachSubtaskLog { get; set; }

        public string NotifyAttachOptions { get; set; }

        /// <summary>
        /// Starts as an empty string rather than null on entities built in code.
        /// </summary>
        public string NotifyAttachFormat { get; set; } = string.Empty;

        [Required]
        public bool AnyRegion { get; set; }

        [Required]
        public DateTime LastModified { get; set; }

        #endregion

        /// <summary>
        /// Content starting with '&lt;' is treated as markup and returned unchanged. Any other
        /// content must parse as a JSON object, or JObject.Parse throws. It comes back
        /// re-serialized on a single line with no indentation.
        /// </summary>
        public static string GetDecContent(string i_strEncContent)
        {
            if (i_strEncContent.StartsWith("<"))
            {
                return i_strEncContent;
            }
            // Parsed as stored: its backslashes are JSON escapes (e.g. of a nested JSON string such
            // as a mail destination), which stripping would break.
            var decodedContent = JObject.Parse(i_strEncContent);
            var jsonSChild = decodedContent.Children()
                                           .Where(ch => ch.Children().OfType<JProperty>().Any(child => child.Name.StartsWith("_")))
                                           .Select(ch => ch.Children()
                                                           .OfType<JProperty>()
                                                           .Where(child => child.Name.StartsWith("_"))
                                                           .ToArray())
                                           .ToArray();
            if (jsonSChild.Any())
            {
                foreach (var p in jsonSChild)
                {
                    foreach (var q in p)
                    {
                        q.Replace(decodedContent.SelectToken(q.Path.Replace("['", ".").Replace("']", "")).ToString());
                    }
                }
            }
            return decodedContent.ToString(Newtonsoft.Json.Formatting.None);
        }

        public static string GetEncContent(string i_strDecContent)
        {
            if (i_strDecContent.StartsWith("<"))
            {
                return ("<![CDATA[" + i_strDecContent + "]]>").Replace("\"", "\\\"").Replace("<", "\\u003C");
            }
            var decodedContent = JObject.Parse(i_strDecContent);
            var jsonSChild = decodedContent.Children()
                                           .Where(ch => ch.Children().OfType<JProperty>().Any(child => child.Name.StartsWith("_")))
                                           .Select(ch => ch.Children()
                                                           .OfType<JProperty>()
                                                           .Where(child => child.Name.StartsWith("_"))
                                                           .ToArray())
                                           .ToArray();
            if (jsonSChild.Any())
            {
                foreach (var p in jsonSChild)
                {
                    foreach (var q in p)
                    {
                        q.Replace(decodedContent.SelectToken(q.Path.Replace("['", ".").Replace("']", "")).ToString());
                    }
                }
            }

            return (decodedContent.ToString(Newtonsoft.Json.Formatting.None)).Replace("<", "\\u003C");
        }
    }

    [Table("SYS_ScheduledTasksNRegions")]
    public class ScheduledTasksNRegionsEntity
    {
        /// <summary>
        /// The key is the pair (TaskId, RegionId), so a task can link to many regions but to each
        /// region only once.
        /// </summary>
        [Key]
        [Column(Order = 0)]
        public Guid TaskId { get; set; }
        [Key]
        [Column(Order = 1)]
        public Guid RegionId { get; set; }

        /// <summary>
        /// Lets Entity Framework materialize rows; code builds links through the two-id
        /// constructor.
        /// </summary>
        private ScheduledTasksNRegionsEntity() { }

        public ScheduledTasksNRegionsEntity(Guid taskId, Guid regionId)
        {
            TaskId = taskId;
            RegionId = regionId;
        }
    }
}
