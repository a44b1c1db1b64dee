using System.IO;

namespace Talnelio.Common
{
    /// <summary>
    /// In-memory stream for encrypted package parts.
    /// </summary>
    public class HugeMemoryStream : MemoryStream
    {
    }
}
