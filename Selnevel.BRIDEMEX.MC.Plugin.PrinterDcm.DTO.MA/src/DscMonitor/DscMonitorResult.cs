/*
 * Defines the DSC monitor exchange. DscMonitorRequest names a file to check for a DCM id and
 * carries a packed password. DscMonitorSubtaskResultDto returns one DscMonitorResult per file with
 * its diffs. DscMonitorResultDigest keeps a diff count and a log id in place of the diff list.
 * Requests count as equal by DcmId alone.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.DTO.MA.DscMonitor
{
    public class DscMonitorResult
    {
        /// <summary>
        /// Unlike the digest's Status, this property has no StringEnumConverter attached.
        /// </summary>
        [JsonProperty(PropertyName = "status")]
        public DscMonitorLogStatus Status { get; set; }

        [JsonProperty(PropertyName = "dcmId")]
        public Guid DcmId { get; set; }

        [JsonProperty(PropertyName = "filename")]
        public string Filename { get; set; }

        [JsonProperty(PropertyName = "deviceSpecId")]
        public string DeviceSpecId { get; set; }

        [JsonProperty(PropertyName = "diffs")]
        public IEnumerable<DscMonitorDiff> Diffs { get; set; }

        /// <summary>
        /// False both when Diffs is null and when it is empty.
        /// </summary>
        public bool HasDiffs() => Diffs != null && Diffs.Any();

        [JsonProperty(PropertyName = "soapMessage")]
        public string SoapMessage { get; set; } = string.Empty;
    }

    public class DscMonitorResultDigest
    {
        [JsonProperty(PropertyName = "status")]
        [JsonConverter(typeof(StringEnumConverter))]
        public DscMonitorLogStatus Status { get; set; }

        [JsonProperty(PropertyName = "dcmId")]
        public Guid DcmId { get; set; }

        [JsonProperty(PropertyName = "filename")]
        public string Filename { get; set; }

        [JsonProperty(PropertyName = "logId")]
        public Guid LogId { get; set; }

        [JsonProperty(PropertyName = "numOfDiffs")]
        public int NumOfDiffs { get; set; }

        /// <summary>
        /// Serialized under description, not under soapMessage as in DscMonitorResult.
        /// </summary>
        [JsonProperty(PropertyName = "description")]
        public string SoapMessage { get; set; } = string.Empty;
    }

    public class DscMonitorSubtaskResultDto
    {
        [JsonProperty(PropertyName = "results")]
        public IEnumerable<DscMonitorResult> Results { get; set; }
    }

    public class DscMonitorRequest
    {
        [JsonProperty(PropertyName = "dcmId")]
        public Guid DcmId { get; set; }

        [JsonProperty(PropertyName = "filepath")]
        public string FilePath { get; set; }

        [JsonProperty(PropertyName = "filename")]
        public string Filename { get; set; }

        [JsonProperty(PropertyName = "_password")]
        public string _Password { get; set; }

        [JsonProperty(PropertyName = "deviceSpecId")]
        public string DeviceSpecId { get; set; }

        /// <summary>
        /// Hash and equality use only DcmId, so a set or dictionary keeps one request per DCM id
        /// even when FilePath, Filename or password differ. Equals also requires the same runtime
        /// type, so an instance of a subclass never equals a base instance.
        /// </summary>
        public override int GetHashCode()
        {
            return DcmId.GetHashCode();
        }

        public override bool Equals(object obj)
        {
            if (obj == null || this.GetType() != obj.GetType())
            {
                return false;
            }

            var ji = obj as DscMonitorRequest;
            return this.DcmId.Equals(ji.DcmId);
        }

        /// <summary>
        /// Reverses SetPass: Base64-decodes _Password and unpacks it with CryptUtils.So. If
        /// _Password was never set, Convert.FromBase64String receives null and throws
        /// ArgumentNullException.
        /// </summary>
        public string GetPass()
            => global::Selnevel.BRIDEMEX.MC.Commons.CryptUtils.So.UnPack<string>(Convert.FromBase64String(_Password));

        /// <summary>
        /// Packs the plain password with CryptUtils.So and stores the bytes as Base64 text, so the
        /// value fits in the _password JSON string.
        /// </summary>
        public void SetPass(string pass)
        {
            var dbPass = global::Selnevel.BRIDEMEX.MC.Commons.CryptUtils.So.Pack(pass);
            _Password = Convert.ToBase64String(dbPass);
        }

        [JsonProperty(PropertyName = "commandCategory")]
        public long CommandCategory { get; set; }
    }
}
