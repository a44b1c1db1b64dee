/*
 * Imports user names from a CSV file into an info store's security entities. The file is parsed
 * into a table, and the first column of each row is taken as a user name and compared, ignoring
 * case, with the names already in the store. New names are added as ADUser entities and counted in
 * ImporetedUsers; names already present are counted in ExistingUsers.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Windows.Forms;
using Talnelio.Common;
using Talnelio.Common.Commands;
using Talnelio.Common.CSV;
using Talnelio.Common.Security;
using Talnelio.DE2.BusinessLogic;
using Talnelio.DE2.SPS2003.MessageBoxes;

namespace Talnelio.DE2.SPS2003.Security
{
    public class ImportADUsersCommand : Command
    {
        private readonly string _filename;
        private readonly InfoStore _infoStore;

        /// <summary>
        /// Counters filled by ConcreteExecute for the caller to read afterwards; they are only
        /// incremented and never reset.
        /// </summary>
        public int ExistingUsers;
        public int ImporetedUsers;

        public ImportADUsersCommand(InfoStore infoStore, string csvFileName)
        {
            _filename = csvFileName;
            _infoStore = infoStore;
        }


        public override string Description
        {
            get { return "Import Active Directory Users and Groups form a CSV file"; }
        }

        public override bool CanExecuteAsync
        {
            get { return true; }
        }

        protected override bool ConcreteEnabled
        {
            get { return true; }
        }

        protected override bool ConcreteExecute()
        {
            // The StreamReader constructor throws if the file cannot be opened, before the parse
            // error handling below takes effect.
            using (StreamReader csvReader = new StreamReader(_filename))
            {
                DataTable dataTable = null;
                try
                {
                    try
                    {
                        dataTable = CsvParser.Parse(csvReader);
                    }
                    catch (Exception ex)
                    {
                        // A parse failure is logged, shown through the FailedReadingFile message
                        // box with the exception text, and ends the command with false; nothing is
                        // imported.
                        Log.WriteLine(LogLevel.Error, this, "Failed reading user lists from " + _filename, ex);
                        MessageBoxManager.Instance.Show(null, "FailedReadingFile", ex.Message);
                        return false;
                    }


                    //exiting users
                    List<SecurityEntity> users = (List<SecurityEntity>)_infoStore.InfoStoreSecurity.Entities;
                    // Keyed by lower-cased name; when two existing entities share a name in
                    // different letter cases, the first one listed is kept.
                    Dictionary<string, SecurityEntity> currentUsers = new Dictionary<string, SecurityEntity>(users.Count);
                    foreach (SecurityEntity user in users)
                    {
                        string key = user.Name.ToLower();
                        if (!currentUsers.ContainsKey(key))
                        {
                            currentUsers.Add(key, user);
                        }
                    }

                    foreach (DataRow dataRow in dataTable.Rows)
                    {
                        string username = dataRow[0].ToString();
                        // Matching ignores case through ToLower, so user1 and USER1 count as the
                        // same user.
                        if (!currentUsers.ContainsKey(username.ToLower()))
                        {
                            // Each new name gets a freshly generated GUID string.
                            _infoStore.InfoStoreSecurity.AddEntity(new ADUser("", username, Guid.NewGuid().ToString()));
                            ImporetedUsers++;
                        }
                        else
                        {
                            ExistingUsers++;
                        }
                    }
                }
                finally
                {
                    // Runs on every path out of the try, including the early return after a parse
                    // failure, when the table is still null.
                    dataTable?.Dispose();
                }
            }
            return true;
        }
    }
}
