/*
 * Supplies this assembly's message-box manager. A single instance is created lazily; it gives the
 * shared base class its own type for resource lookups and stores remembered dialog answers in
 * Options, keyed by message key, so a saved answer can be read back when the same message appears
 * again.
 */
using System;
using System.Windows.Forms;
using Talnelio.Common;
using Talnelio.Common.MessageBoxes;

namespace Talnelio.DE2.SPS2003.MessageBoxes
{
    public class MessageBoxManager : Talnelio.Common.MessageBoxes.MessageBoxManager
    {
        private static MessageBoxManager _instance;

        private MessageBoxManager()
        {
        }

        public static MessageBoxManager Instance
        {
            get
            {
                // Created on first access and reused afterwards; the constructor is private, so
                // Instance is the only way to obtain one.
                if (_instance == null)
                {
                    _instance = new MessageBoxManager();
                }

                return _instance;
            }
        }

        public override Type ResourcesType
        {
            get { return typeof(MessageBoxManager); }
        }


        public override DialogResult GetSavedResult(string messageKey)
        {
            return Options.GetMessageBoxResult(messageKey);
        }

        public override void SetSavedResult(string messageKey, DialogResult result)
        {
            Options.SetMessageBoxResult(messageKey, result);
        }
    }
}
