/*
 * Turns a CdsException thrown during firmware registration into a single ResultDetail. Codes in
 * the registration range that appear in the message map get their message id. For set-id and
 * data-band types they also get a JSON AdditionalDetail built from the exception's MessageItem.
 * Every other code is logged as a warning and reported as a generic DB or system error.
 */
using System;
using System.Collections.Generic;
using Selnevel.BRIDEMEX.MC.CdsService.Common;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterDfu.Manager.FirmwareRegister.Model;
using Newtonsoft.Json;
using NLog;

namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterDfu.Manager.FirmwareRegister
{
    public static class RegistExToResultDetail
    {
        private static readonly Logger s_logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Maps exact error codes to a message id and the kind of extra detail to attach; codes in
        /// the registration range that are absent here fall through to the generic result.
        /// </summary>
        private static readonly IDictionary<long, Tuple<string, MessageAdditionalType>> m_registErrMessageMaps =
            new Dictionary<long, Tuple<string, MessageAdditionalType>>
            {
                {0x03070001, Tuple.Create("Error.WERR_LATER_FIRM_ALREADY_EXISTS", MessageAdditionalType.None) },
                {0x03070002, Tuple.Create("Error.WERR_MODEL_RANGE_INCOMPATIBLE", MessageAdditionalType.DataBand) },
                {0x03070003, Tuple.Create("Error.WERR_FIRM_GRP_ALREADY_EXISTS", MessageAdditionalType.BaseSetId) },
                {0x03070004, Tuple.Create("Error.WERR_ADDSET_ID_ALREADY_EXISTS", MessageAdditionalType.AdditionalSetId) },
                {0x03070005, Tuple.Create("Error.WERR_FIRM_CANNOT_CHANGE_DUE_DLV", MessageAdditionalType.None) }
            };

        public static ResultDetail[] Get(CdsException ex)
        {
            // Both masks must match: for example, 0x03070002 gives 0x03000000 and 0x00070000, but
            // 0x03060001 fails the second test and goes straight to the fallback.
            if ((ex.ErrCode & 0xFF000000) == 0x03000000 && // FIRMUP_SYSTEM_ID
                (ex.ErrCode & 0x00FF0000) == 0x00070000)   // FIRMUPSYSTEMSERVICE_FIRM_REGIST_ID
            {
                if (m_registErrMessageMaps.TryGetValue(ex.ErrCode, out var messageItem))
                {
                    s_logger.Info(ex);

                    string[] messageIds = null;
                    string jsonDetail = null;
                    ResultDetail resultDetail = new ResultDetail { MessageId = messageItem.Item1, AdditionalType = messageItem.Item2 };
                    // Entries typed None match no case, so their SubMessageIds and
                    // AdditionalDetail stay null.
                    switch (messageItem.Item2)
                    {
                        case MessageAdditionalType.AdditionalSetId:
                        case MessageAdditionalType.BaseSetId:
                            messageIds = new[] { "message.check.details" };
                            // The sub-title id is the message id with ".detail-title" appended,
                            // and the set ids are taken unchanged from MessageItem.
                            jsonDetail = JsonConvert.SerializeObject(new ResultDetail.WithSetId
                            {
                                SubTitleId = messageItem.Item1 + ".detail-title",
                                SetIds = ex.MessageItem,
                            });
                            break;
                        case MessageAdditionalType.DataBand:
                            messageIds = new[] { "message.check.details" };
                            // From and To are filled only when exactly two items were supplied;
                            // any other count yields empty strings for both.
                            jsonDetail = JsonConvert.SerializeObject(new ResultDetail.WithDataBand
                            {
                                SubTitleId = messageItem.Item1 + ".detail-title",
                                From = ex.MessageItem.Length == 2 ? ex.MessageItem[0] : "",
                                To = ex.MessageItem.Length == 2 ? ex.MessageItem[1] : "",
                            });
                            break;
                    }
                    resultDetail.SubMessageIds = messageIds;
                    resultDetail.AdditionalDetail = jsonDetail;
                    return new[] { resultDetail };
                }
            }

            s_logger.Warn(ex, "Error occurred.");
            return new[]
            {
                new ResultDetail
                {
                    // Only the top byte decides here: a 0x02 prefix maps to the DB error, and
                    // everything else, including unmapped 0x03 codes, maps to the system error.
                    MessageId = (ex.ErrCode & 0xFF000000) == 0x02000000
                        ? "Error.ERR_DB_EXCEPTION"
                        : "Error.ERR_SYSTEM"
                }
            };
        }
    }
}
