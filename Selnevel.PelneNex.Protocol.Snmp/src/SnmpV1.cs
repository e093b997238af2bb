using System;
using System.Collections.Generic;
using System.Net;
using System.Linq;
using System.Text;
using Selnevel.PelneNex.Protocol.Snmp.Message;
using Selnevel.PelneNex.Protocol.Snmp.Message.VarBind;
using Selnevel.PelneNex.Protocol.Snmp.Message.Pdu;
using static Selnevel.PelneNex.Protocol.Snmp.Constants;

namespace Selnevel.PelneNex.Protocol.Snmp
{
    /// <summary>
    /// SNMP version 1 client. All requests share one message object and re-register a PDU on it
    /// before each send, so an instance must not be used from several threads at once.
    /// </summary>
    public class SnmpV1 : AbstractSnmp
    {
        /// <summary>
        /// Holds the community name and the PDU of the request in progress; each request replaces
        /// the PDU.
        /// </summary>
        private ISnmpMessage m_snmpMessage;

        //-------------------------------------------------------------------
        #region initialization

        //--------------------------------------------
        #region public methods

        /// <summary>
        /// constructor
        /// </summary>
        /// <param name="i_stringEncoding">Encoding of the community name</param>
        /// <param name="i_communityName">Community name</param>
        public SnmpV1(Encoding i_stringEncoding,string i_communityName)
        {
            m_snmpMessage = new SnmpV1Message(i_communityName, i_stringEncoding);
        }


        /// <summary>
        /// constructor
        /// </summary>
        /// <param name="i_communityName">Community name</param>
        public SnmpV1(byte[] i_communityName)
        {
            m_snmpMessage = new SnmpV1Message(i_communityName);
        }
        #endregion
        #endregion
        //-------------------------------------------------------------------
        #region public methods
        /// <summary>
        /// Check connection with device(v1)
        /// </summary>
        /// <param name="i_target">IP address of device</param>
        /// <param name="i_objectIdentifierList">Query list(String)</param>
        /// <param name="i_timeoutMillisec">Time out(Unit:ms)</param>
        /// <param name="i_maxRetry">Timeout reception frequency</param>
        /// <param name="o_snmpResponse">response</param>
        /// <returns>Success or failure</returns>
        public bool GetRequest(IPAddress i_target, List<string> i_objectIdentifierList, Int32 i_timeoutMillisec, Int32 i_maxRetry, out SnmpGetResponse o_snmpResponse)
        {
            //string S　→　uint配列に変換して呼び出し
            List<uint[]> objIdList = new List<uint[]>();
            uint[] objIdArr;

            // OIDs that fail to parse are dropped without notice, so the request may carry fewer
            // varbinds than the caller passed, and an all-invalid list sends a request with no
            // varbinds.
            foreach (string str in i_objectIdentifierList)
            {
                // Cloned so the stored array is independent of the out variable.
                if (Utility.StringOidToUintArray(str, out objIdArr))
                    objIdList.Add((uint[])objIdArr.Clone());
            }

            return GetRequest(i_target, objIdList, i_timeoutMillisec, i_maxRetry, out  o_snmpResponse);
        }
        /// <summary>
        /// Check connection with device(v1)
        /// </summary>
        /// <param name="i_target">IP address of device</param>
        /// <param name="i_objectIdentifierList">Query list(uint)</param>
        /// <param name="i_timeoutMillisec">Time out(Unit:ms)</param>
        /// <param name="i_maxRetry">Timeout reception frequency</param>
        /// <param name="o_snmpResponse">response</param>
        /// <returns>Success or failure</returns>
        public bool GetRequest(IPAddress i_target, List<uint[]> i_objectIdentifierList, Int32 i_timeoutMillisec, Int32 i_maxRetry, out SnmpGetResponse o_snmpResponse)
        {
            AbstractPdu pdu = new GetRequest();
            return getAndGetNextRequest_unicast(i_target, pdu, i_objectIdentifierList, i_timeoutMillisec, i_maxRetry, out o_snmpResponse);
        }

        /// <summary>
        /// Broadcast-check connection with device(v1)
        /// </summary>
        /// <param name="i_target">Address for Broadcast</param>
        /// <param name="i_objectIdentifierList">Query list(string)</param>
        /// <param name="i_timeoutMillisec">Time out(Unit:ms)</param>
        /// <param name="o_snmpResponseList">response</param>
        public void GetRequest_Broadcast(IPAddress i_target, List<string> i_objectIdentifierList, Int32 i_timeoutMillisec, out List<SnmpGetResponse> o_snmpResponseList)
        {
            //string S　→　uint配列に変換して呼び出し
            List<uint[]> objIdList = new List<uint[]>();
            uint[] objIdArr;

            // Invalid OID strings are skipped here as in the unicast variant.
            foreach (string str in i_objectIdentifierList)
            {
                if (Utility.StringOidToUintArray(str, out objIdArr))
                    objIdList.Add((uint[])objIdArr.Clone());
            }

            GetRequest_Broadcast(i_target, objIdList, i_timeoutMillisec, out  o_snmpResponseList);
        }

        /// <summary>
        /// Broadcast-check connection with device(v1)
        /// </summary>
        /// <param name="i_target">Address for Broadcast</param>
        /// <param name="i_objectIdentifierList">Query list(uint)</param>
        /// <param name="i_timeoutMillisec">Time out(Unit:ms)</param>
        /// <param name="o_snmpResponseList">response</param>
        public void GetRequest_Broadcast(IPAddress i_target, List<uint[]> i_objectIdentifierList, Int32 i_timeoutMillisec, out List<SnmpGetResponse> o_snmpResponseList)
        {
            AbstractPdu pdu = new GetRequest();
            getAndGetNextRequest_broadcast(i_target, pdu, i_objectIdentifierList, i_timeoutMillisec, out o_snmpResponseList);
        }

        /// <summary>
        /// Get list of property values of the specified objects(v1)
        /// </summary>
        /// <param name="i_target">IP address of device</param>
        /// <param name="i_objectIdentifierList">Query list(string)</param>
        /// <param name="i_timeoutMillisec">Time out(Unit:ms)</param>
        /// <param name="i_maxRetry">Timeout reception frequency</param>
        /// <param name="o_snmpResponse">response</param>
        /// <returns>Success or failure</returns>
        public bool GetNextRequest(IPAddress i_target, List<string> i_objectIdentifierList,Int32 i_timeoutMillisec, Int32 i_maxRetry, out SnmpGetResponse o_snmpResponse)
        {
            //string S　→　uint配列に変換して呼び出し
            List<uint[]> objIdList = new List<uint[]>();
            uint[] objIdArr;

            // Invalid OID strings are skipped; the response then has fewer entries than the input
            // list.
            foreach (string str in i_objectIdentifierList)
            {
                if (Utility.StringOidToUintArray(str, out objIdArr))
                    objIdList.Add((uint[])objIdArr.Clone());
            }

            return GetNextRequest(i_target, objIdList, i_timeoutMillisec, i_maxRetry, out  o_snmpResponse);
        }

        /// <summary>
        /// Get list of property values of the specified objects(v1)
        /// </summary>
        /// <param name="i_target">IP address of device</param>
        /// <param name="i_objectIdentifierList">Query list(uint)</param>
        /// <param name="i_timeoutMillisec">Time out(Unit:ms)</param>
        /// <param name="i_maxRetry">Timeout reception frequency</param>
        /// <param name="o_snmpResponse">response</param>
        /// <returns>Success or failure</returns>
        public bool GetNextRequest(IPAddress i_target,List<uint[]> i_objectIdentifierList,Int32 i_timeoutMillisec, Int32 i_maxRetry, out SnmpGetResponse o_snmpResponse)
        {
            AbstractPdu pdu = new GetNextRequest();
            return getAndGetNextRequest_unicast(i_target, pdu, i_objectIdentifierList, i_timeoutMillisec, i_maxRetry, out o_snmpResponse);
        }

        /// <summary>
        /// Get list of property values of the specified objects by broadcast(v1)
        /// </summary>
        /// <param name="i_target">Address for Broadcast</param>
        /// <param name="i_objectIdentifierList">Query list(string)</param>
        /// <param name="i_timeoutMillisec">Time out(Unit:ms)</param>
        /// <param name="o_snmpResponseList">response</param>
        public void GetNextRequest_Broadcast(IPAddress i_target, List<string> i_objectIdentifierList, Int32 i_timeoutMillisec, out List<SnmpGetResponse> o_snmpResponseList)
        {
            //string S　→　uint配列に変換して呼び出し
            List<uint[]> objIdList = new List<uint[]>();
            uint[] objIdArr;

            // Invalid OID strings are skipped before the broadcast is sent.
            foreach (string str in i_objectIdentifierList)
            {
                if (Utility.StringOidToUintArray(str, out objIdArr))
                    objIdList.Add((uint[])objIdArr.Clone());
            }

            GetNextRequest_Broadcast(i_target, objIdList, i_timeoutMillisec, out  o_snmpResponseList);
        }

        /// <summary>
        /// Get list of property values of the specified objects by broadcast(v1)
        /// </summary>
        /// <param name="i_target">Address for Broadcast</param>
        /// <param name="i_objectIdentifierList">Query list(uint)</param>
        /// <param name="i_timeoutMillisec">Time out(Unit:ms)</param>
        /// <param name="o_snmpResponseList">response</param>
        public void GetNextRequest_Broadcast(IPAddress i_target, List<uint[]> i_objectIdentifierList, Int32 i_timeoutMillisec, out List<SnmpGetResponse> o_snmpResponseList)
        {
            AbstractPdu pdu = new GetNextRequest();
            getAndGetNextRequest_broadcast(i_target, pdu, i_objectIdentifierList, i_timeoutMillisec, out o_snmpResponseList);
        }

        /// <summary>
        /// Walk(v1). Get list of property values of the specified objects.
        /// </summary>
        /// <param name="i_target">IP address of device</param>
        /// <param name="i_rootObjectIdentifier">Walk root object identifier(string)</param>
        /// <param name="i_timeoutMillisec">Time out(msec)</param>
        /// <param name="i_maxRetry">Timeout reception frequency</param>
        /// <param name="o_walkResult">response</param>
        public void Walk(IPAddress i_target,string i_rootObjectIdentifier,int i_timeoutMillisec,int i_maxRetry, out SnmpGetResponse o_walkResult)
        {
            uint[] rootOid;
            // Unlike the list variants, an unparsable root throws instead of being skipped.
            if (!Utility.StringOidToUintArray(i_rootObjectIdentifier, out rootOid))
                throw new ArgumentException();

            Walk(i_target, rootOid, i_timeoutMillisec, i_maxRetry, out o_walkResult);
        }

        /// <summary>
        /// Walk(v1). Get list of property values of the specified objects.
        /// </summary>
        /// <param name="i_target">IP address of device</param>
        /// <param name="i_rootObjectIdentifier">Walk root object identifier(uint array)</param>
        /// <param name="i_timeoutMillisec">Time out(msec)</param>
        /// <param name="i_maxRetry">Timeout reception frequency</param>
        /// <param name="o_walkResult">response</param>
        public void Walk(IPAddress i_target,uint[] i_rootObjectIdentifier,int i_timeoutMillisec,int i_maxRetry,out SnmpGetResponse o_walkResult)
        {
            if (i_target == null)
                throw new ArgumentNullException();
            if (i_rootObjectIdentifier == null)
                throw new ArgumentNullException();

            string rootOidStr;
            // Converts the root to a string once so each reply can be compared by text; a root
            // that cannot be converted is rejected before anything is sent.
            if (!Utility.UintArrayToOidString((uint[])i_rootObjectIdentifier.Clone(), out rootOidStr))
                throw new ArgumentException();

            AbstractPdu pdu = new GetNextRequest();

            // Cloned so the loop can move the cursor without touching the caller's array.
            uint[] nowOidUint = (uint[])i_rootObjectIdentifier.Clone();

            SnmpGetResponse receiveResult;
            List<SnmpVarBind> receiveResultList = new List<SnmpVarBind>();
            // Stays GenErr only when nothing was collected; after any accepted entry it becomes
            // NoError, so an empty walk is reported as GenErr with index 0.
            SnmpErrorStatus errorStatus = SnmpErrorStatus.GenErr;
            int errorIndex = 0;

            var workOidList = new List<uint[]>();
            // Ends on a send or receive failure, on a non-zero error status (for example
            // noSuchName at the end of the MIB in SNMP v1), or on leaving the root branch. A
            // device that keeps returning the same OID inside the branch keeps the loop running.
            while (true)
            {
                //Send
                workOidList.Clear();
                // A walk asks for one OID per round.
                workOidList.Add(nowOidUint);
                if (getAndGetNextRequest_unicast(i_target, pdu, workOidList, i_timeoutMillisec, i_maxRetry, out receiveResult))
                {
                    if (receiveResult.ErrorStatus == SnmpErrorStatus.NoError)
                    {
                        //Continue reading if it is in the application part.
                        string receivedOidString = receiveResult.VarBindList[0].OidString;
                        // The next GetNext starts from the OID the device just returned, so each
                        // round advances one step through the tree. A copy is taken so later
                        // changes to the response do not alter the cursor.
                        nowOidUint = (uint[])receiveResult.VarBindList[0].OidUIntArray.Clone();

                        //コンティニュー
                        if (!(receivedOidString.StartsWith(rootOidStr + ".", StringComparison.Ordinal)))
                            break;

                        // Only the first varbind of each reply is used, matching the single OID
                        // sent.
                        receiveResultList.Add(receiveResult.VarBindList[0]);
                        errorStatus = receiveResult.ErrorStatus;
                        errorIndex = receiveResult.ErrorIndex;
                    }
                    else
                    {
                        //Failed to get. Finish.
                        break;
                    }
                }
                else
                {
                    //Failed to get. Finish.
                    break;
                }
            }

            o_walkResult = new SnmpGetResponse(i_target, errorStatus, errorIndex, receiveResultList);
         }

        /// <summary>
        /// SET request(V1). Set the values of the specified object.
        /// </summary>
        /// <param name="i_target">IP address of device</param>
        /// <param name="i_setRequestList">Data to send</param>
        /// <param name="i_timeoutMillisec">Time out(Unit:ms)</param>
        /// <param name="i_maxRetry">Timeout reception frequency</param>
        /// <param name="o_snmpResponse">response</param>
        /// <returns>Success or failure</returns>
        public bool SetRequest_Unicast(IPAddress i_target, List<SnmpSetRequest> i_setRequestList, Int32 i_timeoutMillisec, Int32 i_maxRetry, out SnmpGetResponse o_snmpResponse)
        {
            if (i_target == null)
                throw new ArgumentNullException();
            if (i_setRequestList == null)
                throw new ArgumentNullException();

            SetRequest pdu = new SetRequest();
            foreach (var elem in i_setRequestList)
            {
                // Null entries and entries without a varbind are skipped, so an empty or all-null
                // list still sends a SetRequest with no varbinds.
                if ((elem != null) && (elem.VarBind != null))
                    pdu.AddVarBind(elem.VarBind);
            }

            // Must be registered before sending; the message sends whichever PDU was registered
            // last.
            m_snmpMessage.RegisterPdu(pdu);

            var str = m_snmpMessage.ToByteArray();

            // Null means no reply arrived within the timeout and retries.
            ISnmpMessage receiveMessage = sendUnicast(i_target, m_snmpMessage, i_timeoutMillisec, i_maxRetry);
            if (receiveMessage == null)
            {
                o_snmpResponse = null;
                return false;
            }

            // A reply that is not a GetResponse counts as failure.
            GetResponse receivedPdu = receiveMessage.Pdu as GetResponse;
            if (receivedPdu == null)
            {
                o_snmpResponse = null;
                return false;
            }

            var receiveVarbindList = receivedPdu.GetVarBindList();
            if (receiveVarbindList == null)
            {
                o_snmpResponse = null;
                return false;
            }
            // A reply with no varbinds counts as failure even if its error status is set, so a
            // device error without varbinds is not reported.
            if (receiveVarbindList.Length == 0)
            {
                o_snmpResponse = null;
                return false;
            }

            var snmpVarBindList = new List<SnmpVarBind>();

            foreach (var elem in receiveVarbindList)
            {
                if (elem != null)
                    snmpVarBindList.Add(new SnmpVarBind(elem));
            }

            // True means a reply arrived; the device may still report an error in ErrorStatus and
            // ErrorIndex, which the caller must check.
            o_snmpResponse = new SnmpGetResponse(i_target, (SnmpErrorStatus)receivedPdu.ErrorStatus, receivedPdu.ErrorIndex, snmpVarBindList);

            return true;
        }
        #endregion
        //-------------------------------------------------------------------
        #region private methods
        /// <summary>
        /// Check connection with device and get(v1)
        /// </summary>
        /// <param name="i_target">IP address of device</param>
        /// <param name="i_pdu">GetRequest or GetNextRequest</param>
        /// <param name="i_objectIdentifierList">Query list</param>
        /// <param name="i_timeoutMillisec">Time out(Unit:ms)</param>
        /// <param name="i_maxRetry">Timeout reception frequency</param>
        /// <param name="o_snmpResponse">response</param>
        /// <returns>Success or failure</returns>
        private bool getAndGetNextRequest_unicast(IPAddress i_target, AbstractPdu i_pdu, List<uint[]> i_objectIdentifierList, Int32 i_timeoutMillisec, Int32 i_maxRetry, out SnmpGetResponse o_snmpResponse)
        {
            // Shared by Get and GetNext; the PDU type passed in decides which request is sent.
            if (i_target == null)
                throw new ArgumentNullException();
            if (i_pdu == null)
                throw new ArgumentNullException();
            if (i_objectIdentifierList == null)
                throw new ArgumentNullException();

            //各要素に対して、Nullを積む。
            AbstractPdu pdu = (AbstractPdu)i_pdu.Clone();
            foreach (uint[] query in i_objectIdentifierList)
            {
                // Each requested OID is sent with a Null value, as SNMP get requests carry no
                // values.
                Null varBind = new Null(query);
                pdu.AddVarBind(varBind);
            }

            //PDUをSNMPメッセージにくくりつける。
            m_snmpMessage.RegisterPdu(pdu);

            //SNMPメッセージ送信 → SNMPメッセージ受信
            ISnmpMessage receiveMessage = sendUnicast(i_target, m_snmpMessage, i_timeoutMillisec, i_maxRetry);
            // Null means no reply arrived within the timeout and retries.
            if (receiveMessage == null)
            {
                o_snmpResponse = null;
                return false;
            }

            //SNMPメッセージ内部にある受信PDU取得
            var receivedPdu = receiveMessage.Pdu as GetResponse;
            if (receivedPdu == null)
            {
                o_snmpResponse = null;
                return false;
            }

            //レスポンス取得
            var receiveVarbindList = receivedPdu.GetVarBindList();
            if (receiveVarbindList == null)
            {
                o_snmpResponse = null;
                return false;
            }
            // A reply with no varbinds is treated as failure, so an error status in such a reply
            // is lost.
            if (receiveVarbindList.Length == 0)
            {
                o_snmpResponse = null;
                return false;
            }

            var snmpVarBindList = new List<SnmpVarBind>();

            //Convert to SnmpVarBind and list.
            foreach (var elem in receiveVarbindList)
            {
                // Null varbinds are dropped, so positions in the result may no longer line up with
                // ErrorIndex.
                if (elem != null)
                    snmpVarBindList.Add(new SnmpVarBind(elem));
            }

            //Finalize return value.
            o_snmpResponse = new SnmpGetResponse(i_target, (SnmpErrorStatus)receivedPdu.ErrorStatus, receivedPdu.ErrorIndex, snmpVarBindList);

            return true;
        }

        /// <summary>
        /// Broadcast-check connection with device and get(v1)
        /// </summary>
        /// <param name="i_target">Address for Broadcast</param>
        /// <param name="i_pdu">GetRequest or GetNextRequest</param>
        /// <param name="i_objectIdentifierList">Query list</param>
        /// <param name="i_timeoutMillisec">Time out(Unit:ms)</param>
        /// <param name="o_snmpResponseList">response</param>
        private void getAndGetNextRequest_broadcast(IPAddress i_target, AbstractPdu i_pdu, List<uint[]> i_objectIdentifierList, Int32 i_timeoutMillisec,  out List<SnmpGetResponse> o_snmpResponseList)
        {
            // Broadcast takes no retry count; every device answering within the timeout is
            // collected.
            if (i_target == null)
                throw new ArgumentNullException();
            if (i_pdu == null)
                throw new ArgumentNullException();
            if (i_objectIdentifierList == null)
                throw new ArgumentNullException();

            //各要素に対して、Nullを積む。
            AbstractPdu pdu = (AbstractPdu)i_pdu.Clone();
            foreach (uint[] query in i_objectIdentifierList)
            {
                Null varBind = new Null(query);
                pdu.AddVarBind(varBind);
            }

            //PDUをSNMPメッセージにくくりつける。
            m_snmpMessage.RegisterPdu(pdu);

            //SNMPメッセージ送信 → SNMPメッセージ受信
            var receiveMessageList = sendBroadcast(i_target, m_snmpMessage, i_timeoutMillisec);

            o_snmpResponseList = new List<SnmpGetResponse>();

            foreach (var elem in receiveMessageList)
            {
                // A sender with no decoded message is skipped.
                if (elem.Value == null)
                    continue;

                var IP = elem.Key;

                //SNMPメッセージ内部にある受信PDU取得
                var receivedPdu = elem.Value.Pdu as GetResponse;
                // Replies that are not GetResponse or carry no varbinds are left out, so the
                // result may be empty even when devices answered.
                if (receivedPdu == null)
                    continue;

                //レスポンス取得
                var receiveVarbindList = receivedPdu.GetVarBindList();
                if (receiveVarbindList == null)
                    continue;
                if (receiveVarbindList.Length == 0)
                    continue;

                var snmpVarBindList = new List<SnmpVarBind>();

                //Convert to SnmpVarBind and list.
                foreach (var elem2 in receiveVarbindList)
                {
                    if (elem2 != null)
                        snmpVarBindList.Add(new SnmpVarBind(elem2));
                }

                //Finalize return value.
                o_snmpResponseList.Add(new SnmpGetResponse(IP, (SnmpErrorStatus)receivedPdu.ErrorStatus, receivedPdu.ErrorIndex, snmpVarBindList));
            }
        }

        #endregion
    }
}
