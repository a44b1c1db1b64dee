/*
 * Base for rule parts, each with a fixed part type, a parent rule, a completeness flag and a
 * priority by which parts compare, plus edit and clone support. An editor is found through a
 * RuleEditorAttribute on the concrete type, and the resolved editor type is cached per part type
 * in one static dictionary shared by all parts.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.Serialization;
using Talnelio.Common.RuleEngine.Gui;

namespace Talnelio.Common.RuleEngine {

  [DataContract(Name = "AbstractPart", Namespace = "DRE")]
  public abstract class RulePart : IEditableObject, ICloneable, IComparable<RulePart> {
    static readonly Dictionary<Type, Type> _rulePartEditors = new Dictionary<Type, Type>();

    protected RulePart(RulePartType partType) {
      PartType = partType;
    }

    public RulePartType PartType { get; private set; }

    public abstract bool IsComplete { get; }
    public Rule ParentRule { get; set; }
    public abstract double Priority { get; }
    public IRuleEditor GetEditor() {
      return GetEditor(this);
    }

    public static IRuleEditor GetEditor(RulePart rulePart) {
      Type editorType;
      if (!_rulePartEditors.TryGetValue(rulePart.GetType(), out editorType)) {
        var attributes = rulePart.GetType().GetCustomAttributes(typeof (RuleEditorAttribute), true);
        // A type without exactly one attribute is not cached, so reflection repeats on each call.
        if (attributes.Length != 1) {
          return null;
        }
        // A name that does not resolve caches null, so later calls return null without retrying.
        editorType = Type.GetType(((RuleEditorAttribute) attributes[0]).EditorTypeName);
        _rulePartEditors[rulePart.GetType()] = editorType;
      }

      if (editorType == null) {
        return null;
      }
      // The editor needs a public constructor that takes the part; an instance that is not an
      // IRuleEditor becomes null.
      return Activator.CreateInstance(editorType, new object[] {rulePart}) as IRuleEditor;
    }

    public virtual object Clone() {
      // The copy is shallow: it shares ParentRule and every referenced object.
      return this.MemberwiseClone();
    }

    public int CompareTo(RulePart other) {
      if (other == null)
        throw new ArgumentNullException(nameof(other));
      return Priority.CompareTo(other.Priority);
    }

    public abstract void BeginEdit();

    public abstract void EndEdit();

    public abstract void CancelEdit();
  }
}
