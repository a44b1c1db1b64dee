/*
 * DSOFile enums: open options as combinable bit values, and the types a property value can have.
 */
using System.Runtime.InteropServices;
namespace DSOFile
{
    [TypeIdentifier("58968145-cf00-4341-995f-2ee093f6aba3", "DSOFile.dsoFileOpenOptions")]
    public enum dsoFileOpenOptions
    {
        /// <summary>
        /// The values are powers of two, so options combine with the | operator:
        /// dsoOptionOnlyOpenOLEFiles | dsoOptionDontAutoCreate is 5.
        /// </summary>
        dsoOptionDefault = 0,
        dsoOptionOnlyOpenOLEFiles = 1,
        dsoOptionOpenReadOnlyIfNoWriteAccess = 2,
        dsoOptionDontAutoCreate = 4,
        dsoOptionUseMBCStringsForNewSets = 8
    }
    [TypeIdentifier("58968145-cf00-4341-995f-2ee093f6aba3", "DSOFile.dsoFilePropertyType")]
    public enum dsoFilePropertyType
    {
        /// <summary>
        /// Values 0 to 5 match DsofPropertyType member for member.
        /// </summary>
        dsoPropertyTypeUnknown,
        dsoPropertyTypeString,
        dsoPropertyTypeLong,
        dsoPropertyTypeDouble,
        dsoPropertyTypeBool,
        dsoPropertyTypeDate
    }
}
