using System;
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
    /// The <see cref="CommitCommand"/> type is a general type of commits
    /// that will be associated with an <see cref="InfoItem"/> object.
    /// <para>These objects will be persisted to the local database through
    /// the UOW process.</para>
    /// </summary>
    public abstract class CommitCommand : InfoItemCommand
    {
        #region Fields

        // Command resutls
        private Talnelio.Common.ErrorInfo _errorInfo;
        protected InfoItem _commitInfoItem;
        /// <summary>
        /// The setters below record changes only for commands that implement IPersistentCommand;
        /// for other commands the values are never stored.
        /// </summary>
        private string _failureMessage = string.Empty;
        private bool _commit = true;

        #endregion

        #region Properties

        /// <summary>
        /// Gets a value indicating the commit command type.
        /// </summary>
        public abstract CommitCommandType CommandType { get; }

        #endregion

        #region ctor
        /// <summary>
        /// This constructor is here just for inheretad classes.
        /// </summary>
        protected CommitCommand()
            : base()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="CommitCommand"/> class.
        /// </summary>
        /// <param name="infoItems">The info item wich raises this command.</param>
        protected CommitCommand(InfoItem infoItems)
            : base(infoItems)
        {
            _commit = true;
        }
        #endregion

        #region Public methods and properties

        /// <summary>
        /// Gets or sets the info item wich this commit operates on.
        /// </summary>
        public InfoItem CommitInfoItem
        {
            get { return _commitInfoItem; }
            set { _commitInfoItem = value; }
        }

        /// <summary>
        /// Gets or sets the commands failure message
        /// </summary>
        public string FailureMessage
        {
            get { return _failureMessage; }
            set { this.SetFailureMessage(value); }
        }

        /// <summary>
        /// Gets or sets a value indicating whether to commit the command.
        /// </summary>
        public bool Commit
        {
            get { return _commit; }
            set { this.SetCommit(value); }
        }

        /// <summary>
        /// Holds the commands results
        /// </summary>
        public ErrorInfo ErrorInfo
        {
            get { return _errorInfo; }
            set { this.SetError(value); }
        }
        #endregion

        #region Methods

        /// <summary>
        /// Sets the commands failure message, and persists the change if its needed
        /// </summary>
        /// <param name="failureMessage"></param>
        protected void SetFailureMessage(string failureMessage)
        {
            if (!(this is IPersistentCommand))
                return;

            // Failure messages are compared without regard to case, so a change in letter case
            // alone is neither stored nor persisted.
            if (String.Compare(_failureMessage, failureMessage, true) == 0)
                return;

            _failureMessage = failureMessage;

            // A delete that was already run during deployment may have no item, so persistence is
            // skipped in that case instead of dereferencing null.
            if (this.FirstItem == null && this is DeleteItemCommand && this.DeploymentExecutedDeleteCommand == true)
                return;
            this.FirstItem.InfoStore.ModifyCommandExecuted((IPersistentCommand)this);
        }

        /// <summary>
        /// Sets the commit flag, and persists the change if its needed
        /// </summary>
        /// <param name="commit"></param>
        protected void SetCommit(bool commit)
        {
            if (!(this is IPersistentCommand))
                return;

            if (_commit == commit)
                return;

            _commit = commit;
            if (this.FirstItem == null && this is DeleteItemCommand && this.DeploymentExecutedDeleteCommand == true)
                return;
            this.FirstItem.InfoStore.ModifyCommandExecuted((IPersistentCommand)this);
        }

        /// <summary>
        /// Sets the commands error info, and persists the change if its needed
        /// </summary>
        protected void SetError(ErrorInfo errorInfo)
        {
            if (!(this is IPersistentCommand))
                return;

            // Compares by reference, so an equal but separate ErrorInfo instance still counts as a
            // change and is persisted again.
            if (errorInfo == _errorInfo)
                return;

            _errorInfo = errorInfo;
            if (this.FirstItem == null && this is DeleteItemCommand && this.DeploymentExecutedDeleteCommand == true)
                return;
            
            this.FirstItem.InfoStore.ModifyCommandExecuted((IPersistentCommand)this);
        }

        /// <summary>
        /// Set the exit message 
        /// </summary>
        /// <param name="exitmessage"></param>
        public void SetExitMessage(string exitmessage)
        {
            if (!(this is IPersistentCommand))
                return;

            if (exitmessage == this._exitMessage)
                return;

            this._exitMessage = exitmessage;
            this.FirstItem.InfoStore.ModifyCommandExecuted((IPersistentCommand)this);
        }

        /// <summary>
        /// Set the deployment phase information. Does not set all values like what is done in SetExitMessage().
        /// Make sure all properties are set here and noch in SetExitMessage().
        /// </summary>
        /// <param name="properties"></param>
        public void SetDeploymentPhaseInformation(ArrayList properties)
        {
            bool executedDeleteCommand = false;
            // The expected layout is [id, type, executed-delete flag, name, url, item id, list id,
            // site url], the same order that DeleteItemCommand.GetProperties writes. Index 2 must
            // parse as a bool.
            if (properties.Count > 2 && bool.TryParse(properties[2].ToString(), out executedDeleteCommand))
            {
                // A list too short for indexes 3 to 7 throws and is ignored, leaving any fields
                // assigned before the failure in place.
                try
                {
                    this.DeploymentItemName = properties[3].ToString();
                    this.DeploymentItemUrl = properties[4].ToString();
                    this.DeploymentItemId = properties[5].ToString();
                    this.DeploymentItemListID = properties[6].ToString();
                    this.DeploymentSiteUrl = properties[7].ToString();
                    this.DeploymentExecutedDeleteCommand = executedDeleteCommand;
                }
                catch
                {
                    // Do nothing
                }
            }
        }

        public string DeploymentItemUrl
        {
            get;
            set;
        }

        public string DeploymentItemName
        {
            get;
            set;
        }

        public string DeploymentItemId
        {
            get;
            set;
        }

        public bool DeploymentExecutedDeleteCommand
        {
            get;
            set;
        }

        public string DeploymentItemListID
        {
            get;
            set;
        }

        public string DeploymentSiteUrl
        {
            get;
            set;
        }

        public bool? BatchCommitSucceedStatus
        {
            get;
            set;
        }

        #endregion
    }
}
