/*
 * Shows modal message boxes through MessageBoxForm, either from literal text or from a keyed entry
 * in an embedded XML resource. Keyed overloads first ask GetSavedResult for a remembered answer,
 * then load MessageBoxDetails by XPath, substitute branding tokens and show the form. They call
 * SetSavedResult when the user and the entry both allow remembering. Here saving and loading do
 * nothing; subclasses can override them and ResourcesType to supply persistence and their own
 * resource assembly.
 */
using System;
using System.Drawing;
using System.Reflection;
using System.Resources;
using System.Windows.Forms;
using Talnelio.Common.Branding;
using Talnelio.Common.IoC;
using System.ComponentModel;
using Talnelio.Common.Collection;
using System.Xml.Serialization;
using System.Xml.XPath;

namespace Talnelio.Common.MessageBoxes
{
    using Branding = Talnelio.Common.Branding.Branding;

    public class MessageBoxManager
    {
        /// <summary>
        /// Shared instance, created on the first read of Instance.
        /// </summary>
        private static MessageBoxManager instance;

        /// <summary>
        /// Protected so that outside code goes through Instance, while derived classes can still be
        /// constructed.
        /// </summary>
        protected MessageBoxManager()
        {
        }

        public static MessageBoxManager Instance => instance ?? (instance = new MessageBoxManager());

        public DialogResult Show(IWin32Window owner, string text, MessageBoxButtons buttons, MessageBoxIcon icon)
        {
            return Show(owner, text, null, buttons, icon, MessageBoxDefaultButton.Button1);
        }

        public DialogResult Show(IWin32Window owner, string text, MessageBoxButtons buttons, MessageBoxIcon icon, MessageBoxDefaultButton defaultButton)
        {
            return Show(owner, text, null, buttons, icon, defaultButton);
        }

        public DialogResult Show(IWin32Window owner, string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon)
        {
            return Show(owner, text, caption, buttons, icon, MessageBoxDefaultButton.Button1);
        }

        public DialogResult Show(IWin32Window owner, string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon, MessageBoxDefaultButton defaultButton)
        {
            // The null check alone would let an empty caption through, so the empty case is tested
            // separately and also falls back to the product name.
            caption = caption ?? Branding.ProductName;
            if (string.IsNullOrEmpty(caption))
                caption = Branding.ProductName;

            // Literal-text boxes never offer the remember option.
            using (var f = new MessageBoxForm(text, caption, buttons, icon, defaultButton, false))
            {
                return owner == null ? f.ShowDialog() : f.ShowDialog(owner);
            }
        }
        public MessageBoxResult ShowHyperLinkDialogResult(string messageKey, string reportFilePath)
        {
            // The text goes through string.Format with no arguments, so any {0}-style item makes
            // it throw FormatException, and doubled braces collapse to single ones before
            // ReplaceTokens runs.
            var details = GetMessgeDetails(messageKey);
            string text = ReplaceTokens(string.Format(details.Text));
            string caption = ReplaceTokens(details.Caption);
            // The default button and the remember setting are not passed on to the resolved
            // manager.
            return IoC.Container.Current.Resolve<IOoKiiMessageBoxManager>()
                .HyperLinkMessageBoxShow(text, caption, details.Buttons, details.Icon, reportFilePath);
        }
        public DialogResult Show(IWin32Window owner, string messageKey, params object[] args)
        {
            // A remembered answer is returned at once and no dialog is shown.
            DialogResult response = GetSavedResult(messageKey);
            if (response != DialogResult.None)
                return response;

            MessageBoxDetails details = GetMessgeDetails(messageKey);
            // string.Format runs before ReplaceTokens, so branding tokens in Text must be written
            // with doubled braces: {{PRODUCT_NAME}} becomes {PRODUCT_NAME} and is then replaced. A
            // single-braced token would throw FormatException. A null args becomes an empty array.
            string text = ReplaceTokens(string.Format(details.Text, args ?? Collection.EmptyArray<object>.Instance));
            string caption = ReplaceTokens(details.Caption);

            using (MessageBoxForm f = new MessageBoxForm(text, caption, details.Buttons, details.Icon, details.DefaultButton, details.AllowRemember))
            {
                if (owner != null)
                {
                    // Hack fix: We should call Invoke on the correct thread
                    if (owner is Control)
                    {
                        // When called off the owner's UI thread, the dialog is shown through
                        // Invoke on that thread. Invoke blocks until the dialog closes and returns
                        // the boxed DialogResult.
                        if (((Control) owner).InvokeRequired)
                            return (DialogResult) ((Control) owner).Invoke(new Func<MessageBoxForm, IWin32Window, MessageBoxDetails, string, DialogResult>(ShowDialog), f, owner, details, messageKey);
                    }
                }

                // call on the original thread
                return ShowDialog(f, owner, details, messageKey);
            }
        }

        /// <summary>
        /// The caller's caption is used as given, with no token replacement or product-name
        /// fallback, and there is no thread marshalling.
        /// </summary>
        public DialogResult Show(string caption, IWin32Window owner, string messageKey, params object[] args)
        {
            DialogResult response = GetSavedResult(messageKey);
            if (response != DialogResult.None)
                return response;

            MessageBoxDetails details = GetMessgeDetails(messageKey);
            string text = ReplaceTokens(string.Format(details.Text, args ?? Collection.EmptyArray<object>.Instance));

            using (MessageBoxForm f = new MessageBoxForm(text, caption, details.Buttons, details.Icon, details.DefaultButton, details.AllowRemember))
            {
                DialogResult result = f.ShowDialog(owner);

                if (f.SaveResponse && details.AllowRemember)
                    SetSavedResult(messageKey, result);

                return result;
            }
        }

        /// <summary>
        /// The answer is stored only when the user ticked the remember option and the entry allows
        /// it.
        /// </summary>
        private DialogResult ShowDialog(MessageBoxForm form, IWin32Window owner, MessageBoxDetails details, string messageKey)
        {
            DialogResult result = form.ShowDialog(owner);
            if (!form.SaveResponse || !details.AllowRemember)
                return result;
            SetSavedResult(messageKey, result);
            return result;
        }

        /// <summary>
        /// IntPtr.Zero means no owner; any other handle is wrapped so ShowDialog can use it as the
        /// owner.
        /// </summary>
        public DialogResult Show(IntPtr handle, string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon)
        {
            caption = caption ?? Branding.ProductName;
            if (string.IsNullOrEmpty(caption))
                caption = Branding.ProductName;

            using (MessageBoxForm f = new MessageBoxForm(text, caption, buttons, icon, MessageBoxDefaultButton.Button1, false))
            {
                return handle == IntPtr.Zero
                       ? f.ShowDialog()
                       : f.ShowDialog(new WindowWrapper(handle));
            }
        }

        /// <summary>
        /// Each token includes its braces, so {PRODUCT_NAME} cannot match inside
        /// {FULL_PRODUCT_NAME}. The text must not be null, so every keyed entry needs Text and
        /// Caption.
        /// </summary>
        private string ReplaceTokens(string text)
        {
            return text.Replace(@"{COMPANY_NAME}", Branding.CompanyName)
                .Replace(@"{FULL_PRODUCT_NAME}", Branding.FullProductName)
                .Replace(@"{PRODUCT_NAME}", Branding.ProductName)
                .Replace(@"{PRODUCT_VERSION}", Branding.ProductVersion)
                .Replace(@"{SHORT_PRODUCT_NAME}", Branding.ShortProductName);
        }

        /// <summary>
        /// Reopens and reparses the resource on every call. With a ResourcesType in namespace A.B,
        /// the stream read is A.B.MessageBoxes.xml.
        /// </summary>
        private MessageBoxDetails GetMessgeDetails(string messageKey)
        {
            using (var stream = ResourcesType.Assembly.GetManifestResourceStream(ResourcesType.Namespace + ".MessageBoxes.xml"))
            if (stream != null)
            {
                XPathDocument doc = new XPathDocument(stream);
                XPathNavigator nav = doc.CreateNavigator();
                XPathNavigator detail = nav.SelectSingleNode($"/Resources/Message[@Key = '{messageKey}']");
                if (detail != null)
                    return Utils.DeserializeFromXml<MessageBoxDetails>(detail.OuterXml);
            }

            // Fallback when the resource or key is missing: empty text and caption, OK button,
            // Hand icon, no remember option.
            return new MessageBoxDetails(false);
        }

        /// <summary>
        /// Override to read the message resource from the derived type's assembly and namespace.
        /// </summary>
        public virtual Type ResourcesType => typeof(MessageBoxManager);

        /// <summary>
        /// DialogResult.None means no saved answer, so the dialog is shown.
        /// </summary>
        public virtual DialogResult GetSavedResult(string messageKey)
        {
            return DialogResult.None;
        }

        public virtual void SetSavedResult(string messageKey, DialogResult result)
        {
        }
    }

    /// <summary>
    /// Adapts a raw window handle to IWin32Window for ShowDialog.
    /// </summary>
    public class WindowWrapper : IWin32Window
    {
        public WindowWrapper(IntPtr handle)
        {
            Handle = handle;
        }

        public IntPtr Handle { get; private set; }
    }

    /// <summary>
    /// Maps one Message element: Key as an attribute, the rest as child elements.
    /// </summary>
    [XmlRoot("Message")]
    public struct MessageBoxDetails
    {
        [XmlAttribute("Key")]
        public string Key;

        [XmlElement("Text")]
        public string Text;

        [XmlElement("Caption")]
        public string Caption;

        [XmlElement("Buttons")]
        public MessageBoxButtons Buttons;

        [XmlElement("Icon")]
        public MessageBoxIcon Icon;

        [XmlElement("DefaultButton")]
        public MessageBoxDefaultButton DefaultButton;

        [XmlElement("AllowRemember")]
        public bool AllowRemember;

        /// <summary>
        /// Gives every field an explicit value for the fallback built in GetMessgeDetails.
        /// </summary>
        public MessageBoxDetails(bool allowRemember)
        {
            Key = string.Empty;
            Text = string.Empty;
            Caption = string.Empty;
            Buttons = MessageBoxButtons.OK;
            Icon = MessageBoxIcon.Hand;
            DefaultButton = MessageBoxDefaultButton.Button1;
            AllowRemember = allowRemember;
        }
    }
}
