/*
 * A batch of AD entities for one domain that is serialized to the cache with the short JSON names
 * D, ADE and L. The flags FetchedFromCache, Enqueued and HasEntity stay in memory only.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Talnelio.Common.SPS2007Handler
{
	public class ADChunk : IADChunk
	{
		public ADChunk(string domainName, bool isLastChunk, bool readFromCache)
		{
			this.ADEntities = new List<ADEntity>();
			this.DomainName = domainName;
			this.Enqueued = false;
			IsLastChunk = isLastChunk;
			this.FetchedFromCache = readFromCache;
		}

		[JsonProperty(PropertyName = "ADE")]
		public List<ADEntity> ADEntities
		{
			get; private set;
		}

		[JsonProperty(PropertyName = "D")]
		public string DomainName
		{
			get; private set;
		}

		[JsonProperty(PropertyName = "L")]
		public bool IsLastChunk
		{
			get; set;
		}

		[JsonIgnore]
		public bool FetchedFromCache
		{
			get; set;
		}

		[JsonIgnore]
		public bool HasEntity
		{
			get
			{
				return this.ADEntities.Count > 0;
			}
		}

		[JsonIgnore]
		public bool Enqueued
		{
			get; set;
		}

		public void AddEntity(ADEntity entity)
		{
			this.ADEntities.Add(entity);
		}

		/// <summary>
		/// The copy gets its own list holding the same entity references, keeps IsLastChunk, and is
		/// always marked as not fetched from cache.
		/// </summary>
		public IADChunk Copy()
		{
			ADChunk chunk = new ADChunk(this.DomainName, this.IsLastChunk, false);
			chunk.ADEntities.AddRange(this.ADEntities);
			return chunk;
		}

		public System.Collections.Generic.List<ADEntity> GetEntities()
		{
			return this.ADEntities;
		}

		/// <summary>
		/// Only the entities are removed; DomainName and IsLastChunk are kept.
		/// </summary>
		public void Clear()
		{
			this.ADEntities.Clear();
		}
	}
}
