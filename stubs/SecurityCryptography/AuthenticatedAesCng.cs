// Stand-in for AuthenticatedAesCng, CngChainingMode and IAuthenticatedCryptoTransform of the
// third-party CNG library "Security.Cryptography" (no registry serves it). Only the members that
// Selnevel.BRIDEMEX.MC.Plugin.PrinterDcm.Commons's DcmEncryption calls; AES-GCM itself is done by BouncyCastle's GcmBlockCipher.
using System;
using System.IO;
using System.Security.Cryptography;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Engines;
using Org.BouncyCastle.Crypto.Modes;
using Org.BouncyCastle.Crypto.Parameters;

namespace Security.Cryptography
{
    public sealed class CngChainingMode
    {
        public static readonly CngChainingMode Gcm = new CngChainingMode();
    }

    public interface IAuthenticatedCryptoTransform : ICryptoTransform
    {
        byte[] GetTag();
    }

    /// <summary>AES-GCM with a 12-byte IV and a 16-byte tag.</summary>
    public sealed class AuthenticatedAesCng : SymmetricAlgorithm
    {
        public AuthenticatedAesCng()
        {
            BlockSizeValue = 128;
            KeySizeValue = 256;
            LegalBlockSizesValue = new[] { new KeySizes(128, 128, 0) };
            LegalKeySizesValue = new[] { new KeySizes(128, 256, 64) };
        }

        public CngChainingMode CngMode { get; set; } = CngChainingMode.Gcm;

        /// <summary>Expected tag; must be set before CreateDecryptor.</summary>
        public byte[] Tag { get; set; }

        public override void GenerateIV()
        {
            IVValue = new byte[12];
            using (var rng = RandomNumberGenerator.Create()) rng.GetBytes(IVValue);
        }

        public override void GenerateKey()
        {
            KeyValue = new byte[KeySizeValue / 8];
            using (var rng = RandomNumberGenerator.Create()) rng.GetBytes(KeyValue);
        }

        public override ICryptoTransform CreateEncryptor(byte[] rgbKey, byte[] rgbIV) => new GcmTransform(true, rgbKey, rgbIV, null);

        public override ICryptoTransform CreateDecryptor(byte[] rgbKey, byte[] rgbIV) => new GcmTransform(false, rgbKey, rgbIV, Tag);

        /// <summary>Collects all input and does the work in TransformFinalBlock.</summary>
        private sealed class GcmTransform : IAuthenticatedCryptoTransform
        {
            private readonly GcmBlockCipher m_cipher = new GcmBlockCipher(new AesEngine());
            private readonly bool m_encrypt;
            private readonly byte[] m_tag;
            private readonly MemoryStream m_input = new MemoryStream();

            public GcmTransform(bool encrypt, byte[] key, byte[] iv, byte[] tag)
            {
                m_encrypt = encrypt;
                m_tag = tag;
                m_cipher.Init(encrypt, new AeadParameters(new KeyParameter(key), 128, iv));
            }

            public int InputBlockSize => 1;
            public int OutputBlockSize => 1;
            public bool CanTransformMultipleBlocks => true;
            public bool CanReuseTransform => false;

            public int TransformBlock(byte[] inputBuffer, int inputOffset, int inputCount, byte[] outputBuffer, int outputOffset)
            {
                m_input.Write(inputBuffer, inputOffset, inputCount);
                return 0;
            }

            public byte[] TransformFinalBlock(byte[] inputBuffer, int inputOffset, int inputCount)
            {
                m_input.Write(inputBuffer, inputOffset, inputCount);
                if (!m_encrypt)
                {
                    m_input.Write(m_tag ?? new byte[0], 0, m_tag?.Length ?? 0);
                }
                var input = m_input.ToArray();
                var output = new byte[m_cipher.GetOutputSize(input.Length)];
                try
                {
                    var len = m_cipher.ProcessBytes(input, 0, input.Length, output, 0);
                    len += m_cipher.DoFinal(output, len);
                    // On encryption BouncyCastle appends the tag; callers take it from GetTag.
                    Array.Resize(ref output, m_encrypt ? len - m_cipher.GetMac().Length : len);
                }
                catch (InvalidCipherTextException e)
                {
                    throw new CryptographicException(e.Message, e);
                }
                return output;
            }

            public byte[] GetTag() => m_cipher.GetMac();

            public void Dispose() { }
        }
    }
}
