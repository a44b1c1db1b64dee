/*
 * Holds a batch of entities for one domain, plus a flag marking the domain's final batch; it is
 * the unit the cache manager writes to and reads back from the cache file. Only the entities,
 * domain and last flag go into JSON, under the short names ADE, D and L. FetchedFromCache and
 * Enqueued do not survive a round trip and must be set again after reading.
 */
using System.Collections.Generic;
using Talnelio.Common.SPS2007Handler;

namespace Talnelio.Common.ActiveDirectory
{
    public class ADChunk : IADChunk
    {
        private List<ADEntity> _adEntities;
        private string _domainName;
        private bool _islastChunk;
        private bool _fetchedFromCache;
        private bool _enqueued;
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="domainName"></param>
        /// <param name="isLastChunk"></param>
        public ADChunk(string domainName, bool isLastChunk, bool readFromCache)
        {
            ADEntities = new List<ADEntity>();
            DomainName = domainName;
            Enqueued = false;
            IsLastChunk = isLastChunk;
            FetchedFromCache = readFromCache;
        }

        
        public void AddEntity(ADEntity entity)
        {
            ADEntities.Add(entity);
        }

        /// <summary>
        /// Returns the live list, so changes made by the caller, including Clear, affect this
        /// chunk.
        /// </summary>
        public List<ADEntity> GetEntities()
        {
            return ADEntities;
        }

        public void Clear()
        {
            ADEntities.Clear();
        }

        /// <summary>
        /// The copy gets its own list but holds the same entity objects, and it is neither marked
        /// as fetched from cache nor enqueued.
        /// </summary>
        public IADChunk Copy()
        {
            ADChunk chunk = new ADChunk(DomainName, IsLastChunk, false);
            chunk.ADEntities.AddRange(ADEntities);
            return chunk;
        }

        /// <summary>
        /// The short JSON names keep each serialized chunk small; changing them breaks reading
        /// cache files written earlier.
        /// </summary>
        [Newtonsoft.Json.JsonProperty(PropertyName = "ADE")]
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

        [Newtonsoft.Json.JsonProperty(PropertyName = "D")]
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

        [Newtonsoft.Json.JsonProperty(PropertyName = "L")]
        public bool IsLastChunk
        {
            get
            {
                return _islastChunk;
            }
            set
            {
                _islastChunk = value;
            }
        }

        [Newtonsoft.Json.JsonIgnore]
        public bool FetchedFromCache
        {
            get
            {
                return _fetchedFromCache;
            }
            set
            {
                _fetchedFromCache = value;
            }
        }

        [Newtonsoft.Json.JsonIgnore]
        public bool HasEntity
        {
            get
            {
                return ADEntities.Count > 0;
            }
        }

        [Newtonsoft.Json.JsonIgnore]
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
    }
}
