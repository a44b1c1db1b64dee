/*
 * Value holders that describe content living in another Confluence space. Each one records the
 * source space key, the owning page or post title and a file name. The blog variant also keeps the
 * posting day. The image and link handlers create these while rewriting macros and collect them in
 * their CrossSpaceAttachments lists.
 */
namespace Talnelio.Common.EcmConfluenceExporter.Handlers
{
    public class CrossSpacePage : CrossSpaceItem
    {
        /// <summary>
        /// The third argument becomes the base FileName, so on a page item FileName holds Name.
        /// </summary>
        public CrossSpacePage(string spaceKey, string pageTitle, string Name)
            : base(spaceKey, pageTitle, Name)
        {
        }
    }

    public class CrossSpacePageAttachment : CrossSpaceItem
    {
        private readonly string _fileName;

        public CrossSpacePageAttachment(string spaceKey, string pageTitle, string fileName)
            : base(spaceKey, pageTitle, fileName)
        {
            _fileName = fileName;
        }

        /// <summary>
        /// This is set from the same argument as the base FileName and hides the base property, so
        /// code holding a CrossSpaceItem reference reads the settable base value instead.
        /// </summary>
        public string FileName { get { return _fileName; } }
    }

    public class CrossSpaceBlogAttachment : CrossSpaceItem
    {
        private readonly string _fileName;
        private readonly string _date;

        public CrossSpaceBlogAttachment(string spaceKey, string pageTitle, string fileName, string date)
            : base(spaceKey, pageTitle, fileName)
        {
            _fileName = fileName;
            _date = date;
        }

        public string FileName { get { return _fileName; } }

        public string Date { get { return _date; } }
    }

    public abstract class CrossSpaceItem
    {
        private readonly string _spaceKey;

        protected CrossSpaceItem(string spaceKey, string pageTitle, string fileName)
        {
            _spaceKey = spaceKey;
            PageTitle = pageTitle;
            FileName = fileName;
        }

        public string SpaceKey { get { return _spaceKey; } }

        public string PageTitle { get; set; }

        public string FileName { get; set; }
    }
}
