using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;

namespace Talnelio.DE2.BusinessLogic.Reports
{
	/// <summary>
	/// Writes the outcome of a users and groups refresh as an HTML page in the given folder; the
	/// page's path is kept in _htmlACLRefreshReport for the form's link.
	/// </summary>
	public class RefreshUserAndGroupReport
	{
		private readonly string _destinationFolder;
		public string _htmlACLRefreshReport;

		public RefreshUserAndGroupReport(string destinationFolder)
		{
			_destinationFolder = destinationFolder;
		}

		public void CreateUserAndGroupRefreshReport(RefreshUserAndGroupReportDetails details)
		{
			var html = new StringBuilder();
			html.AppendLine("<html><head><meta charset=\"utf-8\"/><title>Users and Groups Refresh Report</title></head><body>");
			html.AppendLine("<h2>Users and Groups Refresh Report</h2>");
			html.AppendFormat("<p>Start: {0}<br/>End: {1}<br/>Result: {2}</p>", details.StartTime, details.EndTime,
				details.success ? "Succeeded" : "Failed").AppendLine();
			html.AppendLine("<table border=\"1\" cellpadding=\"4\"><tr><th></th><th>Added</th><th>Deleted</th><th>Restored</th></tr>");
			html.AppendFormat("<tr><td>Users</td><td>{0}</td><td>{1}</td><td>{2}</td></tr>", details.AddedUsers.Count,
				details.DeletedUsers.Count, details.RestoredUsers.Count).AppendLine();
			html.AppendFormat("<tr><td>Groups</td><td>{0}</td><td>{1}</td><td>{2}</td></tr>", details.AddedGroups.Count,
				details.DeletedGroups.Count, details.RestoredGroups.Count).AppendLine();
			html.AppendLine("</table>");
			AppendList(html, "Added users", details.AddedUsers);
			AppendList(html, "Deleted users", details.DeletedUsers);
			AppendList(html, "Restored users", details.RestoredUsers);
			AppendList(html, "Added groups", details.AddedGroups);
			AppendList(html, "Deleted groups", details.DeletedGroups);
			AppendList(html, "Restored groups", details.RestoredGroups);
			html.AppendLine("</body></html>");

			string fileName = string.Format("UsersAndGroupsRefreshReport_{0:yyyyMMdd_HHmmss}.html", DateTime.Now);
			_htmlACLRefreshReport = Path.Combine(_destinationFolder, fileName);
			File.WriteAllText(_htmlACLRefreshReport, html.ToString(), Encoding.UTF8);
		}

		private static void AppendList(StringBuilder html, string title, List<string> names)
		{
			if (names.Count == 0)
				return;
			html.AppendFormat("<h3>{0}</h3><ul>", title).AppendLine();
			foreach (string name in names)
				html.AppendFormat("<li>{0}</li>", WebUtility.HtmlEncode(name)).AppendLine();
			html.AppendLine("</ul>");
		}
	}
}
