/*
 * Base for a pluggable action that processes an uploaded stream for a user and can store files
 * through the supplied save delegate.
 */
using System;
using System.IO;
using System.Security.Principal;
using Selnevel.BRIDEMEX.MC.Node.Storage.Model;

namespace Selnevel.BRIDEMEX.MC.Node.Storage
{
    public abstract class StorageAction
    {
        /// <summary>
        /// Holds the class name "StorageAction", which can serve as a shared name suffix.
        /// </summary>
        public static readonly string Postfix = typeof(StorageAction).Name;

        protected StorageAction()
        {
        }

        /// <summary>
        /// The save delegate receives a path, a file name and a stream, and returns the resulting
        /// stored file.
        /// </summary>
        public abstract object Process(Func<string, string, Stream, StorageFile> save, string path, string fileName, Stream stream, IPrincipal user);
    }
}
