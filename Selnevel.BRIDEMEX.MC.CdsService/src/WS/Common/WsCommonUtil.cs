using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;

using NLog;

using Selnevel.BRIDEMEX.MC.CdsService.Provider;
using Selnevel.BRIDEMEX.MC.CdsService.Model;

namespace Selnevel.BRIDEMEX.MC.CdsService.WS.Common
{
    /// <summary>
    /// WS general process
    /// </summary>
    public static class WsCommonUtil
    {
        /// <summary>
        /// Logger
        /// </summary>
        private static Logger s_logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// After the FirmInfo got from DB or PRN, put them on the log in the specified format
        /// </summary>
        /// <remarks>Be sure to aggregate and specify it in the format of the e-mail attachment to the support</remarks>
        /// <param name="i_serialNumber">device's serial</param>
        /// <param name="i_groupName">baseSet's group name</param>
        /// <param name="i_groupVersion">baseSet's group version</param>
        /// <param name="i_currenFirmComponents">firmInfo's list</param>
        public static void LogFirmInfo(string i_serialNumber, string i_groupName, string i_groupVersion,
            IList<CurrentFirmComponent> i_currenFirmComponents)
        {
            s_logger.Trace("start.");

            // These marker lines and the "###," prefix make the block easy to extract from the
            // log; the format must stay stable.
            s_logger.Info("===START=======================CURRENT_VERSION===");
            s_logger.Info("SerialNumber[{0}]", i_serialNumber);
            s_logger.Info("FirmGroupName[{0}]", i_groupName);
            s_logger.Info("FirmGroupVer[{0}]", i_groupVersion);
            s_logger.Info("FirmCmpLength[{0}]", i_currenFirmComponents.Count);
            s_logger.Info("FirmType,FirmVersion");

            foreach (var i_component in i_currenFirmComponents)
            {
                s_logger.Info("###,{0},{1}", i_component.FirmType, i_component.FirmVersion);
            }

            s_logger.Info("===END==========================CURRENT_VERSION===");
        }

        /// <summary>
        /// check serialNumber
        /// </summary>
        /// <param name="i_soapMethodType">soapMethodType</param>
        /// <param name="i_serialNumber">device's serial</param>
        /// <returns>responseType</returns>
        public static responseType CheckSerialNumber(uint i_soapMethodType, string i_serialNumber)
        {
            s_logger.Trace("start.");

            if(i_serialNumber == null || i_serialNumber.Length == 0)
            {
                responseType response = ResponseTypeExtension.ToSerialNumberInvalidError(new responseType(),
                                                                        i_soapMethodType);
                s_logger.Error("{0:X}: Invalid serialNumber", response.resultCode);
                return response;
            }
            return ResponseTypeExtension.ToSucceed(new responseType(), i_soapMethodType);
        }

        /// <summary>
        /// main processing framwork. Require a function which store main business processing as the argument.
        /// The argument is processed in try-catch phrase.
        /// </summary>
        /// <param name="i_mainProcess">bind the function into this instance. 
        /// The function must have Provider and return responseType as arguments on execution.</param>
        /// <param name="i_soapMethodType">soap method code</param>
        /// <param name="i_methodName">method name delivered to exception handler</param>
        /// <returns>return process result as a responseType.
        /// </returns>
        public static responseType RunMainProcess(
                                                    Func<CdsServiceProvider, responseType> i_mainProcess,
                                                    uint i_soapMethodType,
                                                    string i_methodName)
        {
            responseType response;
 
            try
            {
                // The outer catch covers only creating and disposing the provider, so those
                // failures are reported as database errors. Errors from the main process itself
                // are caught inside and reported as system errors.
                using (CdsServiceProvider provider = new CdsServiceProvider())
                {
                    try
                    {
                        response = i_mainProcess(provider);
                    }
                    catch (Exception e)
                    {
                        s_logger.Error(e, "Exception at mainProcess {0}.", i_methodName);
                        s_logger.Error(e);

                        response = ResponseTypeExtension.ToSystemError(new responseType(),
                                                 i_soapMethodType,
                                                 e.Message);
                    }
                }

            }
            catch (Exception e )
            {
                s_logger.Error(e, "Db exception at {0}.", i_methodName);
                s_logger.Error(e);

                response = ResponseTypeExtension.ToDbError(new responseType(),
                                                 i_soapMethodType,
                                                 e.Message);
            }

            return response;

        }
    }
}
