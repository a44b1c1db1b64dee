/*
 * Holds the fields shared by remote page summaries (id, permissions, space, title and url) as
 * plain get/set properties over private backing fields. Only the title setter alters its input;
 * every other property stores and returns the value as given.
 */
namespace Talnelio.Common.EcmConfluenceExporter.ConfluenceAPIWebsServiceVersion2
{
    /// <summary>
    /// Abstract, so only derived summary types are created; with no constructor, id and permissions
    /// start at 0 and the strings at null.
    /// </summary>
    public abstract class AbstractRemotePageSummary
    {
        private long idField;

        /// <summary>
        /// Stored as received; this class gives the value no meaning.
        /// </summary>
        private int permissionsField;

        private string spaceField;

        /// <summary>
        /// Holds the already-encoded title, so the getter and the field always agree.
        /// </summary>
        private string titleField;

        private string urlField;
        
        public long id
        {
            get
            {
                return this.idField;
            }
            set
            {
                this.idField = value;
            }
        }

        public int permissions
        {
            get
            {
                return this.permissionsField;
            }
            set
            {
                this.permissionsField = value;
            }
        }

        public string space
        {
            get
            {
                return this.spaceField;
            }
            set
            {
                this.spaceField = value;
            }
        }

        public string title
        {
            get
            {
                return this.titleField;
            }
            set
            {
                // Backslashes are stored URL-encoded, e.g. "a\b" becomes "a%5Cb", and the getter
                // returns the encoded form; null stays null.
                this.titleField = value?.Replace("\\", "%5C");
            }
        }

        public string url
        {
            get
            {
                return this.urlField;
            }
            set
            {
                this.urlField = value;
            }
        }
    }
}
