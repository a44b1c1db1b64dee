/*
 * Keeps web part mapping entries in the order they were added and picks the one that applies to a
 * source web part type and assembly. The lookup falls back from a named system to the empty
 * default system, and then to "*" catch-all entries.
 */
namespace Talnelio.DE2.SPS2003.WebPart {
    using System;
    using System.Collections.Generic;
    using System.Reflection;
    using Talnelio.Common.SPS2003Handler;
    using Talnelio.Common.SPS2007Handler;

    internal class XmlPropertyMapper : IWebPartMapper {
        private readonly List<WebPartMappingEntry> _mapping;

        public XmlPropertyMapper() {
            this._mapping = new List<WebPartMappingEntry>(0);
        }

        #region IWebPartMapper Members

        public void Map(string source, string target) {
        }

        public void AddEntry(WebPartMappingEntry entry) {
            if (entry == null) {
                throw new ArgumentNullException("entry");
            }

            this._mapping.Add(entry);
        }

        public WebPartMappingEntry GetWebPartPropertyMappingEntry(string sourceType, string sourceAssembly) {
                // Passing the empty system makes the first and second searches of the
                // three-argument overload identical.
                return this.GetWebPartPropertyMappingEntry(string.Empty, sourceType, sourceAssembly);
        }

        public WebPartMappingEntry GetWebPartPropertyMappingEntry(string system, string sourceType, string sourceAssembly) {
            // The lookup order is: named system with type and assembly; empty system with type and
            // assembly; named system with "*" type and assembly; then empty system with "*".
            // Within a step the earliest added entry wins, all comparisons ignore case, and null
            // means no step matched.
            WebPartMappingEntry result = _mapping.Find((p) =>
                string.Compare(system, p.System, true) == 0 &&
                string.Compare(sourceType, p.SourceType, true) == 0 &&
                CompareAssemblyNames(sourceAssembly, p.SourceAssembly));

            if (result == null) {
                result = _mapping.Find((p) =>
                string.Compare(string.Empty, p.System, true) == 0 &&
                string.Compare(sourceType, p.SourceType, true) == 0 &&
                CompareAssemblyNames(sourceAssembly, p.SourceAssembly));
            }
            if (result == null) {
                result = _mapping.Find((p) =>
                    string.Compare(system, p.System, true) == 0 &&
                    string.Compare("*", p.SourceType, true) == 0 &&
                    string.Compare("*", p.SourceAssembly, true) == 0
                    );
            }
            if (result == null) {
                result = _mapping.Find((p) =>
                string.Compare(string.Empty, p.System, true) == 0 &&
                string.Compare("*", p.SourceType, true) == 0 &&
                string.Compare("*", p.SourceAssembly, true) == 0
                );
            }
            return result;
        }

        #endregion

        private static bool CompareAssemblyNames(string name1, string name2) {
            if (string.Compare(name1, name2, true) == 0) {
                return true;
            }

            var assembly1 = new AssemblyName(name1);
            var assembly2 = new AssemblyName(name2);

            if (string.Compare(assembly1.Name, assembly2.Name, true) == 0) {
                return true;
            }

            return false;
        }

    }
}
