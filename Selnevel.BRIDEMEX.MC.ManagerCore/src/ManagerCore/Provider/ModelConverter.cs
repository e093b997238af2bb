/*
 * Converts map rows to map models and back, and passes null through as null.
 */
using Selnevel.BRIDEMEX.MC.ManagerCore.DBModel;
using Selnevel.BRIDEMEX.MC.ManagerCore.Model;
using System.Runtime.CompilerServices;

namespace Selnevel.BRIDEMEX.MC.ManagerCore.Provider
{
    internal static class ModelConverter
    {
        public static Map EntityToModel(Selnevel.BRIDEMEX.MC.ManagerCore.DBModel.MapEntity entity)
        {
            bool flag = entity == null;
            Map result;
            if (flag)
            {
                result = null;
            }
            else
            {
                // StorageFile is not set here. Callers in ManagerProvider fill it in afterwards.
                result = new Map
                {
                    MapId = entity.MapId,
                    Name = entity.Name,
                    Width = entity.Width,
                    Height = entity.Height,
                    RegionId = entity.RegionId,
                    LastModified = entity.LastModified
                };
            }
            return result;
        }

        public static Selnevel.BRIDEMEX.MC.ManagerCore.DBModel.MapEntity ModelToEntity(Map model, DbAccessor db)
        {
            bool flag = model == null;
            Selnevel.BRIDEMEX.MC.ManagerCore.DBModel.MapEntity result;
            if (flag)
            {
                result = null;
            }
            else
            {
                // When a row with this MapId exists, its tracked entity is reused, so the
                // assignments below change what the context will save. Otherwise a new entity with
                // that id is built. Every field but MapId is copied from the model.
                MapEntity mapEntity = db.GetMap(model.MapId);
                bool flag2 = mapEntity == null;
                if (flag2)
                {
                    mapEntity = new MapEntity
                    {
                        MapId = model.MapId
                    };
                }
                mapEntity.Name = model.Name;
                mapEntity.Width = model.Width;
                mapEntity.Height = model.Height;
                mapEntity.RegionId = model.RegionId;
                mapEntity.LastModified = model.LastModified;
                result = mapEntity;
            }
            return result;
        }
    }
}
