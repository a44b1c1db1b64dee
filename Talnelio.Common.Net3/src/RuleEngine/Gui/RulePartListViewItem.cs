/*
 * Wraps a rule part as a list-view item and asks the part once for its editor, which supplies the
 * item's text and link label. The label is built on first read and disposed with the item. With no
 * editor, the text is empty and the label is a plain new LinkLabel.
 */
using System;
using System.Windows.Forms;

namespace Talnelio.Common.RuleEngine.Gui
{
    [Serializable]
    public class RulePartListViewItem : ListViewItem, IDisposable
    {
        LinkLabel _label;
        string _text;
        readonly RulePart _rulePart;
        readonly IRuleEditor _ruleEditor;

        public RulePartListViewItem(RulePart rulePart)
        {
            if (rulePart == null)
                throw new ArgumentNullException("rulePart");

            this._rulePart = rulePart;
            // GetEditor may return null, so every member that uses the editor checks for that.
            this._ruleEditor = _rulePart.GetEditor();
            
            if (_ruleEditor != null)
                base.Text = _ruleEditor.GetGeneralText();
            else 
                base.Text = string.Empty;

   
        }

        public LinkLabel Label
        {
            get
            {
                if (_label == null)
                {
                    if (_ruleEditor == null)
                        _label = new LinkLabel();
                    else
                        _label = _ruleEditor.GetGeneralLabel();
                }
                return _label;
            }
        }

        /// <summary>
        /// Hides ListViewItem.Text with a read-only value that is read from the editor once and
        /// cached; base.Text set in the constructor is separate.
        /// </summary>
        public new string Text
        {
            get
            {
                if (_text == null)
                {
                    if (_ruleEditor == null)
                        _text = string.Empty;
                    else
                        _text = _ruleEditor.GetGeneralText();
                }
                return _text;
            }
        }

        public RulePart RulePart
        {
            get { return this._rulePart; }
        }


        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (this._label != null)
                {                  
                    _label.Dispose();
                }
                // Clearing the field means a later Label read builds a new label.
                _label = null;
            }
        }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
