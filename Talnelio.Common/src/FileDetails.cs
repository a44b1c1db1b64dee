/*
 * Serializable record of a title, href and id in public fields. The two-argument constructor
 * leaves Id null, and the parameterless one leaves all three fields null.
 */
using System;

namespace Talnelio.Common
{
    [Serializable]
    public class FileDetails
    {
        public string Title;
        public string Href;
        public string Id;


        public FileDetails()
        {
        
        }

        public FileDetails(string title, string href) : this(title, href, null)
        { }

        public FileDetails(string title, string href, string id)
        {
            this.Title = title;
            this.Href = href;
            this.Id = id;
        }

    }
}
