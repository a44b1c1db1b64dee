/*
 * Holds one named parameter as a pair of strings, storing a null value as an empty string.
 */
namespace Talnelio.Common.SPS2003Handler
{
    public class FPSEParam
    {
        public string ParamName;
        public string ParamVal;

        public FPSEParam(string name, string val)
        {
            ParamName = name;
            ParamVal = (val == null ? "" : val);
        }
    }
}
