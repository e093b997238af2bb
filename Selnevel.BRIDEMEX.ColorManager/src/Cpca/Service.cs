using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using Selnevel.PelneNex.Protocol.Cpca.Operation;
using Selnevel.PelneNex.Protocol.Cpca.Packet;
using Selnevel.PelneNex.Protocol.Cpca.Resource;
using Selnevel.BRIDEMEX.ResourceManagement.Commons.Cpca;

namespace Selnevel.BRIDEMEX.ColorManager.Cpca
{
    /// <summary>
    /// The printer's resource service: its objects, its state and the TCP sessions that carry
    /// resource contents.
    /// </summary>
    internal class Service
    {
        private static readonly IDictionary<ushort, Type> s_operations = CpcaPacketFactory.CreatePacketFactoryDictionary(
            new ushort[] { CpcaListObjects2.ID, CpcaEnable.ID, CpcaDisable.ID, CpcaReserveService.ID, CpcaUnReserveService.ID,
                CpcaResourceStart.ID, CpcaSendResourceData.ID, CpcaResourceEnd.ID },
            new Type[] { typeof(CpcaListObjects2), typeof(CpcaEnable), typeof(CpcaDisable), typeof(CpcaReserveService), typeof(CpcaUnReserveService),
                typeof(CpcaResourceStart), typeof(CpcaSendResourceData), typeof(CpcaResourceEnd) });

        private ColorDeviceCpcaInfo CpcaInfo { get; set; }

        public Service(ColorDeviceCpcaInfo cpcaInfo)
        {
            this.CpcaInfo = cpcaInfo;
        }

        /// <summary>
        /// Handles of the objects of a class in a container; none when the printer does not answer.
        /// </summary>
        public IEnumerable<uint> ListObjectsInHandle(uint handle, ushort classId)
        {
            var response = CpcaInfo.GetUdpResponse(new CpcaListObjects2 { ObjectHandle = handle, ClassId = classId }, s_operations);
            return response != null && response.StatusCode == 1 ? response.Handles.ToList() : new List<uint>();
        }

        public bool EnableService(uint handle)
        {
            return IsOk(CpcaInfo.GetUdpResponse(new CpcaEnable { ObjectHandle = handle }, s_operations));
        }

        public bool DisableService(uint handle)
        {
            return IsOk(CpcaInfo.GetUdpResponse(new CpcaDisable { ObjectHandle = handle }, s_operations));
        }

        /// <summary>
        /// The TCP endpoint reserved for this client; throws when the printer reserves none.
        /// </summary>
        public IPEndPoint ReserveService(uint handle)
        {
            var response = CpcaInfo.GetUdpResponse(new CpcaReserveService { ObjectHandle = handle }, s_operations);
            if (!IsOk(response))
            {
                throw new IOException(string.Format("The printer reserved no port of service {0}.", handle));
            }
            return new IPEndPoint(CpcaInfo.Target, response.Port);
        }

        public bool UnReserveService(IPEndPoint endpoint)
        {
            return IsOk(CpcaInfo.GetUdpResponse(new CpcaUnReserveService { Port = (ushort)endpoint.Port }, s_operations));
        }

        /// <summary>
        /// Opens a new resource of the class in the container; its handle, or 0 when refused.
        /// </summary>
        public uint ResourceStart(uint handle, ushort classId, uint userId, uint password, TcpClient client)
        {
            var request = new CpcaResourceStart { ObjectHandle = handle, ClassId = classId, UserId = userId, Password = password };
            var response = request.GetTcpResponse(s_operations, client).Last() as CpcaResourceStart;
            return IsOk(response) ? response.ResourceHandle : 0;
        }

        public bool ResourceEnd(uint userId, uint password, TcpClient client)
        {
            return IsOk(new CpcaResourceEnd { UserId = userId, Password = password }.GetTcpResponse(s_operations, client).Last());
        }

        public bool SendFile(byte[] data, uint userId, uint password, TcpClient client)
        {
            var request = new CpcaSendResourceData { UserId = userId, Password = password, ResourceData = data };
            return IsOk(request.GetTcpResponse(s_operations, client).Last());
        }

        private static bool IsOk(CpcaPacket response)
        {
            return response != null && response.StatusCode == 1;
        }
    }
}
