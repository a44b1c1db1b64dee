/*
 * Sets up and hands out connections to a password-protected SQLite licensing database whose
 * location comes from the application configuration. PrepareDatabase builds the connection
 * strings, creates the folder and file if they are absent, then creates the tables. Each
 * connection getter first checks that the file exists and runs PrepareDatabase when it does not.
 */
using System;
using System.Configuration;
using System.Data;
using System.Data.SQLite;
using System.IO;
using Dapper;
using Talnelio.Common.LicensingService.DatabaseHandler;

namespace Talnelio.Common.SPS2007LicenseService
{
	public class SQLiteDatabaseHandler : DatabaseHandlerBase
	{

		private string connectionString;

		private string readOnlyConnectionString;

		private string databasePassword = StringResources.ca(14225);

		/// <summary>
		/// The path is read again from configuration on each get, while the setter stores its value
		/// into connectionString.
		/// </summary>
		private string databasePath
		{
			get
			{
				return GetDatabasePath();
			}
			set
			{
				connectionString = value;
			}
		}

		/// <summary>
		/// The connection strings must be built before CreateDatabaseFile and CreateTables open any
		/// connection.
		/// </summary>
		public override void PrepareDatabase()
		{
			InitializeConnectionStrings();
			CreateDatabaseFile();
			CreateTables();
		}

		private string GetDatabasePath()
		{
			return CreateConnectionStringBuilder().DataSource;
		}

		/// <summary>
		/// Expands the %ApplicationData% token to the machine-wide common application data folder,
		/// so a data source such as %ApplicationData%\L\db.sqlite resolves to a path under that
		/// folder.
		/// </summary>
		private static SQLiteConnectionStringBuilder CreateConnectionStringBuilder()
		{
			string text2 = ConfigurationManager.ConnectionStrings["LicensingServer2007.Properties.Settings.LicensingDatabaseConnectionString"].ConnectionString;
			if (text2.Contains("%ApplicationData%"))
			{
				string text = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
				text2 = text2.Replace("%ApplicationData%", text);
			}
			return new SQLiteConnectionStringBuilder(text2);
		}

		private void CreateTables()
		{
			using (SQLiteConnection connection = GetSqliteConnection())
			{
				connection.Open();
				// Both table creations commit together or roll back together, and the exception is
				// rethrown to the caller.
				using (SQLiteTransaction sQLiteTransaction = connection.BeginTransaction())
				{
					try
					{
						connection.Execute("CREATE TABLE if not exists CustomerLicenses(\r\n                      CustomerId                INTEGER         not null,\r\n                      CreationDateTime          INTEGER         not null,\r\n                      UpdateDateTime            INTEGER         not null,\r\n                      Keyb64                    TEXT            not null,\r\n                      primary key (CustomerId)\r\n                      );\r\n                        ", null, sQLiteTransaction);
						connection.Execute(CloudQueries.CreatePendingUpdateToUser, null, sQLiteTransaction);
						sQLiteTransaction.Commit();
					}
					catch (Exception)
					{
						sQLiteTransaction.Rollback();
						throw;
					}
				}
			}
		}

		private void CreateDatabaseFile()
		{
			string text = Path.GetDirectoryName(databasePath);
			if (!Directory.Exists(text))
			{
				Directory.CreateDirectory(text);
			}
			// An existing file is left untouched, so its password and data are not reset.
			if (File.Exists(databasePath))
			{
				return;
			}
			SQLiteConnection.CreateFile(databasePath);
			// The file exists by now, so this call does not re-enter PrepareDatabase.
			using (SQLiteConnection sQLiteConnection = GetSqliteConnection())
			{
				sQLiteConnection.SetPassword(databasePassword);
			}
		}

		private void InitializeConnectionStrings()
		{
			SQLiteConnectionStringBuilder sQLiteConnectionStringBuilder = CreateConnectionStringBuilder();
			sQLiteConnectionStringBuilder.Version = 3;
			sQLiteConnectionStringBuilder.Password = databasePassword;
			// This runs before connectionString is assigned, because the setter also writes
			// connectionString.
			databasePath = sQLiteConnectionStringBuilder.DataSource;
			connectionString = sQLiteConnectionStringBuilder.ConnectionString;
			// The same builder, still carrying the password, then yields the read-only string with
			// pooling turned off.
			sQLiteConnectionStringBuilder.ReadOnly = true;
			sQLiteConnectionStringBuilder.Pooling = false;
			readOnlyConnectionString = sQLiteConnectionStringBuilder.ConnectionString;
		}

		/// <summary>
		/// Returns an unopened connection that the caller must open and dispose; a missing database
		/// file triggers full preparation first.
		/// </summary>
		public override IDbConnection GetConnection()
		{
			if (!File.Exists(databasePath))
			{
				PrepareDatabase();
			}
			return new SQLiteConnection(connectionString);
		}

		public SQLiteConnection GetSqliteConnection()
		{
			if (!File.Exists(databasePath))
			{
				PrepareDatabase();
			}
			return new SQLiteConnection(connectionString);
		}

		public override IDbConnection GetConnectionReadOnly()
		{
			if (!File.Exists(databasePath))
			{
				PrepareDatabase();
			}
			return new SQLiteConnection(readOnlyConnectionString);
		}
	}
}
