/*
 * Enumerations describing parts of an SGML document type definition: attribute presence and type,
 * name case folding, declared element content, model group connectors, literal kinds, and how
 * often a content particle may occur.
 */
namespace Talnelio.Common.Sgml
{
    public enum AttributePresence
    {
        DEFAULT,
        FIXED,
        REQUIRED,
        IMPLIED
    }

    public enum AttributeType
    {
        /// <summary>
        /// DEFAULT is the first member, so an unset AttributeType (value 0) reads as DEFAULT.
        /// </summary>
        DEFAULT,
        CDATA,
        ENTITY,
        ENTITIES,
        ID,
        IDREF,
        IDREFS,
        NAME,
        NAMES,
        NMTOKEN,
        NMTOKENS,
        NUMBER,
        NUMBERS,
        NUTOKEN,
        NUTOKENS,
        NOTATION,
        ENUMERATION
    }

    public enum CaseFolding
    {
        None,
        ToUpper,
        ToLower
    }

    public enum DeclaredContent
    {
        Default,
        CDATA,
        RCDATA,
        EMPTY
    }

    public enum GroupType
    {
        None,
        And,
        Or,
        Sequence
    }

    public enum LiteralType
    {
        CDATA,
        SDATA,
        PI
    }

    public enum Occurrence
    {
        Required,
        Optional,
        ZeroOrMore,
        OneOrMore
    }
}
