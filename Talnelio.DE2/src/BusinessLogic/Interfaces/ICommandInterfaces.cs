using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using Talnelio.Common.Commands;
using Talnelio.Common.ExecutionReport;
using Talnelio.Common.Security;

namespace Talnelio.DE2.BusinessLogic
{
	/// <summary>
	/// A command kept in the project database: its row id, and the values it needs to be rebuilt
	/// after it is created again with its empty constructor.
	/// </summary>
	public interface IPersistentCommand
	{
		int DbId { get; set; }
		bool ManuallyRemoveCommand { get; set; }
		ArrayList GetProperties();
		void SetProperties(ArrayList properties, Talnelio.DE2.DataAccess.IItemContainer db);
	}

	/// <summary>
	/// Marks the commands that work on the security entities of an item.
	/// </summary>
	public interface ISecurityEntityVisualCommand
	{
	}

	/// <summary>
	/// A command that removes security entities, and tells which it removed.
	/// </summary>
	public interface ISecurityEntityRemove
	{
		IEnumerable<SecurityEntity> FailedToDelete { get; }
		IEnumerable<SecurityEntity> SucceedToDelete { get; }
	}

	/// <summary>
	/// A command that goes into an SPO migration package.
	/// </summary>
	public interface ISPOMigrationPackageCommand
	{
		Guid PackageId { get; set; }
	}

	/// <summary>
	/// A security command that goes into an SPO migration package.
	/// </summary>
	public interface ISPOMigrationPackageSecurityCommand
	{
		Guid PackageId { get; set; }
	}

	/// <summary>
	/// A command that has written a commit report.
	/// </summary>
	public interface ICommitReportSupplier
	{
		string CommitReportFilename { get; }
	}

	/// <summary>
	/// Marks the commands whose work is counted against the licence.
	/// </summary>
	public interface ICommandCost
	{
	}

	/// <summary>
	/// An item whose content is a file on disk.
	/// </summary>
	public interface IPhysicalFile
	{
		string PhysicalPath { get; }
	}

	/// <summary>
	/// An item read from an export of a document system.
	/// </summary>
	public interface IInfoItemExported
	{
	}

	/// <summary>
	/// The root of an export: how its content is reached.
	/// </summary>
	public interface IInfoItemExportingDetails
	{
		string Username { get; }
		string Password { get; }
		bool FullDownload { get; }
	}

	/// <summary>
	/// An item that hangs under another item (an attachment under its document, a reply under
	/// its post).
	/// </summary>
	public interface IHierarchalItem
	{
		InfoItem ParentItem { get; set; }
	}

	/// <summary>
	/// A calendar item that may recur.
	/// </summary>
	public interface IRecurrenceItem
	{
		bool IsRecurring { get; }
		string RecurrenceData { get; }
	}

	/// <summary>
	/// The root of a tree of info items read from a store.
	/// </summary>
	public interface IRootCompositeInfoItem
	{
	}

	/// <summary>
	/// Reads the items of an info store.
	/// </summary>
	public interface IReader : IDisposable
	{
		InfoStore InfoStore { get; }
		IExecutionReport ExecutionReport { get; set; }
		IRootCompositeInfoItem[] ReadAll();
		void RetryReadingItem(List<CompositeInfoItem> compositeItems);
		void ResetExecutionReport();
	}

	/// <summary>
	/// Runs the pending commit commands of an info store.
	/// </summary>
	public interface ICommitter : IDisposable
	{
		InfoStore InfoStore { get; }
		IExecutionReport ExecutionReport { get; }
		void Commit();
	}

	/// <summary>
	/// The report of one commit: a line for each item committed.
	/// </summary>
	public interface ICommitReport
	{
		void AddItem(string action, InfoItem sourceItem, InfoItem targetItem, string message, bool succeeded);
		void AddItem(string action, InfoItem sourceItem, InfoItem targetItem, string message, bool succeeded, bool registeredToLinkResolver);
	}
}

namespace Talnelio.DE2.DataAccess
{
	/// <summary>
	/// A store database that can give back the items and security objects by their row id, so that
	/// loaded commands can find the objects they work on.
	/// </summary>
	public interface IItemContainer
	{
		object GetInfoItemByDbId(int id, Type xmlItemType);
		object GetInfoItemByDbId(string typeName, int id);
		object GetSecurityItemByDbId(int id, Type securityItemType);
		Assembly GetItemAssembly(string assemblyName);
	}
}
