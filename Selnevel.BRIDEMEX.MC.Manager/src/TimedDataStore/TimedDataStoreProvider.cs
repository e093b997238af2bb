/*
 * Facade over the shared TimedLocalMemoryStore singleton that stores results as JSON strings and
 * reads them back as typed objects. Create registers an entry and Append serializes items into it.
 * UpdateProgress and Finished record the entry's progress, and TakeAll deserializes whatever the
 * store returns for a page. Every provider instance works on the same singleton store.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Selnevel.BRIDEMEX.MC.Manager.TimedDataStore
{
    public class TimedDataStoreProvider
    {
        private readonly TimedLocalMemoryStore instance;

        public TimedDataStoreProvider()
        {
            instance = TimedLocalMemoryStore.Instance;
        }

        public void Create(Guid id, string name = "", DataType dataType = DataType.Printer)
        {
            instance.Create(id, name, dataType);
        }

        public string GetName(Guid id)
        {
            return instance.GetName(id);
        }

        public IEnumerable<Guid> ListIds(DataType dataType)
        {
            return instance.ListIds(dataType);
        }

        public void Append<T>(Guid id, T result)
        {
            if (result == null)
            {
                // A null result is still stored, as an empty string, so it is kept as an entry
                // rather than skipped.
                instance.Put(id, string.Empty);
                return;
            }

            instance.Put(id, JsonConvert.SerializeObject(result));
        }

        public void Finished(Guid id)
        {
            instance.Finished(id);
        }

        public bool IsFinished(Guid id)
        {
            return instance.IsFinished(id);
        }

        public double GetProgress(Guid id)
        {
            return instance.GetProgress(id);
        }

        public long GetTotalCount(Guid id)
        {
            return instance.GetTotalCount(id);
        }

        public void UpdateProgress(Guid id, long current, long total)
        {
            instance.UpdateProgress(id, current, total);
        }

        public ICollection<T> TakeAll<T>(Guid id, Guid pageId)
        {
            var list = instance.TakeAll(id, pageId);
            // A null from the store is passed through as null, which callers can tell apart from
            // an empty array.
            if (list == null)
            {
                return null;
            }

            // ToArray runs every deserialization now, rather than each time the result is
            // enumerated.
            return list.Select(s => JsonConvert.DeserializeObject<T>(s)).ToArray();
        }
    }
}
