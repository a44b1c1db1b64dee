/*
 * Declares the public contracts for reading and caching directory entities by domain: status and
 * commit enums, and interfaces for a cache manager, entity chunks, a per-domain context, a read
 * manager and a status-message handler. It also declares a web part fixer interface, an
 * object-type enum ranging from virtual server to list item attachments, internal flag and mode
 * enums, a layout-content generator interface and the CodeEntry struct used by the decompressor's
 * dynamic tables. Only signatures and values appear here, and their behavior belongs to the
 * implementing types.
 */
using System.Collections.Generic;
namespace Talnelio.Common.SPS2007Handler
{
    public enum CachingStatus
    {
        AllCompleted,
        Ongoing,
    }
    public enum CommitType
    {
        Add,
        Delete,
        Update,
    }
    public enum EventType
    {
        /// <summary>
        /// Values are explicit and 2 is skipped, so default(EventType), which is 0, is not a named
        /// member.
        /// </summary>
        RecurringEvent = 1,
        DeletedInstance = 3,
        ExceptionEvent = 4,
    }
    public enum GlobalReadStatus
    {
        Completed,
        Pending,
    }
    public interface IADCacheManager
    {
        void AddDomainToCacheList(IADContext context);
        void StartCaching();
        void AddChunkToCacheQueue(IADChunk chunk);
        void ReadCacheFile(IADContext adContext);
    }
    /// <summary>
    /// Copy returns a separate IADChunk, while Clear, Enqueued and IsLastChunk let a producer and a
    /// consumer track a chunk's progress.
    /// </summary>
    public interface IADChunk
    {
        void AddEntity(ADEntity entity);
        List<ADEntity> GetEntities();
        IADChunk Copy();
        string DomainName
        {
            get;
        }
        bool FetchedFromCache
        {
            get;
            set;
        }
        bool IsLastChunk
        {
            get;
            set;
        }
        bool HasEntity
        {
            get;
        }
        void Clear();
        bool Enqueued
        {
            get;
            set;
        }
    }
    public interface IADContext
    {
        ADCacheStatus CacheStatus
        {
            get;
            set;
        }
        string DomainName
        {
            get;
            set;
        }
        string UserName
        {
            get;
        }
        string Password
        {
            get;
        }
        ADReadStatus ADReadStatus
        {
            get;
            set;
        }
        string CacheFile
        {
            get;
        }
        bool CacheCompleted
        {
            get;
            set;
        }
        CacheContext CacheContext
        {
            get;
        }
        /// <summary>
        /// Takes the expiry time as a plain int; the unit is left to the implementer.
        /// </summary>
        void SetCacheStatus(int cacheExpiryTime);
    }
    public interface IADReadManager
    {
        IADChunk GetNextAvailableChunk();
        void StartReading();
        void Reset();
        List<ADStatusMessage> GetStatusMessages();
        GlobalReadStatus ReadStatus
        {
            get;
        }
        void AddStatusMessage(ADStatusMessageType type, string message);
    }
    public interface IADStatusMessagesHandler
    {
        void Add(ADStatusMessageType type, string message);
        List<ADStatusMessage> GetStatusMessages();
    }
    public interface IWebPartFixer
    {
        System.Web.UI.WebControls.WebParts.WebPart FixWebPart(Talnelio.Common.SPS2003Handler.PropertyEntry propToFix, Talnelio.Common.SPS2003Handler.TzSPWebPart webPart, System.Web.UI.WebControls.WebParts.WebPart targetWebPart);
    }
    public enum ObjectType
    {
        VirtualServer,
        ContentDatabase,
        SiteCollection,
        Site,
        List,
        Folder,
        ListItem,
        ListItemAttachments,
    }
}

/// <summary>
/// Each nonzero member is a distinct bit, so values can be combined with OR, and Flag0 is the empty
/// combination.
/// </summary>
internal enum ChunkFlags : uint
{
    Flag4 = 4u,
    Flag2 = 2u,
    Flag16 = 16u,
    Flag8 = 8u,
    Flag0 = 0u,
    Flag1 = 1u,
}

internal enum ByteMode : byte
{
    Disabled = 0,
    Enabled = 1,
}

internal interface ILayoutContentGenerator
{
    System.Text.StringBuilder GenerateLayoutContent(bool existHeader, bool existFooter, int colSize);
}

/// <summary>
/// Inflater.ReadDynamicTables stores each decoded code length in Code before passing the array to
/// bv.aak, and it never sets Symbol.
/// </summary>
internal struct CodeEntry
{
    public int Symbol;
    public int Code;
}
