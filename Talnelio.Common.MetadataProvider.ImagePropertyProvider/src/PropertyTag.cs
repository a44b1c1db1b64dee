namespace Talnelio.Common.MetadataProvider.ImagePropertyProvider
{
    /// <summary>
    /// Storage types of an image property item (PropertyItem.Type).
    /// </summary>
    internal enum PropertyTagType : short
    {
        Byte = 1,
        ASCII = 2,
        Short = 3,
        Long = 4,
        Rational = 5,
        Undefined = 7,
        SLong = 9,
        SRational = 10
    }

    /// <summary>
    /// Ids of the image property tags whose codes the descriptor turns into text (PropertyItem.Id).
    /// </summary>
    internal enum PropertyTag
    {
        Orientation = 0x0112,
        ResolutionUnit = 0x0128,
        YCbCrPositioning = 0x0213,
        SRGBRenderingIntent = 0x0303,
        ResolutionXUnit = 0x5001,
        ResolutionYUnit = 0x5002,
        ResolutionXLengthUnit = 0x5003,
        ResolutionYLengthUnit = 0x5004,
        HalftoneLPIUnit = 0x500B,
        HalftoneShape = 0x500D,
        HalftoneScreen = 0x500F,
        ThumbnailFormat = 0x5012,
        ThumbnailResolutionUnit = 0x5030,
        PixelUnit = 0x5110,
        ExifExposureTime = 0x829A,
        ExifExposureProg = 0x8822,
        ExifCompConfig = 0x9101,
        ExifMeteringMode = 0x9207,
        ExifLightSource = 0x9208,
        ExifFlash = 0x9209,
        ExifFPXVer = 0xA000,
        ExifColorSpace = 0xA001,
        ExifFocalResUnit = 0xA210,
        ExifSensingMethod = 0xA217,
        ExifFileSource = 0xA300,
        ExifSceneType = 0xA301
    }
}
