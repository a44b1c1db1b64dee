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
        public static string CreateQueryString(List<CAMLFilterParamter> filters, Condition mainCondition = Condition.None)
        {
            string strQuery = "";
            if (filters != null && filters.Count > 0)
            {
                if (mainCondition == Condition.In)
                {
                    strQuery = "<Query><Where><In><FieldRef Name='" + filters.First().Name + "' /><Values>"
                                       + String.Join("", filters.Select(d => "<Value Type='" + d.Type.ToString() + "'>" + d.Value + "</Value>")) +
                                       "</Values></In></Where></Query>";
                }
                else
                {
                    strQuery = "<Query><Where>" + (mainCondition != Condition.None ? "<" + mainCondition.ToString() + ">" : "")
                                       + String.Join("", filters.Select(d => "<" + d.Condition.ToString() + "><FieldRef Name='" + d.Name + "' /><Value Type='" + d.Type.ToString() + "'>" + d.Value + "</Value></" + d.Condition.ToString() + ">")) +
                                       (mainCondition != Condition.None ? "</" + mainCondition.ToString() + ">" : "") + "</Where></Query>";
                }
            }
            return strQuery;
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
        None = 6
    }
    public enum FieldDataType
    {
        Integer = 0,
        Counter = 1,
        Text = 2
    }
    public enum ViewScope
    {
        DefaultValue = 0,
        Recursive = 1,
        RecursiveAll = 2,
        FilesOnly = 3
    }
}
