/*
 * Turns a CdsException from a firmware upload into a one-element ResultDetail array with no
 * additional detail, choosing the message id from the error code. Codes with a 0x03 top byte are
 * matched first against one exact code, then by their second byte for rule-file and version-file
 * errors, and these are logged as warnings. Everything else is logged at Info level and mapped to
 * a select-info, DB or system message.
 */
using Selnevel.BRIDEMEX.MC.CdsService.Common;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterDfu.Manager.FirmwareRegister.Model;
using NLog;

namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterDfu.Manager.FirmwareRegister
{
    public static class UploadExToResultDetail
    {
        private static readonly Logger s_logger = LogManager.GetCurrentClassLogger();

        public static ResultDetail[] Get(CdsException ex)
        {
            string messageId = null;
            if ((ex.ErrCode & 0xFF000000) == 0x03000000)  // FIRMUP_SYSTEM_ID
            {
                // This exact code gets its own message; its second byte matches neither range
                // below, so without this test it would end up as a system error.
                if (ex.ErrCode == 0x03020002)
                {
                    s_logger.Warn(ex.Message);
                    messageId = "Error.WERR_UPLOAD_REGFILE";
                }
                else if ((ex.ErrCode & 0x00FF0000) == 0x00060000)   // FIRMUPSYSTEMSERVICE_FIRM_UPLOAD_ID
                {
                    s_logger.Warn(ex.Message);
                    // For example, 0x0306000C masks to 0x00060000 and maps to
                    // "Error.WERR_OUT_TYPE_INCOMPATIBLE", while an unlisted code such as
                    // 0x03060002 gets the generic rule-file message.
                    messageId = ToRuleFileErrorMessage(ex);
                }
                else if ((ex.ErrCode & 0x00FF0000) == 0x00030000)   // WEB_FIRMUPSYSTEMSERVICE_ID
                {
                    s_logger.Warn(ex.Message);
                    messageId = ToVersionManagementFileErrorMessage(ex);
                }
                else
                {
                    s_logger.Info("Error occurred {0}", ex.Message);
                    s_logger.Info("Error: {0}", ex.ToString());
                    if (ex.ErrCode == 0x03000001)
                    {
                        messageId = "Error.ERR_GET_SELECT_INFO";
                    }
                    else
                    {
                        messageId = "Error.ERR_SYSTEM";
                    }
                }
            }
            else
            {
                s_logger.Info("Error occurred {0}", ex.Message);
                s_logger.Info("Error: {0}", ex.ToString());
                // Codes outside the 0x03 range never reach the rule-file or version-file lookups.
                if ((ex.ErrCode & 0xFF000000) == 0x02000000) // DB_EXC_ID
                {
                    messageId = "Error.ERR_DB_EXCEPTION";
                }
                else
                {
                    messageId = "Error.ERR_SYSTEM";
                }
            }
            return new[]
            {
                new ResultDetail
                {
                    MessageId = messageId,
                    AdditionalType = MessageAdditionalType.None,
                }
            };
        }

        private static string ToVersionManagementFileErrorMessage(CdsException ex)
        {
            // Only this one code is singled out; every other code in the version-file range gets
            // the generic check message.
            if (ex.ErrCode == 0x0303000D)
                return "Error.WERR_VERSION_FILE_NOT_EXISTS";
            else
                return "Error.WERR_VERSION_FILE_CHECK";
        }

        private static string ToRuleFileErrorMessage(CdsException ex)
        {
            if (ex.ErrCode == 0x03060001) // WERR_REGFILE_INCORRECT
            {
                return "Error.WERR_REGFILE_INCORRECT";
            }
            else if (ex.ErrCode == 0x0306000C) // WERR_OUT_TYPE_INCOMPATIBLE
            {
                return "Error.WERR_OUT_TYPE_INCOMPATIBLE";
            }
            else if (ex.ErrCode == 0x03060011) // WERR_FORWARD_COMPATIBLE
            {
                return "Error.WERR_FORWARD_COMPATIBLE";
            }
            else
            {
                return "Error.WERR_RULE_FILE_CHECK";
            }
        }
    }
}
