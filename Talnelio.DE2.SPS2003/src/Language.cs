using System;
 
 
using Talnelio.DE2.BusinessLogic;

namespace Talnelio.DE2.SPS2003
{		
    /// <summary>
    /// Contains data about a language that can have SharePoint sites in.
    /// </summary>
    public class SPS2003Language
    {
        /// <summary>
        /// Stays 0 until SetId is called, so 0 means no id has been assigned yet.
        /// </summary>
        private int _id = 0;

        private readonly int _languageId;

        private readonly string _name;


        /// <summary>
        /// Initializes a new instance of the <see cref="SPS2003Language"/> class.
        /// </summary>
        /// <param name="languageId">Language id, i.e. 1033 means English (United States).</param>
        public SPS2003Language(int languageId) : this(languageId, "")
        {

        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SPS2003Language"/> class.
        /// </summary>
        /// <param name="languageId">Language id, i.e. 1033 means English (United States).</param>
        /// <param name="name">Name of language (optional).</param>
        public SPS2003Language(int languageId, string name)
        {
            this._languageId = languageId;
            this._name = name;
        }

        /// <summary>
        /// Rejects 0 because 0 marks an unassigned id.
        /// </summary>
        public void SetId(int id)
        {
            if(id == 0) throw new ArgumentException("id");
            _id = id;
        }        

        /// <summary>
        /// Returns a string that represents the current object.
        /// </summary>
        /// <returns>
        /// A string that represents the current object.
        /// </returns>
        /// <filterpriority>2</filterpriority>
        public override string ToString()
        {
            // The one-argument constructor passes an empty name rather than null, so for it this
            // returns an empty string, not the number. Only an explicit null name falls back to
            // the language id.
            return _name ?? _languageId.ToString();
        }

        /// <summary>
        /// Gets the unique id of the language.
        /// </summary>
        /// <value>The unique id of the language.</value>
        public int Id
        {
            get
            {
                return _id;
            }
        }

        /// <summary>
        /// Gets the language unique identifier.
        /// </summary>
        /// <value>The language unique identifier.</value>
        public int LanguageId
        {
            get
            {
                return _languageId;
            }
        }

        /// <summary>
        /// Gets the name of the language.
        /// </summary>
        /// <value>The name of the language.</value>
        public string Name
        {
            get
            {
                return _name;
            }
        }
    }

    /// <summary>
    /// Event arguments class that contains information about added or removed languages.
    /// </summary>
    public class SPS2003LanguageEventArgs : EventArgs
    {
        /// <summary>
        /// Language that was added or removed.
        /// </summary>
        public readonly SPS2003Language Language;

        /// <summary>
        /// Initializes a new instance of the <see cref="SPS2003LanguageEventArgs"/> class.
        /// </summary>
        /// <param name="language">The language.</param>
        public SPS2003LanguageEventArgs(SPS2003Language language)
        {
            Language = language;
        }
    }
}
