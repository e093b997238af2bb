using System;
using System.IO;
using System.Security.Principal;

using Selnevel.BRIDEMEX.MC.ManagerCore.Provider;
using Selnevel.BRIDEMEX.MC.Node.Storage;
using Selnevel.BRIDEMEX.MC.Node.Storage.Model;


namespace Selnevel.BRIDEMEX.MC.Manager.WebApp.StorageActions
{
    /// <summary>
    /// Upload action that makes a map of an image uploaded to the map's logical path ("maps/" and the map id):
    /// ManagerProvider.AddMap reads the size from the stored image; named after the file, in no region until
    /// api/v1/maps/{id} updates it. A new image for an existing map updates the map to its size.
    /// </summary>
    public class MapStorageAction : StorageAction
    {
        public override object Process(Func<string, string, Stream, StorageFile> save, string path, string fileName, Stream stream, IPrincipal user)
        {
            var mapId = Guid.Parse(path.Substring(path.IndexOf('/') + 1));
            save(path, fileName, stream);
            using (var provider = new ManagerProvider())
            {
                var map = provider.GetMap(mapId);
                return map != null ? provider.UpdateMap(map) : provider.AddMap(mapId, Path.GetFileNameWithoutExtension(fileName), Guid.Empty);
            }
        }
    }
}
