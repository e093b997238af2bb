/*
 * Logs each incoming SOAP request and its outgoing reply to the "SoapLogger" NLog logger, tagging
 * both with one new GUID so a request and its reply can be matched in the log.
 */
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Dispatcher;
using System;
using NLog;

namespace Selnevel.BRIDEMEX.MC.CdsService.ServiceModel
{
    public class SoapMessageRecordInspector : IDispatchMessageInspector
    {

        #region 変数
        private static Logger s_logger = LogManager.GetLogger("SoapLogger");
        #endregion

        #region AfterReceiveRequest(SoapLoggerLog001を出力)
        public object AfterReceiveRequest(
            ref Message request,
            IClientChannel channel,
            InstanceContext instanceContext)
        {
            var correlationId = Guid.NewGuid();
            s_logger.Info(@"[{0}] {1}", correlationId, request?.ToString());
            // WCF passes this returned GUID back to BeforeSendReply as correlationState, which
            // ties the two log entries together.
            return correlationId;
        }
        #endregion

        #region BeforeSendReply(SoapLoggerLog002を出力)
        public void BeforeSendReply(ref Message reply, object correlationState)
        {

            s_logger.Info(@"[{0}] {1}", correlationState, reply?.ToString());
        }
        #endregion
    }
}
