/*
 * Carries a firmware-update failure and, when built from a numeric response code, maps that code
 * to a DfuSubtaskResultError string. The code is formatted as eight hex digits and checked first
 * against a few exact codes, then against pattern families, falling back to the unexpected-error
 * string. Both derived values are serialized with the base exception data.
 */
using Selnevel.BRIDEMEX.MC.Plugin.PrinterDfu.DTO.MA;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Security.Permissions;
using System.Text.RegularExpressions;

namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterDfu.Agent
{
    [Serializable]
    public class UpdaterException : Exception
    {
        #region ErrorCodeDictionary
        /// <summary>
        /// Each pattern spans eight characters, like ErrorCode, so it can only match the whole
        /// code; the 81/82 prefix and fifth digit keep entries mutually exclusive.
        /// </summary>
        private static readonly Dictionary<string, string> resultCodes = new Dictionary<string, string>
        {
            { @"81\w{6}", DfuSubtaskResultError.CdsServerErrorStr },
            { @"82\w{2}1\w{3}", DfuSubtaskResultError.FirmNotSupportErrorStr },
            { @"82\w{2}2\w{3}", DfuSubtaskResultError.FirmFileReadErrorStr },
            { @"82\w{2}3\w{3}", DfuSubtaskResultError.FirmDeviceErrorStr },
            { @"82\w{2}4\w{3}", DfuSubtaskResultError.FirmSoapCommunicationErrorStr },
            { @"82\w{2}5\w{3}", DfuSubtaskResultError.FirmHttpCommunicationErrorStr },
            { @"82\w{2}6\w{3}", DfuSubtaskResultError.FirmSocketCommunicationErrorStr },
            { @"82\w{2}b\w{3}", DfuSubtaskResultError.FirmHttpResponseErrorStr },
        };
        #endregion
        public string ErrorCode { get; private set; }
        public string ExceptionErrorStr { get; private set; }
        /// <summary>
        /// This and the inner-exception constructor leave ErrorCode and ExceptionErrorStr null.
        /// </summary>
        public UpdaterException(string message) : base(message) { }

        public UpdaterException(string message, int responseCode) : base(message)
        {
            // Lowercase, zero-padded hex; negative ints print their two's-complement bits, so
            // 0x82831203 passed as an int yields "82831203".
            this.ErrorCode = responseCode.ToString("x8");
            this.ExceptionErrorStr = HandleErrorCode();
        }

        public UpdaterException(string message, Exception e) : base(message, e) { }

        private string HandleErrorCode()
        {
            // Exact codes go first because the patterns would also catch them: "82854302" fits
            // 82\w{2}4\w{3} (SOAP error).
            switch (ErrorCode)
            {
                case "82831203":
                case "82831204":
                    return DfuSubtaskResultError.DevicePermissionErrorStr;
                case "82854302":
                    return DfuSubtaskResultError.FirmFileNotExistStr;
            }
            // No match gives a default pair with a null Value, selecting UnexpectedErrorStr.
            return resultCodes.FirstOrDefault(x => IsMatch(x.Key)).Value ?? DfuSubtaskResultError.UnexpectedErrorStr;
        }

        private bool IsMatch(string regex)
        {
            Regex r = new Regex(regex);
            return r.IsMatch(ErrorCode);
        }

        #region ISerializable
        [SecurityPermission(SecurityAction.Demand, SerializationFormatter = true)]
        protected UpdaterException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
            // Keys must match those written in GetObjectData.
            this.ExceptionErrorStr = info.GetString("ExceptionErrorStr");
            this.ErrorCode = info.GetString("ErrorCode");
        }

        [SecurityPermission(SecurityAction.Demand, SerializationFormatter = true)]
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            info.AddValue("ExceptionErrorStr", this.ExceptionErrorStr);
            info.AddValue("ErrorCode", this.ErrorCode);
        }
        #endregion
    }
}
