/*
 * Stores tri-state rules for built-in properties and applies them to InfoItemProperty objects.
 * Rules are indexed by property name and then by an integer base type. UpdateProperty uses the
 * rule for the exact base type, or else the rule stored under -1.
 */
using System;
using System.Collections;
using Talnelio.DE2.BusinessLogic;

namespace Talnelio.DE2.SPS2003
{
    class SPSBuiltInPropertyRuleCollection
    {
        /// <summary>
        /// Maps a property name to an inner Hashtable of base type to rule. A missing key reads as
        /// null, which every lookup below relies on.
        /// </summary>
        readonly Hashtable _nameToRules = new Hashtable();

        public void Add(SPSBuiltInPropertyRule rule)
        {
            // The inner table is created with a name's first rule. A later rule with the same name
            // and base type replaces the earlier one.
            if(_nameToRules[rule.PropertyName] == null)
            {
                _nameToRules[rule.PropertyName] = new Hashtable();
            }
            ((Hashtable)_nameToRules[rule.PropertyName])[rule.BaseType] = rule;
        }

        public void Add(string propertyName, int baseType, BoolIgnore canChangeValue, BoolIgnore canBeModified,  BoolIgnore canBeDeleted, BoolIgnore isHidden)
        {
            SPSBuiltInPropertyRule r = new SPSBuiltInPropertyRule(propertyName, baseType,canChangeValue,canBeModified,canBeDeleted,isHidden);
            Add(r);
        }

        public void UpdateProperty(InfoItemProperty property, int baseType)
        {
            if (!property.BuiltInProperty)
            {
                return;
            }


            if (!_nameToRules.Contains(property.Name))
            {
                return;
            }

            Hashtable baseTypeToRule = _nameToRules[property.Name] as Hashtable;

            SPSBuiltInPropertyRule r;

            // Example: with rules stored under 5 and -1, base type 3 gets the -1 rule and base
            // type 5 gets its own. With neither, r stays null and the property is left as it was.
            if (baseTypeToRule[baseType] != null)
            {
                r = baseTypeToRule[baseType] as SPSBuiltInPropertyRule;
            }
            else
            {
                //use the general rule for this.
                r = baseTypeToRule[-1] as SPSBuiltInPropertyRule;
            }

            if (r == null)
            {
                return;
            }

            // Only these three flags are written. Each one keeps its current value when the rule
            // holds IGNORE.
            property.CanChangeValue = ConvertBoolIgnoreToBool(r.CanChangeValue, property.CanChangeValue) ;
            property.CanBeDeleted = ConvertBoolIgnoreToBool(r.CanBeDeleted, property.CanBeDeleted);
            property.IsHidden = ConvertBoolIgnoreToBool(r.IsHidden, property.IsHidden);
        }

        /// <summary>
        /// TRUE and FALSE force the value; IGNORE or any other value returns originalVal.
        /// </summary>
        static private bool ConvertBoolIgnoreToBool(BoolIgnore val, bool originalVal)
        {
            switch(val)
            {
                case BoolIgnore.IGNORE:
                    return originalVal ;
                case BoolIgnore.TRUE :
                    return true ;
                case BoolIgnore.FALSE:
                    return false ;
                default:
                    return originalVal;
            }
        }
    }



}
