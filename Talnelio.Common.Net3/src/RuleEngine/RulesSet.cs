/*
 * Keeps an ordered list of rules under a display name and keeps each rule's RulesSet
 * back-reference in step as rules are added, removed or deserialized. Execute runs the rules in
 * order until one returns true. Sets are saved to and loaded from XML files through
 * DataContractSerializer, with subclasses able to add serializer known types through KnownTypes.
 * BeginEdit, CancelEdit and EndEdit snapshot and restore the list and name, and forward the same
 * call to each rule. Clone copies every rule and remaps rule ids so the copies refer to each
 * other.
 */
namespace Talnelio.Common.RuleEngine
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.IO;
    using System.Runtime.Serialization;
    using System.Xml;

    /// <summary>
    /// Represents a collection of rules with assosiated display name.
    /// </summary>
    [DebuggerDisplay("{DisplayName}")]
    [DataContract(Name = "RuleSet", Namespace = "DRE")]
    public class RulesSet : IEditableObject, ICloneable
    {
        List<Rule> _rules;
        private List<Rule> _ruleData;
        private string _displayNameData;
        private bool _inEdit;

        /// <summary>
        /// Only the serializer uses this private property. The setter links every deserialized rule
        /// back to this set.
        /// </summary>
        [DataMember(Name = "Rules")]
        private List<Rule> Rules
        {
            get
            {
                // Returns a copy, so callers that enumerate it are not affected by later changes
                // to the stored list.
                return new List<Rule>(this._rules);
            }
            set
            {
                this._rules = value;
                foreach (var rule in this._rules)
                    rule.RulesSet = this;
            }
        }

        public ReadOnlyCollection<Rule> AllRules
        {
            get { return new ReadOnlyCollection<Rule>(this._rules); }
        }

        protected RulesSet() : this(string.Empty)
        {
        }

        protected RulesSet(string displayName)
        {
            DisplayName = displayName;
            this._rules = new List<Rule>();
        }

        public void AddRule(Rule rule)
        {
            this._rules.Add(rule);
            rule.RulesSet = this;
        }

        public bool RemoveRule(Rule rule)
        {
            // A rule owned by another set, or by none, is left alone and false is returned.
            if (rule.RulesSet != this)
                return false;

            rule.RulesSet = null;

            return this._rules.Remove(rule);
        }


        /// <summary>
        /// Positions are indexes into the list; newPosition counts after the removal, so moving A
        /// from 0 to 2 in [A,B,C] gives [B,C] and then [B,C,A].
        /// </summary>
        public void MoveRule(Rule rule, int oldPosition, int newPosition)
        {
            if (rule.RulesSet != this)
                return;

            // oldPosition is not checked against rule's actual index; whatever sits there is
            // removed.
            this._rules.RemoveAt(oldPosition);

            this._rules.Insert(newPosition, rule);
        }

        #region properties

        /// <summary>
        /// Gets/sets the rule set's display name.
        /// </summary>
        [DataMember]
        public string DisplayName { get; set; }

        #endregion

        #region serialization methods

        /// <summary>
        /// ruleSetType names the concrete subclass to read, and knownTypes should match what that
        /// subclass's KnownTypes returned when saving. A root object that is not a RulesSet yields
        /// null through the as cast.
        /// </summary>
        public static RulesSet LoadFromFile(string filename, Type ruleSetType, IEnumerable<Type> knownTypes)
        {
            if (!File.Exists(filename))
                throw new FileNotFoundException(Properties.Resources.RulesSet_LoadFromFile_NoFile, filename);

            DataContractSerializer serializer = new DataContractSerializer(ruleSetType, knownTypes);

            // XmlResolver is null, so external references in the XML are not resolved.
            using (FileStream stream = File.OpenRead(filename))
            using (XmlReader reader = new XmlTextReader(stream) { XmlResolver = null })
                return serializer.ReadObject(reader) as RulesSet;
        }

        public static void SaveToFile(RulesSet rulesSet, string filename)
        {
            // The instance's own KnownTypes are used, so a subclass override decides which extra
            // types can be written.
            DataContractSerializer serializer = new DataContractSerializer(rulesSet.GetType(), rulesSet.KnownTypes);

            using (StreamWriter stream = File.CreateText(filename))
            using (XmlWriter writer = XmlWriter.Create(stream,
                new XmlWriterSettings() { Indent = true, IndentChars = "  " }))
            {
                serializer.WriteObject(writer, rulesSet);
                writer.Flush();
                writer.Close();
                stream.Close();
            }
        }

        public void SaveToFile(string filename)
        {
            RulesSet.SaveToFile(this, filename);
        }

        #endregion

        #region IRulesSet Members

        /// <summary>
        /// Disabled or incomplete rules are skipped. The loop stops at the first rule whose Execute
        /// returns true, so later rules do not run. It enumerates the copy from Rules.
        /// </summary>
        public void Execute(params object[] args)
        {
            foreach (Rule rule in this.Rules)
            {
                if (!rule.Enabled || !rule.IsComplete)
                    continue;

                if (rule.Execute(args))
                    break;
            }
        }

        #endregion

        /// <summary>
        /// The base set registers only System.Type; subclasses override this to add the types their
        /// rules need.
        /// </summary>
        public virtual IEnumerable<Type> KnownTypes
        {
            get { return new List<Type>{typeof(Type)}; }
        }

        #region IEditableObject Members

        /// <summary>
        /// Begins an edit on an object.
        /// </summary>
        public void BeginEdit()
        {
            // A second BeginEdit while already editing is ignored, so the first snapshot is kept.
            if (!this._inEdit)
            {
                this._ruleData = new List<Rule>(this._rules);
                this._displayNameData = this.DisplayName;

                foreach (Rule rule in this._rules)
                    rule.BeginEdit();

                this._inEdit = true;
            }
        }

        /// <summary>
        /// Discards changes since the last <see cref="BeginEdit"/> call.
        /// </summary>
        public void CancelEdit()
        {
            if (this._inEdit)
            {
                this.DisplayName = this._displayNameData;
                
                // Rules added during the edit are dropped and removed ones come back, in their
                // original order; only the restored rules then get CancelEdit.
                this._rules.Clear();
                this._rules.AddRange(this._ruleData);
                
                this._ruleData.Clear();
                this._ruleData = null;

                foreach (Rule rule in this._rules)
                    rule.CancelEdit();

                this._inEdit = false;
            }
        }

        /// <summary>
        /// Pushes changes since the last <see cref="BeginEdit"/> call.
        /// </summary>
        public void EndEdit()
        {
            if (this._inEdit)
            {
                this._displayNameData = null;

                this._ruleData.Clear();
                this._ruleData = null;

                foreach (Rule rule in this._rules)
                    rule.EndEdit();

                this._inEdit = false;
            }
        }

        #endregion

        public object Clone()
        {
            RulesSet newRulesSet = new RulesSet(this.DisplayName);

            // Maps each original rule id to its copy's id, so references between rules can be
            // redirected to the copies.
            Dictionary<Guid, Guid> idTable = new Dictionary<Guid, Guid>();

            foreach (Rule rule in this.AllRules)
            {
                Guid ruleGuidCopy = rule.Id;
                Rule ruleCopy = rule.Clone() as Rule;
                
                idTable[ruleGuidCopy] = ruleCopy.Id;

                newRulesSet.AddRule(ruleCopy);
            }

            // Runs only after every rule has been copied, so the map is complete when each copy is
            // handed to ReplaceProjectIds.
            foreach (Rule rule in newRulesSet.AllRules)
                rule.ReplaceProjectIds(idTable);

            return newRulesSet;
        }
    }
}
