namespace Talnelio.Common.EcmConfluenceExporter.Handlers
{
    /// <summary>
    /// Stores the images with the resized image width.
    /// </summary>
    public class ThumbnailItem
    {
        #region Public Properties
        /// <summary>
        /// Gets or sets the item URL.
        /// </summary>
        /// <value>
        /// The item URL.
        /// </value>
        public string ItemUrl { get; set; }

        /// <summary>
        /// Gets or sets the name of the image.
        /// </summary>
        /// <value>
        /// The name of the image.
        /// </value>
        public string ImageName { get; set; }

        /// <summary>
        /// Gets or sets the width of the thumb image.
        /// </summary>
        /// <value>
        /// The width of the thumb image.
        /// </value>
        public int ThumbImageWidth { get; set; }
        #endregion
    }
}
