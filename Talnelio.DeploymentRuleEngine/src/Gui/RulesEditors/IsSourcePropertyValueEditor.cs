namespace Talnelio.DeploymentRuleEngine.Gui.RulesEditors
{
    /// <summary>
    /// This rule part editor allows to edit IsSourcePropertyValue parts: the same labels, texts and
    /// dialogs as <see cref="IsSourceParentPropertyValueEditor"/>, naming the source item itself.
    /// </summary>
    public class IsSourcePropertyValueEditor : IsSourceParentPropertyValueEditor
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="IsSourcePropertyValueEditor"/> class.
        /// </summary>
        /// <param name="rulePart">The rule part for editing.</param>
        public IsSourcePropertyValueEditor(Conditions.IsSourcePropertyValue rulePart)
            : base(rulePart, "item")
        {
        }
    }
}
