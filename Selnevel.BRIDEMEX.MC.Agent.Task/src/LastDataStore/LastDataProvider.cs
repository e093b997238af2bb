/*
 * Passes every call on to the DbAccessor it owns through its disposable base. Database errors from
 * reads reach the caller, errors from writes are swallowed, and a null source list makes deletion
 * do nothing.
 */
using Selnevel.BRIDEMEX.MC.Commons.DbUtils;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Selnevel.BRIDEMEX.MC.Agent.Task.LastDataStore
{
    public class LastDataProvider : ProviderDisposable
    {
        private readonly DbAccessor db;

        public LastDataProvider() : base(new DbAccessor())
        {
            db = DbAccessor as DbAccessor;
        }

        public LastData<T> GetLastData<T>(string name, Guid source) where T : class
        {
            return db.GetLastData<T>(name, source);
        }

        public void SetLastData<T>(string name, Guid source, T data) where T : class
        {
            // Any exception from the write is discarded, so the caller cannot tell whether the
            // value was stored.
            try
            {
                db.SetLastData<T>(name, source, data);
            }
            catch
            {
            }
        }

        public void DeleteLastDataBySources(IEnumerable<Guid> sources)
        {
            if (sources != null)
            {
                db.DeleteLastDataBySources(sources);
            }
        }
    }
}
