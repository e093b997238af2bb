/*
 * Collects the numeric codes of SNMP messages as nested enums: error status values, generic trap
 * kinds, v3 message flag combinations and their single bits, the security model number and
 * protocol version numbers. These numbers are the values carried in encoded messages, as
 * SnmpV1Message shows by writing SnmpVersion.V1 into its version field.
 */
namespace Selnevel.PelneNex.Protocol.Snmp.Message
{
    /// <summary>
    /// Class for underlying constants value.
    /// </summary>
    public class Constants
    {
        /// <summary>
        /// Error status
        /// </summary>
        public enum ErrorStatus
        {
            NoError=0,
            TooBig=1,
            NoSuchName=2,
            BadValue=3,
            ReadOnly=4,
            GenErr=5,
            NoAccess=6,
            WrongType=7,
            WrongLength=8,
            WrongEncoding=9,
            WrongValue=10,
            NoCreation=11,
            InconsistentValue=12,
            ResourceUnavailable=13,
            CommitFailed=14,
            UndoFailed=15,
            AuthorizationError=16,
            NotWritable=17,
            InconsistentName=18
        }
        
        /// <summary>
        /// Generic trap
        /// </summary>
        public enum GenericTrap
        {
            ColdStart=0,
            WarmStart=1,
            LinkDown=2,
            LinkUp=3,
            AuthenticationFailure=4,
            EgpNeighborLoss=5,
            EnterpriseSpecific=6
        }

        /// <summary>
        /// Message flags
        /// </summary>
        public enum MsgFlags
        {
            /// <summary>
            /// Each value is an OR of MsgFlagsBit bits, e.g. AuthPriv 3 = AuthFlag 1 | PrivFlag 2
            /// and ReportableAuthPriv 7 = 1 | 2 | 4; no value here sets PrivFlag without AuthFlag.
            /// </summary>
            NoAuthNoPriv=0,
            AuthNoPriv=1,
            AuthPriv=3,
            ReportableNoAuthNoPriv=4,
            ReportableAuthNoPriv=5,
            ReportableAuthPriv=7
        }

        /// <summary>
        /// Message flags bit
        /// </summary>
        public enum MsgFlagsBit
        {
            AuthFlag = 0x01,
            PrivFlag = 0x02,
            ReportableFlag = 0x04
        }

        /// <summary>
        /// Security model value
        /// </summary>
        public enum SecurityModel
        {
            UserbaseSecurityModel = 3
        }

        /// <summary>
        /// SNMP version
        /// </summary>
        public enum SnmpVersion
        {
            /// <summary>
            /// Version 1 is encoded as 0, not 1.
            /// </summary>
            V1=0,
            V3=3
        }

    }
}
