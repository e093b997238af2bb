using System;
using System.Data.Entity;

namespace Selnevel.BRIDEMEX.MC.Commons.DbUtils
{
    /// <summary>
    /// Base class for database providers based on Entity Framework.
    /// </summary>
    /// <typeparam name="T">The type of the t.</typeparam>
    public class DbDisposable<T> : IDbDisposable<T>
        where T : DbContext, new()
    {
        private T m_context;
        private bool disposed;

        /// <summary>
        /// The context is created on first access. Dispose does not clear the field, so db must not
        /// be used after Dispose.
        /// </summary>
        protected T db
        {
            get {
                // Database context is constructed lazily
                return m_context ?? (m_context = new T());
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether to UpdateLastModified for every Update operations..
        /// </summary>
        protected bool AutomaticLastModified { get; set; }

        /// <summary>
        /// The disposed flag makes repeated Dispose calls no-ops.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (!disposed)
            {
                // The context is disposed only on the explicit Dispose path, because it is a
                // managed object.
                if (disposing)
                {
                    // Free other state (managed objects).
                    if (m_context != null) m_context.Dispose();
                }
                disposed = true;
            }
        }

        /// <summary>
        /// Update existing entity in underlying table.
        /// Efficient for single entity update.
        /// </summary>
        /// <typeparam name="E"></typeparam>
        /// <param name="i_entity"></param>
        /// <returns></returns>
        protected E UpdateEntity<E>(E i_entity)
            where E : class
        {
            // AutomaticLastModified defaults to false, so no timestamp is written unless a derived
            // class sets it.
            return UpdateEntity(i_entity, AutomaticLastModified);   
        }

        /// <summary>
        /// Update existing entity in underlying table.
        /// Efficient for single entity update.
        /// </summary>
        /// <typeparam name="E"></typeparam>
        /// <param name="i_entity"></param>
        /// <param name="i_updateLastModified">if set to <c>true</c> [i_update last modified].</param>
        /// <returns></returns>
        protected E UpdateEntity<E>(E i_entity, bool i_updateLastModified)
            where E : class
        {
            // The timestamp is stamped before the state is set so that the new value is included
            // in the UPDATE.
            UpdateLastModified(i_entity, i_updateLastModified);
            // Marking the entity Modified attaches it if detached and flags every property, so all
            // columns are written without loading the row first.
            db.Entry(i_entity).State = EntityState.Modified;
            // Blocks until the save finishes. A failure surfaces wrapped in an AggregateException
            // rather than being thrown directly.
            db.SaveChangesAsync().Wait();
            return i_entity;
        }

        /// <summary>
        /// Update existing entities in underlying table.
        /// Bulk is efficient for multiple entities.
        /// </summary>
        /// <typeparam name="E"></typeparam>
        /// <param name="i_entities"></param>
        protected void UpdateEntities<E>(System.Collections.Generic.IEnumerable<E> i_entities)
            where E : class
        {
            UpdateEntities(i_entities, AutomaticLastModified);
        }

        /// <summary>
        /// Update existing entities in underlying table.
        /// Bulk is efficient for multiple entities.
        /// </summary>
        /// <typeparam name="E"></typeparam>
        /// <param name="i_entities"></param>
        /// <param name="i_updateLastModified">if set to <c>true</c> [i_update last modified].</param>
        protected void UpdateEntities<E>(System.Collections.Generic.IEnumerable<E> i_entities, bool i_updateLastModified)
            where E : class
        {
            // All entities are saved in a single SaveChanges. An empty sequence still calls
            // SaveChanges, which writes nothing.
            foreach (var entity in i_entities)
            {
                UpdateLastModified(entity, i_updateLastModified);
                db.Entry(entity).State = EntityState.Modified;
            }
            db.SaveChangesAsync().Wait();
        }

        /// <summary>
        /// Add a new entity in underlying table.
        /// Efficient for single entity addition.
        /// </summary>
        /// <typeparam name="E"></typeparam>
        /// <param name="i_entity"></param>
        /// <param name="i_getter">The getter, for checking if the entity is already added</param>
        /// <returns></returns>
        protected E AddEntity<E>(E i_entity, Func<E> i_getter)
            where E : class
        {
            return AddEntity(i_entity, i_getter, AutomaticLastModified);
        }

        /// <summary>
        /// Add a new entity in underlying table.
        /// Efficient for single entity addition.
        /// </summary>
        /// <param name="i_entity"></param>
        /// <param name="i_getter">The getter, for checking if the entity is already added</param>
        /// <param name="i_updateLastModified">if set to <c>true</c> [i_update last modified].</param>
        /// <returns></returns>
        protected E AddEntity<E>(E i_entity, Func<E> i_getter, bool i_updateLastModified)
            where E : class
        {
            // If the getter finds an existing row, nothing is written and the method returns null.
            // Callers can treat null as "already present".
            if (i_getter() != null) return null;
            
            UpdateLastModified(i_entity, i_updateLastModified);
            db.Entry(i_entity).State = EntityState.Added;
            db.SaveChangesAsync().Wait();
            return i_entity;
        }

        /// <summary>
        /// Add new entities in underlying table.
        /// Bulk is efficient for multiple entities.
        /// </summary>
        /// <typeparam name="E"></typeparam>
        /// <param name="i_entities"></param>
        /// <param name="i_getter">The getter, for checking if the entity is already added</param>
        protected void AddEntities<E>(System.Collections.Generic.IEnumerable<E> i_entities, Func<E, E> i_getter)
            where E : class
        {
            AddEntities(i_entities, i_getter, AutomaticLastModified);
        }

        /// <summary>
        /// Add new entities in underlying table.
        /// Bulk is efficient for multiple entities.
        /// </summary>
        /// <typeparam name="E"></typeparam>
        /// <param name="i_entities"></param>
        /// <param name="i_getter">The getter, for checking if the entity is already added</param>
        /// <param name="i_updateLastModified">if set to <c>true</c> [i_update last modified].</param>
        protected void AddEntities<E>(System.Collections.Generic.IEnumerable<E> i_entities, Func<E, E> i_getter, bool i_updateLastModified)
            where E : class
        {
            foreach (var entity in i_entities)
            {
                // Each candidate is passed to the getter. Candidates that already exist are
                // skipped without notice.
                if (i_getter(entity) != null) continue;

                UpdateLastModified(entity, i_updateLastModified);
                db.Entry(entity).State = EntityState.Added;
            }
            db.SaveChangesAsync().Wait();
        }

        /// <summary>
        /// Add or update an entity in underlying table.
        /// Efficient for single entity operation.
        /// </summary>
        /// <typeparam name="E"></typeparam>
        /// <param name="i_entity"></param>
        /// <param name="i_getter">The getter, for checking if the entity already EXIST</param>
        /// <returns></returns>
        protected E AddOrUpdateEntity<E>(E i_entity, Func<E> i_getter)
            where E : class
        {
            return AddOrUpdateEntity(i_entity, i_getter, AutomaticLastModified);
        }

        /// <summary>
        /// Add or update an entity in underlying table.
        /// Efficient for single entity operation.
        /// </summary>
        /// <param name="i_entity"></param>
        /// <param name="i_getter">The getter, for checking if the entity already EXIST</param>
        /// <param name="i_updateLastModified">if set to <c>true</c> [i_update last modified].</param>
        /// <returns></returns>
        protected E AddOrUpdateEntity<E>(E i_entity, Func<E> i_getter, bool i_updateLastModified)
            where E : class
        {
            // The timestamp is stamped before the existence check, so both added and updated
            // entities receive it.
            UpdateLastModified(i_entity, i_updateLastModified);

            var existing = i_getter();
            // The getter's result is used only to decide whether it is null. The entity that gets
            // saved is always i_entity, never the loaded one.
            db.Entry(i_entity).State = existing == null ? EntityState.Added : EntityState.Modified;
            db.SaveChangesAsync().Wait();
            return i_entity;
        }

        /// <summary>
        /// Add or update entities in underlying table.
        /// Bulk is efficient for multiple entities.
        /// </summary>
        /// <typeparam name="E"></typeparam>
        /// <param name="i_entities"></param>
        /// <param name="i_getter">The getter, for checking if the entity already EXIST</param>
        protected void AddOrUpdateEntities<E>(System.Collections.Generic.IEnumerable<E> i_entities, Func<E, E> i_getter)
            where E : class
        {
            AddOrUpdateEntities(i_entities, i_getter, AutomaticLastModified);
        }

        /// <summary>
        /// Add or update entities in underlying table.
        /// Bulk is efficient for multiple entities.
        /// </summary>
        /// <typeparam name="E"></typeparam>
        /// <param name="i_entities"></param>
        /// <param name="i_getter">The getter, for checking if the entity already EXIST</param>
        /// <param name="i_updateLastModified">if set to <c>true</c> [i_update last modified].</param>
        protected void AddOrUpdateEntities<E>(System.Collections.Generic.IEnumerable<E> i_entities, Func<E, E> i_getter, bool i_updateLastModified)
            where E : class
        {
            foreach (var entity in i_entities)
            {
                UpdateLastModified(entity, i_updateLastModified);

                var existing = i_getter(entity);
                db.Entry(entity).State = existing == null ? EntityState.Added : EntityState.Modified;
            }
            db.SaveChangesAsync().Wait();
        }

        /// <summary>
        /// Looks up a public instance property named LastModified and sets it to UTC now. Types
        /// without that property are left unchanged. The property must accept a DateTime.
        /// </summary>
        private void UpdateLastModified(object entity, bool updateLastModified)
        {
            if (entity == null || !updateLastModified) return;

            entity.GetType()?.GetProperty("LastModified")?.SetValue(entity, DateTime.UtcNow);
        }
    }
}
