/*
 * Reads and writes saved SQL query texts keyed by category and name, blocking on the async Entity
 * Framework calls. GetCategories yields each category once, through a DISTINCT that runs in the
 * database.
 */
using Selnevel.BRIDEMEX.MC.Commons.DbUtils;
using Selnevel.BRIDEMEX.MC.Manager.SqlQuery.DBModel;
using System.Linq;

namespace Selnevel.BRIDEMEX.MC.Manager.SqlQuery
{
    class DbAccessor : DbDisposable<SqlQueryDbContext>
    {
        public IQueryable<SqlQueryEntity> GetQueries(string category)
        {
            return db.SYS_SqlQueries.Where(q => q.Category == category);
        }

        public IQueryable<string> GetCategories()
        {
            return db.SYS_SqlQueries.Select(q => q.Category).Distinct();
        }

        internal SqlQueryEntity GetQuery(string category, string name)
        {
            var task = db.SYS_SqlQueries.FindAsync(category, name);
            task.Wait();
            return task.Result;
        }

        public SqlQueryEntity SetQuery(string category, string name, string query)
        {
            // Loads the existing row or builds a new one with its key set, then overwrites only
            // the query text; the lambda re-reads the same key for the base helper.
            var entity = GetQuery(category, name) ?? new SqlQueryEntity() { Category = category, Name = name };
            entity.Query = query;
            return AddOrUpdateEntity(entity, () => GetQuery(category, name));
        }

        public void DeleteQuery(string category, string name)
        {
            var entity = db.SYS_SqlQueries.Find(category, name);
            // A missing key is ignored, so deleting twice does nothing.
            if (entity != null)
            {
                db.SYS_SqlQueries.Remove(entity);
                db.SaveChangesAsync().Wait();
            }
        }
    }
}
