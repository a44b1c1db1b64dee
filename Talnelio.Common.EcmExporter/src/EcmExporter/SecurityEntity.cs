using System;

namespace Talnelio.Common.EcmExporter
{
    #region SecurityEntity

    /// <summary>
    /// A base class for items in the application's security model.
    /// </summary>
    [Serializable]
    public abstract class SecurityEntity : IXmlWritable
    {
        #region Constructors

        /// <summary>
        /// Creates a new <see cref="SecurityEntity"/> with no predefined id.
        /// </summary>
        protected SecurityEntity()
        {
        }

        /// <summary>
        /// Creates a new <see cref="SecurityEntity"/> with a predefined id.
        /// </summary>
        protected SecurityEntity(string id)
        {
            #region Validation

            // A null id is rejected only by this constructor; the parameterless constructor and
            // the public setter both allow null.
            if (id == null)
                throw new ArgumentNullException(Res.Strings.Id);

            #endregion

            Id = id;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets the Id of the object.
        /// </summary>
        public string Id
        {
            get;
            set;
        }
        
        #endregion

        /// <summary>
        /// Writes the Xml representation of this item to the passed writer.
        /// </summary>
        /// <param name="writer">The <see cref="System.Xml.XmlTextWriter"/> to write to.</param>
        public abstract void WriteXml(System.Xml.XmlTextWriter writer);
    }

    #endregion
}
