/*
 * Caches users, groups and group memberships in a local SQL Server Compact file so they can be
 * looked up by ID. The constructor sets up the working database from a skeleton copy and tests one
 * connection. All later queries go through the SqlCeConnection property. Entities are stored as
 * JSON with an IsGroup flag that picks the type rebuilt on read. Read failures return null instead
 * of throwing.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Data.SqlServerCe;
using System.IO;
using System.Reflection;
using Newtonsoft.Json;
using Talnelio.Common.EcmExporter;

namespace Talnelio.Common.EcmLiveLinkExporter
{
  public class SqlCeDbEntitesCache : IEntitiesCache
  {
    #region Private members
    /// <summary>
    /// Static, so all instances share one connection, and each constructor call replaces it.
    /// </summary>
    private static SqlCeConnection _sqlCeConnection;
    private string _connectionString;
    private string _templateDatabasePath;
    private string _CurrentDBPath;
    private const string DATABASE_NAME = "TzLiveLinkExporterUserDB.sdf";
    private const string TEMPLATE_DATABASE_NAME = "UserCacheDBSkeleton.sdf";
    #endregion

    #region Ctor
    public SqlCeDbEntitesCache()
    {
      try
      {
        // Throws if the exporterUserCacheDB entry is missing from the config. The catch below
        // rethrows every failure, so no unusable cache is handed out.
        _connectionString = ConfigurationManager.ConnectionStrings["exporterUserCacheDB"].ConnectionString;
        // Must run before the connection is created, because it rewrites _connectionString to
        // point at the working file.
        CheckDbFileAndGetConnString();
        _sqlCeConnection = new SqlCeConnection(_connectionString);
        // Opening and closing once makes a bad path or a damaged file fail here in the
        // constructor, not on the first query.
        _sqlCeConnection.Open();
        _sqlCeConnection.Close();
      }
      catch (Exception ex)
      {
        throw new Exception("Failed to initialize the SqlCeDatabase.", ex);
      }
    }

    #endregion

    #region Private mehthods

    /// <summary>
    /// The working file sits beside the executing assembly, and the skeleton sits in its
    /// UserCacheDB subfolder. An existing working file is kept, so cached entities survive between
    /// runs. The skeleton file name in the connection string is replaced with the working file's
    /// full path.
    /// </summary>
    private void CheckDbFileAndGetConnString()
    {
      string directory = Assembly.GetExecutingAssembly().Location;
      directory = Path.GetDirectoryName(directory);
      if (directory != null)
      {
        _CurrentDBPath = Path.Combine(directory, DATABASE_NAME);
        _templateDatabasePath = Path.Combine(directory, @"UserCacheDB\UserCacheDBSkeleton.sdf");
      }
      if (!File.Exists(_CurrentDBPath))
      {
        File.Copy(_templateDatabasePath, _CurrentDBPath);
      }
      _connectionString = _connectionString.Replace(TEMPLATE_DATABASE_NAME, Path.Combine(directory, DATABASE_NAME));
    }

    /// <summary>
    /// Creates the shared connection on first use and reopens it when it is Closed or Broken.
    /// Nothing here closes it.
    /// </summary>
    private SqlCeConnection SqlCeConnection
    {
      get
      {
        if (_sqlCeConnection == null)
        {
          _sqlCeConnection = new SqlCeConnection(_connectionString);
          _sqlCeConnection.Open();
        }
        if (_sqlCeConnection.State == ConnectionState.Broken || _sqlCeConnection.State == ConnectionState.Closed)
        {
          _sqlCeConnection.Open();
        }
        return _sqlCeConnection;
      }
    }
    #endregion

    #region IEntitiesCache Members

    /// <summary>
    /// No check for an existing row is made here.
    /// </summary>
    public void AddGroupMembers(string groupId, string userId)
    {
      using (SqlCeCommand cmd = new SqlCeCommand())
      {
        cmd.Connection = SqlCeConnection;
        cmd.CommandType = CommandType.Text;
        cmd.Parameters.Clear();
        cmd.CommandText = "INSERT INTO GroupMembers(GroupID,UserID) values (@groupId,@userId)";
        cmd.Parameters.AddWithValue("@groupId", groupId);
        cmd.Parameters.AddWithValue("@userId", userId);
        cmd.ExecuteNonQuery();
      }
    }

    /// <summary>
    /// Returns early when the ID is already stored, so the first stored version of an entity is
    /// kept and later changes are not written.
    /// </summary>
    public void AddSecurityEntity(SecurityEntity entity, bool isGroup)
    {
      if (SecurityEntityExists(entity.Id))
      {
        // User alredy exists, no need to add.
        return;
      }

      var value = JsonConvert.SerializeObject(entity);
      using (SqlCeCommand cmd = new SqlCeCommand())
      {
        cmd.Connection = SqlCeConnection;
        cmd.CommandType = CommandType.Text;
        cmd.Parameters.Clear();
        cmd.CommandText = "INSERT INTO Users(ID,Entity,IsGroup) values (@id,@entity,@isGroup)";
        cmd.Parameters.AddWithValue("@id", entity.Id);
        cmd.Parameters.AddWithValue("@entity", value);
        cmd.Parameters.AddWithValue("@isGroup", isGroup);
        cmd.ExecuteNonQuery();
      }
    }

    /// <summary>
    /// Rows whose JSON fails to deserialize are skipped and the next row is tried. It returns null
    /// when no row succeeds or the query itself fails.
    /// </summary>
    public SecurityEntity GetSecurityEntity(string id)
    {
      try
      {
        JsonSerializerSettings settings = new JsonSerializerSettings();
        // Replace makes Json.NET build new collections instead of adding to ones a Group
        // constructor may already fill.
        settings.ObjectCreationHandling = ObjectCreationHandling.Replace;

        using (SqlCeCommand cmd = new SqlCeCommand())
        {
          cmd.Connection = SqlCeConnection;
          cmd.CommandType = CommandType.Text;
          cmd.Parameters.Clear();
          cmd.CommandText = "SELECT Entity, IsGroup FROM Users WHERE ID=@id ";
          cmd.Parameters.AddWithValue("@id", id);
          using (SqlCeDataReader reader = cmd.ExecuteReader())
          {
            while (reader.Read())
            {
              object value = reader.GetValue(0);
              bool isGroup = reader.GetBoolean(1);
              try
              {
                SecurityEntity entity;
                if (isGroup)
                {
                  entity = JsonConvert.DeserializeObject<Group>(value as string, settings);
                }
                else
                {
                  entity = JsonConvert.DeserializeObject<User>(value as string);
                }
                return entity;
              }
              catch
              {
              }
            }
          }
        }
      }
      catch (Exception)
      {
      }
      return null;
    }

    private bool SecurityEntityExists(string id)
    {
      using (SqlCeCommand cmd = new SqlCeCommand())
      {
        cmd.Connection = SqlCeConnection;
        cmd.CommandType = CommandType.Text;
        cmd.Parameters.Clear();
        cmd.CommandText = "SELECT TOP (1) Entity FROM Users WHERE ID=@id ";
        cmd.Parameters.AddWithValue("@id", id);
        using (SqlCeDataReader reader = cmd.ExecuteReader())
        {
          return reader.Read();
        }
      }
    }

    /// <summary>
    /// Each member ID is resolved through GetSecurityEntity, so an unknown or unreadable member
    /// adds a null entry. No rows give an empty list, and any exception gives null.
    /// </summary>
    public List<SecurityEntity> GetGroupMembersFromDB(string groupId,SecurityEntity groupEntity)
    {
      try
      {
        var entities = new List<SecurityEntity>();
        using (SqlCeCommand cmd = new SqlCeCommand())
        {
          cmd.Connection = SqlCeConnection;
          cmd.CommandType = CommandType.Text;
          cmd.Parameters.Clear();
          cmd.CommandText = "SELECT UserID FROM GroupMembers WHERE GroupID=@groupId ";
          cmd.Parameters.AddWithValue("@groupId", groupId);
          using (SqlCeDataReader reader = cmd.ExecuteReader())
          {
            while (reader.Read())
            {
              object value = reader.GetValue(0);
              var e = GetSecurityEntity(value.ToString());
              entities.Add(e);
            }
          }
        }
        return entities;
      }
      catch (Exception)
      {
      }
      return null;
    }

    public void BackupUserCacheDB()
    {
      try
      {
        // Overwrites any earlier .bak copy. Errors are ignored, so the backup may silently not
        // happen.
        File.Copy(_CurrentDBPath, _CurrentDBPath + ".bak", true);
      }
      catch (Exception)
      {
      }
    }

    #endregion
  }
}
