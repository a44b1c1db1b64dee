namespace Talnelio.Common.RuleEngine.Gui
{
    using System;
    using System.Diagnostics;
    using System.Diagnostics.CodeAnalysis;

    /// <summary>
    /// Specifies the editor that is to be displayed for a <see cref="Rule"/>.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = true)]
    public sealed class RuleEditorAttribute : Attribute
    {
        #region fields

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        string _editorBaseTypeName;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        string _editorTypeName;
        // unique identifier for this attribute type
        private string _typeId;

        #endregion

        #region constructors

        /// <summary>
        /// Initializes a new instance of <see cref="RuleEditorAttribute"/>.
        /// for not specify editor
        /// </summary>
        public RuleEditorAttribute() 
        {
            // Empty names mark a rule with no editor and keep TypeId from failing on null.
            EditorTypeName = string.Empty;
            EditorBaseTypeName = string.Empty;
        }

        /// <summary>
        /// Initializes a new instance of <see cref="RuleEditorAttribute"/> with no base editor type.
        /// </summary>
        public RuleEditorAttribute(string typeName)
            : this(typeName, string.Empty)
        {
        }

        /// <summary>
        /// Initializes a new instance of <see cref="RuleEditorAttribute"/>.
        /// </summary>
        public RuleEditorAttribute(string typeName, string baseTypeName)
        {
            EditorTypeName = typeName;
            EditorBaseTypeName = baseTypeName;
        }

        /// <summary>
        /// Initializes a new instance of <see cref="RuleEditorAttribute"/>.
        /// </summary>
        public RuleEditorAttribute(string typeName, Type baseType)
        {
            EditorTypeName = typeName;
            EditorBaseTypeName = baseType.AssemblyQualifiedName;
        }

        /// <summary>
        /// Initializes a new instance of <see cref="RuleEditorAttribute"/>.
        /// </summary>
        public RuleEditorAttribute(Type type, Type baseType)
        {
            EditorTypeName = type.AssemblyQualifiedName;
            EditorBaseTypeName = baseType.AssemblyQualifiedName;
        }

        #endregion

        /// <summary>
        /// Gets the unique identifier for this <see cref="RuleEditorAttribute"/> instance.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1065:DoNotRaiseExceptionsInUnexpectedLocations")]
        public override object TypeId
        {
            get
            {
                // Built once and cached; the attribute's values cannot change after construction.
                if (this._typeId == null)
                {
                    // Throws NullReferenceException if the base type name was passed as null.
                    string baseName = EditorBaseTypeName;
                    // Keeps only the type name before the first comma, so "Ns.Editor, Asm,
                    // Version=..." gives "Ns.Editor" and versions do not affect the id.
                    int index = baseName.IndexOf(',');
                    if (index != -1)
                        baseName = baseName.Substring(0, index);

                    // Attributes with the same base editor type share an id, so only one of them
                    // is kept per member when attributes are merged.
                    this._typeId = this.GetType().FullName + baseName;
                }
                return this._typeId;
            }
        }

        public override bool Equals(object obj)
        {
            if (obj == this)
                return true;

            RuleEditorAttribute config = obj as RuleEditorAttribute;
            if (config != null)
            {
                // Compares full strings, so the same types written with different assembly details
                // are unequal.
                return (config.EditorTypeName == EditorTypeName
                    && config.EditorBaseTypeName == EditorBaseTypeName);
            }
            return false;
        }

        public override int GetHashCode()
        {
            // Uses reference hashing, so equal attributes may hash differently and hashed
            // collections may not match them.
            return base.GetHashCode();
        }

        #region properties

        /// <summary>
        /// Gets the name of the editor base type to be used in the <see cref="RuleEditor"/>
        /// </summary>
        public string EditorBaseTypeName
        {
            get { return this._editorBaseTypeName; }
            private set { this._editorBaseTypeName = value; }
        }

        /// <summary>
        /// Gets or sets the editor type to be used in the <see cref="RuleEditor"/>; setting it sets
        /// <see cref="EditorTypeName"/>.
        /// </summary>
        public Type GuiEditorType
        {
            get { return Type.GetType(EditorTypeName); }
            set { EditorTypeName = value.AssemblyQualifiedName; }
        }

        /// <summary>
        /// Gets the name of the editor type to be used in the <see cref="RuleEditor"/>
        /// </summary>
        public string EditorTypeName
        {
            get { return this._editorTypeName; }
            private set { this._editorTypeName = value; }
        }

        #endregion
    }
}
