using Talnelio.Common;
using System.Windows.Forms;

namespace Talnelio.DeploymentRuleEngine.MessageBoxes
{
    /// <summary>
    /// Messsage box manager
    /// </summary>
    public class MessageBoxManager : Talnelio.Common.MessageBoxes.MessageBoxManager
    {
        /// <summary>
        /// Singleton MessageBox
        ///</summary>
        private static MessageBoxManager _instance;
        /// <summary>
        /// Private so that the only instance comes from Instance; the first call to the getter
        /// creates it.
        /// </summary>
        private MessageBoxManager()
        {
        }
        /// <summary>
        /// MessageBoxManager Instace
        /// </summary>
        public static MessageBoxManager Instance
        {
            get
            {
                // Lazy creation without a lock, so two threads calling this together for the first
                // time could each build an instance.
                if (_instance == null)
                {
                    _instance = new MessageBoxManager();
                }
                return _instance;
            }
        }
        /// <summary>
        /// Returns the resource type to search for message boxes
        /// </summary>
        public override System.Type ResourcesType
        {
            // Message box texts are looked up through resources tied to this type, not to the base
            // class.
            get { return typeof(MessageBoxManager); }
        }
        /// <summary>
        /// Returns the preferred value from the user of the specified saved message box result.
        /// </summary>
        /// <param name="messageKey">The message box key according to the resx.</param>
        /// <returns>The saved message box result, or null if the message box hasn't been saved previously.</returns>
        public override DialogResult GetSavedResult(string messageKey)
        {
            // The saved answers are kept in Options, so a "don't show again" choice persists as
            // long as Options keeps it.
            return Options.GetMessageBoxResult(messageKey);
        }
        /// <summary>
        /// Sets the specified message box results.
        /// </summary>
        /// <param name="messageKey">The message box key according to the resx.</param>
        /// <param name="result">The specified result returned from the message box on which the user checked not to show.</param>
        public override void SetSavedResult(string messageKey, DialogResult result)
        {
            Options.SetMessageBoxResult(messageKey, result);
        }
    }
}
