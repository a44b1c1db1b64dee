namespace Talnelio.Common.SPS2003Handler
{
    /// <summary>
    /// Specifies the type of property.
    /// </summary>
    public enum DsofPropertyType
    {
        /// <summary>
        /// The values match dsoFilePropertyType, so casting between the two keeps the meaning.
        /// </summary>
        Bool = 4,
        Date = 5,
        Double = 3,
        Long = 2,
        String = 1,
        Unknown = 0
    }
}
