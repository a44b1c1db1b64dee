/*
 * Turns decoded TIFF and EXIF values into readable text for ImageMetaData.GetProperty.
 * GetPropertyTagDescription switches on the tag id and hands the value to one lookup method. Each
 * method matches the exact string the formatters produced and returns the value unchanged when no
 * case matches, so unlisted codes and ids pass through as given. A value with several numbers,
 * such as 1 2 from a two-item Short, matches no single code and is kept as it is. Only
 * GetCompConfig and GetFlash parse numbers, and their parse errors propagate to the caller.
 */
using System;
using System.Drawing.Imaging;
using System.Linq;
using System.Text;

namespace Talnelio.Common.MetadataProvider.ImagePropertyProvider
{
    class PropertyTagDescriptor
    {
        
        /// <summary>
        /// Selects a lookup by id, with several ids sharing one method; any id without a case
        /// returns value untouched.
        /// </summary>
        public String GetPropertyTagDescription(Int32 Id, String value)
        {
            switch ((PropertyTag)Id)
            {
                /* TIFF */
                case PropertyTag.Orientation:
                    return GetOrientation(value);
                // The main, thumbnail and focal-plane resolution unit tags share one code table.
                case PropertyTag.ResolutionUnit:
                case PropertyTag.ThumbnailResolutionUnit:
                case PropertyTag.ExifFocalResUnit:
                    return GetResolutionUnit(value);
                case PropertyTag.SRGBRenderingIntent:
                    return GetSRGBRenderingIntent(value);
                case PropertyTag.ResolutionXUnit:
                case PropertyTag.ResolutionYUnit:
                    return GetResolutionXYUnit(value);
                case PropertyTag.ResolutionXLengthUnit:
                case PropertyTag.ResolutionYLengthUnit:
                    return GetResolutionLengthUnit(value);
                case PropertyTag.HalftoneLPIUnit:
                    return GetHalftoneLPIUnit(value);
                case PropertyTag.HalftoneShape:
                    return GetHalftoneShape(value);
                case PropertyTag.HalftoneScreen:
                    return GetHalftoneScreen(value);
                case PropertyTag.ThumbnailFormat:
                    return GetThumbnailFormat(value);
                /* EXIF */
                case PropertyTag.PixelUnit:
                    return GetPixelUnit(value);
                case PropertyTag.ExifExposureProg:
                    return GetExposureProg(value);
                
                /* EXIF */
                case PropertyTag.ExifCompConfig:
                    return GetCompConfig(value);
                case PropertyTag.ExifMeteringMode:
                    return GetMeteringMode(value);
                case PropertyTag.ExifLightSource:
                    return GetLightSource(value);
                case PropertyTag.ExifFlash:
                    return GetFlash(value);
                case PropertyTag.ExifFPXVer:
                    return GetFPXVer(value);

                case PropertyTag.ExifColorSpace:
                    return GetColorSpace(value);
                case PropertyTag.ExifSensingMethod:
                    return GetSensingMethod(value);
                case PropertyTag.ExifSceneType:
                    return GetSceneType(value);
                case PropertyTag.ExifFileSource:
                    return GetFileSource(value);
                
                case PropertyTag.YCbCrPositioning:
                    return GetYCbCrPositioning(value);
                case PropertyTag.ExifExposureTime:
                    return GetExposureTime(value);
                
                
                default:
                    return value;


            }
        }


        #region TIFF
        /// <summary>
        /// Keys are plain decimal text; a form such as 01 or 1 1 matches no case and is returned
        /// unchanged.
        /// </summary>
        protected String GetOrientation(String value)
        {
            switch (value)
            {
                case "1":
                    return "The 0th row is at the top of the visual image, and the 0th column is the visual left side.";
                case "2":
                    return "The 0th row is at the visual top of the image, and the 0th column is the visual right side.";
                case "3":
                    return "The 0th row is at the visual bottom of the image, and the 0th column is the visual right side.";
                case "4":
                    return "The 0th row is at the visual bottom of the image, and the 0th column is the visual right side.";
                case "5":
                    return "The 0th row is the visual left side of the image, and the 0th column is the visual top.";
                case "6":
                    return "The 0th row is the visual right side of the image, and the 0th column is the visual top.";
                case "7":
                    return "The 0th row is the visual right side of the image, and the 0th column is the visual bottom.";
                case "8":
                    return "The 0th row is the visual left side of the image, and the 0th column is the visual bottom.";
                default:
                    return value;


            }
        }
        /// <summary>
        /// Codes 2 and 3 name inch and centimeter; 1 and any other text pass through.
        /// </summary>
        protected String GetResolutionUnit(String value)
        {
            switch (value)
            {
                case "2":
                    return "inch";
                case "3":
                    return "centimeter";
                default:
                    return value;


            }
        }
        /// <summary>
        /// Codes 0 to 3 name the four rendering intents; anything else passes through.
        /// </summary>
        protected String GetSRGBRenderingIntent(String value)
        {
            switch (value)
            {
                case "0":
                    return "perceptual";
                case "1":
                    return "relative colorimetric";
                case "2":
                    return "saturation";
                case "3":
                    return "absolute colorimetric";
                default:
                    return value;


            }
        }
        /// <summary>
        /// Unlike GetResolutionUnit, code 1 here means pixels per inch and 2 means pixels per
        /// centimeter.
        /// </summary>
        protected String GetResolutionXYUnit(String value)
        {
            switch (value)
            {
                case "1":
                    return "pixels per inch";
                case "2":
                    return "pixels per centimeter";
                default:
                    return value;


            }
        }
        /// <summary>
        /// Codes 1 to 5 name the length units; 0, 6 and anything else pass through.
        /// </summary>
        protected String GetResolutionLengthUnit(String value)
        {
            switch (value)
            {
                case "1":
                    return "inches";
                case "2":
                    return "centimeters";
                case "3":
                    return "points";
                case "4":
                    return "picas";
                case "5":
                    return "columns";
                default:
                    return value;


            }
        }
        /// <summary>
        /// Codes 1 and 2 name the line-screen units; other values pass through.
        /// </summary>
        protected String GetHalftoneLPIUnit(String value)
        {
            switch (value)
            {
                case "1":
                    return "lines per inch";
                case "2":
                    return "lines per centimeter";
                default:
                    return value;


            }
        }
        /// <summary>
        /// Codes 0 to 4 and 6 have names; 5 and anything else pass through.
        /// </summary>
        protected String GetHalftoneShape(String value)
        {
            switch (value)
            {
                case "0":
                    return "round";
                case "1":
                    return "ellipse";
                case "2":
                    return "line";
                case "3":
                    return "square";
                case "4":
                    return "cross";
                case "6":
                    return "diamond";
                default:
                    return value;


            }
        }
        /// <summary>
        /// Codes 1 and 2 are named; any other text passes through.
        /// </summary>
        protected String GetHalftoneScreen(String value)
        {
            switch (value)
            {
                case "1":
                    return "use printer's default screens";
                case "2":
                    return "other";
                default:
                    return value;


            }
        }
        /// <summary>
        /// Code 1 is raw RGB and 2 is JPEG; other values pass through.
        /// </summary>
        protected String GetThumbnailFormat(String value)
        {
            switch (value)
            {
                case "1":
                    return "raw RGB";
                case "2":
                    return "JPEG";
                default:
                    return value;


            }
        }
        #endregion TIFF
        #region EXIF
        /// <summary>
        /// Only 0 is replaced, by unknown; every other value passes through.
        /// </summary>
        protected String GetPixelUnit(String value)
        {
            return value == "0" ? "unknown" : value;
        }
        /// <summary>
        /// Codes 0 to 8 name the exposure programs; 9 or higher passes through.
        /// </summary>
        protected String GetExposureProg(String value)
        {
            switch (value)
            {
                case "0":
                    return "not defined";
                case "1":
                    return "manual";
                case "2":
                    return "normal program";
                case "3":
                    return "aperture priority";
                case "4":
                    return "shutter priority";
                case "5":
                    return "creative program (biased toward depth of field)";
                case "6":
                    return "action program (biased toward fast shutter speed)";
                case "7":
                    return "portrait mode (for close-up photos with the background out of focus)";
                case "8":
                    return "landscape mode (for landscape photos with the background in focus)";
                default:
                    return value;


            }
        }
        /// <summary>
        /// Splits hyphenated byte text such as 01-02-03-00 and reads at most the first four parts.
        /// Each part from 1 to 6 adds its component name, and values outside that range add
        /// nothing, so the example gives YCbCr. A part that is not a decimal number makes
        /// Int32.Parse throw, and GetProperty then drops the item.
        /// </summary>
        protected String GetCompConfig(String value)
        {
            String[] values = value.Split('-');
            // Index 0 is an empty placeholder so that a code indexes its name directly; 4, 5 and 6
            // give R, G and B.
            String[] arr = new String[] { "", "Y", "Cb", "Cr", "R", "G", "B" };
            StringBuilder ret = new StringBuilder();
            for (Int32 i = 0; i < Math.Min(4, values.Length); i++)
            {
                
                Int32 val = Int32.Parse(values[i]);
                if (val > 0 && val < arr.Length)
                    ret.Append(arr[val]);
            }
            return ret.ToString();
        }
        /// <summary>
        /// Codes 0 to 6 and 255 are named, with 255 mapping to other.
        /// </summary>
        protected String GetMeteringMode(String value)
        {
            switch (value)
            {
                case "0":
                    return "unknown";
                case "1":
                    return "Average";
        case "2":
                    return "CenterWeightedAverage";
        case "3":
                    return "Spot";
        case "4":
                    return "MultiSpot";
        case "5":
                    return "Pattern";
        case "6":
                    return "Partial";
        case "255":
                    return "other";
                default:
                    return value;


            }
        }
        /// <summary>
        /// Codes 0 to 3, 17 to 22 and 255 are named; gaps such as 4 or 16 pass through unchanged.
        /// </summary>
        protected String GetLightSource(String value)
        {
            switch (value)
            {
                case "0":
                    return "unknown";
                case "1":
                    return "Daylight";
                case "2":
                    return "Flourescent";
                case "3":
                    return "Tungsten";
                case "17":
                    return "Standard Light A";
                case "18":
                    return "Standard Light B";
                case "19":
                    return "Standard Light C";
                case "20":
                    return "D55";
                case "21":
                    return "D65";
                case "22":
                    return "D75";
                case "255":
                    return "other";
                default:
                    return value;


            }
        }
        /// <summary>
        /// Reads the value as a decimal bit mask. The 1 bit says whether the flash fired, and the 2
        /// bit reports return detection only when the 4 bit is set. 0x10 adds auto and 0x40 adds
        /// red eye reduction. For 65 (0x41) the result is flash fired, red eye reduction; for 7 it
        /// is flash fired, return detected. Non-numeric text throws from Int32.Parse.
        /// </summary>
        protected String GetFlash(String value)
        {

            Int32 i = Int32.Parse(value);
            StringBuilder res = new StringBuilder();

            if ((i & 1) != 0)
                res.Append("flash fired");
            else
                res.Append("flash didn't fired");

            if ((i & 4) != 0)
            {
                res.Append(", ");
                if ((i & 2) != 0)
                    res.Append("return detected");
                else
                    res.Append("return didn't detected");
            }
            if ((i & 0x10) != 0)
                res.Append(", ").Append("auto");

            if ((i & 0x40) != 0)
                res.Append(", ").Append("red eye reduction");

            return res.ToString();


        }
        /// <summary>
        /// Only the exact text 0100 is replaced; any other text passes through.
        /// </summary>
        protected String GetFPXVer(String value)
        {
            return value == "0100"? "FlashPix format version 1.0" : value;
        }
        #endregion EXIF

       #region EXIF

        /// <summary>
        /// 1 is sRGB and 65535, the largest unsigned 16-bit value, is uncalibrated.
        /// </summary>
        protected String GetColorSpace(String value)
        {
            switch (value)
            {
                case "1":
                    return "sRGB";
                case "65535":
                    return "uncalibrated";
                default:
                    return value;


            }
        }
        /// <summary>
        /// Codes 1 to 5, 7 and 8 are named; 6 passes through.
        /// </summary>
        protected String GetSensingMethod(String value)
        {
            switch (value)
            {
                case "1":
                    return "not defined";
                case "2":
                    return "one-chip color area sensor";
                case "3":
                    return "two-chip color area sensor";
                case "4":
                    return "three-chip color area sensor";
                case "5":
                    return "color sequential area sensor";
                case "7":
                    return "trilinear sensor";
                case "8":
                    return "color sequential linear sensor";
                default:
                    return value;


            }
        }
        /// <summary>
        /// Matches 01, the text BitConverter.ToString gives for a single Undefined byte of value 1;
        /// the plain text 1 would not match.
        /// </summary>
        protected String GetSceneType(String value)
        {
            return value == "01" ? "Directly photographed image" : value;
        }
        /// <summary>
        /// Matches 03, the hex text of a single byte of value 3; any other form passes through.
        /// </summary>
        protected String GetFileSource(String value)
        {
            return value == "03" ? "Digital Source Camera (DSC)" : value;
        }
        /// <summary>
        /// Codes 1 and 2 are named; other values pass through.
        /// </summary>
        protected String GetYCbCrPositioning(String value)
        {
            switch (value)
            {
                case "1":
                    return "Center of pixel array";
                case "2":
                    return "Datum point";
                default:
                    return value;
            }
        }
        /// <summary>
        /// Appends the unit to whatever text arrives, so 1/125 becomes 1/125 sec and an empty
        /// string becomes sec with a leading space.
        /// </summary>
        protected String GetExposureTime(String value)
        {
            return value + " sec";
        }
        #endregion EXIF
    }
}
