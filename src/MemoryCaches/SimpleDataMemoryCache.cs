/*
 * Keeps one shared, lazily created store of byte arrays keyed by string, plus a reload flag and a
 * timestamp that callers set and read themselves to decide when to query again.
 */
using System;
using System.Collections.Generic;

namespace Garlebex.AMData.MemoryCaches
{
	public class SimpleDataMemoryCache
	{
		static SimpleDataMemoryCache _instance = null;

		SimpleDataMemoryCache() { }

		public static SimpleDataMemoryCache Instance
		{
			// Builds the instance on the first read and returns that same one afterwards.
			get { return _instance ?? (_instance = new SimpleDataMemoryCache()); }
		}

		/// <summary>
		/// Filled in by the Buffer getter on first use.
		/// </summary>
		Dictionary<string, byte[]> _buffer;
		/// <summary>
		/// 存储结果
		/// </summary>
		public Dictionary<string, byte[]> Buffer
		{
			get { return _buffer ?? (_buffer = new Dictionary<string, byte[]>()); }
		}

		/// <summary>
		/// 是否需要在服务调用前检查LastReloadTime
		/// </summary>
		public Boolean IsNeedReloadChecking { get; set; }

		/// <summary>
		/// Starts true, so a query is requested before any results are stored.
		/// </summary>
		bool _needReload = true;
		/// <summary>
		/// 是否需要进行再次查询
		/// </summary>
		/// <remarks>当调用再次查询后，该值被设置为false</remarks>
		/// <value><c>true</c> if need reload; otherwise, <c>false</c>.</value>
		public bool NeedReload
		{
			get
			{
				return this._needReload;
			}
			set
			{
				this._needReload = value;
			}
		}

		/// <summary>
		/// 进行上次再次查询的时间
		/// </summary>
		public DateTime LastReloadTime { get; set; }
	}
}
