/*
 * Carries one batch of AD entities for a single domain, together with a flag that marks the
 * domain's final batch. It is serialized to JSON under the short keys ADE, D and L, and the
 * remaining flags exist only at runtime and are excluded from JSON.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Talnelio.Common.SPS2007Handler
{
    public class ADChunk : IADChunk
    {
        private List<ADEntity> _adEntities;
        private string _domainName;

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

        private bool _isLastChunk;

        [JsonProperty(PropertyName = "L")]
        public bool IsLastChunk
        {
            get { return _isLastChunk; }
            set { _isLastChunk = value; }
        }

        private bool _fetchedFromCache;

        [JsonIgnore]
        public bool FetchedFromCache
        {
            get { return _fetchedFromCache; }
            set { _fetchedFromCache = value; }
        }

        [JsonIgnore]
        public bool HasEntity { get { return ADEntities.Count > 0; } }

        private bool _enqueued;

        [JsonIgnore]
        public bool Enqueued
        {
            get { return _enqueued; }
            set { _enqueued = value; }
        }

        /// <summary>
        /// readFromCache initialises FetchedFromCache, and Enqueued always starts false.
        /// </summary>
        public ADChunk(string domainName, bool isLastChunk, bool readFromCache)
        {
            ADEntities = new List<ADEntity>();
            DomainName = domainName;
            IsLastChunk = isLastChunk;
            Enqueued = false;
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

        /// <summary>
        /// Empties the existing list rather than replacing it, so a caller holding the list from
        /// GetEntities sees it empty too.
        /// </summary>
        public void Clear()
        {
            ADEntities.Clear();
        }

        public IADChunk Copy()
        {
            // The copy gets a new list that holds the same ADEntity references, so Clear on the
            // original leaves the copy's entities in place; FetchedFromCache and Enqueued start
            // false on the copy.
            var chunkCopy = new ADChunk(DomainName, IsLastChunk, false);
            chunkCopy.ADEntities.AddRange(ADEntities);
            return chunkCopy;
        }
    }
}
