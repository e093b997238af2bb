using System;
using System.Collections.Generic;
using System.Net;
using Selnevel.PelneNex.Protocol.Cpca.Attribute;
using Selnevel.PelneNex.Protocol.Cpca.Packet;

namespace Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.Agent.Commons.Cpca
{
    /// <summary>
    /// DCM's CPCA reads of a device.
    /// </summary>
    public static class Device
    {
        /// <summary>The device object.</summary>
        private const uint DEVICE_HANDLE = 101u;

        private static readonly IDictionary<ushort, Type> s_operationMap = CpcaPacketFactory.CreatePacketFactoryDictionary(
            new ushort[] { CpcaGet2.ID }, new Type[] { typeof(CpcaGet2) });

        private static readonly IDictionary<ushort, Type> s_attributeMap = CpcaAttributeFactory.CreateAttributeFactoryDictionary(
            new ushort[] { CpcaAtt01082_DeviceSpecificationId.ID }, new Type[] { typeof(CpcaAtt01082_DeviceSpecificationId) });

        /// <summary>
        /// The device's specification ID as "uuid-MMmm" (major and minor version in hex), or null when the
        /// device does not answer or lacks the attribute.
        /// </summary>
        public static string GetSpecificationId(IPAddress i_address, int i_timeout, int i_retries)
        {
            for (int i = 0; i <= i_retries; i++)
            {
                var request = new CpcaGet2();
                request.AddObjectHandle(DEVICE_HANDLE);
                request.AddAttributeId(CpcaAtt01082_DeviceSpecificationId.ID);
                var response = request.GetUdpResponse(s_operationMap, i_address) as CpcaGet2;
                if (response == null)
                {
                    continue;
                }
                if (response.StatusCode != 1
                    || !response.ToDictionary(s_attributeMap).TryGetValue(DEVICE_HANDLE, out var attributes)
                    || !attributes.TryGetValue(CpcaAtt01082_DeviceSpecificationId.ID, out var attribute))
                {
                    return null;
                }
                var spec = (CpcaAtt01082_DeviceSpecificationId)attribute;
                var id = new Guid((int)spec.SpecID.Data1, (short)spec.SpecID.Data2, (short)spec.SpecID.Data3, spec.SpecID.Data4);
                return string.Format("{0}-{1:x2}{2:x2}", id, spec.MajorVersion, spec.MinorVersion);
            }
            return null;
        }
    }
}
