/*
 * Builds the security model object for a v3 message. Only the user-based model is supported; any
 * other model value throws NotSupportedException.
 */
using System;
using Selnevel.PelneNex.Protocol.Snmp.Message.Security;

namespace Selnevel.PelneNex.Protocol.Snmp.Message.Factory
{
    public class SnmpV3SecurityModelFactory
    {
        #region Public method
        public ISnmpV3SecurityModel Create(Constants.SecurityModel i_securityModel, byte[] i_securityParameters)
        {
            if (i_securityModel == Constants.SecurityModel.UserbaseSecurityModel) {
                return new SnmpV3UserBasedSecurityModel(i_securityParameters);
            }

            throw new NotSupportedException();
        } 
        #endregion
    }
}
