/*
 * Reads, upserts and deletes rows of the SYS_LastData table. Each row holds one JSON value keyed
 * by a name and a source Guid, with the Guid stored as a string. Json.NET serializes values on
 * write and deserializes them into the caller's type on read. Each write method commits with
 * SaveChanges before it returns, using the db context inherited from DbDisposable.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using NLog;
using Selnevel.BRIDEMEX.MC.Commons.DbUtils;
using Newtonsoft.Json;
using Selnevel.BRIDEMEX.MC.Agent.Task.LastDataStore.DbModel;

namespace Selnevel.BRIDEMEX.MC.Agent.Task.LastDataStore
{
    class DbAccessor : DbDisposable<LastDataDbContext>
    {
        static Logger s_logger = LogManager.GetCurrentClassLogger();

        public LastData<T> GetLastData<T>(string name, Guid src) where T : class
        {
            // Find takes the key values in column order, name first and source second, to match
            // LastDataEntity's composite key.
            var result = db.SYS_LastData.Find(name, src.ToString());
            s_logger.Debug((result == null ? "no entity!" : result.Data));
            // A missing row gives null, while a row whose Data is null gives a LastData whose Data
            // is null.
            return result == null ? null : new LastData<T>()
            {
                RetrivedAt = result.RetrievedAt,
                Data = result.Data == null ? default(T) : JsonConvert.DeserializeObject<T>(result.Data)
            };
        }

        public void SetLastData<T>(string name, Guid src, T data) where T : class
        {
            var result = db.SYS_LastData.Find(name, src.ToString());

            if (result == null)
            {
                s_logger.Debug("add new entity!");
                result = new LastDataEntity()
                {
                    Name = name,
                    Source = src.ToString(),
                    RetrievedAt = DateTime.UtcNow,
                    Data = data == null ? null : JsonConvert.SerializeObject(data)
                };

                db.SYS_LastData.Add(result);
            }
            else
            {
                s_logger.Debug("update existing entity!");
                // The timestamp is reset to the current UTC time on every write, so it records the
                // last store, not the first.
                result.RetrievedAt = DateTime.UtcNow;
                result.Data = data == null ? null : JsonConvert.SerializeObject(data);
                db.Entry(result).State = System.Data.Entity.EntityState.Modified;
            }

            db.SaveChanges();
        }

        public void DeleteLastDataBySources(IEnumerable<Guid> sources)
        {
            // Change detection is switched off for the whole loop. Each source has its own catch,
            // so a failing source does not stop the others and does not skip the re-enable below.
            db.Configuration.AutoDetectChangesEnabled = false;
            foreach(var src in sources)
            {
                try
                {
                    DeleteLastDataBySource(src.ToString());
                }
                catch
                { }       
            }
            db.Configuration.AutoDetectChangesEnabled = true;
        }

        private void DeleteLastDataBySource(string src)
        {
            var lastDatas = db.SYS_LastData.Where(d => d.Source == src);
            // SaveChanges runs once per source, and only when that source has rows.
            if (lastDatas.Any())
            {
                db.SYS_LastData.RemoveRange(lastDatas);
                db.SaveChanges();
            }
        }
    }
}
