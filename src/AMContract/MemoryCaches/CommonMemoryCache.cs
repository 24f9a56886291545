using System.Collections.Generic;

namespace Garlebex.AMContract.MemoryCaches
{
    /// <summary>
    /// Cached data items by key, each flagged when its data must be read again.
    /// </summary>
    public class CommonMemoryCache
    {
        private static readonly CommonMemoryCache _instance = new CommonMemoryCache();

        private readonly Dictionary<string, CommonMemoryCacheItem> _items = new Dictionary<string, CommonMemoryCacheItem>();

        public static CommonMemoryCache Instance
        {
            get { return _instance; }
        }

        public Dictionary<string, CommonMemoryCacheItem> Items
        {
            get { return _items; }
        }
    }

    public class CommonMemoryCacheItem
    {
        public bool NeedUpdateData { get; set; }
    }
}
