namespace Talnelio.Common.SP2013OnlineHandler
{
    /// <summary>
    /// FPSEParam class represents a single parameter with name and value. 
    /// Used in constructing the POST body for FPRPC requests.
    /// </summary>
    public class FPSEParam
    {
        /// <summary>
        /// The name of the param including '=' character. For example "method="
        /// </summary>
        public string paramName;
        
        /// <summary>
        /// The value of the parameter. For example "getDocsMetaInfo", when param name is "method="
        /// </summary>
        public string paramVal;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="name">The parameter name, each name ends with the '=' sign. For example "method="</param>
        /// <param name="val">The parameter's value. For example when the param name is "method=" the value is "getDocsMetaInfo</param>
        public FPSEParam(string name, string val)
        {
            // The name is stored as given; the trailing '=' is neither checked nor added here, so
            // callers must include it.
            this.paramName = name;
            // A null value becomes empty text, so paramVal is never null after construction;
            // paramName gets no such default.
            this.paramVal = val ?? "";
        }
    }
}
