/*
 * Defines a six-column table of SNMPv3 credentials: username, context, and the auth and privacy
 * protocols and passwords. Each column binds a credential DTO property to a localized header.
 */
using Selnevel.BRIDEMEX.MC.Commons;
using Selnevel.BRIDEMEX.MC.Commons.CustomJsonConverter;
using Selnevel.BRIDEMEX.MC.Commons.DbUtils;
using Selnevel.BRIDEMEX.MC.DTO.MA.DeviceCredential;
using Selnevel.BRIDEMEX.MC.Manager.TableUtils;
using Selnevel.BRIDEMEX.MC.Manager.WebApp.Models.Device.Base;
using Selnevel.BRIDEMEX.MC.Node.DBModel;

namespace Selnevel.BRIDEMEX.MC.Manager.WebApp.Models.Device
{
    public class SnmpV3CredentialTableSettings : TableSettings<SnmpV3CredentialDto>
    {
        public SnmpV3CredentialTableSettings(string Language) : base(Language, "base")
        {
            // The constructor only declares columns, with no filters or entity expressions, and it
            // registers no data source.
            Table(
                    Column(col => col.Username, X("device.snmpV3Credentials.username")),
                    Column(col => col.Context, X("device.snmpV3Credentials.context")),
                    Column(col => col.AuthProtocol, X("device.snmpV3Credentials.authProtocol")),
                    Column(col => col.AuthPassword, X("device.snmpV3Credentials.authPasswd")),
                    Column(col => col.PrivProtocol, X("device.snmpV3Credentials.privProtocol")),
                    Column(col => col.PrivPassword, X("device.snmpV3Credentials.privPasswd"))
                );
        }
    }
}
