/*
 * Domino link parse result, adding the server host and Domino link variant.
 */
namespace Talnelio.LinkResolver.Common.ECM
{
    #region Domino Variants

    public class DominoUri : NotesUri
    {
        public string ServerName { get; set; }
        public DominoLinkType LinkType { get; set; }
    }

    #endregion
}
