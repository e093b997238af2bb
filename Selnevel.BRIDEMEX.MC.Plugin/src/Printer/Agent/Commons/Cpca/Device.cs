using Selnevel.BRIDEMEX.MC.Agent.Task;
using Selnevel.BRIDEMEX.MC.DTO.MA;
using Selnevel.BRIDEMEX.MC.DTO.MA.DeviceCredential;
using Selnevel.BRIDEMEX.MC.Plugin.Printer.Agent.Commons.Cpca.Bto;
using Selnevel.BRIDEMEX.MC.Plugin.PrinterPlugin.Dto.Ma;
using Selnevel.BRIDEMEX.ResourceManagement.Commons.Cpca;
using Selnevel.PelneNex.Protocol.Cpca;
using Selnevel.PelneNex.Protocol.Cpca.Attribute;
using Selnevel.PelneNex.Protocol.Cpca.Packet;
using Selnevel.PelneNex.Protocol.Snmp.Smop;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;

namespace Selnevel.BRIDEMEX.MC.Plugin.Printer.Agent.Commons.Cpca
{
    /// <summary>
    /// CPCA requests to the printer's device object (handle 101) over the CPCA library (Protocol.Cpca): its
    /// device number, firmware versions and supported operations, the user login and the reset.
    /// A request is sent again up to i_retries times when no answer comes.
    /// </summary>
    public static class Device
    {
        private static NLog.Logger s_logger = NLog.LogManager.GetCurrentClassLogger();

        private const uint DeviceHandle = 101u;
        private const ushort StatusOk = 1;

        /// <summary>Operation 0x2A: reset of an object (CpcaResetTxRxData).</summary>
        private class CpcaReset : CpcaPacket
        {
            public const ushort ID = 0x2A;
            private readonly CpcaResetTxRxData m_data = new CpcaResetTxRxData();

            public CpcaReset()
            {
                OperationId = ID;
                FlagRequestReply = true;
                Data = m_data;
            }

            public uint ObjectHandle { get { return m_data.ObjectHandle; } set { m_data.ObjectHandle = value; } }

            protected override void SetPacketMode()
            {
            }
        }

        private static readonly IDictionary<ushort, Type> s_operations = CpcaPacketFactory.CreatePacketFactoryDictionary(
            new ushort[] { CpcaGet2.ID, CpcaGetListElement.ID, CpcaCheckUserPassword2.ID, CpcaReset.ID },
            new[] { typeof(CpcaGet2), typeof(CpcaGetListElement), typeof(CpcaCheckUserPassword2), typeof(CpcaReset) });

        private static readonly IDictionary<ushort, Type> s_attributes = CpcaAttributeFactory.CreateAttributeFactoryDictionary(
            new ushort[] { CpcaAtt01001_SupervisorOperationsSupported.ID, CpcaAtt01050_VersionInfo.ID, CpcaAtt01071_DeviceNumber.ID },
            new[] { typeof(CpcaAtt01001_SupervisorOperationsSupported), typeof(CpcaAtt01050_VersionInfo), typeof(CpcaAtt01071_DeviceNumber) });

        private static CpcaPacket Send(CpcaPacket i_request, IPAddress i_addr, int i_retries)
        {
            for (int i = 0; i <= Math.Max(0, i_retries); i++)
            {
                var response = i_request.Token != null ? i_request.GetUdpSslResponse(s_operations, i_addr) : i_request.GetUdpResponse(s_operations, i_addr);
                if (response != null)
                    return response;
            }
            s_logger.Info("no cpca response from {0} to operation {1}.", i_addr, i_request.OperationId);
            return null;
        }

        private static CpcaAttribute GetAttribute(IPAddress i_addr, int i_retries, ushort i_attributeId)
        {
            var request = new CpcaGet2();
            request.AddObjectHandle(DeviceHandle);
            request.AddAttributeId(i_attributeId);
            var response = Send(request, i_addr, i_retries) as CpcaGet2;
            if (response == null || response.StatusCode != StatusOk)
                return null;
            CpcaAttribute attribute = null;
            response.ToDictionary(s_attributes).TryGetValue(DeviceHandle, out var attributes);
            attributes?.TryGetValue(i_attributeId, out attribute);
            return attribute;
        }

        /// <summary>The device number (attribute 1071); null when the device does not answer.</summary>
        public static string GetSerialNumber(IPAddress i_addr, int i_timeout, int i_retries)
        {
            return (GetAttribute(i_addr, i_retries, CpcaAtt01071_DeviceNumber.ID) as CpcaAtt01071_DeviceNumber)?.Value;
        }

        /// <summary>The firmware of the device (attribute 1050); null when the device does not answer (the scan then reads the product version).</summary>
        public static List<FirmwareDto> GetVersionInfo(IPAddress i_addr, int i_timeout, int i_retries)
        {
            var list = new List<FirmwareDto>();
            var versions = GetAttribute(i_addr, i_retries, CpcaAtt01050_VersionInfo.ID) as CpcaAtt01050_VersionInfo;
            for (int i = 0; versions != null && i < versions.Count; i++)
            {
                var firmware = new FirmwareDto { Type = (FirmwareType)versions[i].Type, Name = versions[i].NameText, Localize = versions[i].Localize.ToString() };
                firmware.Version = firmware.FormatVersion(versions[i].Version);
                firmware.Revision = firmware.FormatVersion(versions[i].Revision);
                list.Add(firmware);
            }
            return versions == null ? null : list;
        }

        /// <summary>True when the device's supported operations (attribute 1001) hold the operation as ready.</summary>
        public static bool HasOperation(IPAddress i_addr, int i_timeout, int i_retries, ushort i_operationId)
        {
            var request = new CpcaGetListElement { ObjectHandle = DeviceHandle, AttributeId = CpcaAtt01001_SupervisorOperationsSupported.ID, SeparationSize = 0x1000, AttributeMap = s_attributes };
            var response = Send(request, i_addr, i_retries) as CpcaGetListElement;
            var operations = response?.Attribute as CpcaAtt01001_SupervisorOperationsSupported;
            return operations != null && operations.IsSupport(i_operationId);
        }

        /// <summary>
        /// Service call information is an attribute the code does not name: the device reports none.
        /// </summary>
        public static string GetServiceCallInfo(IPAddress i_addr, int i_timeout, int i_retries)
        {
            return null;
        }

        /// <summary>Logs in with the user's name and password; the token of the login, or null.</summary>
        private static byte[] Login(IPAddress i_addr, int i_retries, CpcaCredentialDto i_credential)
        {
            var request = new CpcaCheckUserPassword2
            {
                AuthenticationType = (byte)CpcaID.AuthenticationType.USER_NAME_GET_TOKEN,
                UserName = i_credential.Username ?? string.Empty
            };
            request.PrepareHash(i_credential.Password ?? string.Empty);
            var response = Send(request, i_addr, i_retries) as CpcaCheckUserPassword2;
            if (response == null || response.StatusCode != StatusOk || !response.Result)
                return null;
            var holder = new CpcaGet2();
            response.CopyToken(holder);
            return holder.Token ?? new byte[0];
        }

        /// <summary>
        /// The device's stored CPCA credentials, then the default ones, that log in to the device.
        /// </summary>
        public static List<CpcaCredentialDto> GetValidCpcaCredentials(Guid i_deviceId, int i_timeout, int i_retries)
        {
            var device = RouterAPIFacade.GetDevice(i_deviceId);
            var stored = RouterAPIFacade.GetDeviceCredential(i_deviceId, "cpca", DeviceAuthInfoDto.AccessPrivilege.ReadWrite);
            var candidates = new List<CpcaCredentialDto>();
            if (stored?.AuthData != null)
                candidates.Add(JsonConvert.DeserializeObject<CpcaCredentialDto>(stored.AuthData));
            candidates.AddRange(RouterAPIFacade.GetDeviceDefaultCredential<CpcaCredentialDto>("cpca", DeviceAuthInfoDto.AccessPrivilege.ReadWrite) ?? new CpcaCredentialDto[0]);
            var address = device?.GetAddress();
            return address == null ? new List<CpcaCredentialDto>() : candidates.Where(c => c != null && Login(address, i_retries, c) != null).ToList();
        }

        /// <summary>
        /// Resets the device (operation 0x2A) as the first user that logs in; with
        /// i_needConfirmResult the restart is confirmed through sysUpTime.
        /// </summary>
        public static bool ResetWithUserAuth(IPAddress i_addr, SnmpParameters i_snmpParams, ICollection<CpcaCredentialDto> i_credentials, Guid i_deviceId, bool i_needConfirmResult)
        {
            var token = i_credentials.Select(c => Login(i_addr, i_snmpParams.Retries, c)).FirstOrDefault(t => t != null);
            if (token == null)
                throw new DeviceCommunicationException(DeviceCommunicationException.REASON.CPCAAuthorizationError);
            using (var confirmer = i_needConfirmResult ? new DeviceRebootConfirmer(i_addr, i_snmpParams, i_deviceId) : null)
            {
                var response = Send(new CpcaReset { ObjectHandle = DeviceHandle, Token = token }, i_addr, i_snmpParams.Retries);
                if (response == null)
                    throw new DeviceCommunicationException(DeviceCommunicationException.REASON.UDPSocketTimeout);
                if (response.StatusCode != StatusOk)
                    throw new DeviceCommunicationException(DeviceCommunicationException.REASON.CPCAOthers);
                s_logger.Info("cpca reset of {0}/{1} accepted.", i_deviceId, i_addr);
                return confirmer == null || confirmer.Confirm(30 * 1000, 10 * 60 * 1000);
            }
        }
    }
}
