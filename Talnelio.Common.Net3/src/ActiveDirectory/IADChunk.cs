/*
 * A chunk gathers ADEntity objects for one domain and carries flags for whether it came from
 * cache, is the last chunk, and has been enqueued.
 */
using System.Collections.Generic;
using Talnelio.Common.SPS2007Handler;

namespace Talnelio.Common.ActiveDirectory
{
    public interface IADChunk
    {
        void AddEntity(ADEntity entity);
        List<ADEntity> GetEntities();
        IADChunk Copy();
        string DomainName { get; }
        bool FetchedFromCache { get; set; }
        bool IsLastChunk { get; set; }
        bool HasEntity { get; }
        void Clear();
        bool Enqueued { get; set; }
    }
}
