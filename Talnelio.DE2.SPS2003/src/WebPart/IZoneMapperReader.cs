/*
 * Single Read method that returns an IZoneMapper.
 */
using Talnelio.Common;
using Talnelio.DE2.BusinessLogic;

namespace Talnelio.DE2.SPS2003.WebPart
{
    public interface IZoneMapperReader
    {
        IZoneMapper Read();
    }
}
