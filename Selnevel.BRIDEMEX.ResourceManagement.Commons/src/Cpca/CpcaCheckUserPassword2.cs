using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Selnevel.PelneNex.Protocol.Cpca.Packet;

namespace Selnevel.BRIDEMEX.ResourceManagement.Commons.Cpca
{
    /// <summary>
    /// CheckUserPassword2 (operation 90): asks the printer whether a user's password is right.
    /// Request data: CpcaCheckUserPassword2TxData, the password as SHA-256 of a fresh salt and the
    /// password's UTF-8 bytes. Reply data: CpcaCheckUserPassword2RxData, a token in its
    /// AuthenticationData for USER_NAME_GET_TOKEN.
    /// </summary>
    public class CpcaCheckUserPassword2 : CpcaPacket
    {
        /// <summary>
        /// Control packet ID.
        /// </summary>
        public const ushort ID = 90;

        private readonly CpcaCheckUserPassword2TxData m_tx = new CpcaCheckUserPassword2TxData();
        private readonly CpcaCheckUserPassword2RxData m_rx = new CpcaCheckUserPassword2RxData();

        public CpcaCheckUserPassword2()
        {
            OperationId = ID;
            FlagRequestReply = true;
        }

        public byte AuthenticationType
        {
            get { return m_tx.AuthenticationType; }
            set { m_tx.AuthenticationType = value; }
        }

        public uint UserIdToCheck
        {
            get { return m_tx.UserID; }
            set { m_tx.UserID = value; }
        }

        public string UserName
        {
            get { return m_tx.UserName; }
            set { m_tx.UserName = value; }
        }

        /// <summary>
        /// Gets whether the printer accepted the password (a reply's value).
        /// </summary>
        public bool Result
        {
            get { return m_rx.Result; }
        }

        /// <summary>
        /// Sets a new salt and the hash of the password with it.
        /// </summary>
        public void PrepareHash(string password)
        {
            byte[] salt = new byte[16];
            using (var random = RandomNumberGenerator.Create())
            {
                random.GetBytes(salt);
            }
            m_tx.Salt = salt;
            using (var sha = SHA256.Create())
            {
                m_tx.Hash = sha.ComputeHash(salt.Concat(Encoding.UTF8.GetBytes(password ?? string.Empty)).ToArray());
            }
        }

        /// <summary>
        /// Lets the packet carry the token of this reply.
        /// </summary>
        public void CopyToken(CpcaPacket packet)
        {
            packet.Token = m_rx.AuthenticationData;
        }

        protected override void SetPacketMode()
        {
            Data = m_tx;
        }

        protected override void DecodeData(byte[] i_buffer, int i_start)
        {
            m_rx.Decode(i_buffer, i_start);
        }
    }
}
