/*
 * Holds one parameter's name and value as a pair of public fields.
 */
using System;

namespace Talnelio.Common.SPRemoteHandler
{
    public class FPSEParam
    {
        public string paramName;
        public string paramVal;

        public FPSEParam(string name, String val)
        {


            paramName = name;
            // A null value is stored as an empty string, so paramVal starts out non-null.
            paramVal = val == null ? "" : val;
        }


    }
}
