using System.Collections;
using System.Windows.Forms;
using Talnelio.Common;
using Talnelio.Common.Commands;

using Talnelio.DE2.DataAccess;
using Talnelio.DE2.BusinessLogic;
using Talnelio.DE2.Common;

namespace Talnelio.DE2.BusinessLogic
{
    /// <summary>
    /// The <see cref="CommitPropertyCommand"/> type is a general type of commits
    /// that will be associated with an <see cref="PropertyItem"/> object.
    /// <para>These objects will be persisted to the local database through
    /// the UOW process.</para>
    /// </summary>
    public abstract class CommitPropertyCommand : CommitCommand, IPersistentCommand
    {
        #region Fields

        /// <summary>
        /// Persisted record id; this class keeps it in a plain field while CommitItemCommand uses
        /// an auto-property.
        /// </summary>
        protected int _dbId;
        /// <summary>
        /// Starts as an empty list, so it is never null unless a caller sets it to null.
        /// </summary>
        protected ArrayList _commitProperties = new ArrayList();

        #endregion

        #region ctor / Aggregation

        /// <summary>
        /// This constroctor is here just for inherited classes
        /// </summary>
        protected CommitPropertyCommand() : base() { }


        /// <summary>
        /// Initializes a new instance of the <see cref="CommitPropertyCommand"/> class.
        /// </summary>
        /// <param name="properties">The info item wich raises this command.</param>
        protected CommitPropertyCommand(InfoItem properties)
            : base(properties)
        {
        }

        #endregion

        #region Properties

        /// <summary> Used in persistent / re-sotrable layer </summary>
        public ArrayList CommitProperties
        {
            get { return _commitProperties; }
            set { _commitProperties = value; }
        }

        ///<summary>
        /// The DB Id for this command (here because it is serialized in SaveOptions at the
        /// BL level as an <see cref="ArrayList"/> of "strongly typed" object, and we want
        /// it to be as strongly typed as possible (object of <see cref="ArrayList"/> type
        /// won't do the trick) 
        /// </summary>
        public int DbId
        {
            get { return _dbId; }
            set { _dbId = value; }
        }

        /// <summary>
        /// When set, this command wil be removed disregarding to any parameters.
        /// <para>Will be unset when executed and set back after having been unexecuted
        /// (user is unselecting the check box)</para>
        /// </summary>
        public bool ManuallyRemoveCommand { get; set; }

        #endregion

        #region Methods

        /// <summary>Returns an ArrayList of properties needed for this command to be serialized. Excluding ctor parameters.</summary>
        public abstract ArrayList GetProperties();

        /// <summary>Needed to restore members of the command after it has been created (with empty ctor).</summary>
        public abstract void SetProperties(ArrayList properties, Talnelio.DE2.DataAccess.IItemContainer db);
        #endregion
    }
}
