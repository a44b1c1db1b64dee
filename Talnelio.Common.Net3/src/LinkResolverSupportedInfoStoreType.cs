/*
 * Numbers each store type the link resolver supports, with explicit consecutive values from 0
 * through 22; a field of this type left unset reads as SPS2003, the zero value.
 */
namespace Talnelio.Common
{
    public enum LinkResolverSupportedInfoStoreType
    {
        SPS2003 = 0,
        SPS2007 = 1,
        SPS2010 = 2,
        SPS2013 = 3,
        O365 = 4,
        SPRemote = 5,
        LiveLink = 6,
        Confluence = 7,
        DocuShare = 8,
        eRoom = 9,
        AquaLogic = 10,
        LotusNotes = 11,
        HCP = 12,
        HPEContent = 13,
        ContentServer = 14,
        DocumentumCloud = 15,
        FileNet = 16,
        OracleWCI = 17,
        Google = 18,
        HummingbirdDM = 19,
        Documentum = 20,
        SPS2013Online = 21,
        MicrosoftSharePoint = 22,
    }
}
