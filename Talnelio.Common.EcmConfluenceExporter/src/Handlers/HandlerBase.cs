/*
 * Base of a chain of handlers, each of which rewrites the shared HtmlDocument and then calls its
 * successor through ProcessContent.
 */
using HtmlAgilityPack;
using Talnelio.Common.EcmConfluenceExporter.APIService;
using Talnelio.Common.EcmExporter;

namespace Talnelio.Common.EcmConfluenceExporter.Handlers
{
    /// <summary>
    /// Base handler class for formating the HTML content
    /// </summary>
    public abstract class HandlerBase
    {
        protected HandlerBase Successor;

        /// <summary>
        /// Copies Document, Version and Item to the successor at call time; later changes to these
        /// properties are not passed on. A null successor is ignored and keeps any previously set
        /// one.
        /// </summary>
        public void SetNextHandler(HandlerBase successor)
        {
            if (successor != null)
            {
                Successor = successor;
                Successor.Document = Document;
                Successor.Version = Version;
                Successor.Item = Item;
            }
        }

        public HtmlDocument Document { get; set; }

        public Item Item { get; set; }
        
        public IConfluenceVersion Version { get; set; }

        /// <summary>
        /// Abstract method: content processer. 
        /// </summary>
        public virtual void ProcessContent()
        {
            if (Successor != null)
            {
                Successor.ProcessContent();
            }
        }

        public override string ToString()
        {
            // Returns null when no document has been assigned.
            return Document?.ToString();
        }
    }
}
