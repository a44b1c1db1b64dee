/*
 * Wraps one Livelink LAPI session and the document, attribute and user API objects built on it, so
 * the exporter can make server calls through one object. Connect builds the LLSession from the
 * configured properties, creates the three API objects on it, empties the process-wide HttpRuntime
 * cache and tests the link with GetServerInfo; the wrapped server calls need a prior successful
 * Connect. The retrying wrappers pass each call to a private Concrete twin. The twin takes the
 * session lock and then the API object's lock, turns an LLIOException into StopExportException at
 * once, and retries any other exception by recursion. A few lookups are memoized in the shared
 * cache with sliding expiry. The records-management calls build a RecMan per call, and the
 * server-info helpers turn LLValue shapes into log text or single values.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using Talnelio.Common.EcmExporter;
using com.opentext.api;
using System.Web;
using System.Web.Caching;
using System.Text;
using LAPI; 

namespace Talnelio.Common.EcmLiveLinkExporter
{
    /// <summary>
    /// Holds one LLSession and the LAPI_DOCUMENTS, LAPI_ATTRIBUTES and LAPI_USERS objects built on
    /// it. The retrying wrappers and the records-management calls run inside lock(_llsession), so
    /// concurrent callers are serialized on the session. Before Connect and after Dispose
    /// _llsession is null, and lock on a null reference throws ArgumentNullException.
    /// </summary>
    internal class LLSessionImpersonator:IDisposable
    {
        /// <summary>
        /// Source name passed to every Log.WriteLine call here except the cache-clearing warning in
        /// Connect, which passes this instead.
        /// </summary>
        protected const string LogName = "LiveLink Exporter";

        /// <summary>
        /// Static, so shared by all instances; GetRMCodes overwrites it with its latest result,
        /// including null when RMGetCodes returns a nonzero code.
        /// </summary>
        public static Dictionary<string, List<string>> RMCodes;

        #region Session members

        /// <summary>
        /// Connect refuses to run when this is empty, even without tunneling; with tunneling it is
        /// passed as the LivelinkCGI option.
        /// </summary>
        internal string LivelinkCGI
        {
            get;
            set;
        }

        /// <summary>
        /// Sent only as the HTTPUserName tunneling option, and HttpPassword below is used the same
        /// way; Connect does not check either for emptiness and ignores both when UseHttpTunneling
        /// is false.
        /// </summary>
        internal string HttpUserName
        {
            get;
            set;
        }

        internal string HttpPassword
        {
            get;
            set;
        }

        /// <summary>
        /// Host given to the LLSession constructor; must be non-empty for Connect.
        /// </summary>
        internal string Server
        {
            get;
            set;
        }

        /// <summary>
        /// Login name for the LLSession and, with Password below, required to be non-empty by
        /// Connect.
        /// </summary>
        internal string UserName
        {
            get;
            set;
        }

        internal string Password
        {
            get;
            set;
        }

        /// <summary>
        /// The constructor sets 2099; a change only takes effect at the next Connect, because the
        /// port is read only when the session is built.
        /// </summary>
        internal int Port
        {
            get;
            set;
        }

        /// <summary>
        /// When true Connect builds the session with an options assoc for tunneling; when false the
        /// five-argument LLSession constructor is used.
        /// </summary>
        internal bool UseHttpTunneling
        {
            get;
            set;
        }

        /// <summary>
        /// Chooses the download path of the file-path FetchVersion: false calls
        /// LAPI_DOCUMENTS.FetchVersion, true uses FetchVersion2, which runs a hand-built
        /// FetchVersion call and then checks the file size against ListVersions.
        /// </summary>
        internal bool UseRCFetch
        {
            get;
            set;
        }

        /// <summary>
        /// Forwards to the session; returns 0 before Connect and after Dispose, when _llsession is
        /// null, rather than throwing. The three getters below follow the same null rule and return
        /// an empty string instead.
        /// </summary>
        public int getStatus()
        {
            return _llsession != null ? _llsession.getStatus() : 0;
        }

        public string getStatusMessage()
        {
            return _llsession != null ? _llsession.getStatusMessage() : string.Empty;
        }

        public string getErrMsg()
        {
            return _llsession != null ? _llsession.getErrMsg() : string.Empty;
        }

        public string getApiError()
        {
            return _llsession != null ? _llsession.getApiError() : string.Empty;
        }

        #endregion Session members

        #region ILAPI_DOCUMENTS
        /// <summary>
        /// Highest tryNumber that still earns a retry. Attempts start at 0 and the check is &lt;=,
        /// so a call runs at most five times: tries 0, 1, 2 and 3 each retry on failure, and try 4
        /// logs and rethrows.
        /// </summary>
        private const int MAXTRYNUMBER = 3;

        /// <summary>
        /// Public entry that starts the retry chain at try 0; most wrapped LAPI calls below are
        /// split the same way into a public method and a private Concrete twin.
        /// </summary>
        public int AccessCategoryWS(LLValue wsInfo)
        {
            return ConcreteAccessCategoryWS(wsInfo, 0);
        }
        /// <summary>
        /// Runs one attempt and recurses on failure. LLIOException ends the export through
        /// StopExportException with no retry, and any other exception starts the next attempt with
        /// the same arguments and no delay.
        /// </summary>
        private int ConcreteAccessCategoryWS(LLValue wsInfo, int tryNumber)
        {
            int res;
            try
            {
                // Locks are taken session first, then the API object; every method here that takes
                // both keeps this order, which stops two threads from deadlocking on the pair.
                lock (_llsession)
                {
                    lock (_documents)
                    {
                        res = _documents.AccessCategoryWS(wsInfo);
                    }
                }
                return res;
            }
            catch (LLIOException e)
            {
                // An I/O error is not retried: it is logged and wrapped, so the caller sees
                // StopExportException with the original as InnerException.
                Log.WriteLine(LogLevel.Error, LogName, "Failed retrieving Access Category WS", e);
                throw new StopExportException(e.Message, e);
            }
            catch (Exception ex)
            {
                if (tryNumber <= MAXTRYNUMBER)   //if there are Exceptions and the max try number is smaller that MAXTRYNUMBER
                {
                    // The recursive call runs inside this catch block, so an exception from it
                    // leaves this frame as well instead of reaching the sibling catch. The final
                    // failure therefore surfaces from the outermost call, and an LLIOException on
                    // a retry still arrives wrapped in StopExportException.
                    res = ConcreteAccessCategoryWS(wsInfo, ++tryNumber);
                    // Each frame that retried logs this line at Error level as the result passes
                    // back up; a success on the third attempt writes it twice, once from try 1 and
                    // once from try 0.
                    Log.WriteLine(LogLevel.Error, LogName, "Succeeded retrieving Access Category WS");
                    return res;
                }
                else
                {
                    Log.WriteLine(LogLevel.Error, LogName, "Failed retrieving Access Category WS", ex);
                    // Plain throw keeps the original stack trace; this branch runs only on try 4,
                    // after four retries have failed.
                    throw;
                }
            }
        }


        /// <summary>
        /// Enterprise workspace access through the same retry chain as AccessCategoryWS; entInfo is
        /// handed to the LAPI call, and the integer returned is that call's result.
        /// </summary>
        public int AccessEnterpriseWS(LLValue entInfo)
        {
            return ConcreteAccessEnterpriseWS(entInfo, 0);
        }
        /// <summary>
        /// Same shape as ConcreteAccessCategoryWS: the session lock, then the _documents lock; an
        /// LLIOException stops the export, and anything else recurses with the next try number.
        /// </summary>
        private int ConcreteAccessEnterpriseWS(LLValue entInfo, int tryNumber)
        {
            int res;
            try
            {
                lock (_llsession)
                {
                    lock (_documents)
                    {
                        res = _documents.AccessEnterpriseWS(entInfo);
                    }
                }
                return res;
            }
            catch (LLIOException e)
            {
                Log.WriteLine(LogLevel.Error, LogName, "Failed retrieving Access Enterprise WS", e);
                throw new StopExportException(e.Message, e);
            }
            catch (Exception ex)
            {
                if (tryNumber <= MAXTRYNUMBER)   //if there are Exceptions and the max try number is smaller that MAXTRYNUMBER
                {
                    res = ConcreteAccessEnterpriseWS(entInfo, ++tryNumber);
                    Log.WriteLine(LogLevel.Error, LogName, "Succeeded retrieving Access Enterprise WS");
                    return res;
                }
                else
                {
                    Log.WriteLine(LogLevel.Error, LogName, "Failed retrieving Access Enterprise WS", ex);
                    throw;
                }
            }
        }


        /// <summary>
        /// Personal workspace access with the same lock order and retry rules as the other
        /// workspace calls.
        /// </summary>
        public int AccessPersonalWS(LLValue personalInfo)
        {
            return ConcreteAccessPersonalWS(personalInfo, 0);
        }
        /// <summary>
        /// Only the LAPI method and the log text differ from the two workspace twins above.
        /// </summary>
        private int ConcreteAccessPersonalWS(LLValue personalInfo, int tryNumber)
        {
            int res;
            try
            {
                lock (_llsession)
                {
                    lock (_documents)
                    {
                        res = _documents.AccessPersonalWS(personalInfo);
                    }
                }
                return res;
            }
            catch (LLIOException e)
            {
                Log.WriteLine(LogLevel.Error, LogName, "Failed retrieving Access Personal WS", e);
                throw new StopExportException(e.Message, e);
            }
            catch (Exception ex)
            {
                if (tryNumber <= MAXTRYNUMBER)   //if there are Exceptions and the max try number is smaller that MAXTRYNUMBER
                {
                    res = ConcreteAccessPersonalWS(personalInfo, ++tryNumber);
                    Log.WriteLine(LogLevel.Error, LogName, "Succeeded retrieving Access Personal WS");
                    return res;
                }
                else
                {
                    Log.WriteLine(LogLevel.Error, LogName, "Failed retrieving Access Personal WS", ex);
                    throw;
                }
            }
        }


        /// <summary>
        /// Streams a version into a BinaryWriter that the caller owns. This class neither opens nor
        /// closes it, and the same writer is passed unchanged to every retry, with nothing reset
        /// between attempts.
        /// </summary>
        public int FetchVersion(int VolumeID, int NodeID, int VersionID, BinaryWriter outputStream)
        {
            return ConcreteFetchVersion(VolumeID, NodeID, VersionID, outputStream, 0);
        }
        /// <summary>
        /// Unlike the file-path overload, this one always goes through LAPI_DOCUMENTS.FetchVersion,
        /// and UseRCFetch does not affect it.
        /// </summary>
        private int ConcreteFetchVersion(int VolumeID, int NodeID, int VersionID, BinaryWriter outputStream, int tryNumber)
        {
            int res;
            try
            {
                lock (_llsession)
                {
                    lock (_documents)
                    {
                        res = _documents.FetchVersion(VolumeID, NodeID, VersionID, outputStream);
                    }
                }
                return res;
            }
            catch (LLIOException e)
            {
                Log.WriteLine(LogLevel.Error, LogName, "Failed retrieving Fetch Version; VolumeID : {0}, NodeID : {1}, VersionID : {2}", VolumeID, NodeID, VersionID, e);
                throw new StopExportException(e.Message, e);
            }
            catch (Exception ex)
            {
                if (tryNumber <= MAXTRYNUMBER)   //if there are Exceptions and the max try number is smaller that MAXTRYNUMBER
                {
                    res = ConcreteFetchVersion(VolumeID, NodeID, VersionID, outputStream, ++tryNumber);
                    Log.WriteLine(LogLevel.Error, LogName, "Succeeded retrieving Fetch Version; VolumeID : {0}, NodeID : {1}, VersionID : {2}", VolumeID, NodeID, VersionID);
                    return res;
                }
                else
                {
                    Log.WriteLine(LogLevel.Error, LogName, "Failed retrieving Fetch Version; VolumeID : {0}, NodeID : {1}, VersionID : {2}", VolumeID, NodeID, VersionID, ex);
                    throw;
                }
            }
        }

        /// <summary>
        /// Downloads a version by building the FetchVersion call on the session by hand, then
        /// checks the result. It finds the version in ListVersions, reads its FileDataSize and
        /// compares that with the length of the written file. A missing version, a missing size or
        /// a size mismatch raises ApplicationException, which the caller ConcreteFetchVersion
        /// treats as a retryable failure.
        /// </summary>
        private int FetchVersion2(int VolumeID, int NodeID, int VersionID, string FilePath)
        {
            try
            {
                LLValue ListVersionout;
                int ListVersionRC;
                LLValue thisVersion;
                LLValue vItemSizeOut;

                lock (_llsession)
                {
                    {
                        // Only the session lock is held while the call is built and executed;
                        // _documents is not locked for this part.
                        _llsession.initCall("FetchVersion");
                        _llsession.marshall();
                        // Input
                        _llsession.marshall("VolumeID", VolumeID);
                        _llsession.marshall("NodeID", NodeID);
                        _llsession.marshall("VersionID", VersionID);

                        // FileMode.Create creates the file or truncates an existing one, so a
                        // retry after a failed or short download starts from an empty file rather
                        // than appending.
                        using (FileStream sr = new FileStream(FilePath, FileMode.Create))
                        {
                            using (BinaryWriter bw = new BinaryWriter(sr))
                            {
                                // The open writer is bound to the FilePath output of the call, and
                                // execute runs while it is open. Both using blocks close the file
                                // before the size check below, so FileInfo sees the final length.
                                _llsession.fileutils().marshallFileOut("FilePath", bw);

                                _llsession.execute(_llsession);
                            }
                        }
                    }
                }
                /******** Verify the version is correct ********/
                ListVersionout = new LLValue();
                // This call takes the session lock and then _documents, like the wrappers.
                lock (_llsession)
                {
                    lock (_documents)
                    {
                        ListVersionRC = _documents.ListVersions(VolumeID, NodeID, ListVersionout);
                    }
                }
                // thisVersion stays null unless ListVersions returned 0 with a defined result and
                // an entry's Number equals VersionID; the first match wins.
                thisVersion = null;
                if ((ListVersionRC == 0) && ListVersionout.isDefined())
                {
                    LLValueEnumeration outVals = ListVersionout.enumerateValues();
                    while (outVals.hasMoreElements())
                    {
                        LLValue aVersion = outVals.nextValue();
                        if (aVersion.toInteger("Number") == VersionID)
                        {
                            thisVersion = aVersion;
                            break;
                        }
                    }
                }
                if (thisVersion == null)
                    throw new ApplicationException("Could not find a the specific version");

                // FileDataSize must be present and defined. A version row without it fails with
                // its own exception instead of skipping the check.
                vItemSizeOut = thisVersion.toValue("FileDataSize");

                if( vItemSizeOut!=null && vItemSizeOut.isDefined())
                {
                    int versionItemSize = vItemSizeOut.toInteger();
                    FileInfo info = new FileInfo(FilePath);
                    // For example, a server size of 4096 against a 4000-byte file throws here; the
                    // outer catch logs and rethrows, and the caller retries the whole download.
                    if (versionItemSize != info.Length)
                    {
                        throw new ApplicationException(string.Format("Downloaded file size ({0}) differs form the file size got from LiveLink ({1})", info.Length, versionItemSize));
                    }
                }
                else
                {
                    throw new ApplicationException("Failed to get the Item Size form LiveLink Server");
                }
                /***********************************************/
                try
                {
                    // The status read runs under the _documents lock only. Any exception from it
                    // is logged and swallowed and 0 is returned, so once the file has passed the
                    // size check the download counts as done.
                    lock (_documents)
                    {
                        return _llsession.getStatus();
                    }
                }
                catch (Exception ex)
                {
                    Log.WriteLine(LogName, "Failed to get status form the LLSession. Ignore and continue.", ex);
                    return 0;
                }
            }
            catch(Exception ex)
            {
                // Every failure above, including the verification exceptions, is logged with the
                // item and version and rethrown unchanged, leaving the retry decision to
                // ConcreteFetchVersion.
                Log.WriteLine(LogName, "Error in FetchVersion2 (RemoteCache) for Item {0} - Version {1}", NodeID, VersionID, ex);
                throw;
            }
        }

        /// <summary>
        /// Downloads one version to FilePath, picking the LAPI path or the hand-built path by
        /// UseRCFetch, with the shared retry rules.
        /// </summary>
        public int FetchVersion(int VolumeID, int NodeID, int VersionID, string FilePath)
        {
            return ConcreteFetchVersion(VolumeID, NodeID, VersionID, FilePath, 0);
        }
        private int ConcreteFetchVersion(int VolumeID, int NodeID, int VersionID, string FilePath, int tryNumber)
        {
            int res;
            try
            {
                // UseRCFetch is read on each attempt, so a change between retries switches the
                // path for the next attempt.
                if (!UseRCFetch)
                {
                    lock (_llsession)
                    {
                        lock (_documents)
                        {
                            res = _documents.FetchVersion(VolumeID, NodeID, VersionID, FilePath);
                        }
                    }
                }
                else
                {
                    // No locks are taken here because FetchVersion2 takes the ones it needs
                    // itself.
                    res = FetchVersion2(VolumeID, NodeID, VersionID, FilePath);
                }
                return res;
            }
            catch (LLIOException e)
            {
                Log.WriteLine(LogLevel.Error, LogName, "Failed retrieving Fetch Version; VolumeID : {0}, NodeID : {1}, VersionID : {2}", VolumeID, NodeID, VersionID, e);
                throw new StopExportException(e.Message, e);
            }
            catch (Exception ex)
            {
                if (tryNumber <= MAXTRYNUMBER)   //if there are Exceptions and the max try number is smaller that MAXTRYNUMBER
                {
                    res = ConcreteFetchVersion(VolumeID, NodeID, VersionID, FilePath, ++tryNumber);
                    Log.WriteLine(LogLevel.Error, LogName, "Succeeded retrieving Fetch Version; VolumeID : {0}, NodeID : {1}, VersionID : {2}", VolumeID, NodeID, VersionID);
                    return res;
                }
                else
                {
                    Log.WriteLine(LogLevel.Error, LogName, "Failed retrieving Fetch Version; VolumeID : {0}, NodeID : {1}, VersionID : {2}", VolumeID, NodeID, VersionID, ex);
                    throw;
                }
            }
        }


        /// <summary>
        /// Builds a text audit trail for one object, one line per audit row, and returns an empty
        /// string when the server gives no defined audit value.
        /// </summary>
        public string GetObjectAuditTrail(int volumeId, int nodeId)
        {
            return ConcreteGetObjectAuditTrail(volumeId, nodeId, 0);
        }
        private string ConcreteGetObjectAuditTrail(int volumeId, int nodeId, int tryNumber)
        {
            // A fresh LLValue is made for each attempt, so a retry does not see rows left by a
            // failed earlier attempt.
            LLValue audits = new LLValue();
            try
            {
                lock (_llsession)
                {
                    lock (_documents)
                    {
                        _documents.ListObjectAudit(volumeId, nodeId, audits);
                    }
                }

                // The return code of ListObjectAudit is not checked. Only whether audits was filled
                // decides between building text and returning empty.
                if (audits.isDefined())
                {
                    StringBuilder auditTrail = new StringBuilder();
                    LLValueEnumeration auditsValues = audits.enumerateValues();
                    // Each row becomes event, date and user: an event E at date D by user U gives
                    // "E on D by U" plus a newline, with D formatted in the current culture's
                    // default DateTime form.
                    const string format = "{0} on {1} by {2}\n";
                    while (auditsValues.hasMoreElements())
                    {
                        LLValue aud = (LLValue)auditsValues.nextElement();
                        // AuditDate passes through LLValueUtil.GetValue and then
                        // LLUtils.GetDateTime. An exception from either sends the whole attempt
                        // into the retry path, and the lines already built are discarded.
                        DateTime date = LLUtils.GetDateTime(LLValueUtil.GetValue(aud, "AuditDate"));
                        string userName = LLValueUtil.GetValue(aud, "UserName");
                        string eventName = LLValueUtil.GetValue(aud, "EventDisplayName");
                        auditTrail.AppendFormat(format, eventName, date, userName);
                    }
                    return auditTrail.ToString();
                }
            }
            catch (LLIOException e)
            {
                Log.WriteLine(LogLevel.Error, LogName, "Failed retrieving AuditTrail; VolumeID: {0}, NodeID: {1}", volumeId, nodeId, e);
                throw new StopExportException(e.Message, e);
            }
            catch(Exception ex)
            {
                if (tryNumber <= MAXTRYNUMBER)
                {
                    var res = ConcreteGetObjectAuditTrail(volumeId, nodeId, ++tryNumber);
                    Log.WriteLine(LogLevel.Error, LogName, "Succeededretrieving AuditTrail; VolumeID: {0}, NodeID: {1}", volumeId, nodeId);
                    return res;
                }
                Log.WriteLine(LogLevel.Error, LogName, "Failed retrieving AuditTrail; VolumeID: {0}, NodeID: {1}", volumeId, nodeId, ex);
                throw;
            }
        
            // Reached only when audits is undefined after the call, because every other path
            // inside the try returns or throws earlier.
            return string.Empty;
        }
        

        /// <summary>
        /// Reads an object's attributes into the caller's LLValue through the shared retry chain;
        /// the result is the LAPI return code, which this class does not inspect.
        /// </summary>
        public int GetObjectAttributes(int VolumeID, int NodeID, LLValue attributes)
        {
            return ConcreteGetObjectAttributes(VolumeID, NodeID, attributes, 0);
        }
        private int ConcreteGetObjectAttributes(int VolumeID, int NodeID, LLValue attributes, int tryNumber)
        {
            int res;
            try
            {
                lock (_llsession)
                {
                    lock (_documents)
                    {
                        res = _documents.GetObjectAttributes(VolumeID, NodeID, attributes);
                    }
                }
                return res;
            }
            catch (LLIOException e)
            {
                Log.WriteLine(LogLevel.Error, LogName, "Failed retrieving Get Object Attributes; VolumeID : {0}, NodeID : {1} ", VolumeID, NodeID, e);
                throw new StopExportException(e.Message, e);
            }
            catch (Exception ex)
            {
                if (tryNumber <= MAXTRYNUMBER)   //if there are Exceptions and the max try number is smaller that MAXTRYNUMBER
                {
                    res = ConcreteGetObjectAttributes(VolumeID, NodeID, attributes, ++tryNumber);
                    Log.WriteLine(LogLevel.Error, LogName, "Succeeded retrieving Get Object Attributes; VolumeID : {0}, NodeID : {1} ", VolumeID, NodeID);
                    return res;
                }
                else
                {
                    Log.WriteLine(LogLevel.Error, LogName, "Failed retrieving Get Object Attributes; VolumeID : {0}, NodeID : {1} ", VolumeID, NodeID, ex);
                    throw;
                }
            }
        }


        /// <summary>
        /// Category-based attribute read keyed by object, category and category-version LLValues,
        /// with the same locking and retry as GetObjectAttributes; the log lines carry no IDs
        /// because the inputs are LLValues.
        /// </summary>
        public int GetObjectAttributesEx(LLValue objID, LLValue catID, LLValue catVersion)
        {
            return ConcreteGetObjectAttributesEx(objID, catID, catVersion, 0);
        }
        private int ConcreteGetObjectAttributesEx(LLValue objID, LLValue catID, LLValue catVersion, int tryNumber)
        {
            int res;
            try
            {
                lock (_llsession)
                {
                    lock (_documents)
                    {
                        res = _documents.GetObjectAttributesEx(objID, catID, catVersion);
                    }
                }
                return res;
            }
            catch (LLIOException e)
            {
                Log.WriteLine(LogLevel.Error, LogName, "Failed retrieving Get Object AttributesEx", e);
                throw new StopExportException(e.Message, e);
            }
            catch (Exception ex)
            {
                if (tryNumber <= MAXTRYNUMBER)   //if there are Exceptions and the max try number is smaller that MAXTRYNUMBER
                {
                    res = ConcreteGetObjectAttributesEx(objID, catID, catVersion, ++tryNumber);
                    Log.WriteLine(LogLevel.Error, LogName, "Succeeded retrieving Get Object AttributesEx");
                    return res;
                }
                else
                {
                    Log.WriteLine(LogLevel.Error, LogName, "Failed retrieving Get Object AttributesEx", ex);
                    throw;
                }
            }
        }


        /// <summary>
        /// Object info lookup with a five-minute sliding cache entry for each volume and node, plus
        /// a 200 ms pause between retries, which no other wrapper has.
        /// </summary>
        public int GetObjectInfo(int VolumeID, int NodeID, LLValue objInfo)
        {
            return ConcreteGetObjectInfo(VolumeID, NodeID, objInfo, 0);
        }
        private int ConcreteGetObjectInfo(int VolumeID, int NodeID, LLValue objInfo, int tryNumber)
        {
            try
            {
                int res;
                // The key holds both IDs: volume 7 and node 42 give "GetObjectInfo_7|42". The
                // cache is process-wide and the key has no server in it, so instances connected
                // elsewhere would share entries for the same IDs.
                string key = string.Format("GetObjectInfo_{0}|{1}", VolumeID, NodeID);
                LLValue val = _cache.Get(key) as LLValue;
                if (val != null)
                {
                    // A cached entry only pre-fills objInfo through its fInstance; the server call
                    // below still runs on every attempt, hit or miss.
                    objInfo.fInstance = val.fInstance;
                }
                lock (_llsession)
                {
                    lock (_documents)
                    {
                        res = _documents.GetObjectInfo(VolumeID, NodeID, objInfo);
                    }
                }
                if (res == 0)
                {
                    // Only a 0 result is cached. Cache.Add does not replace an existing key, so
                    // the stored object stays the one from the first successful call until it goes
                    // five minutes without use; the object stored is the caller's objInfo.
                    _cache.Add(key, objInfo, null, Cache.NoAbsoluteExpiration, TimeSpan.FromMinutes(5), CacheItemPriority.Normal, null);
                }
                return res;
            }
            catch (LLIOException e)
            {
                // The log includes the try number at which the I/O error happened.
                Log.WriteLine(LogLevel.Error, LogName, "Failed retrieving Object Info; VolumeID : {0}, NodeID : {1}\r\nTry #: {2}", VolumeID, NodeID, tryNumber, e);
                throw new StopExportException(e.Message, e);
            }
            catch (Exception ex)
            {
                if (tryNumber <= MAXTRYNUMBER) //if there are Exceptions and the max try number is smaller than MAXTRYNUMBER
                {
                    // Pauses 200 ms before each retry, so four retries add at most 800 ms of
                    // sleep; no success line is logged on this path.
                    Thread.Sleep(200);
                    return ConcreteGetObjectInfo(VolumeID, NodeID, objInfo, ++tryNumber);
                }
                else
                {
                    Log.WriteLine(LogLevel.Error, LogName, "Failed retrieving Object Info; VolumeID : {0}, NodeID : {1}\r\nTry #: {2}", VolumeID, NodeID, tryNumber, ex);
                    throw;
                }
            }
        }


        /// <summary>
        /// Reads an object's rights into the caller's LLValue with the shared lock order and retry
        /// rules.
        /// </summary>
        public int GetObjectRights(int VolumeID, int NodeID, LLValue rights)
        {
            return ConcreteGetObjectRights(VolumeID, NodeID, rights, 0);
        }
        private int ConcreteGetObjectRights(int VolumeID, int NodeID, LLValue rights, int tryNumber)
        {
            int res;
            try
            {
                lock (_llsession)
                {
                    lock (_documents)
                    {
                        res = _documents.GetObjectRights(VolumeID, NodeID, rights);
                    }
                }
                return res;
            }
            catch (LLIOException e)
            {
                Log.WriteLine(LogLevel.Error, LogName, "Failed retrieving Object Rights; VolumeID : {0}, NodeID : {1}", VolumeID, NodeID, e);
                throw new StopExportException(e.Message, e);
            }
            catch (Exception ex)
            {
                if (tryNumber <= MAXTRYNUMBER)   //if there are Exceptions and the max try number is smaller that MAXTRYNUMBER
                {
                    res = ConcreteGetObjectRights(VolumeID, NodeID, rights, ++tryNumber);
                    Log.WriteLine(LogLevel.Error, LogName, "Succeeded retrieving Object Rights; VolumeID : {0}, NodeID : {1}", VolumeID, NodeID);
                    return res;
                }
                else
                {
                    Log.WriteLine(LogLevel.Error, LogName, "Failed retrieving Object Rights; VolumeID : {0}, NodeID : {1}", VolumeID, NodeID, ex);
                    throw;
                }
            }
        }


        /// <summary>
        /// Writes the server-info value to the log in a readable form and never throws. Every
        /// failure, including a null _documents before Connect, is logged and swallowed.
        /// </summary>
        public void DumpServerInfo()
        {
            try
            {
                LLValue llserverinfo = new LLValue();
                // No locks are taken here, unlike in the retrying wrappers, and there is no retry.
                _documents.GetServerInfo(llserverinfo);

                StringBuilder output = new StringBuilder();

                // An assoc or record prints one "name (Type): value" line per field. Names and
                // values are walked side by side, and the loop stops when either runs out.
                if (llserverinfo.isAssoc() || llserverinfo.isRecord())
                {
                    LLNameEnumeration names = llserverinfo.enumerateNames();
                    LLValueEnumeration vals = llserverinfo.enumerateValues();

                    while (vals.hasMoreElements() && names.hasMoreElements())
                    {
                        LLValue llval = vals.nextValue();
                        string name = GetName(llval, names.nextName());
                        string value = GetValue(llval);
                        output.AppendFormat( "{0}: {1}\r\n", name, value);
                    }
                }
                else if (llserverinfo.isTable())
                {
                    // A table prints its column names once, taken from the first row, then one
                    // tab-separated line of values per row.
                    LLValueEnumeration rowsEnum = llserverinfo.enumerateValues();
                    bool firstRow = true;
                    while (rowsEnum.hasMoreElements())
                    {
                        LLValue llRow = rowsEnum.nextValue();
                        if (firstRow)
                        {
                            LLNameEnumeration names = llRow.enumerateNames();
                            while(names.hasMoreElements())
                            {
                                output.AppendFormat( "{0}\t", names.nextName());
                            }
                            output.AppendLine();
                            firstRow = false;
                        }
                        LLValueEnumeration vals = llRow.enumerateValues();
                        while (vals.hasMoreElements())
                        {
                            output.AppendFormat("{0}\t", GetValue(vals.nextValue()));
                        }
                        output.AppendLine();
                    }
                }
                else if (llserverinfo.isList())
                {
                    // A list has no names, so each element is labelled "Value" plus its type, for
                    // example "Value (Integer): 5".
                    LLValueEnumeration vals = llserverinfo.enumerateValues();
                    while (vals.hasMoreElements())
                    {
                        LLValue llval = vals.nextValue();
                        string name = GetName(llval, "Value");
                        string value = GetValue(llval);
                        output.AppendFormat("{0}: {1}\r\n", name, value);
                    }
                }
                else
                {
                    // Any other shape goes through AppendFormat with no arguments, so its text is
                    // read as a format string; a brace in it makes AppendFormat throw, and the
                    // catch below logs that.
                    output.AppendFormat(llserverinfo.ToString(), new object[0]);
                }
                // Written at Error level whatever the shape, like the other diagnostic lines in
                // this class.
                Log.WriteLine(LogLevel.Error, LogName, "ServerInfo Details:\r\n{0}", output);
            }
            catch (Exception ex)
            {
                Log.WriteLine(LogLevel.Error, LogName, "Failed dumping Server Info", ex);
            }
        }

        /// <summary>
        /// Text form of an LLValue for logging. The checks run in order and the first matching type
        /// decides; strings and every listed composite type use ToString, and a value matching none
        /// of them gives an empty string.
        /// </summary>
        private static string GetValue(LLValue llValue)
        {
            if (llValue.isBoolean())
            {
                return llValue.toBoolean().ToString();
            }
            if (llValue.isDate())
            {
                return llValue.toDate().ToString();
            }
            if (llValue.isDouble())
            {
                return llValue.toDouble().ToString();
            }
            if (llValue.isInteger())
            {
                return llValue.toInteger().ToString();
            }
            if (llValue.isString())
            {
                return llValue.ToString();
            }
            if (llValue.isAssoc() || llValue.isError() || llValue.isList() || llValue.isPoint() || llValue.isRecord() || llValue.isSet() ||llValue.isTable())
            {
                return llValue.ToString();
            }
            return String.Empty;
        }
        /// <summary>
        /// Adds the type of a scalar value to a label: an integer under "Port" becomes "Port
        /// (Integer)". Composite and unknown values keep the bare label.
        /// </summary>
        private static string GetName(LLValue llValue, string baseName)
        {
            string name = baseName;
            if (llValue.isBoolean())
            {
                name += " (Boolean)";
            }
            else if (llValue.isDate())
            {
                name += " (Date)";
            }
            else if (llValue.isDouble())
            {
                name += " (Double)";
            }
            else if (llValue.isInteger())
            {
                name += " (Integer)";
            }
            else if (llValue.isString())
            {
                name += " (String)";
            }
            return name;
        }
        
        /// <summary>
        /// Returns the UTC offset of this machine's time zone at the date the server reports, so
        /// the server's date only decides which daylight-saving period applies; any failure returns
        /// zero.
        /// </summary>
        public TimeSpan GetServerUtcOffset()
        {
            try
            {
                TimeZone currTimeZone = TimeZone.CurrentTimeZone;
                LLValue llserverinfo = new LLValue();
                _documents.GetServerInfo(llserverinfo);

                // Default when the server info has no serverDateTime entry, which gives this
                // machine's current offset.
                DateTime serverDateTime = DateTime.Now;
                LLNameEnumeration names = llserverinfo.enumerateNames();
                LLValueEnumeration vals = llserverinfo.enumerateValues();

                while (vals.hasMoreElements() && names.hasMoreElements())
                {
                    LLValue llval = vals.nextValue();
                    // Names are compared case-insensitively, and the scan stops at the first
                    // serverDateTime entry whatever its type.
                    if (String.Compare(names.nextName(), "serverDateTime", true) == 0)
                    {
                        // A string value is parsed with DateTime.Parse in the current culture;
                        // text that cannot be parsed throws and ends in the zero result.
                        if (llval.isString()) serverDateTime = DateTime.Parse(llval.ToString());
                        if (llval.isDate())
                        {
                            // A date value goes through its toGMTString text and DateTime.Parse; a
                            // parse failure here also ends in the zero result.
                            serverDateTime = DateTime.Parse(llval.toDate().toGMTString());
                        }
                        break;
                    }
                }
                return currTimeZone.GetUtcOffset(serverDateTime);
            }
            catch (Exception ex)
            {
                Log.WriteLine(LogLevel.Error, LogName, "Failed retrieving Server Info", ex);
                // Zero stands for any failure, so a caller cannot tell a failure from a real zero
                // offset.
                return new TimeSpan(0);
            }
        }

        /// <summary>
        /// Reads ServerVersion from the server info, trying a typed scan first and
        /// LLValueUtil.GetValue second; any exception yields "Unknown".
        /// </summary>
        public string GetServerVersion()
        {
            try
            {
                LLValue llserverinfo = new LLValue();
                _documents.GetServerInfo(llserverinfo);
                LLNameEnumeration names = llserverinfo.enumerateNames();
                LLValueEnumeration vals = llserverinfo.enumerateValues();

                while (vals.hasMoreElements() && names.hasMoreElements())
                {
                    LLValue llval = vals.nextValue();
                    if (String.Compare(names.nextName(), "ServerVersion", true) == 0)
                    {
                        // There is no break: if the matching entry is not a string, integer or
                        // double, the scan goes on and ends at the fallback below.
                        if (llval.isString()) return llval.ToString();

                        if (llval.isInteger()) return llval.toInteger().ToString();

                        if (llval.isDouble()) return llval.toDouble().ToString();
                        
                    }
                }
                // Name lookup through LLValueUtil, used when the scan found no ServerVersion of a
                // handled type.
                return LLValueUtil.GetValue(llserverinfo, "ServerVersion");
            }
            catch (Exception ex)
            {
                Log.WriteLine(LogLevel.Error, LogName, "Failed retrieving Server Info", ex);
                return "Unknown";
            }
        }
        
        /// <summary>
        /// Lists the attributes of the category named CatName into the caller's LLValue with the
        /// shared lock order and retry rules; the name appears in every log line.
        /// </summary>
        public int ListAttributes(string CatName, LLValue attributes)
        {
            return ConcreteListAttributes(CatName, attributes, 0);
        }
        private int ConcreteListAttributes(string CatName, LLValue attributes, int tryNumber)
        {
            int res;
            try
            {
                lock (_llsession)
                {
                    lock (_documents)
                    {
                        res = _documents.ListAttributes(CatName, attributes);
                    }
                }
                return res;
            }
            catch (LLIOException e)
            {
                Log.WriteLine(LogLevel.Error, LogName, "Failed retrieving List Attributes; CatName : {0}", CatName, e);
                throw new StopExportException(e.Message, e);
            }
            catch (Exception ex)
            {
                if (tryNumber <= MAXTRYNUMBER)   //if there are Exceptions and the max try number is smaller that MAXTRYNUMBER
                {
                    res = ConcreteListAttributes(CatName, attributes, ++tryNumber);
                    Log.WriteLine(LogLevel.Error, LogName, "Succeeded retrieving List Attributes; CatName : {0}", CatName);
                    return res;
                }
                else
                {
                    Log.WriteLine(LogLevel.Error, LogName, "Failed retrieving List Attributes; CatName : {0}", CatName, ex);
                    throw;
                }
            }
        }


        /// <summary>
        /// Lists category IDs for an object given as an LLValue, under the session and _documents
        /// locks with the shared retry rules.
        /// </summary>
        public int ListObjectCategoryIDs(LLValue objID, LLValue catIDList)
        {
            return ConcreteListObjectCategoryIDs(objID, catIDList, 0);
        }
        private int ConcreteListObjectCategoryIDs(LLValue objID, LLValue catIDList, int tryNumber)
        {
            int res;
            try
            {
                lock (_llsession)
                {
                    lock (_documents)
                    {
                        res = _documents.ListObjectCategoryIDs(objID, catIDList);
                    }
                }
                return res;
            }
            catch (LLIOException e)
            {
                Log.WriteLine(LogLevel.Error, LogName, "Failed retrieving List Object Category IDs", e);
                throw new StopExportException(e.Message, e);
            }
            catch (Exception ex)
            {
                if (tryNumber <= MAXTRYNUMBER)   //if there are Exceptions and the max try number is smaller that MAXTRYNUMBER
                {
                    res = ConcreteListObjectCategoryIDs(objID, catIDList, ++tryNumber);
                    Log.WriteLine(LogLevel.Error, LogName, "Succeeded retrieving List Object Category IDs");
                    return res;
                }
                else
                {
                    Log.WriteLine(LogLevel.Error, LogName, "Failed retrieving List Object Category IDs", ex);
                    throw;
                }
            }
        }


        /// <summary>
        /// Lists the children of a node for the given view, query and permissions value. All five
        /// inputs are logged on failure and on a retried success, and the same children LLValue
        /// goes to every attempt.
        /// </summary>
        public int ListObjects(int VolumeID, int NodeID, string ViewName, string QueryStr, int Permissions, LLValue children)
        {
            return ConcreteListObjects(VolumeID, NodeID, ViewName, QueryStr, Permissions, children, 0);
        }
        private int ConcreteListObjects(int VolumeID, int NodeID, string ViewName, string QueryStr, int Permissions, LLValue children, int tryNumber)
        {
            int res;
            try
            {
                lock (_llsession)
                {
                    lock (_documents)
                    {
                        res = _documents.ListObjects(VolumeID, NodeID, ViewName, QueryStr, Permissions, children);
                    }
                }
                return res;
            }
            catch (LLIOException e)
            {
                Log.WriteLine(LogLevel.Error, LogName, "Failed retrieving List Objects; VolumeID : {0}, NodeID : {1}, ViewName : {2}, QueryStr : {3}, Permissions : {4}",
                    VolumeID, NodeID, ViewName, QueryStr, Permissions, e);
                throw new StopExportException(e.Message, e);
            }
            catch (Exception ex)
            {
                if (tryNumber <= MAXTRYNUMBER)   //if there are Exceptions and the max try number is smaller that MAXTRYNUMBER
                {
                    res = ConcreteListObjects(VolumeID, NodeID, ViewName, QueryStr, Permissions, children, ++tryNumber);
                    Log.WriteLine(LogLevel.Error, LogName, "Succeeded retrieving List Objects; VolumeID : {0}, NodeID : {1}, ViewName : {2}, QueryStr : {3}, Permissions : {4}",
                        VolumeID, NodeID, ViewName, QueryStr, Permissions);
                    return res;
                }
                else
                {
                    Log.WriteLine(LogLevel.Error, LogName, "Failed retrieving List Objects; VolumeID : {0}, NodeID : {1}, ViewName : {2}, QueryStr : {3}, Permissions : {4}",
                        VolumeID, NodeID, ViewName, QueryStr, Permissions, ex);
                    throw;
                }
            }
        }


        /// <summary>
        /// Lists a node's versions into the caller's LLValue. FetchVersion2 calls
        /// _documents.ListVersions directly, so its check has no separate retry; a failure there
        /// retries the whole download instead.
        /// </summary>
        public int ListVersions(int VolumeID, int NodeID, LLValue versions)
        {
            return ConcreteListVersions(VolumeID, NodeID, versions, 0);
        }
        private int ConcreteListVersions(int VolumeID, int NodeID, LLValue versions, int tryNumber)
        {
            int res;
            try
            {
                lock (_llsession)
                {
                    lock (_documents)
                    {
                        res = _documents.ListVersions(VolumeID, NodeID, versions);
                    }
                }
                return res;
            }
            catch (LLIOException e)
            {
                Log.WriteLine(LogLevel.Error, LogName, "Failed retrieving List Versions; VolumeID : {0}, NodeID : {1}", VolumeID, NodeID, e);
                throw new StopExportException(e.Message, e);
            }
            catch (Exception ex)
            {
                if (tryNumber <= MAXTRYNUMBER)   //if there are Exceptions and the max try number is smaller that MAXTRYNUMBER
                {
                    res = ConcreteListVersions(VolumeID, NodeID, versions, ++tryNumber);
                    Log.WriteLine(LogLevel.Error, LogName, "Succeeded retrieving List Versions; VolumeID : {0}, NodeID : {1}", VolumeID, NodeID);
                    return res;
                }
                else
                {
                    Log.WriteLine(LogLevel.Error, LogName, "Failed retrieving List Versions; VolumeID : {0}, NodeID : {1}", VolumeID, NodeID, ex);
                    throw;
                }
            }
        }
        #endregion ILAPI_DOCUMENTS

        #region ILAPI_ATTRIBUTES


        /// <summary>
        /// Attribute calls lock _attributes instead of _documents, still after the session lock, so
        /// they are serialized with document calls only through the session lock.
        /// </summary>
        public int AttrGetInfo(LLValue catVersion, String attrName, LLValue attrPath, LLValue attrInfo)
        {
            return ConcreteAttrGetInfo(catVersion, attrName, attrPath, attrInfo, 0);
        }
        private int ConcreteAttrGetInfo(LLValue catVersion, String attrName, LLValue attrPath, LLValue attrInfo, int tryNumber)
        {
            int res;
            try
            {
                lock (_llsession)
                {
                    lock (_attributes)
                    {
                        res = _attributes.AttrGetInfo(catVersion, attrName, attrPath, attrInfo);
                    }
                }
                return res;
            }
            catch (LLIOException e)
            {
                Log.WriteLine(LogLevel.Error, LogName, "Failed retrieving attribute info. attrName : {0}", attrName, e);
                throw new StopExportException(e.Message, e);
            }
            catch (Exception ex)
            {
                if (tryNumber <= MAXTRYNUMBER)   //if there are Exceptions and the max try number is smaller that MAXTRYNUMBER
                {
                    res = ConcreteAttrGetInfo(catVersion, attrName, attrPath, attrInfo, ++tryNumber);
                    Log.WriteLine(LogLevel.Error, LogName, "Succeeded retrieving attribute info. attrName : {0}", attrName);
                    return res;
                }
                else
                {
                    Log.WriteLine(LogLevel.Error, LogName, "Failed retrieving attribute info. attrName : {0}", attrName, ex);
                    throw;
                }
            }
        }


        /// <summary>
        /// Reads the values of one attribute into attrValues; the attribute name and attrValuesType
        /// are logged on failure.
        /// </summary>
        public int AttrGetValues(LLValue catVersion, String attrName, int attrValuesType, LLValue attrValuesPath, LLValue attrValues)
        {
            return ConcreteAttrGetValues(catVersion, attrName, attrValuesType, attrValuesPath, attrValues, 0);
        }
        private int ConcreteAttrGetValues(LLValue catVersion, String attrName, int attrValuesType, LLValue attrValuesPath, LLValue attrValues, int tryNumber)
        {
            int res;
            try
            {
                lock (_llsession)
                {
                    lock (_attributes)
                    {
                        res = _attributes.AttrGetValues(catVersion, attrName, attrValuesType, attrValuesPath, attrValues);
                    }
                }
                return res;
            }
            catch (LLIOException e)
            {
                Log.WriteLine(LogLevel.Error, LogName, "Failed retrieving attribute values. attrName : {0}, attrValuesType : {1}", attrName, attrValuesType, e);
                throw new StopExportException(e.Message, e);
            }
            catch (Exception ex)
            {
                if (tryNumber <= MAXTRYNUMBER)   //if there are Exceptions and the max try number is smaller that MAXTRYNUMBER
                {
                    res = ConcreteAttrGetValues(catVersion, attrName, attrValuesType, attrValuesPath, attrValues, ++tryNumber);
                    Log.WriteLine(LogLevel.Error, LogName, "Succeeded retrieving attribute values. attrName : {0}, attrValuesType : {1}", attrName, attrValuesType);
                    return res;
                }
                else
                {
                    Log.WriteLine(LogLevel.Error, LogName, "Failed retrieving attribute values. attrName : {0}, attrValuesType : {1}", attrName, attrValuesType, ex);
                    throw;
                }
            }
        }


        /// <summary>
        /// Attribute-name listing with a ten-minute sliding cache entry for each category, category
        /// version and attribute path ID.
        /// </summary>
        public int AttrListNames(LLValue catVersion, LLValue attrPath, LLValue attrNameList)
        {
            return ConcreteAttrListNames(catVersion, attrPath, attrNameList, 0);
        }
        private int ConcreteAttrListNames(LLValue catVersion, LLValue attrPath, LLValue attrNameList, int tryNumber)
        {
            int res;
            try
            {
                // catVersion must carry a catID value with ID and Version fields. If they cannot
                // be read, the exception takes the retry path like a server failure.
                LLValue insideVal = catVersion.toValue("catID");
                int catID = insideVal.toInteger("ID");
                int catVersionNum = insideVal.toInteger("Version");
                // A null attrPath becomes 0 in the key: category 5, version 2 and no path give
                // "AttrListNames_5|2|0".
                int attreID = attrPath == null ? 0 : attrPath.toInteger("ID");
                string key = string.Format("AttrListNames_{0}|{1}|{2}", catID, catVersionNum, attreID);
                LLValue val = _cache.Get(key) as LLValue;
                if (val != null)
                {
                    // As in GetObjectInfo, a hit only pre-fills attrNameList, and the server call
                    // still runs.
                    attrNameList.fInstance = val.fInstance;
                }
                lock (_llsession)
                {
                    lock (_attributes)
                    {
                        res = _attributes.AttrListNames(catVersion, attrPath, attrNameList);
                    }
                }
                if (res == 0)
                {
                    // Ten minutes here against five for the object and user caches; Add leaves any
                    // existing entry for the key in place.
                    _cache.Add(key, attrNameList, null, Cache.NoAbsoluteExpiration, TimeSpan.FromMinutes(10), CacheItemPriority.Normal, null);
                }
                return res;
            }
            catch (LLIOException e)
            {
                Log.WriteLine(LogLevel.Error, LogName, "Failed retrieving attribute list names.", e);
                throw new StopExportException(e.Message, e);
            }
            catch (Exception ex)
            {
                if (tryNumber <= MAXTRYNUMBER)   //if there are Exceptions and the max try number is smaller that MAXTRYNUMBER
                {
                    res = ConcreteAttrListNames(catVersion, attrPath, attrNameList, ++tryNumber);
                    Log.WriteLine(LogLevel.Error, LogName, "Succeeded retrieving attribute list names.");
                    return res;
                }
                else
                {
                    Log.WriteLine(LogLevel.Error, LogName, "Failed retrieving attribute list names.", ex);
                    throw;
                }
            }
        }


        /// <summary>
        /// The one wrapper here that writes attribute values. It is retried like the reads, so a
        /// failed write is sent again with the same inputs.
        /// </summary>
        public int AttrSetValues(LLValue catVersion, String attrName, int attrValuesType, LLValue attrValuesPath, LLValue attrValues)
        {
            return ConcreteAttrSetValues(catVersion, attrName, attrValuesType, attrValuesPath, attrValues, 0);
        }
        private int ConcreteAttrSetValues(LLValue catVersion, String attrName, int attrValuesType, LLValue attrValuesPath, LLValue attrValues, int tryNumber)
        {
            int res;
            try
            {
                lock (_llsession)
                {
                    lock (_attributes)
                    {
                        res = _attributes.AttrSetValues(catVersion, attrName, attrValuesType, attrValuesPath, attrValues);
                    }
                }
                return res;
            }
            catch (LLIOException e)
            {
                Log.WriteLine(LogLevel.Error, LogName, "Failed retrieving attribute list names.", e);
                throw new StopExportException(e.Message, e);
            }
            catch (Exception ex)
            {
                if (tryNumber <= MAXTRYNUMBER)   //if there are Exceptions and the max try number is smaller that MAXTRYNUMBER
                {
                    res = ConcreteAttrSetValues(catVersion, attrName, attrValuesType, attrValuesPath, attrValues, ++tryNumber);
                    Log.WriteLine(LogLevel.Error, LogName, "Succeeded retrieving attribute list names.");
                    return res;
                }
                else
                {
                    Log.WriteLine(LogLevel.Error, LogName, "Failed retrieving attribute list names.", ex);
                    throw;
                }
            }
        }


        #endregion ILAPI_ATTRIBUTES

        #region ILAPI_USERS


        /// <summary>
        /// Gets the session user's ID through _users, taking the session lock first, with the
        /// shared retry rules.
        /// </summary>
        public int GetCurrentUserID(LLValue currentUserId)
        {
            return ConcreateGetCurrentUserID(currentUserId, 0);
        }
        private int ConcreateGetCurrentUserID(LLValue currentUserId, int tryNumber)
        {
            int res;
            try
            {
                lock (_llsession)
                {
                    lock (_users)
                    {
                        res = _users.GetCurrentUserID(currentUserId);
                    }
                }
                return res;
            }
            catch (LLIOException e)
            {
                Log.WriteLine(LogLevel.Error, LogName, "Failed retrieving current user Id.", e);
                throw new StopExportException(e.Message, e);
            }
            catch (Exception ex)
            {
                if (tryNumber <= MAXTRYNUMBER)   //if there are Exceptions and the max try number is smaller that MAXTRYNUMBER
                {
                    res = ConcreateGetCurrentUserID(currentUserId, ++tryNumber);
                    Log.WriteLine(LogLevel.Error, LogName, "Failed retrieving current user Id.");
                    return res;
                }
                else
                {
                    Log.WriteLine(LogLevel.Error, LogName, "Failed retrieving current user Id.", ex);
                    throw;
                }
            }
        }


        /// <summary>
        /// Looks up a user by name under the session and _users locks; the name appears in the log
        /// lines.
        /// </summary>
        public int GetUserInfo(String name, LLValue attributes)
        {
            return ConcreateGetUserInfo(name, attributes, 0);
        }
        private int ConcreateGetUserInfo(String name, LLValue attributes, int tryNumber)
        {
            int res;
            try
            {
                lock (_llsession)
                {
                    lock (_users)
                    {
                        res = _users.GetUserInfo(name, attributes);
                    }
                }
                return res;
            }
            catch (LLIOException e)
            {
                Log.WriteLine(LogLevel.Error, LogName, "Failed retrieving user info. Username: {0}", name, e);
                throw new StopExportException(e.Message, e);
            }
            catch (Exception ex)
            {
                if (tryNumber <= MAXTRYNUMBER)   //if there are Exceptions and the max try number is smaller that MAXTRYNUMBER
                {
                    res = ConcreateGetUserInfo(name, attributes, ++tryNumber);
                    Log.WriteLine(LogLevel.Error, LogName, "Succeeded retrieving user info. Username: {0}", name);
                    return res;
                }
                else
                {
                    Log.WriteLine(LogLevel.Error, LogName, "Failed retrieving user info. Username: {0}", name, ex);
                    throw;
                }
            }
        }


        /// <summary>
        /// Lists all users into the caller's LLValue with retries; getAllUsers below calls
        /// _users.ListUsers itself, without locks or retries.
        /// </summary>
        public int ListUsers(LLValue users)
        {
            return ConcreteListUsers(users, 0);
        }
        private int ConcreteListUsers(LLValue users, int tryNumber)
        {
            int res;
            try
            {
                lock (_llsession)
                {
                    lock (_users)
                    {
                        res = _users.ListUsers(users);
                    }
                }
                return res;
            }
            catch (LLIOException e)
            {
                Log.WriteLine(LogLevel.Error, LogName, "Failed retrieving list of users.", e);
                throw new StopExportException(e.Message, e);
            }
            catch (Exception ex)
            {
                if (tryNumber <= MAXTRYNUMBER)   //if there are Exceptions and the max try number is smaller that MAXTRYNUMBER
                {
                    res = ConcreteListUsers(users, ++tryNumber);
                    Log.WriteLine(LogLevel.Error, LogName, "Succeeded retrieving list of users.");
                    return res;
                }
                else
                {
                    Log.WriteLine(LogLevel.Error, LogName, "Failed retrieving list of users.", ex);
                    throw;
                }
            }
        }


        /// <summary>
        /// Entity lookup by numeric ID with a five-minute sliding cache entry; only a 0 result is
        /// stored.
        /// </summary>
        public int GetUserGroupOrDomainByID(int id, LLValue attributes)
        {
            return ConcreateGetUserGroupOrDomainByID(id, attributes, 0);
        }
        private int ConcreateGetUserGroupOrDomainByID(int id, LLValue attributes, int tryNumber)
        {
            int res;
            try
            {
                // One key per ID, for example "GetUserGroupOrDomainByID_1000" for ID 1000, shared
                // across instances through the process-wide cache.
                string key = String.Format("GetUserGroupOrDomainByID_{0}", id);
                LLValue val = _cache.Get(key) as LLValue;
                if (val != null)
                {
                    attributes.fInstance = val.fInstance;
                }
                lock (_llsession)
                {
                    lock (_users)
                    {
                        res = _users.GetUserGroupOrDomainByID(id, attributes);
                    }
                }
                if (res == 0)
                {
                    _cache.Add(key, attributes, null, Cache.NoAbsoluteExpiration, TimeSpan.FromMinutes(5), CacheItemPriority.Normal, null);
                }
                return res;
            }
            catch (LLIOException e)
            {
                Log.WriteLine(LogLevel.Error, LogName, "Failed retrieving entity info. Entity ID: {0}", id, e);
                throw new StopExportException(e.Message, e);
            }
            catch (Exception ex)
            {
                if (tryNumber <= MAXTRYNUMBER)   //if there are Exceptions and the max try number is smaller that MAXTRYNUMBER
                {
                    res = ConcreateGetUserGroupOrDomainByID(id, attributes, ++tryNumber);
                    Log.WriteLine(LogLevel.Error, LogName, "Succeeded retrieving entity info. Entity ID: {0}", id);
                    return res;
                }
                else
                {
                    Log.WriteLine(LogLevel.Error, LogName, "Failed retrieving entity info. Entity ID: {0}", id, ex);
                    throw;
                }
            }
        }


        /// <summary>
        /// Lists members for a member type and name into table with the shared lock order and retry
        /// rules.
        /// </summary>
        public int ListMembers(int MemberType, String Name, LLValue table)
        {
            return ConcreteListMembers(MemberType, Name, table, 0);
        }
        private int ConcreteListMembers(int MemberType, String Name, LLValue table, int tryNumber)
        {
            int res;
            try
            {
                lock (_llsession)
                {
                    lock (_users)
                    {
                        res = _users.ListMembers(MemberType, Name, table);
                    }
                }
                return res;
            }
            catch (LLIOException e)
            {
                Log.WriteLine(LogLevel.Error, LogName, "Failed retrieving list members info. MemberType : {0} , Name : {1}", MemberType, Name, e);
                throw new StopExportException(e.Message, e);
            }
            catch (Exception ex)
            {
                if (tryNumber <= MAXTRYNUMBER)   //if there are Exceptions and the max try number is smaller that MAXTRYNUMBER
                {
                    res = ConcreteListMembers(MemberType, Name, table, ++tryNumber);
                    Log.WriteLine(LogLevel.Error, LogName, "Succeeded retrieving list members info. MemberType : {0} , Name : {1}", MemberType, Name);
                    return res;
                }
                else
                {
                    Log.WriteLine(LogLevel.Error, LogName, "Failed retrieving list members info. MemberType : {0} , Name : {1}", MemberType, Name, ex);
                    throw;
                }
            }
        }

        #endregion ILAPI_USERS

        #region RM
        /// <summary>
        /// Records-management RSI details for a node. Unlike the wrappers above, the RM calls take
        /// only the session lock, build a new RecMan on the session each time, do not retry and do
        /// not convert LLIOException.
        /// </summary>
        public int GetRMGetRSIDetails(int nodeId, string rsi, LLValue retVal)
        {
            try
            {
                int llrc;
                lock (_llsession)
                {
                    var recMan = new RecMan(_llsession);
                    llrc = recMan.RMGetRSIDetails(nodeId, rsi, retVal);
                }
                return llrc;
            }
            catch (Exception)
            {
                // Logged at warning level with the node and RSI but without the exception object;
                // the exception itself is rethrown unchanged.
                Log.WriteLine(LogLevel.Warning, LogName,"Failed getting RSI Details for item '{0}' and RSI '{1}'", nodeId, rsi);
                throw;
            }
        }

        /// <summary>
        /// Records-management classification info for a node, with the same single lock and no
        /// retry as GetRMGetRSIDetails.
        /// </summary>
        public int GetRMGetClassifyInfo(int nodeId, LLValue retVal)
        {
            try
            {
                int llrc;
                lock (_llsession)
                {
                    var recMan = new RecMan(_llsession);
                    llrc = recMan.RMGetClassifyInfo(nodeId, retVal);
                }
                return llrc;
            }
            catch (Exception)
            {
                Log.WriteLine(LogLevel.Warning, LogName, "Failed getting RM information for item '{0}'", nodeId);
                throw;
            }
        }

        /// <summary>
        /// Fetches the records-management code tables into the nine LLValues passed in with one
        /// RMGetCodes call. It then turns them into a dictionary of row strings and stores that in
        /// the static RMCodes.
        /// </summary>
        public Dictionary<string, List<string>> GetRMCodes(LLValue Status, LLValue Essential, LLValue Storage, LLValue RSI, LLValue HoldType, LLValue DocXRefType, LLValue XRefVersionCode, LLValue Accession, LLValue VitalRecordCycle)
        {
            Dictionary<string, List<string>> res = null;
            try
            {
                int llrc;
                lock (_llsession)
                {
                    var recMan = new RecMan(_llsession);
                    llrc = recMan.RMGetCodes(Status, Essential, Storage, RSI, HoldType, DocXRefType, XRefVersionCode, Accession, VitalRecordCycle);
                }
                // A nonzero return code leaves res null, so null is both returned and stored in
                // RMCodes.
                if (llrc == 0)
                {
                    res = new Dictionary<string, List<string>>();

                    // Each key gets the decoded rows of the LLValue of the same name: Status,
                    // Essential, Storage, RSI, HoldType, DocXRefType, Accession and
                    // VitalRecordCycle.
                    res.Add("Status", DecodeLLTable(Status));
                    res.Add("Essential", DecodeLLTable(Essential));
                    res.Add("Storage", DecodeLLTable(Storage));
                    res.Add("RSI", DecodeLLTable(RSI));
                    res.Add("HoldType", DecodeLLTable(HoldType));
                    res.Add("DocXRefType", DecodeLLTable(DocXRefType));
                    res.Add("Accession", DecodeLLTable(Accession));
                    res.Add("VitalRecordCycle", DecodeLLTable(VitalRecordCycle));

                }
            }
            catch (Exception e)
            {
                Log.WriteLine(LogLevel.Warning, LogName, "Failed getting RM Codes.", e);
                // On failure the exception is logged at warning level and thrown, and RMCodes
                // keeps its previous value because the assignment below is skipped.
                throw e;
            }
            // This static assignment runs outside any lock, and the latest call to reach it sets
            // the value seen by all instances.
            RMCodes = res;
            return res;
        }

        /// <summary>
        /// Turns each table row into one comma-joined string of its values via GetValue; an LLValue
        /// that is not a table gives an empty list.
        /// </summary>
        public List<string> DecodeLLTable(LLValue llTable)
        {
            var res = new List<string>();
            if (llTable.isTable())
            {
                if (llTable.isTable())
                {
                    LLValueEnumeration tableActions = llTable.enumerateValues();
                    while (tableActions.hasMoreElements())
                    {
                        LLValue tableRow = tableActions.nextValue();
                        string rowStr = string.Empty;
                        LLValueEnumeration rowItems = tableRow.enumerateValues();
                        while (rowItems.hasMoreElements())
                        {
                            // Each value is prefixed with a comma and Trim removes commas from
                            // both ends: values 3 and Active give ",3,Active", then "3,Active". An
                            // empty value at either end also loses its separator.
                            rowStr += ("," + GetValue(rowItems.nextValue()));
                        }
                        res.Add(rowStr.Trim(',')); //trim is called to remove the leading comma added on the first iteration in rowItems
                    }
                }
            }
            return res;
        }

        #endregion RM


        /// <summary>
        /// Builds User entities for every user the server lists by calling _users.ListUsers
        /// directly, with no locks and no retry. A nonzero code is logged and an empty list
        /// returned.
        /// </summary>
        public List<SecurityEntity> getAllUsers()
        {
            var users = new List<SecurityEntity>();

            var llvUsers = new LLValue();
            if(_users.ListUsers(llvUsers) != 0)
            {
                Log.WriteLine(LogLevel.Error, LogName, "Failed getting users from server");
                return users;
            }


            LLValueEnumeration llvse = llvUsers.enumerateValues();
            while (llvse.hasMoreElements())
            {
                var uservalue = llvse.nextValue();
                var id = LLValueUtil.GetValue(uservalue, "Id");
                var fname = LLValueUtil.GetValue(uservalue, "FirstName");
                var lname = LLValueUtil.GetValue(uservalue, "LastName");
                var mail = LLValueUtil.GetValue(uservalue, "MailAddress");
                // "?" counts as a missing field. First name "?" and last name L give " L", trimmed
                // to "L"; both missing give an empty display name, and a "?" mail address becomes
                // empty.
                var display = String.Format("{0} {1}", fname == "?" ? "" : fname, lname == "?" ? "" : lname).Trim();

                // The account name goes to User unchanged, without the "?" check used for the
                // other fields.
                var newuser = new User(id.ToString(), LLValueUtil.GetValue(uservalue, "Name"), display, mail == "?" ? "" : mail);
                users.Add(newuser);
            }

            return users;
        }

        /// <summary>
        /// Builds Group entities from _users.ListGroups, also without locks or retry, passing an
        /// empty third argument to each Group.
        /// </summary>
        public List<SecurityEntity> getAllGroups()
        {
            var groups = new List<SecurityEntity>(); 

            var llvgroups = new LLValue();
            
            // A nonzero return code is logged and the empty list returned; the first argument is
            // passed as 1 as it stands.
            if(_users.ListGroups(1, llvgroups) != 0)
            {
                Log.WriteLine(LogLevel.Error, LogName, "Failed getting groups from server");
                return groups;
            }

            LLValueEnumeration llvse = llvgroups.enumerateValues();

            while (llvse.hasMoreElements())
            {
                var groupvalue = llvse.nextValue();
                var newgroup = new Group(LLValueUtil.GetValue(groupvalue, "Id").ToString(), LLValueUtil.GetValue(groupvalue, "Name"), "");

                groups.Add(newgroup);
            }

            return groups;
        }

        #region IDisposable Members 2

        /// <summary>
        /// Releases references through Dispose(true) and then suppresses finalization.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);// This object will be cleaned up by the Dispose method.
            GC.SuppressFinalize(this);// Take yourself off of the finalization queue  to prevent finalization code for this object from executing a second time.
        }

        /// <summary>
        /// The body runs once, guarded by _disposed. It only drops the references to the session
        /// and the three API objects and calls nothing on the session, so afterwards the wrappers
        /// fail on their null locks and getStatus returns 0.
        /// </summary>
        protected void Dispose(bool disposing)
        {
            if (!_disposed)// Check to see if Dispose has already been called.
            {
                _disposed = true;
                if (disposing)
                {
                    // When the instance never connected, the fields are already null and only
                    // _disposed changes.
                    if (_llsession != null)
                    {
                        _documents = null;
                        _attributes = null;
                        _users = null;
                        _llsession = null;
                    }
                }
            // If disposing equals false,
            // the method has been called by the runtime from inside the finalizer and you shouldn't reference other objects.
            // Only unmanaged resources can be disposed.
            // Cleanup any unmanaged resources here.
            }
        }
        #endregion

        #region PrivateMembers
        /// <summary>
        /// API objects that Connect builds on the current _llsession and replaces all together;
        /// their monitors are the second lock the wrappers take.
        /// </summary>
        LAPI_DOCUMENTS _documents;
        LAPI_ATTRIBUTES _attributes;
        LAPI_USERS _users;
        LLSession _llsession;
        /// <summary>
        /// HttpRuntime.Cache, shared by the whole process; it holds the GetObjectInfo,
        /// AttrListNames and GetUserGroupOrDomainByID entries.
        /// </summary>
        Cache _cache;
        bool _disposed;	// Flag: Has Dispose already been called?

        /// <summary>
        /// Backoff steps for Reconnect in declaration order, which IncreaseDelay relies on when it
        /// increments the value; StopWorking maps to -1 and ends the attempts.
        /// </summary>
        enum ReconnectionDelay
        {
            Short, Medium, Long, StopWorking
        }
        /// <summary>
        /// Starts at Short, the enum's default value, and is set back to Short after a successful
        /// reconnect.
        /// </summary>
        ReconnectionDelay _delay;
        #endregion

        #region Public Methods
        /// <summary>
        /// Sets the cache reference and defaults; the empty strings make Connect throw until
        /// LivelinkCGI, Server, UserName and Password are set.
        /// </summary>
        public LLSessionImpersonator()
        {
            _cache = System.Web.HttpRuntime.Cache;
            Port = 2099;
            LivelinkCGI = String.Empty;
            HttpUserName = String.Empty;
            HttpPassword = String.Empty;
            Server = String.Empty;
            UserName = String.Empty;
            Password = String.Empty;
            Port = 2099;
            UseHttpTunneling = false;
            UseRCFetch = false;
        }

        /// <summary>
        /// Creates a new session from the current properties, builds the three API objects on it
        /// and empties the whole cache. It returns whether GetServerInfo answers with 0.
        /// </summary>
        public bool Connect()
        {
            // Throws InvalidOperationException when any of the four required settings is null or
            // empty; the HTTP credentials are optional.
            if (String.IsNullOrEmpty(LivelinkCGI) || String.IsNullOrEmpty(UserName) || String.IsNullOrEmpty(Password) || String.IsNullOrEmpty(Server))
            {
                throw new InvalidOperationException();
            }

            if (UseHttpTunneling)
            {
                LLValue opt = new LLValue().setAssoc();
                // Tunneling goes over HTTPS when the CGI URL the user gave starts with https://.
                opt.add("HTTPS", LivelinkCGI.Trim().StartsWith("https://", StringComparison.OrdinalIgnoreCase) ? 1 : 0); // HTTP = 0, HTTPS = 1
                opt.add("LivelinkCGI", LivelinkCGI);
                opt.add("HTTPUserName", HttpUserName);
                opt.add("HTTPPassword", HttpPassword);
                // Any previous _llsession is replaced here without a call on it.
                _llsession = new LLSession(Server, Port, "", UserName, Password, opt);
                Log.WriteLine(LogName, "Using Http Tunneling. LiveLinkCGI: '{0}' - HTTPUser: '{1}'", LivelinkCGI, HttpUserName);
            }
            else
            {
                _llsession = new LLSession(Server, Port, "", UserName, Password);
            }
            // All three API objects are rebuilt, so none keeps a reference to an older session.
            _documents = new LAPI_DOCUMENTS(_llsession);
            _attributes = new LAPI_ATTRIBUTES(_llsession);
            _users = new LAPI_USERS(_llsession);
            try
            {
                // Clears every entry in the process-wide cache, not only this class's keys, so
                // values cached under an earlier session are not served afterwards; a failure is
                // logged as a warning and ignored.
                ClearCache();
            }
            catch (Exception ex)
            {
                Log.WriteLine(LogLevel.Warning, this, "Error encountered while clearing cache", ex);
            }
            try
            {
                LLValue serviceinfo = new LLValue();
                // The server-info call is the connection test, and only a 0 return gives true.
                return _documents.GetServerInfo(serviceinfo) == 0;
            }
            catch (LLIOException ex)
            {
                // Only LLIOException becomes false; other exceptions from the test pass to the
                // caller of Connect.
                Log.WriteLine(LogName, "Failed connecting to server", ex);
                return false;
            }
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Removes cache entries while holding a lock on the cache object; the loop ends when the
        /// cache is empty or the enumerator runs out.
        /// </summary>
        private void ClearCache()
        {
            lock (_cache)
            {
                var it = _cache.GetEnumerator();
                while (_cache.Count > 0 && it.MoveNext())
                {
                    _cache.Remove(it.Key.ToString());
                }
            }
        }

        /// <summary>
        /// Retries Connect after pauses of 60, 120 and 180 seconds, so three attempts and six
        /// minutes of sleep in all, and returns true at the first success.
        /// </summary>
        private bool Reconnect()
        {
            // Locks the instance so that only one thread at a time runs the reconnect loop on it.
            lock (this)
            {
                int delay;
                do
                {
                    // Trace: Short gives 60 seconds, a failed Connect moves to Medium (120), then
                    // Long (180), then StopWorking gives -1 and the method returns false.
                    delay = GetDelaySeconds();
                    if (delay == -1)
                    {
                        // This return leaves _delay at StopWorking, so a later Reconnect on the
                        // instance returns false at once without trying.
                        return false;
                    }
                    Log.WriteLine(LogLevel.Error, LogName, "Trying to reconnect Livelink server after : {0} seconds", delay);
                    Thread.Sleep(TimeSpan.FromSeconds(delay));
                    // Connect can also throw, for example on missing settings or a non-I/O error;
                    // such an exception leaves the loop and releases the lock.
                    if (Connect())
                    {
                        Log.WriteLine(LogLevel.Error, LogName, "Successfully reconnect to LiveLink server ");
                        _delay = ReconnectionDelay.Short;
                        return true;
                    }
                    IncreaseDelay();
                } while (delay != -1);
                _delay = ReconnectionDelay.Short;
                return false;
            }
        }
        /// <summary>
        /// Moves one step along the enum and stops at StopWorking.
        /// </summary>
        private void IncreaseDelay()
        {
            if(_delay != ReconnectionDelay.StopWorking) _delay++;
        }
        /// <summary>
        /// Maps the current step to a pause in seconds; -1 means no more attempts.
        /// </summary>
        private int GetDelaySeconds()
        {
            switch (_delay)
            {
                case ReconnectionDelay.Short:
                    return 60;
                case ReconnectionDelay.Medium:
                    return 120;
                case ReconnectionDelay.Long:
                    return 180;
                default:
                    return -1;
            }
        }
    
        #endregion


    }
}
