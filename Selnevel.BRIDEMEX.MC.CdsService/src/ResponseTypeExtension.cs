/*
 * Builds and reads responseType result codes. Each code is an int made by OR-ing several parts.
 * The top bit (int.MinValue, 0x80000000) marks failure, the method type (such as 0x80000) names
 * the SOAP method, and 0x01000000 is set by every builder here. The low bits carry the error kind.
 * The To* builders reuse the given response, or create one when it is null. They overwrite
 * resultCode, details and message, and return the same object, so they chain off new
 * responseType(). The Is* methods read these bit fields back.
 */
using System;

namespace Selnevel.BRIDEMEX.MC.CdsService
{
    public static class ResponseTypeExtension
    {
        /// <summary>
        /// 成功応答作成
        /// </summary>
        /// <param name="i_response"></param>
        /// <param name="i_soapMethodType"></param>
        /// <returns></returns>
        public static responseType ToSucceed(this responseType i_response, uint i_soapMethodType)
        {
            var response = i_response ?? new responseType();
            // The top bit stays clear, so IsSucceed is true; for example, method 0xB0000 gives
            // 0x010B0000.
            response.resultCode = (int)i_soapMethodType | 0x01000000;
            response.details = "";
            response.message = "";
            return response;
        }

        /// <summary>
        /// 成功しているかの確認
        /// </summary>
        /// <param name="i_response"></param>
        public static bool IsSucceed(this responseType i_response)
        {
            // The int is sign-extended to long, so any failure code with int.MinValue set leaves
            // 0x80000000 after masking. A null response also counts as failure.
            return i_response != null && (i_response.resultCode & 0xF0000000L) == 0L;
        }

        /// <summary>
        /// DBエラーかの確認
        /// </summary>
        /// <param name="i_response"></param>
        public static bool IsDbError(this responseType i_response)
        {
            // This matches only a low word of 0xFFFE, as set by ToDbError. ToSystemError's 0xFFFF
            // does not match.
            return (i_response != null) && ((i_response.resultCode & 0xFFFF) == 0xFFFE);
        }

        /// <summary>
        /// 情報（収集データ配送情報）のエラーかの確認
        /// </summary>
        /// <param name="i_response"></param>
        public static bool IsNoDeliveryInfoError(this responseType i_response)
        {
            // Only the low 12 bits are compared. ToNoDeliveryInfoError's 0x0004 matches, and so
            // does 0xF004 from ToBusinessError with detail 4.
            return (i_response != null) && ((i_response.resultCode & 0xFFF) == 0x4);
        }

        /// <summary>
        /// 情報（ファームウェア配送情報）のエラーかの確認
        /// </summary>
        /// <param name="i_response"></param>
        public static bool IsNoFirmInfoError(this responseType i_response)
        {
            // This matches the low word 0xF003 set by ToNoFirmInfoError.
            return (i_response != null) && ((i_response.resultCode & 0xFFFF) == 0xF003);
        }

        /// <summary>
        /// シリアル番号のエラー応答作成
        /// </summary>
        /// <param name="i_response"></param>
        /// <param name="i_soapMethodType"></param>
        public static responseType ToSerialNumberInvalidError(this responseType i_response, uint i_soapMethodType)
        {
            // This gives the same code as any parameter error; only the details text differs.
            return i_response.ToParameterInvalidError(i_soapMethodType, "Invalid serialNumber");
        }

        /// <summary>
        /// パラメータチェック不正のエラー応答作成
        /// </summary>
        /// <param name="i_response"></param>
        /// <param name="i_soapMethodType"></param>
        /// <param name="i_detailsMessage"></param>
        public static responseType ToParameterInvalidError(this responseType i_response, uint i_soapMethodType, string i_detailsMessage = "")
        {
            var response = i_response ?? new responseType();
            // For method 0x120000: 0x80000000 | 0x120000 | 0x01000000 | 0xF000 | 0x10 =
            // 0x8112F010.
            response.resultCode = int.MinValue | (int)i_soapMethodType | 0x01000000 | 0xF000 | 0x10;
            response.details = i_detailsMessage;
            response.message = "";
            return response;
        }

        /// <summary>
        /// DBアクセス障害時のエラー応答作成
        /// </summary>
        /// <param name="i_response"></param>
        /// <param name="i_soapMethodType"></param>
        /// <param name="ex"></param>
        public static responseType ToDbError(this responseType i_response, uint i_soapMethodType, Exception ex)
        {
            // A null exception gives empty details rather than throwing.
            return i_response.ToDbError(i_soapMethodType, ex?.Message ?? "");
        }

        /// <summary>
        /// DBアクセス障害時のエラー応答作成
        /// </summary>
        /// <param name="i_response"></param>
        /// <param name="i_soapMethodType"></param>
        /// <param name="i_detailsMessage"></param>
        public static responseType ToDbError(this responseType i_response, uint i_soapMethodType, string i_detailsMessage = "")
        {
            var response = i_response ?? new responseType();
            // For method 0x80000 the code is 0x8108FFFE, which IsDbError detects.
            response.resultCode = int.MinValue | (int)i_soapMethodType | 0x01000000 | 0xFFFE | 0;
            response.details = i_detailsMessage;
            response.message = "";
            return response;
        }

        /// <summary>
        /// ファームバージョン不正時のエラー応答作成
        /// </summary>
        /// <param name="i_response"></param>
        /// <param name="i_soapMethodType"></param>
        /// <param name="i_detailsMessage"></param>
        public static responseType ToFirmVersionInvalidError(this responseType i_response, uint i_soapMethodType, string i_detailsMessage = "")
        {
            var response = i_response ?? new responseType();
            // The low word is 0xF007; for method 0xB0000 the code is 0x810BF007.
            response.resultCode = int.MinValue | (int)i_soapMethodType | 0x01000000 | 0xF000 | 0x7;
            response.details = i_detailsMessage;
            response.message = "";
            return response;
        }

        /// <summary>
        /// ファーム情報不正時のエラー応答作成
        /// </summary>
        /// <param name="i_response"></param>
        /// <param name="i_soapMethodType"></param>
        /// <param name="i_detailsMessage"></param>
        public static responseType ToFirmInfoInvalidError(this responseType i_response, uint i_soapMethodType, string i_detailsMessage = "")
        {
            var response = i_response ?? new responseType();
            // The low word is 0xF008, one above the firm-version error.
            response.resultCode = int.MinValue | (int)i_soapMethodType | 0x01000000 | 0xF000 | 0x8;
            response.details = i_detailsMessage;
            response.message = "";
            return response;
        }

        /// <summary>
        /// システムエラー応答作成
        /// </summary>
        /// <param name="i_response"></param>
        /// <param name="i_soapMethodType"></param>
        /// <param name="i_detailsMessage"></param>
        public static responseType ToSystemError(this responseType i_response, uint i_soapMethodType, string i_detailsMessage = "")
        {
            var response = i_response ?? new responseType();
            // The low word is 0xFFFF, so IsDbError is false for a system error.
            response.resultCode = int.MinValue | (int)i_soapMethodType | 0x01000000 | 0xFFFF | 0;
            response.details = i_detailsMessage;
            response.message = "";
            return response;
        }

        /// <summary>
        /// 業務エラー応答作成
        /// </summary>
        /// <param name="i_response"></param>
        /// <param name="i_soapMethodType"></param>
        /// <param name="i_cerDetail"></param>
        /// <param name="i_detailsMessage"></param>
        public static responseType ToBusinessError(this responseType i_response, uint i_soapMethodType, uint i_cerDetail = 0, string i_detailsMessage = "")
        {
            var response = i_response ?? new responseType();
            // i_cerDetail is OR-ed in without masking, so bits above 0xFFF merge with the fixed
            // fields. The default 0 leaves the low word at 0xF000.
            response.resultCode = int.MinValue | (int)i_soapMethodType | 0x01000000 | 0xF000 | (int)i_cerDetail;
            response.details = i_detailsMessage;
            response.message = "";
            return response;
        }

        /// <summary>
        /// 情報（収集データ配送情報）のエラー応答作成
        /// </summary>
        /// <param name="i_response"></param>
        /// <param name="i_soapMethodType"></param>
        /// <param name="i_detailsMessage"></param>
        public static responseType ToNoDeliveryInfoError(this responseType i_response, uint i_soapMethodType, string i_detailsMessage = "")
        {
            var response = i_response ?? new responseType();
            // Unlike the other errors, the 0xF000 nibble is not set, so the low word is 0x0004.
            response.resultCode = int.MinValue | (int)i_soapMethodType | 0x01000000 | 0x4;
            response.details = i_detailsMessage;
            response.message = "";
            return response;
        }

        /// <summary>
        /// 情報（ファームウェア配送情報）のエラー応答作成
        /// </summary>
        /// <param name="i_response"></param>
        /// <param name="i_soapMethodType"></param>
        /// <param name="i_detailsMessage"></param>
        public static responseType ToNoFirmInfoError(this responseType i_response, uint i_soapMethodType, string i_detailsMessage = "")
        {
            var response = i_response ?? new responseType();
            // The low word is 0xF003, the value IsNoFirmInfoError looks for.
            response.resultCode = int.MinValue | (int)i_soapMethodType | 0x01000000 | 0xF000 | 0x3;
            response.details = i_detailsMessage;
            response.message = "";
            return response;
        }

        /// <summary>
        /// 配送ステータス不正のエラー応答作成
        /// </summary>
        /// <param name="i_response"></param>
        /// <param name="i_soapMethodType"></param>
        /// <param name="i_detailsMessage"></param>
        /// <returns></returns>
        public static responseType ToInvalidDeliveryInfo(this responseType i_response, uint i_soapMethodType, string i_detailsMessage = "invalid DeliveryStatus")
        {
            var response = i_response ?? new responseType();
            // The low word is 0xF00F; for method 0xB0000 the code is 0x810BF00F.
            response.resultCode = int.MinValue | (int)i_soapMethodType | 0x01000000 | 0xF000 | 0xF;
            response.details = i_detailsMessage;
            response.message = "";
            return response;
        }

        public static responseType PressTimeStamp(this responseType i_response)
        {
            // A null response is returned as null, and resultCode is left untouched.
            if (null != i_response)
            {
                i_response.timestamp = DateTime.Now.ToUniversalTime();
            }

            return i_response;
        }
    }
}
