/*
 * Builds CAML query and view XML strings by concatenation from a list of filter parameters.
 * CreateQueryString turns the filters into a Where clause, and CreateQueryViewXml wraps that
 * clause in a View with optional view fields, a scope and a paged row limit. CamlName and CamlType
 * turn enum values into element and type names, so alias names in the enums give the same XML.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Talnelio.Common.OnlineCommonUtils
{
    public class CAMLFilterParamter
    {
        public string Name { get; set; }
        public FieldDataType Type { get; set; }
        public string Value { get; set; }
        public Condition Condition { get; set; }
        /// <summary>
        /// Returns an empty string when filters is null or empty. Otherwise each filter becomes its
        /// own comparison element, and a mainCondition other than None wraps them all: A Eq Text x
        /// and B Gt Integer 5 with And give
        /// &lt;Query&gt;&lt;Where&gt;&lt;And&gt;&lt;Eq&gt;…A…x&lt;/Eq&gt;&lt;Gt&gt;…B…5&lt;/Gt&gt;&lt;/And&gt;&lt;/Where&gt;&lt;/Query&gt;.
        /// </summary>
        public static string CreateQueryString(List<CAMLFilterParamter> filters, Condition mainCondition = Condition.None)
        {
            string strQuery = "";
            if (filters != null && filters.Count > 0)
            {
                // The In form takes the field name from the first filter only and reads just Type
                // and Value from each filter, so each filter's own Name and Condition are ignored.
                if (mainCondition == Condition.In)
                {
                    strQuery = "<Query><Where><In><FieldRef Name='" + filters.First().Name + "' /><Values>"
                                       + String.Join("", filters.Select(d => "<Value Type='" + CamlType(d.Type) + "'>" + d.Value + "</Value>")) +
                                       "</Values></In></Where></Query>";
                }
                else
                {
                    strQuery = "<Query><Where>" + (mainCondition != Condition.None ? "<" + CamlName(mainCondition) + ">" : "")
                                       + String.Join("", filters.Select(d => "<" + CamlName(d.Condition) + "><FieldRef Name='" + d.Name + "' /><Value Type='" + CamlType(d.Type) + "'>" + d.Value + "</Value></" + CamlName(d.Condition) + ">")) +
                                       (mainCondition != Condition.None ? "</" + CamlName(mainCondition) + ">" : "") + "</Where></Query>";
                }
            }
            return strQuery;
        }
        /// <summary>The CAML element of a condition; the callers' other names for a condition give the same element.</summary>
        private static string CamlName(Condition condition)
        {
            // Switching on the value fixes the output for aliases such as Equal and EQUAL_TO,
            // since ToString's choice among names sharing a value is unspecified; Contains, Or, In
            // and BeginsWith fall through to ToString.
            switch (condition)
            {
                case Condition.Eq: return "Eq";
                case Condition.And: return "And";
                case Condition.Gt: return "Gt";
                case Condition.None: return "None";
                default: return condition.ToString();
            }
        }
        private static string CamlType(FieldDataType type)
        {
            // Int equals Integer, so both write Integer; BOOLEAN is written as Boolean.
            return type == FieldDataType.Integer ? "Integer" : type == FieldDataType.BOOLEAN ? "Boolean" : type.ToString();
        }
        public static string CreateQueryViewXml(List<string> parentFields, List<CAMLFilterParamter> filters, Condition condition, ViewScope scope)
        {
            string strViewFields = "";
            if (parentFields != null)
            {
                strViewFields = String.Join("", parentFields.Select(d => "<FieldRef Name='" + d + "'/>").ToArray());
            }
            int RowLimit = 1000;
            string strQuery = CreateQueryString(filters, condition);
            // ViewFields is left out when parentFields is null or empty, and Query is left out
            // when there are no filters.
            string ViewXml = "<View Scope='" + scope.ToString() + "'>"
            + (string.IsNullOrEmpty(strViewFields) ? "" : ("<ViewFields>" + strViewFields + "</ViewFields>"))
            + "<RowLimit Paged='TRUE'>" + RowLimit.ToString() + "</RowLimit>"
            + strQuery
            + "</View>";
            return ViewXml;
        }
    }
    public enum Condition
    {
        Eq = 0,
        Contains = 1,
        And = 2,
        Or = 3,
        In = 4,
        Gt = 5,
        None = 6,
        BeginsWith = 7,
        Equal = Eq,
        EQUAL_TO = Eq,
        AND = And,
        GREATER_THAN = Gt,
        NONE = None
    }
    public enum FieldDataType
    {
        Integer = 0,
        Counter = 1,
        Text = 2,
        Number = 3,
        BOOLEAN = 4,
        Int = Integer
    }
    public enum ViewScope
    {
        DefaultValue = 0,
        Recursive = 1,
        RecursiveAll = 2,
        FilesOnly = 3,
        Default = 4
    }
}
