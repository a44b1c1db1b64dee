// Stand-in for the LiveLink API (com.opentext.api): the connection (LLConnect) and the session (LLSession).
// No server is reached: a session serves the content of the folder named by the setting LiveLink.ContentFolder
// (appSetting) or LIVELINK_CONTENT_FOLDER (environment variable); see Store.cs for its layout.
// Sign-in: the user name and password are kept, never checked; the session only names the user (GetCurrentUserID).
// Raw calls (initCall / marshall / execute / unMarshall): FetchVersion is served; other functions (records
// management) answer with status 101001 "function not served".
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;

namespace com.opentext.api
{
    public class LLFileUtils
    {
        internal BinaryWriter FileOut;

        public void marshallFileOut(string name, BinaryWriter writer)
        {
            FileOut = writer;
        }
    }

    public class LLConnect
    {
        public const int NotServed = 101001;

        internal int Status;
        internal string StatusMessage = string.Empty;
        internal string ErrMsg = string.Empty;
        internal string ApiError = string.Empty;

        private string _function;
        private readonly Dictionary<string, object> _arguments = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
        private readonly Dictionary<string, LLValue> _results = new Dictionary<string, LLValue>(StringComparer.OrdinalIgnoreCase);
        private readonly LLFileUtils _fileUtils = new LLFileUtils();

        public int getStatus() { return Status; }
        public string getStatusMessage() { return StatusMessage; }
        public string getErrMsg() { return ErrMsg; }
        public string getApiError() { return ApiError; }

        public LLFileUtils fileutils() { return _fileUtils; }

        public void initCall(string function)
        {
            _function = function;
            _arguments.Clear();
            _results.Clear();
            _fileUtils.FileOut = null;
        }

        public void marshall() { }
        public void marshall(string name, int value) { _arguments[name] = value; }
        public void marshall(string name, string value) { _arguments[name] = value; }
        public void marshall(string name, LLValue value) { _arguments[name] = value; }

        public void execute(LLConnect connection)
        {
            Serve(_function, _arguments, _results, _fileUtils.FileOut);
        }

        public void unMarshall() { }

        public LLValue unMarshall(string name)
        {
            LLValue value;
            return _results.TryGetValue(name, out value) ? value : new LLValue();
        }

        internal void SetStatus(int status, string message)
        {
            Status = status;
            StatusMessage = message ?? string.Empty;
            ErrMsg = status == 0 ? string.Empty : StatusMessage;
        }

        internal virtual void Serve(string function, Dictionary<string, object> arguments, Dictionary<string, LLValue> results, BinaryWriter fileOut)
        {
            SetStatus(NotServed, "Function not served: " + function);
        }
    }

    public class LLSession : LLConnect
    {
        public const string ContentFolderSetting = "LiveLink.ContentFolder";
        public const string ContentFolderVariable = "LIVELINK_CONTENT_FOLDER";

        internal readonly string Server;
        internal readonly int Port;
        internal readonly string UserName;
        private readonly string _password;
        private Store _store;
        private string _storeError;

        public LLSession(string server, int port, string database, string userName, string password)
            : this(server, port, database, userName, password, null)
        {
        }

        public LLSession(string server, int port, string database, string userName, string password, LLValue config)
        {
            Server = server;
            Port = port;
            UserName = userName;
            _password = password;
        }

        /// <summary>The content the session serves; null (with the status set) when its folder is missing.</summary>
        internal Store GetStore()
        {
            if (_store == null && _storeError == null)
            {
                string folder = ConfigurationManager.AppSettings[ContentFolderSetting];
                if (string.IsNullOrEmpty(folder)) folder = Environment.GetEnvironmentVariable(ContentFolderVariable);
                if (string.IsNullOrEmpty(folder))
                    _storeError = "No content folder: set " + ContentFolderSetting + " (appSettings) or " + ContentFolderVariable;
                else if (!Directory.Exists(folder))
                    _storeError = "Content folder not found: " + folder;
                else
                    _store = Store.Open(folder, UserName);
            }
            if (_store == null)
            {
                SetStatus(101101, _storeError);
                ApiError = _storeError;
            }
            return _store;
        }

        internal override void Serve(string function, Dictionary<string, object> arguments, Dictionary<string, LLValue> results, BinaryWriter fileOut)
        {
            if (function == "FetchVersion" && fileOut != null)
            {
                var store = GetStore();
                if (store == null) return;
                SetStatus(store.FetchVersion((int)arguments["VolumeID"], (int)arguments["NodeID"], (int)arguments["VersionID"], fileOut.BaseStream), store.LastMessage);
                return;
            }
            base.Serve(function, arguments, results, fileOut);
        }
    }
}
