/*
 * Builds an XML report of which users and groups hold which roles on an item and its descendants,
 * then saves it and opens it. ConcreteExecute walks the subtree with a stack and skips items whose
 * permissions are only inherited from an already reported ancestor. For each remaining item it
 * feeds the ACL entries, with their best-matching roles, into a UsersRoleReport. That report
 * streams items into a temporary file while collecting the permissions it sees. SaveReport then
 * closes that stream and writes the final document: general info, then the collected permissions,
 * then the merged items.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.IO;
using System.Collections;
using Talnelio.Common;
using Talnelio.Common.Security;
using Talnelio.DE2.BusinessLogic.MessageBoxes;
using Talnelio.DE2.GUI;
using Talnelio.DE2.BusinessLogic.Security.Commands;

namespace Talnelio.DE2.BusinessLogic.Security
{
	public class StartUsersRolesReportCommand : InfoStoreVisualManagerCommandBase
	{
		private readonly UsersRoleReport _report = new UsersRoleReport();
		private readonly InfoStore _sourceInfoStore;
		private readonly InfoStoreSecurity _sourceSecurity;

		public StartUsersRolesReportCommand(InfoStoreVisualManager manager, InfoItem item)
			: base(manager, item)
		{
			// The store and its security are captured once, at construction, and are used for
			// every lookup during execution.
			_sourceInfoStore = manager.InfoStore;
			_sourceSecurity = _sourceInfoStore.InfoStoreSecurity;
		}

		public override string Description
		{
			get
			{
				return "View Roles Report";
			}
		}

		protected override bool ConcreteEnabled
		{
			get
			{
				if (!base.ConcreteEnabled)
					return false;

				InfoStore infoStore = _manager.InfoStore;
				InfoItem item = FirstItem;
				// The command runs only on a ready source store in a ready project. It needs an
				// intact item that has security definitions and at least one permission.
				return (infoStore.Location == InfoStoreLocation.Source
					&& infoStore.IsReady
					&& infoStore.InfoProject.IsReady
					&& item != null
					&& !item.IsBroken
					&& infoStore.InfoStoreSecurity != null
					&& infoStore.InfoStoreSecurity.HasSecurityDefinitions(item)
					&& infoStore.InfoStoreSecurity.GetPermissions(item).Count > 0);
			}
		}

		protected override bool ConcreteExecute()
		{
			// handled holds items already written to the report. added only ever holds the
			// starting item, which is always reported.
			HashSet<InfoItem> handled = new HashSet<InfoItem>();
			HashSet<InfoItem> added = new HashSet<InfoItem>();
			Stack<InfoItem> stack = new Stack<InfoItem>();
			stack.Push(_infoItem);
			added.Add(_infoItem);
			while (stack.Count > 0)
			{
				InfoItem item = stack.Pop();

				CompositeInfoItem compositeItem = item as CompositeInfoItem;
				if (compositeItem != null)
				{
					// Children are pushed before the current item is recorded as handled. They are
					// popped later, so their parent is already in handled when they are examined.
					foreach (InfoItem child in compositeItem.Children)
						stack.Push(child);
				}

				if (_sourceSecurity.HasSecurityDefinitions(item))
				{
					AccessControlList acl = _sourceSecurity.GetReadOnlyPermissions(item);
					if (acl != null)
					{
						// For a descendant, the code follows the inheritance chain upward. If any
						// inherited-from ancestor was already reported, the item adds nothing new
						// and is skipped. For example, a child inheriting from a reported root is
						// skipped, while a child with its own ACL (InheritFromParent false) is
						// always reported.
						if (!added.Contains(item))
						{
							AccessControlList parentAcl = acl;
							bool found = false;
							while (parentAcl.InheritFromParent)
							{
								parentAcl = _sourceSecurity.GetReadOnlyPermissions(((InfoItem)parentAcl.Owner).Parent);
								if (handled.Contains((InfoItem)parentAcl.Owner))
								{
									found = true;
									break;
								}
							}
							if (found)
								continue;
						}
						_report.StartItem(item);
						foreach (AccessControlListEntry entry in acl)
						{
							SecurityEntity entity = entry.Entity;
							SecurityRoleCollection roles =_sourceSecurity.GetBestMatchRoles(entry.AllowMask, item.InfoStore, item);
							SecurityRole role = null;
							if (roles != null && roles.Count > 0)
							{
								// An entry without a role takes the first best match. An entry
								// with a role lets GetCorrectBestRole choose by that role's name.
								// With no matches, role stays null and the report writes "None".
								if (entry.Role == null)
									role = System.Linq.Enumerable.First(roles);
								else
									role = _sourceSecurity.GetCorrectBestRole(roles, entry.Role.Name);
							}
							_report.AddItemUserRole(item, entity, entry.GetAllowedPermissions(_sourceSecurity.GetPermissions(item)), role);
						}
						_report.CloseItem();
						handled.Add(item);
					}
				}
			}


			// Whatever path SaveReport returns is passed on, including the empty string it returns
			// when the Reports folder cannot be created.
			Utils.ExecuteFile(SaveReport(), true);
			return true;
		}

		private string SaveReport()
		{
			string reportsPath = Path.Combine(_sourceInfoStore.InfoProject.ProjectFolder, "Reports");
			if (!Directory.Exists(reportsPath))
			{
				try
				{
					Directory.CreateDirectory(reportsPath);
				}
				catch (Exception e)
				{
					Log.WriteLine(LogLevel.ERROR, this, "Failed creating Reports subdirectory", e);
					MessageBoxManager.Instance.Show(_sourceInfoStore.InfoProject.VisualContainer.CurrentForm, "CantCreateReportsDir", e.Message);
					return "";
				}
			}
			// Colons and slashes from the current date-time text are replaced with underscores, so
			// a time such as 10:15:00 becomes 10_15_00 in the file name.
			string fileName = reportsPath + "\\Security Users Roles Report " + DateTime.Now.ToString().Replace(':', '_').Replace('/', '_') + ".xml";
			// CloseReport must come before SaveReport. It records the end time and releases the
			// temporary items file so MergeItems can read it.
			_report.CloseReport();
			_report.SaveReport(fileName);
			return fileName;
		}
	}

	/// <summary>
	/// Callers write items with StartItem, then AddItemUserRole per entry, then CloseItem. They
	/// call CloseReport once, then SaveReport. Items go straight to a temporary file, and
	/// permissions are gathered in memory, deduplicated by name.
	/// </summary>
	public class UsersRoleReport
	{
		private readonly Dictionary<string, SecurityPermission> _handledPermissions = new Dictionary<string, SecurityPermission>();
		private readonly string _itemsTempFile;

		private XmlTextWriter _itemsWriter;
		private DateTime _startTime;
		private DateTime _endTime;

		public UsersRoleReport()
		{
			this._startTime = DateTime.Now;

			// The constructor creates the temporary file and opens the root Items element
			// immediately, so the start time is the moment the report object is created.
			this._itemsTempFile = Path.GetTempFileName();
			this._itemsWriter = new XmlTextWriter(_itemsTempFile, null);
			this._itemsWriter.Formatting = Formatting.Indented;

			this._itemsWriter.WriteStartElement("Items");
		}

		public void StartItem(InfoItem item)
		{
			this._itemsWriter.WriteStartElement("Item");
			this._itemsWriter.WriteAttributeString("DisplayName", item.DisplayName);
			string url;
			try
			{
				// UrlForReports is used only when it is a well-formed absolute URI. Otherwise, or
				// if the check throws, the plain Url is written.
				if (Uri.IsWellFormedUriString(item.UrlForReports, UriKind.Absolute))
				{
					url = item.UrlForReports;
				}
				else
				{
					url = item.Url;
				}
			}
			catch
			{
				url = item.Url;
			}
			this._itemsWriter.WriteAttributeString("Url", url);
			this._itemsWriter.WriteAttributeString("Type", item.GetType().Name);
		}

		public void CloseItem()
		{
			this._itemsWriter.WriteEndElement();
		}

		public void AddItemUserRole(InfoItem item, SecurityEntity entity, SecurityPermissionCollection permissions, SecurityRole role)
		{
			if (item == null)
				throw new ArgumentNullException("item");

			if (entity == null)
				throw new ArgumentNullException("entity");

			this._itemsWriter.WriteStartElement("Entity");
			this._itemsWriter.WriteAttributeString("DisplayName", entity.DisplayName);
			this._itemsWriter.WriteAttributeString("Type", entity is Group ? "Group" : "User");
			this._itemsWriter.WriteAttributeString("Role", role != null ? role.DisplayName : "None");
			if (permissions != null)
			{
				foreach (SecurityPermission permission in permissions)
				{
					this.AddPermission(permission);
				}

				// The mask attribute must be written here, before any GroupMember child element,
				// because attributes cannot follow child content. Only the first element of the
				// mask array is written.
				this._itemsWriter.WriteAttributeString("PermissionMask", permissions.GetPermissionsMask()[0].ToString());
			}

			Group group = entity as Group;
			if (group != null)
			{
				// Only the direct members of a group are listed, each as a GroupMember element
				// with display name and name.
				foreach (SecurityEntity member in group.Members)
				{
					this._itemsWriter.WriteStartElement("GroupMember");
					this._itemsWriter.WriteAttributeString("DisplayName", member.DisplayName);
					this._itemsWriter.WriteAttributeString("Name", member.Name);
					this._itemsWriter.WriteEndElement();
				}
			}

			this._itemsWriter.WriteEndElement();

		}

		private void AddPermission(SecurityPermission permission)
		{
			// The first permission seen under a name is kept. Later permissions with the same name
			// are ignored.
			if (this._handledPermissions.ContainsKey(permission.Name)) 
				return;

			this._handledPermissions[permission.Name] = permission;
		}

		public void CloseReport()
		{
			this._endTime = DateTime.Now;
			this._itemsWriter.Close();
			((IDisposable)this._itemsWriter).Dispose();
			// After this, the writer is null, so any further StartItem or AddItemUserRole call
			// throws NullReferenceException.
			this._itemsWriter = null;
		}

		public void SaveReport(string fileName)
		{
			using (XmlTextWriter resultWriter = new XmlTextWriter(fileName, null))
			{

				resultWriter.Formatting = Formatting.Indented;
				resultWriter.WriteStartDocument(true);
				// The processing instruction points viewers at UserRolesReportViewer.xsl, which is
				// resolved relative to the saved file.
				resultWriter.WriteProcessingInstruction("xml-stylesheet", "type='text/xsl' href='UserRolesReportViewer.xsl'");
				resultWriter.WriteStartElement("Info");

				this.WriteGeneralInfo(resultWriter);
				// Permissions are written from what AddItemUserRole collected, so every item must
				// be added before saving.
				this.WritePermissions(resultWriter);
				this.MergeItems(resultWriter);

				resultWriter.WriteEndElement();

				resultWriter.WriteEndDocument();

			}
		}

		private void WriteGeneralInfo(XmlTextWriter writer)
		{
			writer.WriteStartElement("GeneralInfo");

			writer.WriteStartElement("StartDateTime");
			writer.WriteValue(this._startTime.ToString());
			writer.WriteEndElement();

			writer.WriteStartElement("EndDateTime");
			writer.WriteValue(this._endTime.ToString());
			writer.WriteEndElement();

			writer.WriteEndElement();
		}

		private void MergeItems(XmlTextWriter writer)
		{
			writer.WriteStartElement("Items");
			using (XmlReader itemsReader = XmlReader.Create(this._itemsTempFile))
			{
				itemsReader.MoveToContent();

				while (itemsReader.ReadToFollowing("Item"))
				{
					if (itemsReader.IsStartElement("Item"))
					{
						// Each Item element is copied verbatim from the temporary file into the
						// final Items element, followed by a line break.
						string itemXml = itemsReader.ReadOuterXml();
						writer.WriteRaw(itemXml + Environment.NewLine);
					}
				}
			}
			writer.WriteEndElement();
		}

		private void WritePermissions(XmlTextWriter writer)
		{
			writer.WriteStartElement("Permissions");
			foreach (SecurityPermission permission in this._handledPermissions.Values)
			{
				writer.WriteStartElement("Permission");
				writer.WriteAttributeString("DisplayName", permission.DisplayName);
				writer.WriteAttributeString("Name", permission.Name);
				// Only the first element of the permission's Value array is written.
				writer.WriteAttributeString("Value", permission.Value[0].ToString());
				writer.WriteEndElement();
			}
			writer.WriteEndElement();
		}
	}
}
