/*
 * Internal interface whose single Read method returns an IWebPartMapper.
 */
using Talnelio.Common;
using Talnelio.Common.SPS2003Handler;

namespace Talnelio.DE2.SPS2003.WebPart
{
    interface IWebPartMapperReader
    {
        IWebPartMapper Read();
    }
}
