/*
 * Adds no behaviour of its own: the constructor only passes the info store to the
 * InfoStoreSourceHandler base.
 */
using Talnelio.DE2.BusinessLogic;
using Talnelio.Common;
using Talnelio.Common.Commands;

namespace Talnelio.DE2.FileSystem
{
    public class FileSystemInfoStoreSourceHandler : InfoStoreSourceHandler
    {
        public FileSystemInfoStoreSourceHandler(InfoStore infoStore) : base(infoStore)
        {
        }
    }
}
