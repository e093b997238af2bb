using System;
using System.Globalization;
using System.IO;
using System.Security.Cryptography;

namespace Selnevel.BRIDEMEX.MC.Commons.FileUtils
{
    /// <summary>
    /// File hash utilities
    /// </summary>
    public static class Hash
    {
        /// <summary>
        /// This overload takes a factory so that each call creates and disposes its own algorithm
        /// instance.
        /// </summary>
        private static byte[] ComputeHash(string path, Func<HashAlgorithm> algorithm)
        {
            // The explicit check reports a missing file as FileNotFoundException, with the path as
            // its message.
            if (!File.Exists(path)) throw new FileNotFoundException(path);
            
            // Opened read-only with the default FileShare.Read, so other processes cannot write to
            // the file while it is being hashed.
            using (var stream = new FileStream(path, FileMode.Open, FileAccess.Read))
            using (var hashAlgorithm = algorithm())
            {
                return hashAlgorithm.ComputeHash(stream);
            }
        }

        /// <summary>
        /// Compute file hash by given algorithm
        /// </summary>
        /// <param name="path">File path</param>
        /// <param name="algorithm">Hash algorithm</param>
        /// <returns></returns>
        public static byte[] ComputeHash(string path, string algorithm)
        {
            // The provider is resolved before the file check runs. An unknown algorithm name
            // therefore throws ArgumentException even when the file is missing.
            return ComputeHash(path, GetHashProvider(algorithm));
        }

        /// <summary>
        /// Compute file hash by given algorithm
        /// </summary>
        /// <param name="stream">File stream</param>
        /// <param name="algorithm">Hash algorithm</param>
        /// <returns></returns>
        public static byte[] ComputeHash(Stream stream, string algorithm)
        {
            // Hashes from the stream's current position to its end and leaves the stream there.
            // The caller keeps ownership of the stream and must dispose it.
            using (var hashAlgorithm = GetHashProvider(algorithm)())
            {
                return hashAlgorithm.ComputeHash(stream);
            }
        }

        /// <summary>
        /// Returns a factory rather than an instance so that the caller controls when the algorithm
        /// is created and disposed.
        /// </summary>
        private static Func<HashAlgorithm> GetHashProvider(string algorithm)
        {
            // Matching is case-insensitive and uses the invariant culture. A null name throws
            // NullReferenceException. Digest lengths are 20 bytes for sha1, 32 for sha256, 64 for
            // sha512 and 16 for md5.
            switch (algorithm.ToLower(CultureInfo.InvariantCulture))
            {
                case "sha1":
                    return () => new SHA1CryptoServiceProvider();
                case "sha256":
                    return () => new SHA256CryptoServiceProvider();
                case "sha512":
                    return () => new SHA512CryptoServiceProvider();
                case "md5":
                    return () => new MD5CryptoServiceProvider();
                default:
                    throw new ArgumentException("unknown algorithm.");
            }
        }

        /// <summary>
        /// Compute file SHA1 hash
        /// </summary>
        /// <param name="path">File path</param>
        /// <returns></returns>
        public static byte[] ComputeSHA1Hash(string path)
        {
            return ComputeHash(path, "sha1");
        }

        /// <summary>
        /// Compute file SHA1 hash
        /// </summary>
        /// <param name="stream">File stream</param>
        /// <returns></returns>
        public static byte[] ComputeSHA1Hash(Stream stream)
        {
            return ComputeHash(stream, "sha1");
        }

        /// <summary>
        /// Compute file SHA256 hash
        /// </summary>
        /// <param name="path">File path</param>
        /// <returns></returns>
        public static byte[] ComputeSHA256Hash(string path)
        {
            return ComputeHash(path, "sha256");
        }

        /// <summary>
        /// Compute file SHA256 hash
        /// </summary>
        /// <param name="stream">File stream</param>
        /// <returns></returns>
        public static byte[] ComputeSHA256Hash(Stream stream)
        {
            return ComputeHash(stream, "sha256");
        }

        /// <summary>
        /// Compute file SHA512 hash
        /// </summary>
        /// <param name="path">File path</param>
        /// <returns></returns>
        public static byte[] ComputeSHA512Hash(string path)
        {
            return ComputeHash(path, "sha512");
        }

        /// <summary>
        /// Compute file SHA512 hash
        /// </summary>
        /// <param name="stream">File stream</param>
        /// <returns></returns>
        public static byte[] ComputeSHA512Hash(Stream stream)
        {
            return ComputeHash(stream, "sha512");
        }

        /// <summary>
        /// Compute file MD5 hash
        /// </summary>
        /// <param name="path">File path</param>
        /// <returns></returns>
        public static byte[] ComputeMD5Hash(string path)
        {
            return ComputeHash(path, "md5");
        }

        /// <summary>
        /// Compute file MD5 hash
        /// </summary>
        /// <param name="stream">File stream</param>
        /// <returns></returns>
        public static byte[] ComputeMD5Hash(Stream stream)
        {
            return ComputeHash(stream, "md5");
        }
    }
}
