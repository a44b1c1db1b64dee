using System;
using System.Collections.Generic;
using System.Linq;
using Talnelio.Common.EcmConfluenceExporter.Responses;

namespace Talnelio.Common.EcmConfluenceExporter.Handlers
{
    /// <summary>
    /// The columns of an issue table (the macro's "columns" parameter: issue field names).
    /// </summary>
    public partial class IssueMacroItem
    {
        /// <summary>
        /// Header texts of the columns: the field names, first letter upper case.
        /// </summary>
        public static IEnumerable<string> GetColumnKeys(string[] columns)
        {
            return columns.Select(column => column.Trim()).Where(column => column.Length > 0)
                .Select(column => char.ToUpperInvariant(column[0]) + column.Substring(1));
        }

        /// <summary>
        /// The issue's value for each column; empty for a field the issue does not carry.
        /// </summary>
        public IEnumerable<string> GetColumnValues(string[] columns, Issue issue)
        {
            foreach (var column in columns.Select(column => column.Trim().ToLowerInvariant()).Where(column => column.Length > 0))
            {
                var fields = issue.Fields;
                switch (column)
                {
                    case "key": yield return issue.Key; break;
                    case "summary": yield return fields?.Summary; break;
                    case "type": yield return fields?.Issuetype?.Name; break;
                    case "status": yield return fields?.Status?.Name; break;
                    case "priority": yield return fields?.Priority?.Name; break;
                    case "resolution": yield return fields?.Resolution; break;
                    case "assignee": yield return fields?.Assignee?.DisplayName ?? fields?.Assignee?.AccountId; break;
                    case "reporter": yield return fields?.Reporter?.DisplayName ?? fields?.Reporter?.AccountId; break;
                    case "created": yield return fields?.Created.ToString("u"); break;
                    case "updated": yield return fields?.Updated.ToString("u"); break;
                    case "due": yield return fields?.Duedate?.ToString("u"); break;
                    default: yield return string.Empty; break;
                }
            }
        }
    }
}
