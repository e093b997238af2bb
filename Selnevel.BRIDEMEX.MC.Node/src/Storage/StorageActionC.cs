/*
 * Same contract as `StorageAction`, with an extra client string passed to `Process` so that
 * implementations can act per client.
 */
using System;
using System.IO;
using System.Security.Principal;
using Selnevel.BRIDEMEX.MC.Node.Storage.Model;

namespace Selnevel.BRIDEMEX.MC.Node.Storage
{
    public abstract class StorageActionC
    {
        /// <summary>
        /// Takes its name from `StorageAction`, so both base classes expose the identical suffix
        /// value.
        /// </summary>
        public static readonly string Postfix = typeof(StorageAction).Name;

        protected StorageActionC()
        {
        }

        public abstract object Process(Func<string, string, Stream, StorageFile> save, string path, string fileName, Stream stream, IPrincipal user, string client);
    }
}
