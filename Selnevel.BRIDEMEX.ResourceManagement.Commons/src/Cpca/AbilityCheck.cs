using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using Selnevel.PelneNex.Protocol.Cpca.Attribute;
using NLog;

namespace Selnevel.BRIDEMEX.ResourceManagement.Commons.Cpca
{
    /// <summary>
    /// The class to check machine capability
    /// </summary>
    /// <typeparam name="T">The type of device information class</typeparam>
    public class AbilityCheck<T> where T : DeviceCpcaInfo, new()
    {
        /// <summary>
        /// The logger
        /// </summary>
        private static Logger logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Gets or sets the device specific information
        /// </summary>
        public T CpcaInfo { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="AbilityCheck{T}"/> class.
        /// </summary>
        /// <param name="target">The IP address of the check target.</param>
        /// <param name="user">The name of the checking user.</param>
        /// <param name="password">The password of the checking user.</param>
        public AbilityCheck(IPAddress target, string user, string password)
        {
            // The new() constraint lets each device info type be built here and filled with the
            // target and the credentials.
            T info = new T();
            info.Target = target;
            info.User = user;
            info.Password = password;
            CpcaInfo = info;
        }
        
        /// <summary>
        /// Check the user/password
        /// </summary>
        /// <returns>Is the user/password valid logged in?</returns>
        public bool CheckUserPassword()
        {
            // No user and no password counts as success, and no packet is sent.
            if (CpcaInfo.User == null && CpcaInfo.Password == null)
            {
                return true;
            }

            // A user id is tried first. On failure the name-based checks still run.
            if (CpcaInfo.IsUserId() && CheckUserPasswordByUserId())
            {
                return true;
            }

            // The plain name check runs before the token check. AuthType keeps the method of the
            // last attempt made.
            return CheckUsrPasswordByUserName() || CheckUsrePasswordByUserNameGetToken();
        }

        private bool CheckUserPasswordByUserId()
        {
            logger.Debug("enter");
            CpcaInfo.AuthType = CpcaID.AuthenticationType.USER_ID;
            CpcaCheckUserPassword2 txpacket = new CpcaCheckUserPassword2
            {
                AuthenticationType = (byte)CpcaID.AuthenticationType.USER_ID,
                UserIdToCheck = CpcaInfo.UserId()
            };

            txpacket.PrepareHash(CpcaInfo.Passcode());
            CpcaCheckUserPassword2 rxpacket = txpacket.GetUdpSslResponse(CpcaIdTypeMap.OperationMap, CpcaInfo.Target) as CpcaCheckUserPassword2;
            // Success needs a reply, status 1 and a true result. A timeout and a rejected password
            // both give false.
            return rxpacket != null && rxpacket.StatusCode == 1 && rxpacket.Result;
        }

        private bool CheckUsrPasswordByUserName()
        {
            logger.Debug("enter");
            CpcaInfo.AuthType = CpcaID.AuthenticationType.USER_NAME;
            CpcaCheckUserPassword2 txpacket = new CpcaCheckUserPassword2
            {
                AuthenticationType = (byte)CpcaID.AuthenticationType.USER_NAME,
                UserName = CpcaInfo.User ?? string.Empty
            };

            txpacket.PrepareHash(CpcaInfo.Password);
            CpcaCheckUserPassword2 rxpacket = txpacket.GetUdpSslResponse(CpcaIdTypeMap.OperationMap, CpcaInfo.Target) as CpcaCheckUserPassword2;
            return rxpacket != null && rxpacket.StatusCode == 1 && rxpacket.Result;
        }
        
        private bool CheckUsrePasswordByUserNameGetToken()
        {
            logger.Debug("enter");
            CpcaInfo.AuthType = CpcaID.AuthenticationType.USER_NAME_GET_TOKEN;
            CpcaCheckUserPassword2 txpacket = new CpcaCheckUserPassword2
            {
                AuthenticationType = (byte)CpcaID.AuthenticationType.USER_NAME_GET_TOKEN,
                UserName = CpcaInfo.User ?? string.Empty
            };

            txpacket.PrepareHash(CpcaInfo.Password);
            CpcaCheckUserPassword2 rxpacket = txpacket.GetUdpSslResponse(CpcaIdTypeMap.OperationMap, CpcaInfo.Target) as CpcaCheckUserPassword2;
            // A failed exchange stops here, before any token is used.
            if (rxpacket == null || rxpacket.StatusCode != 1 || rxpacket.Result == false)
            {
                return false;
            }

            // Now doing the login by using the token
            if (rxpacket.Result)
            {
                CpcaGet2 rx = new CpcaGet2();
                // Copying the token lets the follow-up Get run as the logged-in user. Reading
                // handle 101, attribute 1049, shows whether that token is accepted.
                rxpacket.CopyToken(rx);
                rx.AddObjectHandle(101u);
                rx.AddAttributeId(1049);
                CpcaGet2 tx = rx.GetUdpSslResponse(CpcaIdTypeMap.OperationMap, CpcaInfo.Target) as CpcaGet2;
                return tx != null && tx.StatusCode == 1;
            }

            return false;
        }
        
        /// <summary>
        /// Determines whether the ids in mustHaveIds are supported by the target attribute.
        /// </summary>
        /// <param name="handle">The object handle to get the attribute information from.</param>
        /// <param name="attributeId">The attribute ID to get.</param>
        /// <param name="mustHaveIds">The IDs to check.</param>
        /// <param name="toSupports">The function making a dictionary fo supporting operations</param>
        /// <returns>
        /// returns true if supported; otherwise false.
        /// </returns>
        public bool HasNecessaryAttributes<U>(uint handle, ushort attributeId, IEnumerable<ushort> mustHaveIds, Func<CpcaAttribute, IDictionary<ushort, bool>> toSupports) where U : CpcaAttribute
        {
            // This simply forwards to HasNecessaryOperations with the same arguments.
            return HasNecessaryOperations<U>(handle, attributeId, mustHaveIds, toSupports);

        }

        /// <summary>
        /// Determines whether the operations supported by the target object ID.
        /// </summary>
        /// <param name="handle">The object handle to get the operation information from.</param>
        /// <param name="attributeId">The attribute ID to get.</param>
        /// <param name="mustHaveIds">The operation ids.</param>
        /// <param name="toSupports">The function making a dictionary fo supporting operations</param>
        /// <returns>
        /// returns true if supported; otherwise false.
        /// </returns>
        public bool HasNecessaryOperations<U>(uint handle, ushort attributeId, IEnumerable<ushort> mustHaveIds, Func<CpcaAttribute, IDictionary<ushort, bool>> toSupports) where U : CpcaAttribute
        {
            logger.Debug("enter");
            CpcaGetListElement rxpacket = GetListElememts(handle, attributeId);
            if (rxpacket != null && rxpacket.StatusCode == 1)
            {
                IDictionary<ushort, bool> supports = toSupports(rxpacket.Attribute);
                // An id missing from the dictionary counts as unsupported. An empty mustHaveIds
                // gives true once the device answers.
                return mustHaveIds.All((op) => supports.ContainsKey(op) && supports[op]);
            }
            logger.Debug("get list element error.");
            return false;
        }

        /// <summary>
        /// Gets the list elememts.
        /// </summary>
        /// <param name="handle">The object handle to get the attribute information from.</param>
        /// <param name="attributeId">The attribute ID to get.</param>
        /// <returns>The response to the operation of CpcaGetListElement.</returns>
        protected CpcaGetListElement GetListElememts(uint handle, ushort attributeId)
        {
            CpcaGetListElement txpacket = new CpcaGetListElement();
            txpacket.ObjectHandle = handle;
            txpacket.AttributeId = attributeId;
            txpacket.AttributeMap = CpcaInfo.AttributeMap;
            // Sent over plain UDP, unlike the SSL exchanges used for the credential checks.
            return CpcaInfo.GetUdpResponse(txpacket, CpcaIdTypeMap.OperationMap);
        }
    }
}
