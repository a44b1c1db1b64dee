/*
 * Holds one batch of entities for a domain along with a last-batch flag, and serializes them under
 * the short JSON names ADE, D and L. The cache-read, has-entity and enqueued flags are excluded
 * from JSON and exist only in memory.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Talnelio.Common.SPS2007Handler
{
	public class ADChunk : IADChunk
	{
		private List<ADEntity> _adEntities;

		private string _domainName;

		private bool _isLastChunk;

		private bool _readFromCache;

		private bool _enqueued;

		[JsonProperty(PropertyName = "ADE")]
		public List<ADEntity> ADEntities
		{
			get
			{
				return _adEntities;
			}
			private set
			{
				_adEntities = value;
			}
		}

		[JsonProperty(PropertyName = "D")]
		public string DomainName
		{
			get
			{
				return _domainName;
			}
			private set
			{
				_domainName = value;
			}
		}

		[JsonProperty(PropertyName = "L")]
		public bool IsLastChunk
		{
			get
			{
				return _isLastChunk;
			}
			set
			{
				_isLastChunk = value;
			}
		}

		[JsonIgnore]
		public bool FetchedFromCache
		{
			get
			{
				return _readFromCache;
			}
			set
			{
				_readFromCache = value;
			}
		}

		[JsonIgnore]
		public bool HasEntity
		{
			get
			{
				return ADEntities.Count > 0;
			}
		}

		[JsonIgnore]
		public bool Enqueued
		{
			get
			{
				return _enqueued;
			}
			set
			{
				_enqueued = value;
			}
		}

		public ADChunk(string domainName, bool isLastChunk, bool readFromCache)
		{
			ADEntities = new List<ADEntity>();
			Enqueued = false;
			IsLastChunk = isLastChunk;
			DomainName = domainName;
			FetchedFromCache = readFromCache;
		}

		public void AddEntity(ADEntity entity)
		{
			ADEntities.Add(entity);
		}

		public List<ADEntity> GetEntities()
		{
			return ADEntities;
		}

		public void Clear()
		{
			// Called once the chunk has been written to a cache file; the entity list is emptied,
			// not replaced.
			ADEntities.Clear();
		}

		public IADChunk Copy()
		{
			// The copy gets a new list holding the same entries and is always marked as not
			// fetched from cache.
			ADChunk chunk = new ADChunk(DomainName, IsLastChunk, readFromCache: false);
			chunk.ADEntities.AddRange(ADEntities);
			return chunk;
		}
	}
}
