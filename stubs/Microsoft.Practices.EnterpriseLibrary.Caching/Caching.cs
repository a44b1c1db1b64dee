// Stand-in for Enterprise Library's caching block: CacheFactory hands out one in-memory cache
// manager per name; items expire by the expirations given when they were added.
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Practices.EnterpriseLibrary.Caching.Expirations;

namespace Microsoft.Practices.EnterpriseLibrary.Caching
{
    public enum CacheItemPriority { None = 0, Low = 1, Normal = 2, High = 3, NotRemovable = 4 }

    public interface ICacheItemExpiration
    {
        bool HasExpired();
        void Notify();
    }

    public interface ICacheItemRefreshAction
    {
        void Refresh(string removedKey, object expiredValue, CacheItemRemovedReason removalReason);
    }

    public enum CacheItemRemovedReason { Expired = 0, Removed = 1, Scavenged = 2, Unknown = 9999 }

    public interface ICacheManager
    {
        int Count { get; }
        object this[string key] { get; }
        void Add(string key, object value);
        void Add(string key, object value, CacheItemPriority scavengingPriority, ICacheItemRefreshAction refreshAction, params ICacheItemExpiration[] expirations);
        bool Contains(string key);
        void Flush();
        object GetData(string key);
        void Remove(string key);
    }

    public class CacheManager : ICacheManager
    {
        private class Entry
        {
            public object Value;
            public ICacheItemExpiration[] Expirations;
            public ICacheItemRefreshAction RefreshAction;
        }

        private readonly Dictionary<string, Entry> _items = new Dictionary<string, Entry>();

        public int Count { get { lock (_items) { Purge(); return _items.Count; } } }
        public object this[string key] { get { return GetData(key); } }

        public void Add(string key, object value) { Add(key, value, CacheItemPriority.Normal, null); }

        public void Add(string key, object value, CacheItemPriority scavengingPriority, ICacheItemRefreshAction refreshAction, params ICacheItemExpiration[] expirations)
        {
            if (key == null) throw new ArgumentNullException("key");
            lock (_items) _items[key] = new Entry { Value = value, Expirations = (expirations ?? new ICacheItemExpiration[0]).Where(e => e != null).ToArray(), RefreshAction = refreshAction };
        }

        public bool Contains(string key)
        {
            lock (_items) { Purge(); return key != null && _items.ContainsKey(key); }
        }

        public object GetData(string key)
        {
            lock (_items)
            {
                Purge();
                Entry entry;
                if (key == null || !_items.TryGetValue(key, out entry)) return null;
                foreach (var e in entry.Expirations) e.Notify();
                return entry.Value;
            }
        }

        public void Remove(string key)
        {
            lock (_items) if (key != null) _items.Remove(key);
        }

        public void Flush() { lock (_items) _items.Clear(); }

        private void Purge()
        {
            foreach (var pair in _items.Where(p => p.Value.Expirations.Any(e => e.HasExpired())).ToList())
            {
                _items.Remove(pair.Key);
                if (pair.Value.RefreshAction != null) pair.Value.RefreshAction.Refresh(pair.Key, pair.Value.Value, CacheItemRemovedReason.Expired);
            }
        }
    }

    public static class CacheFactory
    {
        private static readonly Dictionary<string, CacheManager> Managers = new Dictionary<string, CacheManager>();

        public static CacheManager GetCacheManager() { return GetCacheManager(string.Empty); }

        public static CacheManager GetCacheManager(string cacheManagerName)
        {
            lock (Managers)
            {
                CacheManager manager;
                if (!Managers.TryGetValue(cacheManagerName ?? string.Empty, out manager)) Managers[cacheManagerName ?? string.Empty] = manager = new CacheManager();
                return manager;
            }
        }
    }
}

namespace Microsoft.Practices.EnterpriseLibrary.Caching.Expirations
{
    public class AbsoluteTime : ICacheItemExpiration
    {
        private readonly DateTime _expiresUtc;
        public AbsoluteTime(DateTime absoluteTime) { _expiresUtc = absoluteTime.ToUniversalTime(); }
        public AbsoluteTime(TimeSpan timeFromNow) { _expiresUtc = DateTime.UtcNow + timeFromNow; }
        public DateTime AbsoluteExpirationTime { get { return _expiresUtc; } }
        public bool HasExpired() { return DateTime.UtcNow >= _expiresUtc; }
        public void Notify() { }
    }

    public class SlidingTime : ICacheItemExpiration
    {
        private DateTime _lastUsedUtc = DateTime.UtcNow;
        public SlidingTime(TimeSpan slidingExpiration) { ItemSlidingExpiration = slidingExpiration; }
        public TimeSpan ItemSlidingExpiration { get; private set; }
        public bool HasExpired() { return DateTime.UtcNow - _lastUsedUtc >= ItemSlidingExpiration; }
        public void Notify() { _lastUsedUtc = DateTime.UtcNow; }
    }

    public class NeverExpired : ICacheItemExpiration
    {
        public bool HasExpired() { return false; }
        public void Notify() { }
    }
}
