using System;
using System.Text;
using System.Configuration;
using com.opentext.api;

namespace Talnelio.Common.EcmLiveLinkExporter
{
    public static class LLValueUtil
    {
        private static readonly bool DecodeServerValues;

        static LLValueUtil()
        {
            string value = ConfigurationManager.AppSettings["LiveLinkDecodeServerValues"];
            DecodeServerValues = false;
            bool.TryParse(value, out DecodeServerValues);            
        }

        public static void GetVersionNumber(LLValue lObj, out string llObjVersion, out int llObjVersionNumber)
        {
            LLValue idVersionNum = lObj.toValue("Number");
            if (idVersionNum.isDefined() && idVersionNum.isInteger())
            {
                llObjVersionNumber = idVersionNum.toInteger();
            }
            else
            {
                llObjVersionNumber = 0;
            }
            try
            {
                LLValue idVersionMajor = lObj.toValue("VerMajor");
                if (idVersionMajor.isDefined() && idVersionMajor.isInteger())
                {
                    llObjVersion = idVersionMajor.toInteger().ToString();
                }
                else
                {
                    llObjVersion = llObjVersionNumber.ToString();
                }
                try
                {
                    LLValue idVersionMinor = lObj.toValue("VerMinor");
                    if (idVersionMinor.isDefined() && idVersionMinor.isInteger())
                    {
                        llObjVersion = llObjVersion + "." + idVersionMinor.toInteger().ToString();
                    }
                }
                //not every object has the verMinor property
                catch (LLUnknownFieldException)
                {
                }
            }
            catch (LLUnknownFieldException)
            {
                llObjVersion = llObjVersionNumber.ToString();
            }
        }
        public static LLValue BuildObjLLValue(int voluemId, int nodeId, int versionNumber)
        {
            LLValue idLLValue = new LLValue().setAssocNotSet();
            idLLValue.add("ID", nodeId);
            idLLValue.add("VolumeID", voluemId);
            if (versionNumber > 0)
            {
                idLLValue.add("Version", versionNumber);
            }
            return idLLValue;
        }
        public static int GetLLValueInt(LLValue llvalue, string name, int defaultValue)
        {
            try
            {
                return llvalue.toInteger(name);
            }
            catch (Exception)
            {
                return defaultValue;
            }
        }

        private static string DecodeValue(string value)
        {
            byte[] data = Encoding.Default.GetBytes(value);
            return Encoding.UTF8.GetString(data);
        }

        public static string GetValue(LLValue llValue, string name)
        {
            string value = llValue.toString(name);
            if (DecodeServerValues == false)
            {                
                return value;
            }
            return DecodeValue(value);
        }

        public static string GetValue(LLValue llValue, int index)
        {
            string value = llValue.toString(index);
            if (DecodeServerValues == false)
            {
                return value;
            }
            return DecodeValue(value);
        }

        public static string GetValue(LLValue llValue)
        {
            string value = llValue.ToString();
            if (DecodeServerValues == false)
            {
                return value;
            }
            return DecodeValue(value);
        }

        public static string GetNameTruncatedWithSpaceAndPeriod(string originalName)
        {
            originalName = originalName.TrimEnd(StringSplits.Space);
            return originalName.Trim();
        }
    }
}
