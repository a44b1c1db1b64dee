/*
 * Holds an attachment's title, file path and id. The constructor requires title and id but accepts
 * a null path.
 */
using System;

namespace Talnelio.Common.EcmExporter
{
    public class Attachment
    {
        private string _title;
        private string _physicalPath;
        private string _id;

        public Attachment(string title, string physicalPath, string id)
        {
            if(title == null)
            {
                throw new ArgumentNullException("title");
            }
            if(id == null)
            {
                throw new ArgumentNullException("id");
            }

            Title = title;
            PhysicalPath = physicalPath;
            Id = id;
        }

        /// <summary>
        /// The public setters do not repeat the constructor's null checks, so Title and Id can
        /// later become null.
        /// </summary>
        public string Title
        {
            get { return _title; }
            set { _title = value; }
        }

        public string PhysicalPath
        {
            get { return _physicalPath; }
            set { _physicalPath = value; }
        }

        public string Id
        {
            get { return _id; }
            set { _id = value; }
        }
    }
}
