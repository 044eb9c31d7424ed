// Stand-in for the report engine's cache and storage: objects kept by key, in memory.
using System.Collections.Concurrent;

namespace Telerik.Reporting.Cache.Interfaces
{
    public interface ICache
    {
        object GetValue(string key);

        void SetValue(string key, object value);

        void RemoveValue(string key);
    }

    /// <summary>
    /// This stub keeps only get, set and remove by key. Telerik's IStorage also has locks, sets,
    /// and string and byte values.
    /// </summary>
    public interface IStorage
    {
        object GetValue(string key);

        void SetValue(string key, object value);

        void RemoveValue(string key);
    }

    public class MemoryStorage : IStorage, ICache
    {
        private readonly ConcurrentDictionary<string, object> values = new ConcurrentDictionary<string, object>();

        public object GetValue(string key)
        {
            object value;
            this.values.TryGetValue(key, out value);
            return value;
        }

        public void SetValue(string key, object value)
        {
            this.values[key] = value;
        }

        public void RemoveValue(string key)
        {
            this.values.TryRemove(key, out _);
        }
    }

    public static class StorageFactory
    {
        public static IStorage CreateStorage(ICache cache)
        {
            return new CacheStorage(cache);
        }

        private class CacheStorage : IStorage
        {
            private readonly ICache cache;

            public CacheStorage(ICache cache)
            {
                this.cache = cache;
            }

            public object GetValue(string key)
            {
                return this.cache.GetValue(key);
            }

            public void SetValue(string key, object value)
            {
                this.cache.SetValue(key, value);
            }

            public void RemoveValue(string key)
            {
                this.cache.RemoveValue(key);
            }
        }
    }
}
