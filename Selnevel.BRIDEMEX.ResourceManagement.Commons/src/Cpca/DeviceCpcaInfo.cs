using System;
using System.Collections.Generic;
using System.Net;
using Selnevel.PelneNex.Protocol.Cpca.Attribute;
using Selnevel.PelneNex.Protocol.Cpca.Packet;

namespace Selnevel.BRIDEMEX.ResourceManagement.Commons.Cpca
{
    /// <summary>
    /// The printer a command works on and the credentials it logs in with; each tool adds what
    /// it reads from the printer.
    /// </summary>
    public abstract class DeviceCpcaInfo
    {
        public IPAddress Target { get; set; }

        public string User { get; set; }

        public string Password { get; set; }

        /// <summary>
        /// Gets or sets the method of the last login attempt.
        /// </summary>
        public CpcaID.AuthenticationType AuthType { get; set; }

        /// <summary>
        /// Gets the tool's attributes by ID.
        /// </summary>
        public abstract IDictionary<ushort, Type> AttributeMap { get; }

        /// <summary>
        /// Gets the tool's operations by ID.
        /// </summary>
        public abstract IDictionary<ushort, Type> OperationMap { get; }

        /// <summary>
        /// A numeric user with a numeric password is a user ID (department ID) and its passcode.
        /// </summary>
        public bool IsUserId()
        {
            return uint.TryParse(User, out _) && uint.TryParse(Password, out _);
        }

        public uint UserId()
        {
            return uint.Parse(User);
        }

        public string Passcode()
        {
            return Password;
        }

        /// <summary>
        /// Sends the request to the target and returns its reply, or null when none comes.
        /// </summary>
        public T GetUdpResponse<T>(T request) where T : CpcaPacket
        {
            return GetUdpResponse(request, OperationMap);
        }

        public T GetUdpResponse<T>(T request, IDictionary<ushort, Type> operationMap) where T : CpcaPacket
        {
            return request.GetUdpResponse(operationMap, Target) as T;
        }
    }
}
