/*
 * Declares a mapper that takes source-to-target pairs and mapping entries, then looks up a web
 * part's property mapping entry by source type and assembly, optionally with source system.
 */
using Talnelio.Common.SPS2003Handler;
using Talnelio.Common.SPS2007Handler;
using Talnelio.DE2.BusinessLogic;

namespace Talnelio.DE2.SPS2003.WebPart
{
    public interface IWebPartMapper
    {
        void Map(string source, string target);

        void AddEntry(WebPartMappingEntry entry);

        /// <summary>
        /// The overload without sourceSystem matches on type and assembly alone.
        /// </summary>
        WebPartMappingEntry GetWebPartPropertyMappingEntry(string sourceType,
            string sourceAssembly);

        /// <summary>
        /// Takes sourceSystem as the first of three strings, so its arguments are not in the same
        /// positions as the two-argument overload.
        /// </summary>
        WebPartMappingEntry GetWebPartPropertyMappingEntry(string sourceSystem, string sourceType,
            string sourceAssembly); 
    }
}
