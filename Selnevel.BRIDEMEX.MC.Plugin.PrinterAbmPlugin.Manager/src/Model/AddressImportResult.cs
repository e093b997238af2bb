/*
 * Reports the outcome of an import: total, current row, error count, error entries for each item
 * and result type. Errors are added through AddErrorMessage into one private list that is exposed
 * as ImportErrors. ErrorCount is set separately by callers. GetErrorDetailsCount returns the
 * length of the list.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System;
using System.Collections.Generic;

namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterAbmPlugin.Manager.Model
{
    public class AddressImportResult
    {
        /// <summary>
        /// Created once and returned by ImportErrors as the same instance, so every added error is
        /// serialized.
        /// </summary>
        private readonly List<ImportError> errors = new List<ImportError>();

        public AddressImportResult(int total, ResultType resultType = ResultType.AddressBook)
        {
            Total = total;
            Type = resultType;
        }

        #region Public Properties

        [JsonProperty(PropertyName = "row")]
        public int Row { get; set; }

        [JsonProperty(PropertyName = "total")]
        public int Total { get; set; }

        /// <summary>
        /// Not derived from the error list, so it can differ from GetErrorDetailsCount.
        /// </summary>
        [JsonProperty(PropertyName = "errorCount")]
        public int ErrorCount { get; set; }

        [JsonProperty(PropertyName = "importErrors")]
        public ICollection<ImportError> ImportErrors { get { return errors; } }

        [JsonProperty(PropertyName = "resultType")]
        [JsonConverter(typeof(StringEnumConverter))]
        public ResultType Type { get; set; }

        #endregion

        public void AddErrorMessage(ImportError importError)
        {
            errors.Add(importError);
        }

        public int GetErrorDetailsCount()
        {
            return errors.Count;
        }
    }

    public class ImportError
    {
        /// <summary>
        /// Succeeded is left false by this constructor.
        /// </summary>
        public ImportError(string name, string errorMessage)
        {
            Name = name;
            ErrorMessage = errorMessage;
        }

        #region Public Properties

        [JsonProperty(PropertyName = "name")]
        public String Name { get; set; }

        [JsonProperty(PropertyName = "succeeded")]
        public bool Succeeded { get; set; }

        [JsonProperty(PropertyName = "errorMessage")]
        public String ErrorMessage { get; set; }

        #endregion
    }
}
