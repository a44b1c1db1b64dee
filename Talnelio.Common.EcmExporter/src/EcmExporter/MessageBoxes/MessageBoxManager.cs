/*
 * Provides a single, lazily created message-box manager that points the base class at this type
 * for resources and never keeps a remembered answer.
 */
using System.Windows.Forms;
using Talnelio.Common.EcmExporter.Properties;

namespace Talnelio.Common.EcmExporter.MessageBoxes
{
    public class MessageBoxManager : Common.MessageBoxes.MessageBoxManager
    {
        private static MessageBoxManager _instance = null;

        private MessageBoxManager()
        {
        }

        /// <summary>
        /// Created on first access and then reused; the new modifier hides the base class's
        /// Instance.
        /// </summary>
        public static new MessageBoxManager Instance => _instance ?? (_instance = new MessageBoxManager());

        public override System.Type ResourcesType => typeof(MessageBoxManager);

        public override DialogResult GetSavedResult(string messageKey)
        {
            // Always reports DialogResult.None, and SetSavedResult discards what it is given.
            return DialogResult.None;
        }

        public override void SetSavedResult(string messageKey, DialogResult result)
        {
        }
    }
}
