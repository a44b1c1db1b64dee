/*
 * Maps a zone name to a target ZonePair, either from source and target property collections or for
 * a welcome page.
 */
using Talnelio.Common.SPS2003Handler;
using Talnelio.DE2.BusinessLogic;


namespace Talnelio.DE2.SPS2003.WebPart
{
    public interface IZoneMapper
    {
        ZonePair GetTargetZonePair(InfoItemPropertyCollection sourceProperties,
            InfoItemPropertyCollection targetProperties, string zoneName);

        ZonePair GetTargetZonePairForWelcomePage(string zoneName);
    }
}
