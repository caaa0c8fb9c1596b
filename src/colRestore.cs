using System;
using System.Collections;
using System.Drawing;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using System.Data.OleDb;
using System.Data.SqlClient;
using RBSysLibNet82;
using Microsoft.Win32;
using DartFtp;
using Dart.PowerTCP.Ftp;
using System.Data;
using System.IO;

namespace Delete.UIControls
{
    public class colRestore
    {
        /// <summary>
        /// Shared OLE DB connection used when Manager.DBType selects DB_Provider_OLEDB.
        /// InitiateConnection replaces it with a new, opened object each time it runs. Most helpers
        /// close it after their command, but a few leave it open after success.
        /// </summary>
        private OleDbConnection oleDB = null;
        /// <summary>
        /// Shared SqlConnection used when Manager.DBType selects DB_Provider_ODBC. It is handled
        /// the same way as oleDB: recreated by InitiateConnection and closed by most helpers after
        /// each command.
        /// </summary>
        private SqlConnection sqlConn = null;
        /// <summary>
        /// Path of the database file for the OLE DB provider. InitiateConnection overwrites it from
        /// Manager.DBPath and falls back to a fixed default path when that is null.
        /// </summary>
        public string _DBPath;
        /// <summary>
        /// Set to true by DownloadFile when CheckPachExistExclude finds live patches for the file,
        /// meaning the base must stay. RestoreFTP resets it to false at the start of each run and
        /// turns a true value into status 5 with a dependent-file warning.
        /// </summary>
        public bool bHandleBaseFile;
        /// <summary>
        /// True while a live patch blocks deletion. DownloadFile skips the transfer and the deletes
        /// when it is set, and Delete_From_Database then deletes nothing and returns false.
        /// CheckPachExist, CheckPachExistExclude and GetStoreName also write it as a side effect.
        /// </summary>
        public bool bPatchExist;
        /// <summary>
        /// Location flags for the current file, set by DownloadFile only in delete mode. bServer
        /// takes the first character of the entry's location string. bLocal, bCloud and bC2D end up
        /// showing whether the matching registry folder path is set.
        /// </summary>
        public bool bServer;
        public bool bLocal;
        public bool bCloud;
        public bool bC2D;
        /// <summary>
        /// Size of an existing local target file, recorded at the start of the long DownloadFile
        /// overload; 0 when that file cannot be read.
        /// </summary>
        private long lngDownloadSize;
        /// <summary>
        /// Connection string built by InitiateConnection. Delete_From_Database and
        /// Delete_From_Longpath256 open their own connections from it, so InitiateConnection must
        /// have run at least once before them.
        /// </summary>
        private string _ConnString = null;
        private int intDBType;
        private string sDBDatabase;
        private string sDBServer;
        private string sDBUser;
        private string sDBPass;
        /// <summary>
        /// Long path ID of the last row read by CheckLongPathEntry. Both CheckLongPathEntry and
        /// getStatusForDeleteCatalog reset it to 0.
        /// </summary>
        private long lngLongPathID;
        /// <summary>
        /// Files to process. Add keeps store names unique, and lngRestoreFile and dblRestoreSize
        /// track their number and total original size.
        /// </summary>
        private ArrayList mColRestore;
        /// <summary>
        /// Separate list of base files served by getNextBaseDownload. AddBaseDownload appends
        /// without a duplicate check, and Clear does not empty this list.
        /// </summary>
        private ArrayList mBaseColRestore;
        /// <summary>
        /// Sum of OrigSize over the files added. Add raises it, Remove lowers it, and Clear resets
        /// it to 0.
        /// </summary>
        private double dblRestoreSize;
        /// <summary>
        /// Byte totals fed by AddRestoredBytes and AddNotRestoredBytes. RestoreFTP adds a file's
        /// OrigSize to the not-restored total when retries run out, or when dependent patches keep
        /// the file after an otherwise successful pass.
        /// </summary>
        private double dblRestoredSize;
        private double dblNotRestoredSize;
        private long lngRestoreFile;
        /// <summary>
        /// Number of failed attempts after which RestoreFTP and RestoreBaseFTP give a file status
        /// 5. With the default of 5, an entry returns to status 0 after failures one to four and is
        /// given up on the fifth.
        /// </summary>
        private int intDownloadRetryCount = 5;
        /// <summary>
        /// Second FTP component. Only the three-argument DownloadFile and DoFTPListing use it;
        /// every other transfer goes through ftpClient.
        /// </summary>
        private FtpClass ftp;
        /// <summary>
        /// Main FTP client. The constructor creates it and attaches its handlers, and it is used
        /// for login, Get, Delete and closing the connection.
        /// </summary>
        private Ftp ftpClient;
        /// <summary>
        /// Last FTP error text. DownloadFile clears it before each attempt and fills it from the
        /// exception only if it is still empty, so text set meanwhile by ftp_Error or DoFTPListing
        /// takes precedence. ftp_Error can also set it to null.
        /// </summary>
        private string sFtpError;

        /// <summary>
        /// Login and proxy settings loaded from the registry by LoadRegValues. The timeout is in
        /// seconds, and the firewall host, login, password and port are used only when Firewall is
        /// non-zero.
        /// </summary>
        private bool gbSecuredLogin;
        private int gFTPTimeout = 0;
        private int gintFirewall = 0;
        private string gstrFWHost;
        private string gstrFWLogin;
        private string gstrFWPass;
        private int glngFWPort = 0;
        /// <summary>
        /// Remote working directory. ConnectToServer sets it to "/", and DownloadFile puts it and
        /// the subfolder in front of relative host file names.
        /// </summary>
        private string sFTPDirectory;
        private string sUsername;
        private string sPassword;
        private string sAccount;
        /// <summary>
        /// Local folder holding patch reference files, which DownloadFile deletes before a
        /// transfer; set through PatchRefPath.
        /// </summary>
        private string sPatchRefpath;
        /// <summary>
        /// Base folder. RestoreFTP and RestoreBaseFTP put downloaded files in its Cache subfolder,
        /// named as the store name plus ".zqx".
        /// </summary>
        private string sRefPath;
        /// <summary>
        /// Distinct Exchange item names, kept by AddExchangeItem and the two Remove methods.
        /// </summary>
        ArrayList ExchList = new ArrayList();

        /// <summary>
        /// Location flag string copied from the current entry by DownloadFile and read later by
        /// getStatusForDeleteCatalog. Each of its first four characters is '1' when set, for
        /// server, local, cloud and copy-to-disk in that order.
        /// </summary>
        public string strBackupLoc = "";
        /// <summary>
        /// Readable list of locations, built once by GetBackupLoc outside delete mode, for example
        /// "Local &amp; Cloud".
        /// </summary>
        public string strBackupLocLog = "";
        /// <summary>
        /// Registry folder paths of the local transfer copy and the cloud copy. DownloadFile reads
        /// them in delete mode and deletes copies found under them.
        /// </summary>
        public string strLocalTransferPath = "";
        public string strCSPath = "";
        string strC2DPath = "";
        /// <summary>
        /// Login switches. ForcePassive forces passive mode during ConnectToServer, UseAccount
        /// selects the login that sends ACCT, and SendVersion selects the handshake with a version
        /// suffix on the user name. The initial values apply only until LoadRegValues reads the
        /// registry.
        /// </summary>
        bool gbForcePassive = true;
        bool gbUseAccount = true;
        bool gbUsePassive = true;
        private bool mbLoginSendVersion = true;

        /// <summary>
        /// Concat is only written to the log. trimend holds the long path ID used in the IN list of
        /// deleteCat and is set by CheckLongPathEntry.
        /// </summary>
        string Concat = "";
        string trimend = "";
        /// <summary>
        /// Text of the server's 220 welcome reply, set by ConnectToServer and by ftp_Progress.
        /// Because it is a field, it keeps its value from one connection to the next.
        /// </summary>
        private string welcomMess;
        /// <summary>
        /// Code and text of the last reply seen by ftp_Progress.
        /// </summary>
        private string mFTPReplyCode;
        private string mFTPReplyString;

        /// <summary>
        /// Flag exposed as DownloadinProgress. RestoreFTP and RestoreBaseFTP clear it as their last
        /// step.
        /// </summary>
        private bool bDownloadProgress;

        /// <summary>
        /// Progress counters. The Increment methods raise them, the properties expose them, and
        /// Clear resets all of them.
        /// </summary>
        private long lngDownloadDoneCount;
        private long lngRestoreDoneCount;
        private long lngRErrorCount;
        private long lngDErrorCount;
        private long lngBaseDownloadCount;
        private long lngBaseDownloadDoneCount;
        private long lngBaseDownloadErrorCount;
        private long lngFileInfoCount;
        private long lngFileInfoDoneCount;
        private long lngFileInfoErrorCount;
        private long lngExtractCount;
        /// <summary>
        /// Static fields, so every colRestore instance reads and writes the same values.
        /// </summary>
        public static bool bFileNotFound = false;
        public static string sFileSelected = "";
        public static string sByteSelected = "";
        public static string bFileDeleted = "";
        public static string bByteDeleted = "";
        public static string bFileNotDeleted = "";
        public static string bByteNotDeleted = "";
        /// <summary>
        /// Entry currently being processed. RestoreFTP, RestoreBaseFTP, DownloadFile and the FTP
        /// progress handlers read and update it, so it must be set through RestoreClass before they
        /// run.
        /// </summary>
        private cRestore cCurrRestore;
        /// <summary>
        /// Folders of the local and cloud backup copies, each with an on/off switch. RestoreFTP and
        /// RestoreBaseFTP treat a file found there as already available and in some branches skip
        /// the server download.
        /// </summary>
        private string sLocalBackupDir;
        private bool bLocalBackup;
        private string sCSBackupDir;
        private bool bCSBackup;
        /// <summary>
        /// Delete-mode switch, exposed as bSwitchDelete. When it is false, files are only fetched;
        /// the server copy, the cloud and local copies and the catalogue rows are deleted only when
        /// it is true.
        /// </summary>
        private bool bDeleteFile;
        private int intBufferSize = 8192;
        /// <summary>
        /// Static running total of OrigSize over every file that the long DownloadFile overload
        /// finished without an exception, shared by all instances.
        /// </summary>
        public static double sdblCompSize = 0;
        private string strFileDownloadName;
        private byte[] bData;
        private byte[] bNewData;
        private FileStream fDownloadStream;
        public bool SFini = false;
        private Exception exBase;
        private IDictionary iData;
        private Exception exInner;
        /// <summary>
        /// Static tables that collect failed queries: Delete_From_Database and
        /// Delete_From_Longpath256 add to dtExcep, getStatusForDeleteCatalog adds to dtLocCS, and
        /// DeleteExcepQuery adds to dtDel. The ExcpQuery and Status columns are created on the
        /// first failure, and each row is stored with Status "No".
        /// </summary>
        public static DataTable dtExcep = new DataTable();
        public static bool sComp = false;
        public static DataTable dtLocCS = new DataTable();
        public static bool bSChecked = false;
        /// <summary>
        /// strExcpQuery holds the last BackupLocation update built by getStatusForDeleteCatalog, so
        /// that its failure handler can record it.
        /// </summary>
        public static string strExcepQuery;
        public static string strExcpQuery;
        public static DataTable dtDel = new DataTable();
        private static string slngfile = ""; //use this for longpath256 entry delete purpose
        /// <summary>
        /// Number of files kept because dependent patches exist. RestoreFTP raises it through
        /// patchexistcount.
        /// </summary>
        public long failedcount;
        public long reductionbytes;

        /// <summary>
        /// Creates both lists and the FTP client, and attaches the client's connection,
        /// end-of-transfer, progress and trace handlers. The handlers refer to cCurrRestore and the
        /// other fields of this instance.
        /// </summary>
        public colRestore()
        {
            mColRestore = new ArrayList();
            mBaseColRestore = new ArrayList();
            ftpClient = new Ftp();
            ftpClient.ConnectedChanged += new EventHandler(ftpClient_ConnectedChanged);
            ftpClient.EndGet += new FileEventHandler(ftpClient_EndGet);
            ftpClient.Progress += new FtpProgressEventHandler(ftpClient_Progress);
            ftpClient.Trace += new SegmentEventHandler(ftpClient_Trace);
        }
        #region properties
        public long reducedbytes
        {
            get { return reductionbytes; }
            set { reductionbytes = value; }
        }
        /// <summary>
        /// Static wrapper for bSChecked, shared by all instances.
        /// </summary>
        public static bool SChecked
        {
            get { return bSChecked; }
            set { bSChecked = value; }
        }
        /// <summary>
        /// Alias for failedcount, the count of files kept because of dependent patches.
        /// </summary>
        public long patchexistcount
        {
            get { return failedcount; }
            set { failedcount = value; }
        }
        public int Count
        {
            get { return mColRestore.Count; }
        }

        public int BaseCount
        {
            get { return mBaseColRestore.Count; }
        }

        /// <summary>
        /// Names the entry that the next RestoreFTP or RestoreBaseFTP call works on; each instance
        /// has a single current entry.
        /// </summary>
        public cRestore RestoreClass
        {
            get { return cCurrRestore; }
            set { cCurrRestore = value; }
        }

        /// <summary>
        /// Retry limit shared by RestoreFTP and RestoreBaseFTP. It is compared with each entry's
        /// own DownloadRetryCount after that count has been increased.
        /// </summary>
        public int DownloadRetryCount
        {
            get { return intDownloadRetryCount; }
            set { intDownloadRetryCount = value; }
        }

        public double RestoreSize
        {
            get { return dblRestoreSize; }
        }

        public double RestoredSize
        {
            get { return dblRestoredSize; }
        }

        public double NotRestoredSize
        {
            get { return dblNotRestoredSize; }
        }

        public long FileCount
        {
            get { return lngRestoreFile; }
        }

        public long DownloadDoneCount
        {
            get { return lngDownloadDoneCount; }
            set { lngDownloadDoneCount = value; }
        }

        public void IncrementDownloadCount()
        {
            lngDownloadDoneCount++;
        }

        public long BaseDownloadDoneCount
        {
            get { return lngBaseDownloadDoneCount; }
            set { lngBaseDownloadDoneCount = value; }
        }

        public void IncrementBaseDownloadCount()
        {
            lngBaseDownloadDoneCount++;
        }

        public long RestoreDoneCount
        {
            get { return lngRestoreDoneCount; }
            set { lngRestoreDoneCount = value; }
        }

        public void IncrementRestoreCount()
        {
            lngRestoreDoneCount++;
        }

        public long RestoreErrorCount
        {
            get { return lngRErrorCount; }
            set { lngRErrorCount = value; }
        }

        public void IncrementRestoreErrorCount()
        {
            lngRErrorCount++;
        }

        public long DownloadErrorCount
        {
            get { return lngDErrorCount; }
            set { lngDErrorCount = value; }
        }

        public string LocalBackupDir
        {
            get { return sLocalBackupDir; }
            set { sLocalBackupDir = value; }
        }
        public bool LocalBackup
        {
            get { return bLocalBackup; }
            set { bLocalBackup = value; }
        }
        public string CSBackupDir
        {
            get { return sCSBackupDir; }
            set { sCSBackupDir = value; }
        }
        public bool CSBackup
        {
            get { return bCSBackup; }
            set { bCSBackup = value; }
        }
        /// <summary>
        /// Delete mode. When it is false, DownloadFile fetches without deleting and
        /// Delete_From_Database never runs its DELETE.
        /// </summary>
        public bool bSwitchDelete
        {
            get { return bDeleteFile; }
            set { bDeleteFile = value; }
        }
        public void IncrementDownloadErrorCount()
        {
            lngDErrorCount++;
        }

        public long BaseDownloadErrorCount
        {
            get { return lngBaseDownloadErrorCount; }
            set { lngBaseDownloadErrorCount = value; }
        }

        public void IncrementBaseDownloadErrorCount()
        {
            lngBaseDownloadErrorCount++;
        }

        public bool DownloadinProgress
        {
            get { return bDownloadProgress; }
            set { bDownloadProgress = value; }
        }

        public long ExchRestoreCount()
        {
            return ExchList.Count;
        }

        public void IncrementExtractCount()
        {
            lngExtractCount++;
        }

        /// <summary>
        /// Stops at zero, so an extra decrement leaves the count at 0 instead of making it
        /// negative.
        /// </summary>
        public void DecrementExtractCount()
        {
            if (lngExtractCount > 0)
            {
                lngExtractCount--;
            }
        }

        public long ExtractCount
        {
            get { return lngExtractCount; }
            set { lngExtractCount = value; }
        }

        /// <summary>
        /// Returns the live list. RemoveAllExchangeItems replaces the list object, so a reference
        /// taken earlier keeps the old items.
        /// </summary>
        public ArrayList ExchangeList
        {
            get { return ExchList; }
            set { ExchList = value; }
        }

        /// <summary>
        /// InitiateConnection overwrites this value from Manager.DBPath, so a value set here lasts
        /// only until the next connection is built.
        /// </summary>
        public string DBPath
        {
            get { return _DBPath; }
            set { _DBPath = value; }
        }

        public string ConnectionString
        {
            get { return _ConnString; }
            set { _ConnString = value; }
        }
        #endregion

        #region Add/Remove/Retrieve Files from Collection
        /// <summary>
        /// Skips an entry whose store name is already in the list. When nothing matches,
        /// EntryByStoreName returns the last entry it scanned, so the second StoreName comparison
        /// separates a real match from that fallback. Example: the list holds A and B; adding C
        /// gets B back, B differs from C, so C is added, and the file count rises by one and the
        /// total by C.OrigSize.
        /// </summary>
        public void Add(cRestore cRest)
        {
            cRestore cRes = this.EntryByStoreName(cRest.StoreName);
            if (cRes != null)
            {
                if (cRes.StoreName != cRest.StoreName)
                {
                    mColRestore.Add(cRest);
                    lngRestoreFile++;
                    dblRestoreSize += cRest.OrigSize;
                }
            }
            else
            {
                mColRestore.Add(cRest);
                lngRestoreFile++;
                dblRestoreSize += cRest.OrigSize;
            }
        }
        #region extra code for add bytes to restore
        public void AddRestoredBytes(double dblBytes)
        {
            dblRestoredSize += dblBytes;
        }

        public void AddNotRestoredBytes(double dblBytes)
        {
            dblNotRestoredSize += dblBytes;
        }
        #endregion

        /// <summary>
        /// Appends to the base list and counts it. There is no duplicate check, and nothing here
        /// changes the main totals.
        /// </summary>
        public void AddBaseDownload(cRestore cRest)
        {
            mBaseColRestore.Add(cRest);
            lngBaseDownloadCount++;
        }

        /// <summary>
        /// Finds the first entry with the same FileName and DateStamp, lowers the file count and
        /// total size by the argument's values, and removes the argument object from the list. The
        /// break right after the removal is needed, because moving an ArrayList enumerator after
        /// the list has changed throws InvalidOperationException.
        /// </summary>
        public void Remove(cRestore cRest)
        {
            cRestore cRes = null;
            IEnumerator myEnumerator = mColRestore.GetEnumerator();
            while (myEnumerator.MoveNext())
            {
                cRes = (cRestore)myEnumerator.Current;
                if (cRes.FileName == cRest.FileName && cRes.DateStamp == cRest.DateStamp)
                {
                    lngRestoreFile--;
                    dblRestoreSize -= cRest.OrigSize;

                    mColRestore.Remove(cRest);

                    break;
                }
            }
        }

        /// <summary>
        /// Returns the entry at Index. GetEnumerator(index, count) throws
        /// ArgumentOutOfRangeException when Index is outside the list, so callers must keep 0 &lt;=
        /// Index &lt; Count.
        /// </summary>
        public cRestore EntryByIndex(int Index)
        {
            cRestore cRes = null;
            IEnumerator myEnumerator = mColRestore.GetEnumerator(Index, 1);
            if (myEnumerator.MoveNext())
                cRes = (cRestore)myEnumerator.Current;
            return cRes;
        }

        /// <summary>
        /// Matches on FileName. It returns null only for an empty list; when nothing matches in a
        /// non-empty list, cRes is left on the last entry and that entry is returned.
        /// </summary>
        public cRestore EntryByOrigName(string strFile)
        {
            cRestore cRes = null;
            IEnumerator myEnumerator = mColRestore.GetEnumerator();
            // The first MoveNext only tests that the list is not empty; Reset rewinds so that the
            // loop also sees the first entry.
            if (myEnumerator.MoveNext())
            {
                myEnumerator.Reset();
                while (myEnumerator.MoveNext())
                {
                    cRes = (cRestore)myEnumerator.Current;
                    if (cRes.FileName == strFile)
                    {
                        break;
                    }
                }
            }
            return cRes;
        }

        /// <summary>
        /// Same search on StoreName, with the same result: null for an empty list, and the last
        /// entry when a non-empty list has no match.
        /// </summary>
        public cRestore EntryByStoreName(string strName)
        {
            cRestore cRes = null;
            IEnumerator myEnumerator = mColRestore.GetEnumerator();
            if (myEnumerator.MoveNext())
            {
                myEnumerator.Reset();
                while (myEnumerator.MoveNext())
                {
                    cRes = (cRestore)myEnumerator.Current;
                    if (cRes.StoreName == strName)
                    {
                        break;
                    }
                }
            }
            return cRes;
        }

        /// <summary>
        /// Empties only the main list and resets its totals and every counter, the base-download
        /// counters included. The base list and the Exchange list keep their contents.
        /// </summary>
        public void Clear()
        {
            mColRestore.Clear();
            #region extra code added to clear bytes to restore
            lngRestoreFile = 0;
            dblRestoreSize = 0;
            lngRestoreDoneCount = 0;
            lngRErrorCount = 0;
            lngFileInfoCount = 0;
            lngFileInfoDoneCount = 0;
            lngFileInfoErrorCount = 0;
            lngExtractCount = 0;
            dblRestoredSize = 0;
            dblNotRestoredSize = 0;
            lngDownloadDoneCount = 0;
            lngDErrorCount = 0;
            lngBaseDownloadCount = 0;
            lngBaseDownloadDoneCount = 0;
            lngBaseDownloadErrorCount = 0;
            #endregion
        }
        #endregion

        #region NextFile methods for Restore
        /// <summary>
        /// Returns the first entry whose HasFullInformation is 0, or null when there is none.
        /// getNextDownload never picks such entries.
        /// </summary>
        public cRestore getNextFile()
        {
            cRestore cRes = null;
            cRestore cResAll = null;
            cRestore cResFill = null;
            IEnumerator myEnumerator = mColRestore.GetEnumerator();
            if (myEnumerator.MoveNext())
            {
                myEnumerator.Reset();
                while (myEnumerator.MoveNext())
                {
                    cRes = (cRestore)myEnumerator.Current;
                    if (cRes.HasFullInformation == 0)
                    {
                        cResFill = cRes;
                        break;
                    }
                }
            }
            if (cResFill == null && cResAll != null)
            {
                cResFill = cResAll;
            }
            return cResFill;
        }

        /// <summary>
        /// Returns the first entry waiting for work (Status 0) whose information is complete, or
        /// null when there is none. Entries that RestoreFTP sends back to status 0 for a retry
        /// appear here again.
        /// </summary>
        public cRestore getNextDownload()
        {
            cRestore cRes = null;
            cRestore cResAll = null;
            cRestore cResFill = null;
            IEnumerator myEnumerator = mColRestore.GetEnumerator();
            if (myEnumerator.MoveNext())
            {
                myEnumerator.Reset();
                while (myEnumerator.MoveNext())
                {
                    cRes = (cRestore)myEnumerator.Current;
                    if (cRes.Status == 0 && cRes.HasFullInformation > 0)
                    {
                        cResFill = cRes;
                        break;
                    }
                }
            }
            if (cResFill == null && cResAll != null)
            {
                cResFill = cResAll;
            }
            return cResFill;
        }

        /// <summary>
        /// Scans the base list for the first entry with Status 0 or 1, so an entry left in progress
        /// is handed out again; returns null when there is none.
        /// </summary>
        public cRestore getNextBaseDownload()
        {
            cRestore cRes = null;
            cRestore cResFill = null;
            IEnumerator myEnumerator = mBaseColRestore.GetEnumerator();
            if (myEnumerator.MoveNext())
            {
                myEnumerator.Reset();
                while (myEnumerator.MoveNext())
                {
                    cRes = (cRestore)myEnumerator.Current;
                    if (cRes.Status == 0 || cRes.Status == 1)
                    {
                        cResFill = cRes;
                        break;
                    }
                }
            }
            return cResFill;
        }

        /// <summary>
        /// Returns the first finished entry (Status 2) that is not already being extracted, or null
        /// when there is none.
        /// </summary>
        public cRestore getNextExtract()
        {
            cRestore cRes = null;
            cRestore cResFill = null;
            IEnumerator myEnumerator = mColRestore.GetEnumerator();
            if (myEnumerator.MoveNext())
            {
                myEnumerator.Reset();
                while (myEnumerator.MoveNext())
                {
                    cRes = (cRestore)myEnumerator.Current;
                    if (cRes.Status == 2 && !cRes.ExtractinProgress)
                    {
                        cResFill = cRes;
                        break;
                    }
                }
            }
            return cResFill;
        }
        #endregion

        #region Exchange Methods
        /// <summary>
        /// Gives the status to every entry that belongs to the given Exchange item, not only the
        /// first one.
        /// </summary>
        public void UpdateExchItems(string strExchItem, string sStatus, int intStatus)
        {
            cRestore cRestoreCurr = null;
            IEnumerator Enum = mColRestore.GetEnumerator();
            if (Enum.MoveNext())
            {
                Enum.Reset();
                while (Enum.MoveNext())
                {
                    cRestoreCurr = (cRestore)Enum.Current;
                    if (cRestoreCurr.ExchangeItem == strExchItem)
                    {
                        cRestoreCurr.SubStatus = sStatus;
                        cRestoreCurr.Status = intStatus;
                    }
                }
            }
        }

        /// <summary>
        /// Does the same for each name in the Exchange list, making one pass over the entries per
        /// name.
        /// </summary>
        public void UpdateAllExchItems(string sStatus, int intStatus)
        {
            foreach (string strExch in ExchList)
            {
                foreach (cRestore cRestoreCurr in mColRestore)
                {
                    if (cRestoreCurr.ExchangeItem == strExch)
                    {
                        cRestoreCurr.SubStatus = sStatus;
                        cRestoreCurr.Status = intStatus;
                    }
                }
            }
        }

        /// <summary>
        /// Returns the FileName of the first entry for the item, or an empty string when no entry
        /// matches.
        /// </summary>
        public string ExchStoreName(string strExchItem)
        {
            string strStoreName = "";
            foreach (cRestore cRestoreCurr in mColRestore)
            {
                if (cRestoreCurr.ExchangeItem == strExchItem)
                {
                    strStoreName = cRestoreCurr.FileName;
                    break;
                }
            }
            return strStoreName;
        }

        /// <summary>
        /// Keeps the list free of duplicates by ignoring names already present.
        /// </summary>
        public void AddExchangeItem(string strExchItem)
        {
            if (ExchList.Count > 0 && ExchList.Contains(strExchItem))
                return;

            ExchList.Add(strExchItem);
        }

        /// <summary>
        /// Returns the earliest added item, or null when the list is empty.
        /// </summary>
        public string getExchangeItem()
        {
            if (ExchList.Count > 0)
            {
                IEnumerator Enum = ExchList.GetEnumerator();
                if (Enum.MoveNext())
                    return (string)Enum.Current;
            }
            return null;
        }

        /// <summary>
        /// ArrayList.Remove drops the first equal item and does nothing when the item is absent.
        /// </summary>
        public void RemoveExchangeItem(string strExchItem)
        {
            try
            {
                if (ExchList.Count > 0)
                {
                    ExchList.Remove(strExchItem);
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Replaces the list object instead of clearing it.
        /// </summary>
        public void RemoveAllExchangeItems()
        {
            try
            {
                ExchList = new ArrayList();
            }
            catch (Exception)
            {
            }
        }
        #endregion

        /// <summary>
        /// Win32 INI access. GetPrivateProfileString copies the value, or lpDefault when the key is
        /// missing, into the buffer and truncates it to fit nSize characters including the
        /// terminator.
        /// </summary>
        [DllImport("KERNEL32.DLL", EntryPoint = "GetPrivateProfileStringW"
               , ExactSpelling = true, CharSet = CharSet.Unicode, SetLastError = true)]
        public static extern int GetPrivateProfileString(
             string lpAppName, string lpKeyName, string lpDefault, System.Text.StringBuilder lpReturnString
             , int nSize, string lpFilename);

        [DllImport("KERNEL32.DLL", EntryPoint = "WritePrivateProfileStringW"
             , ExactSpelling = true, CharSet = CharSet.Unicode, SetLastError = true)]
        public static extern int WritePrivateProfileString(
             string lpAppName, string lpKeyName, string lpString, string lpFilename);

        /// <summary>
        /// Reads one INI value with a 1024-character buffer, so a longer value comes back cut to
        /// 1023 characters. Returns the default when the key is missing and an empty string when
        /// the call throws.
        /// </summary>
        private static string GetIniFileString(string iniFile, string category, string key, string defaultValue)
        {
            string str;
            try
            {
                var szBuffer = new System.Text.StringBuilder(1024);
                GetPrivateProfileString(category, key, defaultValue, szBuffer, 1024, iniFile);
                str = szBuffer.ToString();
            }
            catch (Exception)
            {
                str = "";
            }
            return str;
        }

        /// <summary>
        /// Reports the client's Connected flag. An exception is recorded in FtpError and reported
        /// as not connected.
        /// </summary>
        public bool FTPConnected()
        {
            bool bConnected = false;
            
            try
            {
                bConnected = ftpClient.Connected;
            }
            catch (Exception ex)
            {
                sFtpError = ex.Message;
            }
            return bConnected;
        }

        public String FtpError
        {
            get { return sFtpError; }
        }

       /// <summary>
       /// Reads the login, passive, timeout and firewall settings from the program's Settings key
       /// under HKEY_LOCAL_MACHINE. The key must exist, because OpenSubKey returns null for a
       /// missing key. Values are read only when the key has at least one subkey; otherwise the
       /// fields keep their current values.
       /// </summary>
       public void LoadRegValues()
        {
            RegistryKey SoftwareKey = Registry.LocalMachine;
            RegistryKey QTIKey = SoftwareKey.OpenSubKey("Software\\Quantum Tech, Inc.\\Remote Backup\\Settings");

            if (QTIKey.SubKeyCount > 0)
            {
                // Convert.ToBoolean turns a missing value (null) into false and a non-zero DWORD
                // into true, and Convert.ToInt32 turns null into 0. UseAccount and SendVersion are
                // handled separately so that they default to true when absent.
                Object objValue = QTIKey.GetValue("ForcePassive");
                gbForcePassive = System.Convert.ToBoolean(objValue);

                objValue = QTIKey.GetValue("UseAccount");
                if (objValue == null)
                    gbUseAccount = true;
                else
                    gbUseAccount = System.Convert.ToBoolean(objValue);

                objValue = QTIKey.GetValue("SecuredLogin");
                gbSecuredLogin = System.Convert.ToBoolean(objValue);

                objValue = QTIKey.GetValue("Timeout");
                gFTPTimeout = System.Convert.ToInt32(objValue);

                objValue = QTIKey.GetValue("UsePassive");
                gbUsePassive = System.Convert.ToBoolean(objValue);

                objValue = QTIKey.GetValue("Firewall");
                gintFirewall = System.Convert.ToInt32(objValue);

                objValue = QTIKey.GetValue("SendVersion");
                if (objValue == null)
                    mbLoginSendVersion = true;
                else
                    mbLoginSendVersion = System.Convert.ToBoolean(objValue);

                // Convert.ToString turns a missing value into an empty string.
                objValue = QTIKey.GetValue("FWHost");
                gstrFWHost = System.Convert.ToString(objValue);

                objValue = QTIKey.GetValue("FWLogin");
                gstrFWLogin = System.Convert.ToString(objValue);

                objValue = QTIKey.GetValue("FWPass");
                gstrFWPass = System.Convert.ToString(objValue);

                objValue = QTIKey.GetValue("FWPort");
                glngFWPort = System.Convert.ToInt32(objValue);
            }
        }

        /// <summary>
        /// Applies the registry FTP settings. The timeout is at least 30 seconds, converted to
        /// milliseconds. The client goes through a SOCKS5 proxy when Firewall is non-zero.
        /// </summary>
        public void SetFtpProperties()
        {
            FtpProxy ftpProxy = new FtpProxy();
            // Loads the registry first so that the timeout, passive and firewall values below are
            // current. Example: Timeout 10 becomes 30 and the client gets 30000 ms; Timeout 45
            // gives 45000 ms.
            LoadRegValues();
            if (gFTPTimeout < 30)
                gFTPTimeout = 30;

            ftpClient.Timeout = gFTPTimeout * 1000;
            // ConnectToServer can later switch passive mode on regardless of this setting when
            // ForcePassive is set.
            ftpClient.Passive = gbUsePassive;
            if (gintFirewall == 0)
            {
                ftpProxy.Type = FtpProxyType.None;
                ftpProxy.Server = "";
                ftpProxy.ServerPort = 0;
                ftpProxy.Username = "";
                ftpProxy.Password = "";
            }
            else
            {
                ftpProxy.Type = FtpProxyType.Socks5;
                ftpProxy.Server = gstrFWHost;
                ftpProxy.ServerPort = glngFWPort;
                ftpProxy.Username = gstrFWLogin;
                ftpProxy.Password = gstrFWPass;
            }
            // A new proxy object is built on every call and assigned after all its fields are set.
            ftpClient.Proxy = ftpProxy;
        }

        /// <summary>
        /// Aborts the connection when one is open and returns true in every case.
        /// </summary>
        public bool Disconnect()
        {
            if (ftpClient.Connected)
            {
                ftpClient.Abort();
            }
            return true;
        }

        /// <summary>
        /// Closes and disposes the client. The constructor is the only place that creates it, so
        /// this instance cannot make FTP calls afterwards.
        /// </summary>
        public void ReleaseFTPComponent()
        {
            try
            {
                ftpClient.Close();
                ftpClient.Dispose();
            }
            catch (Exception ex)
            {
                sFtpError = ex.Message;
            }

        }

        /// <summary>
        /// Closes an open connection. Returns false and logs when closing throws.
        /// </summary>
        public bool Logout()
        {
            try
            {
                if (ftpClient.Connected)
                {
                    ftpClient.Close();
                }
                return true;
            }
            catch (Exception ex)
            {
                sFtpError = ex.Message;
                Manager.WriteLog("ERROR in logout, Error: " + sFtpError);
                return false;
            }

        }

        /// <summary>
        /// Connects and logs in, choosing one of three login paths from UseAccount and SendVersion,
        /// with the user name, password and account set through FTPUser, FTPPass and FTPAccount.
        /// Returns true once login has succeeded. Any failure, including the exception Login throws
        /// on an unexpected reply, is caught, stored in FtpError, logged and reported as false.
        /// </summary>
        public bool ConnectToServer(string strURL, int intPort)
        {
            string sUser;
            string sPass;
            long lngMilSecs;
            long lngRSecs;
            bool bok = false;
            Response FtpResponse = null;
            string sResponse = null;
            string sResponseCode = null;
            string sdigit;
            string sEncKey;
            string sEncpKey;
            string strFileLocPath = "";
            string strtokenKey = "";
            string strTokenFlag = "";
            int rc;

            cCryptoSys cs = new cCryptoSys();
            Version vVer = new Version(12, 0, 1, 0);

            try
            {
                // Finds the client database folder in the registry and reads the token switch and
                // the token from BackupSetUp.ini, section NGClient. strtokenKey first holds the
                // INI path and is then overwritten with the token. Any failure, such as a missing
                // ClientDB value, empties the token, which turns off the token step below.
                RegistryKey SoftwareKey = Registry.LocalMachine;
                RegistryKey QTIKey = SoftwareKey.OpenSubKey("Software\\Quantum Tech, Inc.\\Remote Backup\\Settings");
                strFileLocPath = QTIKey.GetValue("ClientDB").ToString();
                strtokenKey = System.IO.Path.Combine(strFileLocPath, "BackupSetUp.ini");
                strTokenFlag = GetIniFileString(strtokenKey, "NGClient", "TokenCheck", "");
                strtokenKey = GetIniFileString(strtokenKey, "NGClient", "Token", "");
            }
            catch (Exception)
            {
                strtokenKey = "";
            }


            try
            {
                // Account login with the version suffix goes through the welcome-message
                // handshake. Account login without the suffix, and plain login, skip the handshake
                // and use the four-argument Login, which sends no ACCT.
                if (gbUseAccount)
                {
                    if (mbLoginSendVersion)
                    {
                        sUser = sUsername + String.Format("$V.{0:D}.{1:D}.{2:D}", vVer.Major, vVer.Minor, vVer.Build);
                        sUser = sUsername + "$V.12.00.006";
                        

                        if (gbSecuredLogin)
                        {
                            sPass = sPassword;
                        }
                        else
                        {
                            sPass = sPassword;
                        }

                        // sdigit is the two-character marker, char 255 twice, that is searched for
                        // in the welcome text.
                        sdigit = ((char)255).ToString();
                        sdigit = sdigit + (char)255;

                        // First connect and get the Welcome message
                        // Then send the username and password
                        FtpResponse = ftpClient.RawConnect(strURL, intPort);
                        if (gbForcePassive)
                            this.ftpClient.Passive = true;

                        // Only a 220 reply updates welcomMess. Otherwise the field keeps older
                        // text, from an earlier connection or from ftp_Progress, and that text is
                        // what gets parsed below.
                        if (FtpResponse.Code == 220)
                            welcomMess = FtpResponse.Text;
                        Manager.WriteLog("gTokenstring : " + (string.IsNullOrEmpty(strtokenKey) ? "" : "********"), (int)Manager.Log_Level.Log_Trace);
                        // With no welcome text at all, the credentials are sent as they are.
                        if (welcomMess != null)
                        {
                            // rc is the position of the last two-character marker. When it is
                            // missing, the text is re-encoded as ASCII, where each byte of a
                            // non-ASCII character becomes '?', and the digits after the last "??"
                            // are parsed into rc. If that parse fails, rc stays -1.
                            rc = welcomMess.LastIndexOf(sdigit);
                            if (rc == -1)
                            {
                                try
                                {
                                    string sEncodedText = System.Text.Encoding.ASCII.GetString(System.Text.Encoding.UTF8.GetBytes(welcomMess));
                                    string sd = sEncodedText.Substring(sEncodedText.LastIndexOf("??") + 2, sEncodedText.Length - sEncodedText.LastIndexOf("??") - 2);

                                    rc = Convert.ToInt32(sd);
                                }
                                catch
                                {

                                }
                            }

                            // A non-negative rc selects the encrypting handshake.
                            if (rc >= 0)
                            {
                                try
                                {
                                    // Takes the text after the marker without its last character.
                                    // Example: a welcome text of length 20 with the marker at 10
                                    // gives Substring(12, 7), which is characters 12 to 18. An
                                    // out-of-range substring is ignored, and the ASCII fallback
                                    // below is used instead.
                                    sResponse = welcomMess.Substring(rc + 2, welcomMess.Length - rc - 3);
                                }
                                catch
                                {

                                }

                                // Falls back to the digits after the last "??" in the ASCII form
                                // of the welcome text.
                                if (String.IsNullOrEmpty(sResponse))
                                {
                                    string sEncodedText = System.Text.Encoding.ASCII.GetString(System.Text.Encoding.UTF8.GetBytes(welcomMess));
                                    string sd = sEncodedText.Substring(sEncodedText.LastIndexOf("??") + 2, sEncodedText.Length - sEncodedText.LastIndexOf("??") - 2);
                                    sResponse = sd;
                                }
                                // The number is divided by 13 with integer division, for example
                                // 1306 / 13 = 100, and the decimal text of the result is the key
                                // used to encrypt the user name and password. An "x" is appended
                                // to the encrypted user name. A non-numeric value throws, and the
                                // outer catch returns false.
                                lngMilSecs = Convert.ToInt64(sResponse);
                                lngRSecs = lngMilSecs / 13;
                                sEncKey = cs.stringEncrypt(sUser, Convert.ToString(lngRSecs)) + "x";
                                sEncpKey = cs.stringEncrypt(sPass, Convert.ToString(lngRSecs));
                                // When TokenCheck is "true" in any letter case and a token was
                                // read, the token is appended to the encrypted user name after a
                                // char 255 separator.
                                if (strTokenFlag.ToLower() == "true" && !string.IsNullOrEmpty(strtokenKey))
                                {
                                    sEncKey = sEncKey + (char)255 + strtokenKey;
                                }
                                Login(strURL, intPort, sEncKey, sEncpKey, sAccount);
                            }
                            else
                            {
                                // When the two-character marker gives nothing, a single char 255
                                // is tried. The value then starts one character after it, still
                                // without the last character, and the credentials are decrypted
                                // with DxxDecrypt instead of encrypted.
                                rc = welcomMess.LastIndexOf((char)255);
                                if (rc == -1)
                                {
                                    try
                                    {
                                        string sEncodedText = System.Text.Encoding.ASCII.GetString(System.Text.Encoding.UTF8.GetBytes(welcomMess));
                                        string sd = sEncodedText.Substring(sEncodedText.LastIndexOf("??") + 2, sEncodedText.Length - sEncodedText.LastIndexOf("??") - 2);
                                        rc = System.Convert.ToInt32(sd);
                                    }
                                    catch
                                    {

                                    }
                                }
                                if (rc >= 0)
                                {
                                    try
                                    {
                                        sResponse = welcomMess.Substring(rc + 1, welcomMess.Length - rc - 3);
                                    }
                                    catch
                                    {

                                    }
                                    if (String.IsNullOrEmpty(sResponse))
                                    {
                                        string sEncodedText = System.Text.Encoding.ASCII.GetString(System.Text.Encoding.UTF8.GetBytes(welcomMess));
                                        string sd = sEncodedText.Substring(sEncodedText.LastIndexOf("??") + 2, sEncodedText.Length - sEncodedText.LastIndexOf("??") - 2);
                                        sResponse = sd;
                                    }
                                    lngMilSecs = Convert.ToInt64(sResponse);
                                    lngRSecs = lngMilSecs / 13;
                                    sUser = cs.DxxDecrypt(sUser, Convert.ToString(lngRSecs));
                                    sPass = cs.DxxDecrypt(sPass, Convert.ToString(lngRSecs));
                                    Login(strURL, intPort, sUser, sPass, sAccount);
                                }
                                else if (rc < 0)
                                {
                                    Login(strURL, intPort, sUser, sPass, sAccount);
                                }
                            }
                        }
                        else
                        {
                            Login(strURL, intPort, sUser, sPass, sAccount);
                        }
                    }
                    else
                    {
                        if (gbSecuredLogin)
                        {
                            sUser = sUsername;
                            sPass = sPassword;
                        }
                        else
                        {
                            sUser = sUsername;
                            sPass = sPassword;
                        }
                        // Passive mode is forced before Login sends its commands.
                        if (gbForcePassive)
                            this.ftpClient.Passive = true;

                        Login(strURL, intPort, sUser, sPass);
                    }

                }
                else
                {
                    if (gbSecuredLogin)
                    {
                        sUser = sUsername;
                        sPass = sPassword;
                    }
                    else
                    {
                        sUser = sUsername;
                        sPass = sPassword;
                    }

                    if (gbForcePassive)
                        this.ftpClient.Passive = true;

                    // The path without an account closes any open connection before logging in.
                    ftpClient.Close();
                    Login(strURL, intPort, sUser, sPass);
                }

                // A fixed root is used as the working directory, so the check below always passes
                // once Login has returned.
                sFTPDirectory = "/"; // To set '/' as the Present Working Directory

                if (sFTPDirectory != "")
                    bok = true;


            }
            catch (Exception ex)
            {
                // Only the message is kept; the caller sees false and reads the reason from
                // FtpError.
                sFtpError = ex.Message;
                Manager.WriteLog("ERROR in connecting to server," + ex.Message, (int)Manager.Log_Level.Log_Standard);
            }
            return bok;
        }

        #region sendcommand
        /// <summary>
        /// Returns the raw reply text, or null when the command throws. getFtpCode turns null into
        /// a null code, which fails every reply check in Login.
        /// </summary>
        private string SendCommandToServer(string strCommand)
        {
            string strResponseCommand = null;

            try
            {
                strResponseCommand = ftpClient.SendCommand(strCommand);
            }
            catch (Exception)
            {
                strResponseCommand = null;
            }
            return strResponseCommand;
        }
        #endregion

        #region Login
        /// <summary>
        /// Sets the client's server and credentials, then drives the login by hand: REIN must
        /// answer 220, USER 331, PASS 332 and ACCT 230. Any other reply throws with the reply text,
        /// with a clearer message for 530 on ACCT. The rethrow passes only the message on to
        /// ConnectToServer.
        /// </summary>
        private bool Login(string strURL, int intPort, string sUser, string sPass, string sAcct)
        {
            string strResponseCommand = null;
            string strResponseCode = null;
            bool status = false;
            try
            {
                ftpClient.Server = strURL;
                ftpClient.ServerPort = intPort;
                ftpClient.Username = sUser;
                ftpClient.Password = sPass;
                ftpClient.Account = sAcct;

                strResponseCommand = SendCommandToServer("REIN");
                strResponseCode = getFtpCode(strResponseCommand);
                if (strResponseCode != "220")
                {
                    throw new Exception("Server did not respond Properly, Response: " + strResponseCommand);
                }
                strResponseCommand = SendCommandToServer("USER " + sUser);
                strResponseCode = getFtpCode(strResponseCommand);
                if (strResponseCode != "331")
                {
                    throw new Exception("Server did not respond Properly, Response: " + strResponseCommand);
                }
                strResponseCommand = SendCommandToServer("PASS " + sPass);
                strResponseCode = getFtpCode(strResponseCommand);
                if (strResponseCode != "332")
                {
                    throw new Exception("Server did not respond Properly, Response: " + strResponseCommand);
                }
                strResponseCommand = SendCommandToServer("ACCT " + sAcct);
                strResponseCode = getFtpCode(strResponseCommand);
                if (strResponseCode != "230")
                {
                    if (strResponseCode == "530")
                    {
                        throw new Exception("Please Check the Username, Password and Account Group. Response: " + strResponseCommand);
                    }
                    else
                        throw new Exception("Server did not respond Properly, Response: " + strResponseCommand);
                }
                // status is set before PWD and SYST, so an exception from those two is swallowed
                // by the catch and the login still counts as successful.
                status = true;
                strResponseCommand = ftpClient.SendCommand("PWD");
                strResponseCommand = ftpClient.SendCommand("SYST");
            }
            catch (Exception ex)
            {
                if (!status)
                {
                    throw new Exception(ex.Message);
                }
            }
            return status;

        }
        #endregion

        #region Login without account
        /// <summary>
        /// Same sequence without ACCT, so PASS must answer 230 directly.
        /// </summary>
        private bool Login(string strURL, int intPort, string sUser, string sPass)
        {
            string strResponseCommand = null;
            string strResponseCode = null;
            bool status = false;
            try
            {
                ftpClient.Server = strURL;
                ftpClient.ServerPort = intPort;
                ftpClient.Username = sUser;
                ftpClient.Password = sPass;

                strResponseCommand = SendCommandToServer("REIN");
                strResponseCode = getFtpCode(strResponseCommand);
                if (strResponseCode != "220")
                {
                    throw new Exception("Server did not respond Properly, Response: " + strResponseCommand);
                }
                strResponseCommand = SendCommandToServer("USER " + sUser);
                strResponseCode = getFtpCode(strResponseCommand);
                if (strResponseCode != "331")
                {
                    throw new Exception("Server did not respond Properly, Response: " + strResponseCommand);
                }
                strResponseCommand = SendCommandToServer("PASS " + sPass);
                strResponseCode = getFtpCode(strResponseCommand);
                if (strResponseCode != "230")
                {
                    throw new Exception("Server did not respond Properly, Response: " + strResponseCommand);
                }
                status = true;
                strResponseCommand = ftpClient.SendCommand("PWD");
                strResponseCommand = ftpClient.SendCommand("SYST");
            }
            catch (Exception ex)
            {
                if (!status)
                {
                    throw new Exception(ex.Message);
                }
            }
            return status;


        }
        #endregion

        #region getFtpCode
        /// <summary>
        /// Returns the three-character reply code; "331 Password required" gives "331". A reply
        /// that starts with "\r" is read from position 3 instead of 0, skipping three leading
        /// characters. A reply too short for the substring makes Substring throw, which is logged
        /// and gives null, the same result as a null reply.
        /// </summary>
        private string getFtpCode(string sReply)
        {
            string sCode = null;
            try
            {
                if (sReply != null)
                {
                    if (sReply.StartsWith("\r"))
                    {
                        sCode = sReply.Substring(3, 3);
                    }
                    else
                    {
                        sCode = sReply.Substring(0, 3);
                    }
                }
            }
            catch (Exception ex)
            {
                Manager.WriteLog("ERROR in reading FTP reply string, Reply: " + sReply + ", Error:" + ex.Message);
                sCode = null;
            }
            return sCode;
        }
        #endregion

        #region DeleteFTP deleting rbs backup files
        /// <summary>
        /// Processes cCurrRestore. It finds the file, and for differential or dependent entries
        /// also its base, in the local or cloud copy folders, or fetches it through DownloadFile,
        /// which in delete mode also removes the server and copy files. It then removes the
        /// catalogue row through Delete_From_Database and sets the entry's status, counters and
        /// retry count. bok tracks the main file, bok1 the base file and bok2 a failed base;
        /// success needs bok true and bok2 false.
        /// </summary>
        public void RestoreFTP(object obj)
        {
            Manager.WriteLog("Calling - DeleteFTP()...", (int)Manager.Log_Level.Log_Trace);
            #region Initiate Variables in the method
            string tmpfile = null;
            string sStoreName;
            string strBackpname;
            string strBaseTmpfile = null;
            bool bok = false;
            bool bok1 = false;
            bool bok2 = false;
            string strfilename_temp = null;
            // Downloaded files go to the Cache folder under RefPath, named as the store name plus
            // ".zqx".
            string sPatchRefPath = Manager.AppendBS(sRefPath) + "Cache";
            // Reset so that only the DownloadFile calls of this run can set it.
            bHandleBaseFile = false;
            #endregion
            cCurrRestore.Status = 1; // In Progress
            cCurrRestore.SubStatus = "Deleting file from server";
            #region if else block
            // A full backup with an existing base counts the main file as found (bok true) and
            // handles only the base. A full backup without a base falls through to the !bok block
            // below.
            if (cCurrRestore.PatchType == (long)PatchType.PatchType_FullBackup)
            {
                Manager.WriteLog("cCurrRestore.PatchType : 1");
                Manager.WriteLog("cCurrRestore.bBaseExists : " + cCurrRestore.bBaseExists);
                if (cCurrRestore.bBaseExists)
                {
                    Manager.WriteLog("Base File Exists .......");
                    tmpfile = cCurrRestore.BasePatchName;
                    bok = true;
                    // With dependents, the base is handled only when the dependent file is missing
                    // and a base store name is known. Otherwise nothing is fetched and the entry
                    // succeeds as it is.
                    if (cCurrRestore.HasDependentFile)
                    {
                        Manager.WriteLog("Restore Ftp() has dependent file ");
                        if (!cCurrRestore.DependentFileExists && cCurrRestore.bStoreName != "" && cCurrRestore.bStoreName != null)
                        {
                            sStoreName = cCurrRestore.bStoreName;
                            strBackpname = sStoreName + ".zqx";
                            strBaseTmpfile = Manager.AppendBS(sPatchRefPath) + strBackpname;
                            cCurrRestore.SubStatus = "Deleting base file from server";
                            // The copy folders are checked only when Manager.BackupLocation covers
                            // them, and here only to set flags: DownloadFile runs afterwards in
                            // every case and its result replaces bok1.
                            if (Manager.BackupLocation == "All" || Manager.BackupLocation == "Local")
                            {
                                if (bLocalBackup && System.IO.File.Exists(Path.Combine(Path.Combine(sLocalBackupDir, Manager.ReverseFS(cCurrRestore.bSubFolder)), sStoreName)))
                                {
                                    cCurrRestore.BaseLocalFile = true;
                                    bok1 = true;
                                }
                            }
                            if (Manager.BackupLocation == "All" || Manager.BackupLocation == "Cloud")
                            {
                                if (bCSBackup && System.IO.File.Exists(Path.Combine(Path.Combine(sCSBackupDir, Manager.ReverseFS(cCurrRestore.bSubFolder)), sStoreName)))
                                {
                                    cCurrRestore.BaseCSFile = true;
                                    bok1 = true;
                                }
                            }
                            if (!cCurrRestore.BaseLocalFile && !cCurrRestore.BaseCSFile)
                            {
                                Manager.WriteLog("Inside RESTORE FTP Method:3:1",(int)Manager.Log_Level.Log_Trace);
                            }
                            bok1 = DownloadFile(strBaseTmpfile, sStoreName, cCurrRestore.bSubFolder, cCurrRestore.bPrepSize, cCurrRestore.SNID, cCurrRestore.Ext, cCurrRestore.FileName);
                            Manager.WriteLog("Delayed REgion(1)... : ");

                            if (bok1 & bSwitchDelete)
                            {
                                if (Manager.DevLog.ToUpper() == "TRUE" || Manager.DevLog.ToUpper() == "DFS")
                                {
                                    Manager.WriteLog("calling - DeleteFileFromServer(1)... ",(int)Manager.Log_Level.Log_Trace);
                                }
                                
                                // Even in this base branch, Delete_From_Database is given the
                                // entry's own name, patch name, store name and long path ID.
                                if (Delete_From_Database(cCurrRestore.Ext, cCurrRestore.SubFolder, cCurrRestore.FileName, cCurrRestore.PatchName, cCurrRestore.SNID, cCurrRestore.PatchType, cCurrRestore.StoreName, cCurrRestore.lngLongPathID))
                                {
                                    Manager.WriteLog("File deleted - " + cCurrRestore.FileName);
                                }
                            }
                            // A failed base download makes the whole run fail through bok2.
                            if (!bok1)
                                bok2 = true;
                        }
                    }
                    else
                    {
                        // Without dependents, the file's store name is looked up in the catalogue
                        // and searched for in the copy folders under the entry's own SubFolder.
                        // The server download runs only when neither copy holds the file, and its
                        // local target is PatchName.
                        strfilename_temp = "";
                        strfilename_temp = GetStoreName(cCurrRestore.Ext, cCurrRestore.SubFolder, cCurrRestore.FileName, cCurrRestore.SNID);
                        sStoreName = cCurrRestore.bStoreName;
                        strBackpname = sStoreName + ".zqx";
                        strBaseTmpfile = Manager.AppendBS(sPatchRefPath) + strBackpname;
                        cCurrRestore.SubStatus = "Deleting base file from server";
                        if (Manager.BackupLocation == "All" || Manager.BackupLocation == "Local")
                        {
                            if (bLocalBackup && System.IO.File.Exists(Path.Combine(Path.Combine(sLocalBackupDir, Manager.ReverseFS(cCurrRestore.SubFolder)), strfilename_temp)))
                            {
                                cCurrRestore.BaseLocalFile = true;
                                bok1 = true;
                            }
                        }
                        if (Manager.BackupLocation == "All" || Manager.BackupLocation == "Cloud")
                        {
                            if (bCSBackup && System.IO.File.Exists(Path.Combine(Path.Combine(sCSBackupDir, Manager.ReverseFS(cCurrRestore.SubFolder)), strfilename_temp)))
                            {
                                cCurrRestore.BaseCSFile = true;
                                bok1 = true;
                            }
                        }
                        if (!cCurrRestore.BaseLocalFile && !cCurrRestore.BaseCSFile)
                        {
                            bok1 = DownloadFile(cCurrRestore.PatchName, strfilename_temp, cCurrRestore.SubFolder, cCurrRestore.bPrepSize, cCurrRestore.SNID, cCurrRestore.Ext, cCurrRestore.FileName);
                        }
                        Manager.WriteLog("Delayed REgion(2)... : ");

                        if (bok1 & bSwitchDelete)
                        {
                            if (Manager.DevLog.ToUpper() == "TRUE" || Manager.DevLog.ToUpper() == "DFS")
                            {
                                Manager.WriteLog("calling DeleteFileFromServer(2)... ",4);
                            }
                            
                            if (Delete_From_Database(cCurrRestore.Ext, cCurrRestore.SubFolder, cCurrRestore.FileName, cCurrRestore.PatchName, cCurrRestore.SNID, cCurrRestore.PatchType, cCurrRestore.StoreName, cCurrRestore.lngLongPathID))
                            {
                                Manager.WriteLog("File deleted - " + cCurrRestore.FileName);
                            }
                        }
                        if (!bok1)
                            bok2 = true;
                            
                    }
                }
            }
            else if (cCurrRestore.PatchType == (long)PatchType.PatchType_Differential && cCurrRestore.bPatchExists)
            {
                tmpfile = cCurrRestore.PatchName;
                if (cCurrRestore.bBaseExists)
                {
                    tmpfile = cCurrRestore.BasePatchName;
                    bok = true;
                }
                bok = true;
                if (!cCurrRestore.DependentFileExists && cCurrRestore.bStoreName != "" && cCurrRestore.bStoreName != null)
                {
                    sStoreName = cCurrRestore.bStoreName;
                    strBackpname = sStoreName + ".zqx";
                    strBaseTmpfile = Manager.AppendBS(sPatchRefPath) + strBackpname;
                    cCurrRestore.SubStatus = "Deleting base file from server";
                    if (Manager.BackupLocation == "All" || Manager.BackupLocation == "Local")
                    {
                        if (bLocalBackup && System.IO.File.Exists(Path.Combine(Path.Combine(sLocalBackupDir, Manager.ReverseFS(cCurrRestore.bSubFolder)), sStoreName)))
                        {
                            cCurrRestore.BaseLocalFile = true;
                            bok1 = true;
                        }
                    }
                    if (Manager.BackupLocation == "All" || Manager.BackupLocation == "Cloud")
                    {
                        if (bCSBackup && System.IO.File.Exists(Path.Combine(Path.Combine(sCSBackupDir, Manager.ReverseFS(cCurrRestore.bSubFolder)), sStoreName)))
                        {
                            cCurrRestore.BaseCSFile = true;
                            bok1 = true;
                        }
                    }
                    // The catalogue store name is looked up for the server download, which is
                    // skipped when a copy folder already holds the base.
                    strfilename_temp = "";
                    strfilename_temp = GetStoreName(cCurrRestore.Ext, cCurrRestore.SubFolder, cCurrRestore.FileName, cCurrRestore.SNID);
                    if (!cCurrRestore.BaseLocalFile && !cCurrRestore.BaseCSFile)
                    {
                        bok1 = DownloadFile(cCurrRestore.PatchName, strfilename_temp, cCurrRestore.SubFolder, cCurrRestore.bPrepSize, cCurrRestore.SNID, cCurrRestore.Ext, cCurrRestore.FileName);
                    }
                    if (bok1 & bSwitchDelete)
                    {

                        if (Manager.DevLog.ToUpper() == "TRUE" || Manager.DevLog.ToUpper() == "DFS")
                        {
                            Manager.WriteLog("calling DeleteFileFromServer(3)... ",4);
                        }

                        if (Delete_From_Database(cCurrRestore.Ext, cCurrRestore.SubFolder, cCurrRestore.FileName, cCurrRestore.PatchName, cCurrRestore.SNID, cCurrRestore.PatchType, cCurrRestore.StoreName, cCurrRestore.lngLongPathID))
                        {
                            Manager.WriteLog("File deleted - " + cCurrRestore.FileName);
                        }
                    }
                    if (!bok1)
                        bok2 = true;
                }
            }
            #endregion
            #region if bok false
            // Main-file path, used for every entry that the branches above did not count as found.
            // The store name is fetched into the Cache folder, and the copy-folder checks here
            // only set LocalFile and CSFile.
            if (!bok)
            {
                sStoreName = cCurrRestore.StoreName;
                strBackpname = sStoreName + ".zqx";
                tmpfile = Manager.AppendBS(sPatchRefPath) + strBackpname;

                if (bLocalBackup && System.IO.File.Exists(Path.Combine(Manager.AppendBS(sLocalBackupDir) + Manager.ReverseFS(cCurrRestore.SubFolder), cCurrRestore.StoreName)))
                {
                    bok = true;
                    cCurrRestore.LocalFile = true;
                }

                if (bCSBackup && System.IO.File.Exists(Path.Combine(Manager.AppendBS(sCSBackupDir) + Manager.ReverseFS(cCurrRestore.SubFolder), cCurrRestore.StoreName)))
                {
                    bok = true;
                    cCurrRestore.CSFile = true;
                }
                // Both branches make the same DownloadFile call, so bok always ends up as its
                // result.
                if (cCurrRestore.LocalFile && cCurrRestore.CSFile)
                {
                    Manager.WriteLog("Inside RESTORE FTP Method:5:1", (int)Manager.Log_Level.Log_Trace);
                    bok = DownloadFile(tmpfile, sStoreName, cCurrRestore.SubFolder, cCurrRestore.PrepSize, cCurrRestore.SNID, cCurrRestore.Ext, cCurrRestore.FileName);
                }
                else
                {
                    bok = DownloadFile(tmpfile, sStoreName, cCurrRestore.SubFolder, cCurrRestore.PrepSize, cCurrRestore.SNID, cCurrRestore.Ext, cCurrRestore.FileName);
                }
                if (bok & bSwitchDelete)
                {

                    if (Manager.DevLog.ToUpper() == "TRUE" || Manager.DevLog.ToUpper() == "DFS")
                    {
                        Manager.WriteLog("calling DeleteFileFromServer(4)... ",(int)Manager.Log_Level.Log_Trace);
                    }
                    
                    if (Delete_From_Database(cCurrRestore.Ext, cCurrRestore.SubFolder, cCurrRestore.FileName, cCurrRestore.PatchName, cCurrRestore.SNID, cCurrRestore.PatchType, cCurrRestore.StoreName, cCurrRestore.lngLongPathID))
                    {
                        Manager.WriteLog("File deleted - " + cCurrRestore.FileName);
                    }
                }
                // Differential or dependent entries without an existing base also need the base,
                // fetched by bStoreName and bSubFolder. With no base store name, bok1 is set to
                // false but bok2 is not, so the outcome then depends on the main file alone.
                if (cCurrRestore.PatchType == (long)PatchType.PatchType_Differential || cCurrRestore.HasDependentFile)
                {
                    if (!cCurrRestore.bBaseExists)
                    {
                        {
                            if (cCurrRestore.bStoreName != "" && cCurrRestore.bStoreName != null)
                            {
                                sStoreName = cCurrRestore.bStoreName;
                                strBackpname = sStoreName + ".zqx";
                                strBaseTmpfile = Manager.AppendBS(sPatchRefPath) + strBackpname;
                                cCurrRestore.SubStatus = "Deleting base file from server";

                                if (bLocalBackup && System.IO.File.Exists(Path.Combine(Manager.AppendBS(sLocalBackupDir) + Manager.ReverseFS(cCurrRestore.bSubFolder), sStoreName)))
                                {
                                    bok1 = true;
                                    cCurrRestore.BaseLocalFile = true;
                                }
                                if (bCSBackup && System.IO.File.Exists(Path.Combine(Manager.AppendBS(sCSBackupDir) + Manager.ReverseFS(cCurrRestore.bSubFolder), sStoreName)))
                                {
                                    bok1 = true;
                                    cCurrRestore.BaseCSFile = true;
                                }
                                // As above, both branches download, so the copy-folder checks only
                                // set the BaseLocalFile and BaseCSFile flags.
                                if (!cCurrRestore.BaseLocalFile && !cCurrRestore.BaseCSFile)
                                {
                                    Manager.WriteLog("Inside RESTORE FTP Method:1");
                                    bok1 = DownloadFile(strBaseTmpfile, sStoreName, cCurrRestore.bSubFolder, cCurrRestore.bPrepSize, cCurrRestore.SNID, cCurrRestore.Ext, cCurrRestore.FileName);
                                }
                                else
                                {
                                    Manager.WriteLog("Inside RESTORE FTP Method:2");
                                    bok1 = DownloadFile(strBaseTmpfile, sStoreName, cCurrRestore.bSubFolder, cCurrRestore.bPrepSize, cCurrRestore.SNID, cCurrRestore.Ext, cCurrRestore.FileName);
                                }
                                if (bok1 & bSwitchDelete)
                                {

                                    if (Manager.DevLog.ToUpper() == "TRUE" || Manager.DevLog.ToUpper() == "DFS")
                                    {
                                        Manager.WriteLog("calling DeleteFileFromServer(5)... ",4);
                                    }
                                    
                                    if (Delete_From_Database(cCurrRestore.Ext, cCurrRestore.SubFolder, cCurrRestore.FileName, cCurrRestore.PatchName, cCurrRestore.SNID, cCurrRestore.PatchType, cCurrRestore.StoreName, cCurrRestore.lngLongPathID))
                                    {
                                        Manager.WriteLog("File deleted - " + cCurrRestore.FileName);
                                    }
                                }
                                if (!bok1)
                                    bok2 = true;
                            }
                            else
                            {
                                bok1 = false;
                            }
                        }
                    }
                }
            }
            #endregion
            #region if bok is true
            // Success counts the download. The file is then either marked done, or, when
            // DownloadFile found live patches (bHandleBaseFile), counted in patchexistcount, as a
            // restore error and as not-restored bytes, and given status 5.
            if (bok && !bok2)
            {
                if (Manager.DevLog.ToUpper() == "TRUE" || Manager.DevLog.ToUpper() == "DFS")
                {
                    Manager.WriteLog( "RestoreFTP Fail Handle 1",(int)Manager.Log_Level.Log_Trace);
                }
                
                IncrementDownloadCount();
                if (!bHandleBaseFile)
                {
                    Manager.WriteLog("Restore Ftp(obj) : Patch Not Exists ");
                    cCurrRestore.SubStatus = "File deleted from server.";
                    cCurrRestore.Status = 2;
                }
                else
                {
                    patchexistcount = patchexistcount + 1;
                    Manager.WriteLog("PPatch Exist count:" + patchexistcount.ToString());
                    Manager.WriteLog("Restore Ftp(obj) : patch file exists ");
                    cCurrRestore.SubStatus = "WARNING: Dependent file exist(s).";
                    IncrementRestoreErrorCount();
                    AddNotRestoredBytes(cCurrRestore.OrigSize);
                    cCurrRestore.Status = 5;
                }
            }
            #endregion
            #region The Else Part
            else
            {
                if (Manager.DevLog.ToUpper() == "TRUE" || Manager.DevLog.ToUpper() == "DFS")
                {
                    Manager.WriteLog( "RestoreFTP Fail Handle 2",(int)Manager.Log_Level.Log_Trace);
                }
                
                // On failure, the partial file to test is the base temp file for differential or
                // dependent entries, and tmpfile otherwise. File.Exists returns false for a null
                // path, so an entry whose base path was never built takes the second branch.
                if (cCurrRestore.PatchType == (long)PatchType.PatchType_Differential || cCurrRestore.HasDependentFile)
                {
                    strfilename_temp = strBaseTmpfile;
                }
                else
                {
                    strfilename_temp = tmpfile;
                }

                if (System.IO.File.Exists(strfilename_temp))
                {
                    if (Manager.DevLog.ToUpper() == "TRUE" || Manager.DevLog.ToUpper() == "DFS")
                    {
                        Manager.WriteLog("RestoreFTP Fail Handle 3",(int)Manager.Log_Level.Log_Trace);
                    }
                    // Retry counting. Example with DownloadRetryCount 5: attempts one to four
                    // return the entry to status 0, so getNextDownload picks it up again; the
                    // fifth reaches 5, raises the error counters and gives status 5.
                    cCurrRestore.DownloadRetryCount = cCurrRestore.DownloadRetryCount + 1;
                    if (cCurrRestore.DownloadRetryCount >= intDownloadRetryCount)
                    {
                        IncrementDownloadErrorCount();
                        IncrementRestoreErrorCount();

                        AddNotRestoredBytes(cCurrRestore.OrigSize);
                        cCurrRestore.SubStatus = "ERROR in deleting file from server.";
                        cCurrRestore.Status = 5;
                    }
                    else
                    {
                        if (Manager.DevLog.ToUpper() == "TRUE" || Manager.DevLog.ToUpper() == "DFS")
                        {
                            Manager.WriteLog("RestoreFTP Fail Handle 4",(int)Manager.Log_Level.Log_Trace);
                        }
                        // A file kept for dependent patches is not retried; it goes straight to
                        // status 5 with a warning.
                        if (!bHandleBaseFile)
                        {
                            cCurrRestore.Status = 0;
                        }
                        else
                        {
                            cCurrRestore.SubStatus = "WARNING: Dependent file exist(s).";
                            cCurrRestore.Status = 5;
                        }
                    }
                }
                else
                {
                    if (Manager.DevLog.ToUpper() == "TRUE" || Manager.DevLog.ToUpper() == "DFS")
                    {
                        Manager.WriteLog("RestoreFTP Fail Handle 5",(int)Manager.Log_Level.Log_Trace);
                    }
                    cCurrRestore.DownloadRetryCount = cCurrRestore.DownloadRetryCount + 1;
                    // In this branch, a 550 reply, which makes DownloadFile set StopDownload, also
                    // ends the retries at once.
                    if (cCurrRestore.DownloadRetryCount >= intDownloadRetryCount || cCurrRestore.StopDownload)
                    {
                        if (Manager.DevLog.ToUpper() == "TRUE" || Manager.DevLog.ToUpper() == "DFS")
                        {
                            Manager.WriteLog("RestoreFTP Fail Handle 6",(int)Manager.Log_Level.Log_Trace);
                        }
                        IncrementDownloadErrorCount();
                        IncrementRestoreErrorCount();

                        AddNotRestoredBytes(cCurrRestore.OrigSize);
                        cCurrRestore.SubStatus = "ERROR in deleting file from server.";
                        cCurrRestore.Status = 5;
                    }
                    else
                    {
                        if (Manager.DevLog.ToUpper() == "TRUE" || Manager.DevLog.ToUpper() == "DFS")
                        {
                            Manager.WriteLog("RestoreFTP Fail Handle 7",(int)Manager.Log_Level.Log_Trace);
                        }
                        cCurrRestore.Status = 0;
                        Manager.WriteLog("Delete Completed With Warning(s).");
                    }
                }
            }
            #endregion
            // Cleared on every path, after the status has been set.
            bDownloadProgress = false;
        }
        #endregion
        /// <summary>
        /// Deletes every catalogue row with the given long path ID. Like the other helpers, it
        /// creates and opens the shared connection through InitiateConnection when the field is
        /// null or not open, and closes it after the command.
        /// </summary>
        private void DeletecatLngpath(long lnglongPathID)
        {
            string strQuery = "Delete from [Catalog] Where LPathID = " + lnglongPathID;
            if (Manager.DBType == (int)DBTypes.DB_Provider_OLEDB)
            {
                OleDbCommand cmd = new OleDbCommand();
                try
                {
                    if (oleDB == null)
                    {
                        InitiateConnection();
                    }
                    if (oleDB.State != ConnectionState.Open)
                    {
                        InitiateConnection();
                    }
                    cmd.Connection = oleDB;
                    cmd.CommandText = strQuery;
                    cmd.ExecuteNonQuery();
                    oleDB.Close();
                    cmd = null;
                }
                catch (Exception ex)
                {
                    Manager.WriteLog("ERROR in DeletecatLngpath() - " + ex.Message.ToString());
                    oleDB.Close();
                    cmd = null;
                }
            }
            else if (Manager.DBType == (int)DBTypes.DB_Provider_ODBC)
            {
                SqlCommand cmd = new SqlCommand();
                try
                {
                    if (sqlConn == null)
                    {
                        InitiateConnection();
                    }
                    if (sqlConn.State != ConnectionState.Open)
                    {
                        InitiateConnection();
                    }
                    cmd.Connection = sqlConn;
                    cmd.CommandText = strQuery;
                    cmd.ExecuteNonQuery();
                    sqlConn.Close();
                    cmd = null;

                }
                catch (Exception ex)
                {
                    Manager.WriteLog("ERROR in DeletecatLngpath() - " + ex.Message.ToString());
                    sqlConn.Close();
                    cmd = null;
                }
            }
        }

        /// <summary>
        /// Returns true when at least one catalogue row matches. The OLE DB query matches on the
        /// file name only; the SQL Server query also needs the store name, extension and set ID.
        /// The name is escaped once at the top and the other values through SqlQuote. Query errors
        /// are logged and give false.
        /// </summary>
        private bool longpathID(string strFileName, string strFileExtension, string strStorName, long lngSetID)
        {
            bool blpexists = false;
            DataTable dtpath = new DataTable();
            string strGetLpath = "";
            strFileName = strFileName.Replace("'", "''");
            if (Manager.DBType == (int)DBTypes.DB_Provider_OLEDB)
            {
                strGetLpath = "Select LpathID from [Catalog] Where [Filename]=N'" + strFileName + "'";
            }
            else if (Manager.DBType == (int)DBTypes.DB_Provider_ODBC)
            {
                strGetLpath = "Select LpathID from [Catalog] Where Filename='" + strFileName + "'"
                                               + " " + "AND ([storename]= '" + SqlQuote(strStorName) + "' AND [Extension] = '" + SqlQuote(strFileExtension) + "' AND [SetNameId]= '" + lngSetID + "')";
            }                                             
        
            if (Manager.DBType == (int)DBTypes.DB_Provider_OLEDB)
            {
                OleDbCommand cmd = new OleDbCommand();

                try
                {
                    if (oleDB == null)
                    {
                        InitiateConnection();
                    }
                    if (oleDB.State != ConnectionState.Open)
                    {
                        InitiateConnection();
                    }

                    cmd.Connection = oleDB;
                    cmd.CommandText = strGetLpath; 

                    OleDbDataAdapter Adapter = new OleDbDataAdapter(cmd.CommandText, cmd.Connection);
                    Adapter.Fill(dtpath);
                    oleDB.Close();

                    cmd = null;

                    if (dtpath.Rows.Count > 0 && dtpath != null)
                    {
                        blpexists = true;
                        return blpexists;
                    }
                    else
                    {
                        blpexists = false;
                        return blpexists;
                    }
                }
                catch (Exception e)
                {
                    Manager.WriteLog("ERROR in longpathID(1) - " + e.Message.ToString());
                    oleDB.Close();
                    cmd = null;
                    blpexists = false;
                    return blpexists;
                }
            }
            else if (Manager.DBType == (int)DBTypes.DB_Provider_ODBC)
            {
                SqlCommand cmd = new SqlCommand();

                try
                {
                    if (sqlConn == null)
                    {
                        InitiateConnection();
                    }
                    if (sqlConn.State != ConnectionState.Open)
                    {
                        InitiateConnection();
                    }

                    cmd.Connection = sqlConn;
                    cmd.CommandText = strGetLpath;


                    SqlDataAdapter Adapter = new SqlDataAdapter(cmd.CommandText, cmd.Connection);
                    Adapter.Fill(dtpath);
                    if (dtpath.Rows.Count > 0 && dtpath != null)
                    {
                        blpexists = true;
                    }
                    else
                    {
                        blpexists = false;
                    }
                    sqlConn.Close();

                    cmd = null;

                }
                catch (Exception e)
                {
                    Manager.WriteLog("ERROR in longpathID(2) - " + e.Message.ToString());
                    sqlConn.Close();
                    cmd = null;
                    blpexists = false;
                }

            }
            return blpexists;
        }

        /// <summary>
        /// Deletes the catalogue rows whose LPathID is in trimend, which CheckLongPathEntry sets to
        /// a single ID. If trimend is still empty, the IN list is empty, the command fails, and the
        /// error is only logged.
        /// </summary>
        private void deleteCat()
        {
            string strDeleteQuery = "DELETE FROM [Catalog] WHERE [LPathID] IN (" + trimend + ")";
            if (Manager.DBType == (int)DBTypes.DB_Provider_OLEDB)
            {
                OleDbCommand cmd = new OleDbCommand();
                try
                {
                    if (oleDB == null)
                    {
                        InitiateConnection();
                    }
                    if (oleDB.State != ConnectionState.Open)
                    {
                        InitiateConnection();
                    }

                    cmd.Connection = oleDB;
                    cmd.CommandText = strDeleteQuery;
                    cmd.ExecuteNonQuery();
                    oleDB.Close();
                    cmd = null;

                }
                catch (Exception ex)
                {
                    Manager.WriteLog("ERROR in deleteCat(1) - " + ex.Message.ToString());
                    oleDB.Close();
                    cmd = null;
                }
            }
            else if (Manager.DBType == (int)DBTypes.DB_Provider_ODBC)
            {
                SqlCommand cmd = new SqlCommand();
                try
                {
                    if (sqlConn == null)
                    {
                        InitiateConnection();
                    }
                    if (sqlConn.State != ConnectionState.Open)
                    {
                        InitiateConnection();
                    }
                    cmd.Connection = sqlConn;
                    cmd.CommandText = strDeleteQuery;
                    cmd.ExecuteNonQuery();
                    sqlConn.Close();
                    cmd = null;
                }
                catch (Exception ex)
                {
                    Manager.WriteLog("ERROR in deleteCat(2) - " + ex.Message.ToString());
                    sqlConn.Close();
                    cmd = null;
                }
            }
        }

        /// <summary>
        /// Processes only the base file of cCurrRestore. Its retry counter starts from 0 on the
        /// first fetch (status 1) and keeps counting on the retries (status 0).
        /// </summary>
        public void RestoreBaseFTP(object obj)
        {
            Manager.WriteLog("Calling RestoreBaseFTP...", (int)Manager.Log_Level.Log_Standard);
            string sStoreName;
            string tmpfile;
            string strBackpname;
            bool bok = false;
            string sPatchRefPath = Manager.AppendBS(sRefPath) + "Cache";
            bHandleBaseFile = false;
            sStoreName = cCurrRestore.bStoreName;
            strBackpname = sStoreName + ".zqx";
            tmpfile = Manager.AppendBS(sPatchRefPath) + strBackpname;
            cCurrRestore.SubStatus = "Deleting base file from server";
            if (cCurrRestore.Status == (int)Restore_Status.Restore_SubaFetching)
                cCurrRestore.DownloadRetryCount = 0;

            // A base found in either copy folder counts as available and skips the download. These
            // checks do not look at Manager.BackupLocation.
            if (bLocalBackup && System.IO.File.Exists(Path.Combine(Manager.AppendBS(sLocalBackupDir) + Manager.ReverseFS(cCurrRestore.bSubFolder), sStoreName)))
            {
                bok = true;
                cCurrRestore.BaseLocalFile = true;
            }

            if (bCSBackup && System.IO.File.Exists(Path.Combine(Manager.AppendBS(sCSBackupDir) + Manager.ReverseFS(cCurrRestore.bSubFolder), sStoreName)))
            {
                bok = true;
                cCurrRestore.BaseCSFile = true;
            }
            if (!cCurrRestore.BaseLocalFile && !cCurrRestore.BaseCSFile)
            {
                Manager.WriteLog("Inside RESTORE FTP Method:2:1");
                bok = DownloadFile(tmpfile, sStoreName, cCurrRestore.bSubFolder, cCurrRestore.bPrepSize, cCurrRestore.SNID, cCurrRestore.Ext, cCurrRestore.FileName);
            }

            Manager.WriteLog("Delayed Region (7) ",(int)Manager.Log_Level.Log_Trace);
            if (bok & bSwitchDelete)
            {
                if (Manager.DevLog.ToUpper() == "TRUE" || Manager.DevLog.ToUpper() == "DFS")
                {
                    Manager.WriteLog("calling DeleteFileFromServer(6)... ",4);
                }
                
                // The catalogue delete uses the entry's own name, patch name, store name and long
                // path ID, not its b-prefixed base fields.
                if (Delete_From_Database(cCurrRestore.Ext, cCurrRestore.SubFolder, cCurrRestore.FileName, cCurrRestore.PatchName, cCurrRestore.SNID, cCurrRestore.PatchType, cCurrRestore.StoreName, cCurrRestore.lngLongPathID))
                {
                    Manager.WriteLog("File deleted - " + cCurrRestore.FileName);
                }
            }

            // Success marks the base done (status 2). Failures are retried as in RestoreFTP,
            // except that StopDownload is not checked and both failure branches behave the same.
            if (bok)
            {
                IncrementBaseDownloadCount();
                cCurrRestore.Status = 2;
            }
            else
            {
                if (Manager.DevLog.ToUpper() == "TRUE" || Manager.DevLog.ToUpper() == "DFS")
                {
                    Manager.WriteLog( "RestoreBaseFTP Fail Handle 1",(int)Manager.Log_Level.Log_Trace);
                }
                if (System.IO.File.Exists(tmpfile))
                {
                    if (Manager.DevLog.ToUpper() == "TRUE" || Manager.DevLog.ToUpper() == "DFS")
                    {
                        Manager.WriteLog("RestoreBaseFTP Fail Handle 2",(int)Manager.Log_Level.Log_Trace);
                    }
                    cCurrRestore.DownloadRetryCount = cCurrRestore.DownloadRetryCount + 1;
                    if (cCurrRestore.DownloadRetryCount >= intDownloadRetryCount)
                    {
                        IncrementBaseDownloadErrorCount();
                        cCurrRestore.Status = 5;
                    }
                    else
                    {
                        cCurrRestore.Status = 0;
                    }
                }
                else
                {
                    if (Manager.DevLog.ToUpper() == "TRUE" || Manager.DevLog.ToUpper() == "DFS")
                    {
                        Manager.WriteLog("RestoreBaseFTP Fail Handle 3",(int)Manager.Log_Level.Log_Trace);
                    }
                    cCurrRestore.DownloadRetryCount = cCurrRestore.DownloadRetryCount + 1;
                    if (cCurrRestore.DownloadRetryCount >= intDownloadRetryCount)
                    {
                        IncrementBaseDownloadErrorCount();
                        cCurrRestore.Status = 5;
                    }
                    else
                    {
                        cCurrRestore.Status = 0;
                    }
                }
            }
            bDownloadProgress = false;
        }

        /// <summary>
        /// Resumable fetch through the ftp component. If the local file already exists, its size is
        /// compared with the size in the server listing, and an equal size returns true at once.
        /// Otherwise the transfer appends from the local size, or starts fresh when there is no
        /// local file. Returns true when the local file exists afterwards.
        /// </summary>
        private bool DownloadFile(string sDownload, string sHostFile, string sSubFolder)
        {
            long lngHostFileSize = 0;
            long lngLocalFileSize = 0;
            sFtpError = "";
            try
            {
                if (System.IO.File.Exists(sDownload))
                {
                    FileInfo fiLocalFile = new FileInfo(sDownload);
                    lngLocalFileSize = fiLocalFile.Length;

                    ListEntries Listing;
                    // An absolute host name is listed as it is; a relative one gets the working
                    // directory and subfolder in front.
                    if (sHostFile.StartsWith("/"))
                        Listing = DoFTPListing(sHostFile);
                    else
                        Listing = DoFTPListing(Manager.AppendFS(sFTPDirectory, sSubFolder) + sHostFile);

                    if (Listing != null)
                    {
                        if (Listing.Count > 0)
                        {
                            foreach (IListEntry Liste in Listing)
                            {
                                // Only a listing entry whose Name equals sHostFile is used. With
                                // no such entry the host size stays 0, which matches only an empty
                                // local file.
                                if (Liste.Name == sHostFile)
                                {
                                    lngHostFileSize = Liste.Size;

                                    // A negative size gets 2^32 added. Example: -1 becomes
                                    // 2147483647 + (-1) + 2147483647 + 2 = 4294967295. The sum is
                                    // computed as a long, so it does not overflow.
                                    if (lngHostFileSize < 0)
                                        lngHostFileSize = Int32.MaxValue + lngHostFileSize + Int32.MaxValue + 2;

                                    break;
                                }
                            }
                        }
                    }
                    if (lngHostFileSize == lngLocalFileSize)
                        return true;
                }
                else
                    lngLocalFileSize = 0;
            }
            catch (Exception)
            {
                // Any error while comparing sizes makes the transfer start again from offset 0.
                lngLocalFileSize = 0;
            }

            Object objDownload = sDownload;
            try
            {
                sFtpError = "";

                // Convert.ToInt32 throws OverflowException for an offset above Int32.MaxValue, and
                // the catch below then returns false.
                if (lngLocalFileSize > 0)
                {
                    cCurrRestore.DownloadCompleted = lngLocalFileSize;
                    ftp.StoreType = StoreConstants.AppendBinary;
                }
                else
                {
                    ftp.StoreType = StoreConstants.Binary;
                }
                // With an empty subfolder, the path is always the working directory plus the host
                // name. Otherwise an absolute host name is used directly.
                if (sSubFolder == "")
                {
                    ftp.Retrieve(Manager.AppendFS(sFTPDirectory, sSubFolder) + sHostFile, ref objDownload, Convert.ToInt32(lngLocalFileSize),
                            Convert.ToInt32(lngLocalFileSize));
                }
                else
                {
                    if (sHostFile.StartsWith("/"))
                        ftp.Retrieve(sHostFile, ref objDownload, Convert.ToInt32(lngLocalFileSize),
                            Convert.ToInt32(lngLocalFileSize));
                    else
                        ftp.Retrieve(Manager.AppendFS(sFTPDirectory, sSubFolder) + sHostFile, ref objDownload, Convert.ToInt32(lngLocalFileSize),
                            Convert.ToInt32(lngLocalFileSize));
                }
            }
            catch (Exception ex)
            {
                if (sFtpError == "")
                    sFtpError = ex.Message;
                cCurrRestore.SubStatus = sFtpError;
                Manager.WriteLog("ERROR in downloading file from server, File: " + cCurrRestore.FileName + " Error=" + sFtpError);
                return false;
            }
            // Success is judged only by the local file existing.
            if (System.IO.File.Exists(sDownload))
                return true;

            return false;

        }

        /// <summary>
        /// Lists the given path with the ftp component and returns its entries. Returns null when
        /// the component is busy (Blocked) or the listing fails; a failure also sets FtpError.
        /// </summary>
        private ListEntries DoFTPListing(string sListSpec)
        {
            ListEntries listing = null;

            try
            {
                if (!ftp.Blocked)
                {
                    ftp.List(sListSpec);
                    listing = ftp.Listing;
                }
                else
                {
                    listing = null;
                }
            }
            catch (Exception e)
            {
                listing = null;
                sFtpError = "ERROR in listing directory, Error Information: " + e.Message;
            }


            return listing;
        }

        /// <summary>
        /// Fetches one file with ftpClient to sDownload and, in delete mode, deletes it from the
        /// server and from the cloud and local copy folders. It first clears cached patch files and
        /// checks whether patches depend on this file. If a live patch exists (bPatchExist), the
        /// transfer and the deletes are skipped, but the method still returns true and RestoreFTP
        /// acts on bHandleBaseFile. Any exception is logged and gives false; dblCompSize appears
        /// only in those log lines.
        /// </summary>
        private bool DownloadFile(string sDownload, string sHostFile, string sSubFolder, double dblCompSize, long lngsetnameID, string strExtension, string strFileName)
        {
            FileInfo FI;
            string ErrorText = null;
            Dart.PowerTCP.Ftp.FtpFile ftpFile = null;
            if (Manager.DevLog.ToUpper() == "TRUE" || Manager.DevLog.ToUpper() == "DFS")
            {
                Manager.WriteLog("calling DownloadFile()...",(int)Manager.Log_Level.Log_Trace);
            }
           
            sFtpError = "";

            try
            {
                // Records the size of an existing local file in lngDownloadSize.
                if (System.IO.File.Exists(sDownload))
                {
                    FI = new FileInfo(sDownload);
                    lngDownloadSize = FI.Length;
                }
            }
            catch (Exception)
            {
                lngDownloadSize = 0;
            }

            try
            {
                ftpClient.FileType = Dart.PowerTCP.Ftp.FileType.Binary;
                // bkstorename is the full server path: the host name when it starts with "/",
                // otherwise the working directory, subfolder and host name.
                string bkstorename = sHostFile.StartsWith("/") ? sHostFile : Convert.ToString(Manager.AppendFS(sFTPDirectory, sSubFolder) + sHostFile);
                strBackupLoc = "";
                // The entry's location flag string is kept in strBackupLoc, where
                // getStatusForDeleteCatalog reads it when Delete_From_Database runs next.
                strBackupLoc = cCurrRestore.strBackupLocation;
                if (bSwitchDelete)
                {
                    if (strBackupLoc == "")
                    {
                        bServer = false;
                        bLocal = false;
                        bCloud = false;
                        bC2D = false;
                    }
                    else
                    {
                        // Example: flags "1100" with CSPath set and LocalTransferPath and C2DPath
                        // empty give bServer true, bLocal false, bCloud true and bC2D false,
                        // because only bServer keeps the flag value and the next lines replace the
                        // other three. A flag string shorter than four characters makes Substring
                        // throw, and the method returns false.
                        bServer = (strBackupLoc.Substring(0, 1).ToString() == "1") ? true : false;
                        bLocal = (strBackupLoc.Substring(1, 1).ToString() == "1") ? true : false;
                        bCloud = (strBackupLoc.Substring(2, 1).ToString() == "1") ? true : false;
                        bC2D = (strBackupLoc.Substring(3, 1).ToString() == "1") ? true : false;

                        // The three registry paths are read again on every call in delete mode.
                        strLocalTransferPath = Manager.getRegistryKey("Local Machine", @"SOFTWARE\Quantum Tech, Inc.\Remote Backup\Settings", "LocalTransferPath", "");
                        strCSPath = Manager.getRegistryKey("Local Machine", @"SOFTWARE\Quantum Tech, Inc.\Remote Backup\Settings", "CSPath", "");
                        strC2DPath = Manager.getRegistryKey("Local Machine", @"SOFTWARE\Quantum Tech, Inc.\Remote Backup\Settings", "C2DPath", "");

                        bLocal = (strLocalTransferPath != "") ? true : false;
                        bCloud = (strCSPath != "") ? true : false;
                        bC2D = (strC2DPath != "") ? true : false;
                    }
                }
                string bit_path;
                int rc1;
                string patchrefpath;
                string bitrefpathname;
                string basepath;
                string dlpath;

                // The last path segment is the store name used to look up the catalogue's patch
                // name.
                bit_path = bkstorename;
                rc1 = bit_path.LastIndexOf('/');
                bit_path = bit_path.Substring(rc1 + 1);
                bitrefpathname = temmpbitbackuppath(bit_path, strFileName, strExtension, lngsetnameID);
                Manager.WriteLog("Bit referencee patch :" + bitrefpathname,(int)Manager.Log_Level.Log_Trace);
                // A patch file with that name left in PatchRefPath is deleted before the transfer.
                if (!string.IsNullOrEmpty(bitrefpathname))
                {
                    patchrefpath = PatchRefPath + "\\" + bitrefpathname;
                    if (System.IO.File.Exists(patchrefpath))
                    {
                        System.IO.File.Delete(patchrefpath);
                    }
                }

                try
                {
                    bPatchExist = false;
                    bitrefpathname = bitrefpathname.Trim();
                    // The dependency checks run only when the catalogue gives no patch name for
                    // this store name.
                    if (String.IsNullOrEmpty(bitrefpathname))
                    {
                        Manager.WriteLog("Check for Base :" +bitrefpathname,(int)Manager.Log_Level.Log_Trace);
                        // CheckPachExist counts deleted patches and sets bPatchExist to true as a
                        // side effect when it finds any, so the flag is set back to false here:
                        // deleted patches do not keep the base. Only live patches, found by
                        // CheckPachExistExclude, block the delete and set bHandleBaseFile.
                        if (this.CheckPachExist(cCurrRestore.Ext, cCurrRestore.SubFolder, cCurrRestore.FileName, cCurrRestore.PatchName, cCurrRestore.SNID, cCurrRestore.PatchType))
                        {
                            bPatchExist = false;
                            bHandleBaseFile = false;
                            Manager.bDependentFileExist = false;
                            Manager.WriteLog("WARNING : Deleting Base File from Server - " + cCurrRestore.FileName.ToString() + ". Dependent file(patch) exist.");
                        }
                        else if (CheckPachExistExclude(cCurrRestore.Ext, cCurrRestore.SubFolder, cCurrRestore.FileName, cCurrRestore.PatchName, cCurrRestore.SNID, cCurrRestore.PatchType))
                        {
                            bPatchExist = true;
                            bHandleBaseFile = true;
                            Manager.bDependentFileExist = true;
                            Manager.WriteLog("WARNING : Unable to delete file(base) - " + cCurrRestore.FileName.ToString() + ". Dependent file(patch) exist.");
                        }
                    }
                    if (!bPatchExist)
                    {
                        Manager.WriteLog("Checking Weather Patch Exists .......",(int)Manager.Log_Level.Log_Trace);
                        // When no live patch blocks the delete, the base patch file named in the
                        // Patch table for this catalogue ID is removed from PatchRefPath.
                        basepath = temmpbitbackuppathbasefile(cCurrRestore.RcdID);
                        Manager.WriteLog("Basepath from patch Table :" + basepath);
                        if (!string.IsNullOrEmpty(basepath))
                        {
                            basepath = PatchRefPath + "\\" + basepath;
                            Manager.WriteLog("Basepath from patch Table Append with Temp path :" + basepath);
                            if (!string.IsNullOrEmpty(basepath) && System.IO.File.Exists(basepath))
                            {
                                System.IO.File.Delete(basepath);
                            }
                        }
                    }
                }
                catch (System.Exception ex)
                {
                    Manager.WriteLog("ERROR in CheckPachExist() - " + ex.Message.ToString(), (int)Manager.Log_Level.Log_Trace);
                    // A failure in these checks lets the transfer go ahead.
                    bPatchExist = false;
                }
                if (!bPatchExist)
                {
                    Manager.WriteLog("patch refpath (1) :" + bitrefpathname);
                    Manager.WriteLog("PatchRefPath (2)  :" + PatchRefPath);

                    if (Manager.DevLog.ToUpper() == "TRUE" || Manager.DevLog.ToUpper() == "DFS")
                    {
                        Manager.WriteLog("Deleting file from " + Manager.BackupLocation.ToUpper().ToString() + " location(s) : " + (bCloud).ToString() + ", " + bSwitchDelete.ToString(),(int)Manager.Log_Level.Log_Trace);
                    }
                    
                    sFtpError = "";
                    ftpClient.Restart = true;
                    // A Get is made only when the subfolder is empty or the host name is absolute.
                    // For a relative name inside a subfolder no file is fetched, but the deletes
                    // below still run.
                    if (sSubFolder == "")
                    {
                        ftpFile = ftpClient.Get(Manager.AppendFS(sFTPDirectory, sSubFolder) + sHostFile, sDownload);
                    }
                    else if (sHostFile.StartsWith("/"))
                    {
                        ftpFile = ftpClient.Get(sHostFile, sDownload);
                    }

                    // Each location is deleted only when Manager.BackupLocation is "All" or names
                    // that location, its flag is set and delete mode is on. The server copy is
                    // removed with ftpClient.Delete on bkstorename. The cloud and local copies are
                    // the subfolder and host name under CSPath or LocalTransferPath, and a missing
                    // copy is only logged.
                    if (Manager.BackupLocation == "All" || Manager.BackupLocation == "Server")
                    {
                        if (bServer && bSwitchDelete)
                        {
                            Manager.WriteLog("PatchRefPath :" + PatchRefPath,(int)Manager.Log_Level.Log_Trace);
                            ftpClient.Delete(bkstorename);
                            Manager.WriteLog("File deleted from server -" + bkstorename,(int)Manager.Log_Level.Log_Trace);
                        }
                    }
                    if (Manager.BackupLocation == "All" || Manager.BackupLocation == "Cloud")
                    {
                        if (bCloud && bSwitchDelete)
                        {
                            dlpath = Manager.AppendFS(strCSPath, sSubFolder) + sHostFile;
                            if (Manager.DevLog.ToUpper() == "TRUE" || Manager.DevLog.ToUpper() == "DFS")
                            {
                                Manager.WriteLog("Cloud path - " + dlpath,(int)Manager.Log_Level.Log_Trace);
                            }
                            
                            if (System.IO.File.Exists(dlpath))
                            {
                                System.IO.File.Delete(dlpath);
                                Manager.WriteLog("File Deleted from Cloud -" + dlpath, (int)Manager.Log_Level.Log_Trace);
                            }
                            else
                            {
                                Manager.WriteLog("File not exist in  Cloud -" + dlpath,(int)Manager.Log_Level.Log_Trace);
                            }
                        }
                    }
                    if (Manager.BackupLocation == "All" || Manager.BackupLocation == "Local")
                    {
                        if (bLocal && bSwitchDelete)
                        {
                            dlpath = Manager.AppendFS(strLocalTransferPath, sSubFolder) + sHostFile;
                            if (Manager.DevLog.ToUpper() == "TRUE" || Manager.DevLog.ToUpper() == "DFS")
                            {
                                Manager.WriteLog("Local path - " + dlpath,(int)Manager.Log_Level.Log_Trace);
                            }
                            
                            if (System.IO.File.Exists(dlpath))
                            {
                                System.IO.File.Delete(dlpath);
                                Manager.WriteLog("File Deleted from LOCAL -" + dlpath,(int)Manager.Log_Level.Log_Trace);
                            }
                            else
                            {
                                Manager.WriteLog("File not exist in local path - " + dlpath,(int)Manager.Log_Level.Log_Trace);
                            }
                        }
                    }
                }
                // Reached after any pass without an exception, including one that was skipped
                // because of live patches.
                sdblCompSize = sdblCompSize + cCurrRestore.OrigSize;
            }
            catch (Dart.PowerTCP.Ftp.ProtocolException ex)
            {
                // The transfer details are logged only when Get had already returned an FtpFile
                // before the failure.
                if (ftpFile != null)
                {
                    if (bSwitchDelete)
                    {
                        Manager.WriteLog("File deleted, CompSize: " + dblCompSize.ToString() + " , Length" + ftpFile.Length.ToString() + " , Count:" + ftpFile.Count.ToString());
                    }
                    else
                    {
                        Manager.WriteLog("File transferred, CompSize: " + dblCompSize.ToString() + " , Length" + ftpFile.Length.ToString() + " , Count:" + ftpFile.Count.ToString());
                    }
                }

                if (sFtpError == "")
                    sFtpError = ex.Message + ", Source: " + ex.Source;

                ErrorText = null;
                // Reads the error text line by line for a "Response: " line whose reply code is
                // 550. That sets StopDownload, so RestoreFTP stops retrying this file, and only
                // then is the error text put into SubStatus. Other protocol errors close the
                // connection through Logout.
                System.IO.StringReader tr = new System.IO.StringReader(sFtpError);
                ErrorText = tr.ReadLine();
                while (ErrorText != null)
                {
                    if (ErrorText.StartsWith("Response: "))
                    {
                        ErrorText = ErrorText.Replace("Response: ", "");

                        if (ErrorText.StartsWith("550"))
                        {
                            cCurrRestore.StopDownload = true;
                        }
                    }
                    ErrorText = tr.ReadLine();
                }

                if (!cCurrRestore.StopDownload)
                {
                    if (bSwitchDelete)
                    {
                        Manager.WriteLog("ERROR in deleting file from server(Protocol Exception), File: " + cCurrRestore.FileName + " Error=" + sFtpError + " Retrying...");
                    }
                    else
                    {
                        Manager.WriteLog("ERROR in downloading file from server(Protocol Exception), File: " + cCurrRestore.FileName + " Error=" + sFtpError + " Retrying...");
                    }
                    Logout();
                }
                else
                {
                    cCurrRestore.SubStatus = sFtpError;
                }
                return false;
            }
            catch (System.IO.IOException ex1)
            {
                if (ftpFile != null)
                {
                    if (bSwitchDelete)
                    {
                        Manager.WriteLog("File deleted, CompSize: " + dblCompSize.ToString() + " , Length" + ftpFile.Length.ToString() + " , Count:" + ftpFile.Count.ToString());
                    }
                    else
                    {
                        Manager.WriteLog("File transferred, CompSize: " + dblCompSize.ToString() + " , Length" + ftpFile.Length.ToString() + " , Count:" + ftpFile.Count.ToString());
                    }
                }

                // IO errors are logged without logging out.
                Manager.WriteLog("IOException: " + ex1.Message);
                if (sFtpError == "")
                    sFtpError = ex1.Message + ", Source: " + ex1.Source;

                if (bSwitchDelete)
                {
                    Manager.WriteLog("ERROR in deleting file from server(IO Exception), File: " + cCurrRestore.FileName + " Error=" + sFtpError);
                }
                else
                {
                    Manager.WriteLog("ERROR in downloading file from server(IO Exception), File: " + cCurrRestore.FileName + " Error=" + sFtpError);
                }
                return false;
            }
            catch (Exception ex)
            {
                if (ftpFile != null)
                {
                    if (bSwitchDelete)
                    {
                        Manager.WriteLog("File deleted, CompSize: " + dblCompSize.ToString() + " , Length" + ftpFile.Length.ToString() + " , Count:" + ftpFile.Count.ToString());
                    }
                    else
                    {
                        Manager.WriteLog("File transferred, CompSize: " + dblCompSize.ToString() + " , Length" + ftpFile.Length.ToString() + " , Count:" + ftpFile.Count.ToString());
                    }
                }

                if (sFtpError == "")
                    sFtpError = ex.Message + ", Source: " + ex.Source;
                if (bSwitchDelete)
                {
                    Manager.WriteLog("ERROR in deleting file from server, File: " + cCurrRestore.FileName + " Error=" + sFtpError + " Retrying...");
                }
                else
                {
                    Manager.WriteLog("ERROR in downloading file from server, File: " + cCurrRestore.FileName + " Error=" + sFtpError + " Retrying...");
                }
                System.IO.StringReader tr = new System.IO.StringReader(sFtpError);
                ErrorText = tr.ReadLine();

                // When the connection was closed from the other side, Logout is skipped. Other
                // errors close the connection before returning false.
                if (ErrorText.StartsWith("An existing connection was forcibly closed"))
                {
                    return false;
                }

                Logout();

                return false;
            }
            return true;

        }

        /// <summary>
        /// Returns the BasePatchname of the Patch row for a catalogue ID, or an empty string when
        /// there is no row or the read fails. CommandBehavior.SingleRow reads at most one row, and
        /// GetString throws for a NULL value, which the catch turns into an empty result. The
        /// shared connection is left open after a successful read.
        /// </summary>
        private string temmpbitbackuppathbasefile(long CatID)
        {
            string patchname1="";
            string strGetBITPatch = "Select [BasePatchname] from [Patch] where [CatalogID]=" + CatID;
            
            Manager.WriteLog("Query of temmpbitbackuppathbasefile() :" + strGetBITPatch, (int)Manager.Log_Level.Log_Trace);
            OleDbDataReader dr = null;
            if (Manager.DBType == (int)DBTypes.DB_Provider_OLEDB)
            {
                OleDbCommand cmd = new OleDbCommand();
                try
                {
                    if (oleDB == null)
                    {
                        InitiateConnection();
                    }
                    if (oleDB.State != ConnectionState.Open)
                    {
                        InitiateConnection();
                    }

                    cmd.Connection = oleDB;
                    cmd.CommandText = strGetBITPatch;
                    cmd.CommandTimeout = 0;
                    using (dr = cmd.ExecuteReader(CommandBehavior.SingleRow))
                    {

                        if (dr.Read())
                        {
                            patchname1 = dr.GetString(dr.GetOrdinal("BasePatchname"));
                        }
                    }
                }
                catch (Exception ex)
                {
                    Manager.WriteLog("ERROR in temmpbitbackuppathbasefile() - " + ex.Message.ToString());
                    oleDB.Close();
                    cmd = null;
                }

            }


            else if (Manager.DBType == (int)DBTypes.DB_Provider_ODBC)
            {
                SqlCommand cmd1 = new SqlCommand();
                SqlDataReader dr1 = null;

                try
                {
                    if (sqlConn == null)
                    {
                        InitiateConnection();
                    }
                    if (sqlConn.State != ConnectionState.Open)
                    {
                        InitiateConnection();
                    }

                    cmd1.Connection = sqlConn;
                    cmd1.CommandText = strGetBITPatch;
                    cmd1.CommandTimeout = 0;
                    using (dr1 = cmd1.ExecuteReader(CommandBehavior.SingleRow))
                    {
                        if (dr1.Read())
                        {
                            patchname1 = dr1.GetString(dr1.GetOrdinal("BasePatchname"));
                        }

                    }
                }
                catch (Exception ex)
                {
                    Manager.WriteLog("ERROR in temmpbitbackuppathbasefile() - " + ex.Message.ToString());
                }

            }

            return patchname1;


        }

        /// <summary>
        /// Returns the catalogue Patchname for a store name. The OLE DB query matches on the store
        /// name alone; the SQL Server query also needs the file name, extension and set ID. A NULL
        /// column reads as an empty string through ToString, and errors also give an empty string.
        /// </summary>
        private string temmpbitbackuppath(string storname,string strFileName, string strExtension, long lngSetID)
        {
            string patchname="";
            string strGetBITPatch = "";
            storname = storname.Replace("'", "''");
            if (Manager.DBType == (int)DBTypes.DB_Provider_OLEDB)
            {
                strGetBITPatch = "Select [Patchname] from [Catalog] where [Storename]='" + storname + "'";
            }
            else if (Manager.DBType == (int)DBTypes.DB_Provider_ODBC)
            {
                strGetBITPatch = "Select [Patchname] from [Catalog] WHERE [Filename] = N'" + SqlQuote(strFileName) + "'"
                                               + " " + "AND ([Extension] = '" + SqlQuote(strExtension) + "'"+" "+ "AND [SetNameID] = '"+ lngSetID + "'" + " " + "AND [StoreName] = N'" + storname + "')";
            }
            OleDbDataReader dr = null;
            if (Manager.DBType == (int)DBTypes.DB_Provider_OLEDB)
            {
                OleDbCommand cmd = new OleDbCommand();
                try
                {
                    if (oleDB == null)
                    {
                        InitiateConnection();
                    }
                    if (oleDB.State != ConnectionState.Open)
                    {
                        InitiateConnection();
                    }

                    cmd.Connection = oleDB;
                    cmd.CommandText = strGetBITPatch;
                    cmd.CommandTimeout = 0;
                    using (dr = cmd.ExecuteReader(CommandBehavior.SingleRow))
                    {
                        if (dr.Read())
                        {
                            patchname = dr["Patchname"].ToString();
                            Manager.WriteLog("Path in TempBitpath mehtod" + patchname);
                        }
                    }          
                }
                catch (Exception ex)
                {
                    Manager.WriteLog("ERROR in tempbitbackuppath() - " + ex.Message.ToString());
                    oleDB.Close();
                    cmd = null;
                }

            }
          
            
            else if (Manager.DBType == (int)DBTypes.DB_Provider_ODBC)
            {
                SqlCommand cmd1 = new SqlCommand();
                SqlDataReader dr1 = null;

                try
                {
                    if (sqlConn == null)
                    {
                        InitiateConnection();
                    }
                    if (sqlConn.State != ConnectionState.Open)
                    {
                        InitiateConnection();
                    }

                    cmd1.Connection = sqlConn;
                    cmd1.CommandText = strGetBITPatch;
                    cmd1.CommandTimeout = 0;
                    using (dr1 = cmd1.ExecuteReader(CommandBehavior.SingleRow))
                    {
                        if (dr1.Read())
                        {
                            patchname = dr1["Patchname"].ToString();
                        }
                    }
                }
                catch (Exception ex)
                {
                    Manager.WriteLog("ERROR in tempbitpath() - " + ex.Message.ToString());
                }

            }

            return patchname;


        }

        #region functions for Patch exists check
        /// <summary>
        /// Returns an open reader over the catalogue rows of the file and set that have a patch
        /// name and Patch = 2, or null on error; the caller must close the reader. It opens oleDB
        /// directly, so the field must already hold a connection object.
        /// </summary>
        private OleDbDataReader getPatchfiles(long SetnameID, string fname, string strname)
        {
            Manager.WriteLog("Calling getPatchfiles().....",(int)Manager.Log_Level.Log_Standard);
            OleDbCommand cmd1 = new OleDbCommand();
            OleDbDataReader dr1 = null;

            try
            {
                cmd1.Connection = oleDB;
                cmd1.CommandText = "SELECT * FROM [Catalog] WHERE  PatchName <>'' AND Patch =" + "2" + " AND filename ='" + SqlQuote(fname) + "' AND SetnameID = " + SetnameID + "";
                Manager.WriteLog("QUERY PATCH - " + cmd1.CommandText);
                cmd1.CommandTimeout = 0;
                if (cmd1.Connection.State != ConnectionState.Open)
                {
                    cmd1.Connection.Open();
                }
                dr1 = cmd1.ExecuteReader();
            }
            catch (Exception ex)
            {
                Manager.WriteLog("Exception in getPatchfiles(long SetnameID) :" + ex.Message.ToString());
            }

            return dr1;
        }

        /// <summary>
        /// SqlClient version of getPatchfiles, with the same rules: it returns an open reader or
        /// null, and sqlConn must already hold a connection object.
        /// </summary>
        private SqlDataReader getpatchfiles_SQL(long SetnameID, string fname, string strname)
        {
            SqlCommand cmd2 = new SqlCommand();
            SqlDataReader dr2 = null;

            try
            {
                cmd2.Connection = sqlConn;
                cmd2.CommandText = "SELECT * FROM [Catalog] WHERE  PatchName <>'' AND Patch =" + "2" + " AND [filename] =N'" + SqlQuote(fname) + "' AND SetnameID = " + SetnameID + "";
                Manager.WriteLog("QUERY PATCH - " + cmd2.CommandText);
                cmd2.CommandTimeout = 0;
                if (cmd2.Connection.State != ConnectionState.Open)
                {
                    cmd2.Connection.Open();
                }
                dr2 = cmd2.ExecuteReader();
            }
            catch (Exception ex)
            {
                Manager.WriteLog("Exception in getPatchfiles(long SetnameID) :" + ex.Message.ToString());
            }

            return dr2;
        }

        /// <summary>
        /// Deletes one catalogue row by ID. Unlike most helpers, it leaves the shared connection
        /// open after success.
        /// </summary>
        private void deleteCat(long ID)
        {
            string strDel = "DELETE FROM [Catalog] WHERE [ID]=" + ID + "";
            if (Manager.DBType == (int)DBTypes.DB_Provider_OLEDB)
            {
                OleDbCommand cmd = new OleDbCommand();
                try
                {
                    if (oleDB == null)
                    {
                        InitiateConnection();
                    }
                    if (oleDB.State != ConnectionState.Open)
                    {
                        InitiateConnection();
                    }
                    cmd.Connection = oleDB;
                    cmd.CommandText = strDel;
                    cmd.CommandTimeout = 0;
                    cmd.ExecuteNonQuery();
                }
                catch (Exception ex)
                {
                    Manager.WriteLog("ERROR in deleteCat(3) - " + ex.Message.ToString());
                    oleDB.Close();
                    cmd = null;
                }

            }
            else if (Manager.DBType == (int)DBTypes.DB_Provider_ODBC)
            {
                SqlCommand cmd = new SqlCommand();
                try
                {
                    if (sqlConn == null)
                    {
                        InitiateConnection();
                    }
                    if (sqlConn.State != ConnectionState.Open)
                    {
                        InitiateConnection();
                    }
                    cmd.Connection = sqlConn;
                    cmd.CommandText = strDel;
                    cmd.CommandTimeout = 0;
                    cmd.ExecuteNonQuery();

                }
                catch (Exception ex)
                {
                    Manager.WriteLog("ERROR in deleteCat(4) - " + ex.Message.ToString());

                }
            }
        }
        #endregion
        #region Get BackupLocation
        /// <summary>
        /// Returns the BackupLocation string of the file's catalogue row; with several rows the
        /// last one read wins, and no row or an error gives "". OLE DB matches on store name and
        /// subfolder; SQL Server matches on file name, extension, set and store name. A closed
        /// connection object is reopened with Open instead of being rebuilt.
        /// </summary>
        private string GetBackupLoc(string sSubFolder, string sHostFile, string strExtension, long lngsetID, string strFileName)
        {
            Manager.WriteLog("CALLING getBackupLoc(colRestore)...");
            string strQuery = "";
            string strResult = "";
            Manager.WriteLog("Store Name Characters(getBackupLoc) " + sHostFile, (int)Manager.Log_Level.Log_Trace);
            Manager.WriteLog("File Extensions(getBackupLoc) " + strExtension, (int)Manager.Log_Level.Log_Trace);
            Manager.WriteLog("SetNameID(getBackupLoc) " + lngsetID.ToString(), (int)Manager.Log_Level.Log_Trace);
            Manager.WriteLog("FileName(getBackupLoc) " + strFileName, (int)Manager.Log_Level.Log_Trace);
            try
            {
                sHostFile = sHostFile.Replace("'", "''");
                if (Manager.DBType == (int)DBTypes.DB_Provider_OLEDB)
                {
                    strQuery = "SELECT BackupLocation FROM [Catalog] WHERE [StoreName] = '" + sHostFile + "'" + " And [SubFolder] = '" + SqlQuote(sSubFolder) + "'";
                }
                else if (Manager.DBType == (int)DBTypes.DB_Provider_ODBC)
                {
                    strQuery = "SELECT BackupLocation FROM [Catalog] WHERE [Filename] = N'" + SqlQuote(strFileName) + "'" + " " + "AND ([Extension] = '" + SqlQuote(strExtension) + "'" + " " + "AND [SetNameID] = '" + lngsetID + "'" + " " + "AND [StoreName] = N'" + sHostFile + "')";
                }
                if (Manager.DBType == (int)DBTypes.DB_Provider_OLEDB)
                {
                    try
                    {
                        if (oleDB == null)
                        {
                            InitiateConnection();
                        }
                        if (oleDB.State != ConnectionState.Open)
                        {
                            oleDB.Open();
                        }
                        OleDbCommand cmd = new OleDbCommand(strQuery, oleDB);
                        OleDbDataReader dr = cmd.ExecuteReader();
                        if (dr != null)
                        {
                            if (dr.HasRows)
                            {
                                while (dr.Read())
                                {
                                    strResult = dr.GetString(dr.GetOrdinal("BackupLocation"));
                                }
                            }
                        }
                        dr.Close();
                        oleDB.Close();
                        dr = null;
                        cmd = null;

                    }
                    catch (Exception ex)
                    {
                        strResult = "";
                        Manager.WriteLog("ERROR in getBackupLoc(colRestore) - " + ex.Message.ToString());
                    }
                }
                else if (Manager.DBType == (int)DBTypes.DB_Provider_ODBC)
                {

                    try
                    {
                        if (sqlConn == null)
                        {
                            InitiateConnection();
                        }
                        if (sqlConn.State != ConnectionState.Open)
                        {
                            sqlConn.Open();
                        }
                        SqlCommand cmd = new SqlCommand(strQuery, sqlConn);
                        SqlDataReader dr = cmd.ExecuteReader();
                        if (dr != null)
                        {
                            if (dr.HasRows)
                            {
                                while (dr.Read())
                                {
                                    strResult = dr.GetString(dr.GetOrdinal("BackupLocation"));
                                }
                            }
                        }

                        dr.Close();
                        sqlConn.Close();
                        dr = null;
                        cmd = null;
                    }
                    catch (Exception ex)
                    {
                        strResult = "";
                        Manager.WriteLog("ERROR in getBackupLoc(colRestore) - " + ex.Message.ToString());
                    }
                }



                // Outside delete mode, the first non-empty result fills strBackupLocLog once with
                // location names. Example: "0110" gives "Local & Cloud", and "1001" gives the
                // server label followed by " & Copy-to-Disk". Later calls leave it unchanged until
                // it is reset to empty.
                if (strBackupLocLog == "" && bSwitchDelete == false && strResult != "")
                {
                    if (strResult.Substring(0, 1).ToString() == "1")
                    {
                        strBackupLocLog = "Sever";
                    }

                    if (strResult.Length > 1 && strResult.Substring(1, 1).ToString() == "1")
                    {
                        if (strBackupLocLog == "")
                            strBackupLocLog += "Local";
                        else
                            strBackupLocLog += " & Local";
                    }

                    if (strResult.Length > 2 && strResult.Substring(2, 1).ToString() == "1")
                    {
                        if (strBackupLocLog == "")
                            strBackupLocLog += "Cloud";
                        else
                            strBackupLocLog += " & Cloud";
                    }

                    if (strResult.Length > 3 && strResult.Substring(3, 1).ToString() == "1")
                    {
                        if (strBackupLocLog == "")
                            strBackupLocLog += "Copy-to-Disk";
                        else
                            strBackupLocLog += " & Copy-to-Disk";
                    }
                }

                return strResult;
            }
            catch (Exception ex)
            {
                Manager.WriteLog("ERROR in GetBackupLoc(colRestore) - " + ex.Message.ToString(),(int)Manager.Log_Level.Log_Standard);
                oleDB.Close();
                return "";
            }
        }
        #endregion
        #region Property FTPUser
        public String FTPUser
        {
            get { return sUsername; }
            set { sUsername = value; }
        }
        #endregion

        #region Property FTPPass
        public String FTPPass
        {
            get { return sPassword; }
            set { sPassword = value; }
        }
        #endregion

        #region Property FTPAccount
        public String FTPAccount
        {
            get { return sAccount; }
            set { sAccount = value; }
        }
        #endregion

        #region Property PatchRefPath
        public String PatchRefPath
        {
            get { return sPatchRefpath; }
            set { sPatchRefpath = value; }
        }
        public String RefPath
        {
            get { return sRefPath; }
            set { sRefPath = value; }
        }
        #endregion

        #region ftp_ Events

        /// <summary>
        /// Turns socket and component error codes into readable FtpError text. NotConnected clears
        /// the text to null, and any other code gives the code name followed by the description.
        /// </summary>
        public void ftp_Error(ErrorConstants errConst, string Description)
        {
            if (errConst == ErrorConstants.WSAETIMEDOUT)
            {
                sFtpError = "Connection to Server Timed-Out";
            }
            else if (errConst == ErrorConstants.NotConnected)
            {
                sFtpError = null;
            }
            else if (errConst == ErrorConstants.WSAEHOSTUNREACH)
            {
                sFtpError = "Connection to Server Timed-Out";
            }
            else if (errConst == ErrorConstants.WSAHOST_NOT_FOUND)
            {
                sFtpError = "Host Name could not be resolved, often Temporary";
            }
            else if (errConst == ErrorConstants.WSAECONNRESET)
            {
                sFtpError = "Connection was dropped externally.";
            }
            else if (errConst == ErrorConstants.WSAECONNREFUSED)
            {
                sFtpError = "Connection to the Host was refused. ";
            }
            else if (errConst == ErrorConstants.WSAECONNABORTED)
            {
                sFtpError = "Connection aborted due to Timeout or other failure. ";
            }
            else if (errConst == ErrorConstants.WSANO_DATA)
            {
                sFtpError = "Connection was dropped externally.";
            }
            else
                sFtpError = errConst + " " + Description;
        }

        /// <summary>
        /// Splits each reply into code and text the same way getFtpCode does; a 220 reply replaces
        /// welcomMess, which ConnectToServer parses. At RetrieveBegin the byte count becomes the
        /// current entry's DownloadCompleted, so cCurrRestore must be set. A non-null reply shorter
        /// than three characters, or six after a leading "\r", makes Substring throw out of the
        /// handler.
        /// </summary>
        public void ftp_Progress(CommandConstants Ftpcmd, StatusConstants Status, String Reply, int Count, int Size)
        {
            if (Reply != null)
            {
                if (Reply.StartsWith("\r"))
                {
                    mFTPReplyCode = Reply.Substring(3, 3);
                    mFTPReplyString = Reply.Substring(3, Reply.Length - 3);
                }
                else
                {
                    mFTPReplyCode = Reply.Substring(0, 3);
                    mFTPReplyString = Reply;
                }

                if (mFTPReplyCode == "220")
                    welcomMess = mFTPReplyString;
            }
            
            if (Ftpcmd == CommandConstants.RetrieveBegin)
            {
                cCurrRestore.DownloadCompleted = Convert.ToDouble(Count);
            }
        }

        #region ftpClient_EndGet
        /// <summary>
        /// After a successful asynchronous Get, appends the received stream to the file named by
        /// the event's State, reading it in one block of the stream's length; errors while writing
        /// are logged. A failed Get is logged with the last name stored in strFileDownloadName.
        /// </summary>
        private void ftpClient_EndGet(object sender, Dart.PowerTCP.Ftp.FileEventArgs e)
        {
            if (e.Exception == null)
            {
                try
                {
                    strFileDownloadName = ((string)e.State);
                    if (OpenStreamExistingInputFile(ref fDownloadStream, ref strFileDownloadName))
                    {
                        Int64 fileLen = e.Stream.Length;
                        Int32 bufferLen = intBufferSize;
                        e.Stream.Read(bData, 0, Convert.ToInt32(e.Stream.Length));
                        fDownloadStream.Write(bData, 0, Convert.ToInt32(e.Stream.Length));
                        fDownloadStream.Close();
                    }
                }
                catch (Exception)
                {
                    Manager.WriteLog("ERROR in writing to file");
                }
            }
            else
            {
                Manager.WriteLog("ERROR in deleting file, File: " + strFileDownloadName + ", Error: " + e.Exception.Message);
            }
        }
        #endregion

        #region A tool  to point a stream and open it with Read/Write
        /// <summary>
        /// Opens the file for writing with FileMode.Create, which truncates an existing file.
        /// Returns false and logs when that fails.
        /// </summary>
        private bool OpenStreamInputFile(ref FileStream CurrentFile, ref string FileName)
        {
            bool bToReturn = false;

            try
            {
                CurrentFile = new FileStream(FileName, FileMode.Create, FileAccess.Write);
                bToReturn = true;
            }
            catch (Exception ex)
            {
                Manager.WriteLog("ERROR in creating local file, File: " + FileName + ", Error: " + ex.Message);
                bToReturn = false;
            }

            return bToReturn;
        }

        /// <summary>
        /// FileMode.Append creates the file if needed and positions at its end, so writes extend
        /// it. Returns false and logs when opening fails.
        /// </summary>
        private bool OpenStreamExistingInputFile(ref FileStream CurrentFile, ref string FileName)
        {
            bool bToReturn = false;

            try
            {
                CurrentFile = new FileStream(FileName, FileMode.Append, FileAccess.Write);
             

                bToReturn = true;

            }
            catch (Exception ex)
            {
                Manager.WriteLog("ERROR in opening local file, File: " + FileName + ", Error: " + ex.Message);
                bToReturn = false;

            }

            return bToReturn;
        }
        #endregion
        #region ftpClient_Progress
        /// <summary>
        /// Copies the client's running byte count into the current entry while bytes are received
        /// or sent, and skips the update when no entry is set.
        /// </summary>
        private void ftpClient_Progress(object sender, FtpProgressEventArgs e)
        {
            if (e.Status == FtpFileStatus.BytesReceived || e.Status == FtpFileStatus.BytesSent)
            {
                if (cCurrRestore != null)
                {
                    cCurrRestore.DownloadCompleted = Convert.ToDouble(e.Count);
                }
            }
        }
        #endregion

        #region ftpClient_ConnectedChanged
        private void ftpClient_ConnectedChanged(object sender, EventArgs e)
        {

        }
        #endregion


        #region ftpClient_Trace
        private void ftpClient_Trace(object sender, SegmentEventArgs e)
        {
        }
        #endregion
        #endregion
        #region Get StoreName from backup DB
        /// <summary>
        /// Returns the store name of the first matching catalogue row of the set, or an empty
        /// string.
        /// </summary>
        public string GetStoreName(string sExt, string sSubFolder, string sFName, long lngSetNameID)
        {
            Manager.WriteLog("CALLING GetStoreName()...");
            Manager.WriteLog("FileExtension(GetStoreName) " + sExt, (int)Manager.Log_Level.Log_Trace);
            Manager.WriteLog("FileName(GetStoreName) " + sFName, (int)Manager.Log_Level.Log_Trace);
            Manager.WriteLog("SetNameID(GetStoreName) " + lngSetNameID.ToString(), (int)Manager.Log_Level.Log_Trace);
            string strQuery = "";
            string strResult = "";
            try
            {
                sFName = sFName.Replace("'", "''");
                Manager.WriteLog("Filename for Storename Chars:" + sFName);
                if (Manager.DBType == (int)DBTypes.DB_Provider_OLEDB)
                {
                    // The OLE DB query accepts a match on extension or subfolder. The SQL Server
                    // query ignores the subfolder and needs the extension and set ID.
                    strQuery = "SELECT StoreName FROM [Catalog] WHERE [Filename] = '" + sFName + "' And ([Extension] = '" + SqlQuote(sExt) + "' Or [SubFolder] = '" + SqlQuote(sSubFolder) + "') And [SetNameID] = " + lngSetNameID;
                }
                else if (Manager.DBType == (int)DBTypes.DB_Provider_ODBC)
                {
                    strQuery = "SELECT StoreName FROM [Catalog] WHERE [Filename] = N'" + sFName + "' And ([Extension] = '" + SqlQuote(sExt) + "' AND [SetNameID] = '" + lngSetNameID + "')";
                }
                Manager.WriteLog("GetStoreName(QUERY)  -  " + strQuery);
                if (Manager.DBType == (int)DBTypes.DB_Provider_OLEDB)
                {

                    OleDbCommand cmd = new OleDbCommand();

                    try
                    {
                        if (oleDB == null)
                        {
                            InitiateConnection();
                        }
                        if (oleDB.State != ConnectionState.Open)
                        {
                            InitiateConnection();
                        }

                        cmd.Connection = oleDB;
                        cmd.CommandText = strQuery;
                        cmd.CommandTimeout = 0;
                        // ExecuteScalar returns the first column of the first row, and
                        // Convert.ToString turns no row or a NULL into an empty string.
                        strResult = Convert.ToString(cmd.ExecuteScalar());
                        oleDB.Close();
                        cmd = null;
                        Manager.WriteLog("GetStoreName - " + strResult.ToString());
                    }
                    catch (Exception ed)
                    {
                        Manager.WriteLog("ERROR in GetStoreName() - " + ed.Message.ToString());
                        oleDB.Close();
                        cmd = null;

                    }
                }
                else if (Manager.DBType == (int)DBTypes.DB_Provider_ODBC)
                {
                    SqlCommand cmd = new SqlCommand();

                    try
                    {
                        if (sqlConn == null)
                        {
                            InitiateConnection();
                        }
                        if (sqlConn.State != ConnectionState.Open)
                        {
                            InitiateConnection();
                        }

                        cmd.Connection = sqlConn;
                        cmd.CommandText = strQuery;
                        cmd.CommandTimeout = 0;
                        strResult = Convert.ToString(cmd.ExecuteScalar());
                        sqlConn.Close();
                        cmd = null;
                        Manager.WriteLog("GetStoreName - " + strResult.ToString());
                    }
                    catch (Exception ex)
                    {
                        Manager.WriteLog("ERROR in GetStoreName() - " + ex.Message.ToString());
                        // A SQL Server failure also clears bPatchExist.
                        bPatchExist = false;
                        sqlConn.Close();
                        cmd = null;
                    }
                }
                return strResult;
            }
            catch (Exception ex)
            {
                strResult = "";
                Manager.WriteLog("ERROR in GetStoreName() - " + ex.Message.ToString());
                return strResult;
            }
            finally
            {
                Manager.WriteLog(" End of GetStoreName ...() ");
            }
        }
        #endregion
        #region Delete backup file from Catalog Table
        /// <summary>
        /// Deletes the catalogue row of a file and returns true only when at least one row went
        /// away. Nothing is deleted while bPatchExist is set, when delete mode is off, or when
        /// getStatusForDeleteCatalog finds that another location still holds the file and updates
        /// the row's flags instead. Database errors are rethrown to the outer catch, which records
        /// the query in dtExcep and returns false.
        /// </summary>
        public bool Delete_From_Database(string sExt, string sSubFolder, string sFName, string sPName, long lSetID, long PType, string strStoreName, long lngLongPathID)
        {
            Manager.WriteLog("CALLING - DeleteFileFromServer()...",(int)Manager.Log_Level.Log_Trace);
            Manager.WriteLog( "FileName(DeleteFileFromServer()) - " + sFName,(int)Manager.Log_Level.Log_Trace);
            Manager.WriteLog("SetName ID(DeleteFileFromServer()) - " + lSetID.ToString(), (int)Manager.Log_Level.Log_Trace);
            Manager.WriteLog("File Extension(DeleteFileFromServer()) - " + sExt,(int)Manager.Log_Level.Log_Trace);
            Manager.WriteLog("StoreName Characters(DeleteFileFromServer()) - " + strStoreName,(int)Manager.Log_Level.Log_Trace);
            string strDeleteQ = "";
            int iRowAffected = 0;
            try
            {
                if (sExt == "" && sSubFolder != "")
                {
                    sSubFolder.Replace("//", "//");
                }
                // The name is escaped once here, and UpdatePatchTable receives it already escaped.
                if (!bPatchExist)
                {
                    sFName = sFName.Replace("'", "''");
                    // getStatusForDeleteCatalog runs before the delete-mode check, so its
                    // BackupLocation update happens even when nothing is deleted. It reads
                    // strBackupLoc, which DownloadFile set for this entry.
                    bool status = getStatusForDeleteCatalog(Manager.gBackupLocation.ToString(), sFName, sExt, sSubFolder, strStoreName, lSetID);
                    // A positive long path ID means the name is stored in LongPaths256. When the
                    // catalogue row goes, that row is removed first, and the catalogue row is then
                    // matched by LPathID rather than by name.
                    if (lngLongPathID > 0)
                    {
                        if (status)
                            Delete_From_Longpath256(lngLongPathID);
                        // Long path rows are deleted by LPathID plus extension or subfolder,
                        // whatever the database type.
                        strDeleteQ = "DELETE FROM [Catalog] WHERE [LPathID] = " + lngLongPathID + " And ([Extension] = '" + SqlQuote(sExt) + "'  OR [SubFolder] = '" + SqlQuote(sSubFolder) + "')";
                        Manager.WriteLog("Long Path QUERY -  " + strDeleteQ);
                        Manager.WriteLog("Long Path ID -  " + lngLongPathID.ToString());
                    }
                    else if (Manager.DBType == (int)DBTypes.DB_Provider_OLEDB)
                    {
                        strDeleteQ = "DELETE FROM [Catalog] WHERE [Filename] = '" + sFName + "'"
                                         + " " + "And ([Extension] = '" + SqlQuote(sExt) + "'"
                                         + " " + " OR "
                                         + " " + " [SubFolder] = '" + SqlQuote(sSubFolder) + "')"
                                         + " " + "And [StoreName] = '" + SqlQuote(strStoreName) + "'";
                    }

                    else if (Manager.DBType == (int)DBTypes.DB_Provider_ODBC)
                    {
                        // SQL Server matches on name, extension, set and store name. Access
                        // matches on name, either extension or subfolder, and store name.
                        strDeleteQ = "DELETE FROM [Catalog] WHERE [Filename] = N'" + sFName + "'"
                                               + " " + "AND ([Extension] = '" + SqlQuote(sExt) + "'" + " " + "AND [SetNameID] = '" + lSetID + "' AND [StoreName] = N'" + SqlQuote(strStoreName) + "')";
                    }

                    if (bSwitchDelete)
                    {
                        if (status)
                        {
                            if (Manager.DBType == (int)DBTypes.DB_Provider_OLEDB)
                            {
                                try
                                {
                                    // Each delete opens its own connection from _ConnString
                                    // instead of using the shared one.
                                    using (OleDbConnection MyAccessConn = new OleDbConnection(_ConnString))
                                    {
                                        OleDbCommand MyCommand = new OleDbCommand(strDeleteQ, MyAccessConn);
                                        MyAccessConn.Open();
                                        iRowAffected = MyCommand.ExecuteNonQuery();
                                        MyAccessConn.Close();
                                        MyCommand = null;
                                    }
                                }
                                catch (Exception e)
                                {
                                    Manager.WriteLog("ERROR in DeleteFileFromServer() - " + e.Message.ToString());
                                    oleDB.Close();
                                    throw;
                                }
                            }
                            else if (Manager.DBType == (int)DBTypes.DB_Provider_ODBC)
                            {
                                try
                                {
                                    using (SqlConnection SQLConn = new SqlConnection(_ConnString))
                                    {
                                        SqlCommand SQLCMD = new SqlCommand(strDeleteQ, SQLConn);
                                        SQLConn.Open();
                                        iRowAffected = SQLCMD.ExecuteNonQuery();
                                        SQLConn.Close();
                                        SQLCMD = null;
                                    }
                                }
                                catch (Exception ex)
                                {
                                    Manager.WriteLog("ERROR in GetStoreName() - " + ex.Message.ToString());
                                    throw;
                                }
                            }
                        }
                        else
                        {
                            // The row stays because getStatusForDeleteCatalog updated its location
                            // flags instead.
                            Manager.WriteLog("BACKUP LOCATION UPDATED - " + sFName,(int)Manager.Log_Level.Log_Trace);
                        }
                    }
                }
                else
                {
                    iRowAffected = 0;
                }

                if (iRowAffected > 0)
                {
                    // For patch type 1, the Patch rows of the file whose base patch name starts
                    // with the extension get PatchStatus 1.
                    if (PType.ToString() == "1")
                    {
                        if (UpdatePatchTable(sFName, sExt))
                        {
                            Manager.WriteLog("Patch table updated.");
                        }
                    }
                    return true;
                }
                else
                {
                    return false;
                }

            }
            catch (Exception)
            {
                if (dtExcep.Columns.Contains("ExcpQuery"))
                {
                    DataRow dr3 = dtExcep.NewRow();
                    dr3["ExcpQuery"] = strDeleteQ;
                    dr3["Status"] = "No";
                    dtExcep.Rows.Add(dr3);
                }
                else
                {
                    DataColumn colExceptions = new DataColumn("ExcpQuery", Type.GetType("System.String"));
                    dtExcep.Columns.Add(colExceptions);
                    colExceptions = new DataColumn("Status", Type.GetType("System.String"));
                    dtExcep.Columns.Add(colExceptions);
                    DataRow dr3 = dtExcep.NewRow();
                    dr3["ExcpQuery"] = strDeleteQ;
                    dr3["Status"] = "No";
                    dtExcep.Rows.Add(dr3);
                }
                return false;
            }
        }
        #endregion
        /// <summary>
        /// Removes the LongPaths256 row for the ID, using its own connection. Errors are logged and
        /// not rethrown, so Delete_From_Database goes on to delete the catalogue row.
        /// </summary>
        private void Delete_From_Longpath256(long lngLongPathID)
        {
            Manager.WriteLog("CALLING Delete_From_Longpath256()... ");
            string strquery= "";
            try
            {
                strquery = "DELETE FROM [LongPaths256] WHERE [LPathID] = " + lngLongPathID;
                Manager.WriteLog("LongPaths256  QUERY -  " + strquery);
                if (Manager.DBType == (int)DBTypes.DB_Provider_OLEDB)
                {
                    try
                    {
                        using (OleDbConnection MyAccessConn = new OleDbConnection(_ConnString))
                        {
                            OleDbCommand MyCommand = new OleDbCommand(strquery, MyAccessConn);
                            MyAccessConn.Open();
                            MyCommand.ExecuteNonQuery();
                            MyAccessConn.Close();
                            MyCommand = null;
                        }

                    }
                    catch (Exception ex)
                    {
                        Manager.WriteLog("ERROR in Delete_From_Longpath256() - " + ex.Message.ToString());
                        oleDB.Close();
                    }
                }
                else if (Manager.DBType == (int)DBTypes.DB_Provider_ODBC)
                {
                    try
                    {
                        using (SqlConnection SQLConn = new SqlConnection(_ConnString))
                        {
                            SqlCommand SQLCMD = new SqlCommand(strquery, SQLConn);
                            SQLConn.Open();
                            SQLCMD.ExecuteNonQuery();
                            SQLConn.Close();
                            SQLCMD = null;
                        }
                    }
                    catch (Exception ex)
                    {
                        Manager.WriteLog("ERROR in Delete_From_Longpath256() - " + ex.Message.ToString());
                    }

                }
            }
            catch (Exception)
            {
                if (dtExcep.Columns.Contains("ExcpQuery"))
                {
                    DataRow dr3 = dtExcep.NewRow();
                    dr3["ExcpQuery"] = strquery;
                    dr3["Status"] = "No";
                    dtExcep.Rows.Add(dr3);
                }
                else
                {
                    DataColumn colExceptions = new DataColumn("ExcpQuery", Type.GetType("System.String"));
                    dtExcep.Columns.Add(colExceptions);
                    colExceptions = new DataColumn("Status", Type.GetType("System.String"));
                    dtExcep.Columns.Add(colExceptions);
                    DataRow dr3 = dtExcep.NewRow();
                    dr3["ExcpQuery"] = strquery;
                    dr3["Status"] = "No";
                    dtExcep.Rows.Add(dr3);
                }
            }
        }
        #region Check for Pacth in catalog table
        /// <summary>
        /// Returns true, and sets bPatchExist, when the catalogue holds patches marked deleted
        /// (Delete -1 or 1) with the same file name and with FullPfolder equal to sSubFolder. The
        /// count is queried only for patch type 1 and a non-empty sFolder that is not a folder
        /// segment of the fixed path; in every other case, and on query errors, the result is
        /// false.
        /// </summary>
        public bool CheckPachExist(string sExt, string sSubFolder, string sFName, string sPName, long lSetID, long PType)
        {
            string sQry;
            string sFolder = "";
            int NumOfRowAffected = 0;
            Manager.WriteLog("CALLING CheckPachExist()...");
            // sFolder is the extension, or the subfolder text when the extension is empty.
            sFolder = sExt;
            if (sExt == "" && sSubFolder != "")
            {
                sFolder = sSubFolder.Replace("//", "//");
            }
            Manager.WriteLog("CheckPatchExist() : " + sFName + "; " + sFolder + "; Ext " + sExt + "; SubFolder-" + sSubFolder);
            try
            {
                sFName = sFName.Replace("'", "''");
                sQry = "";
                if (Manager.DBType == (int)DBTypes.DB_Provider_OLEDB)
                {
                    sQry = "Select Count(*) from [Catalog] Where [FileName]= '" + sFName + "'"
                        + " " + " AND [FullPfolder]='" + SqlQuote(sSubFolder) + "'"
                        + " " + "And ([Delete]=-1"
                        + " " + " OR "
                        + " " + " [Delete]=1)"
                        + " " + "AND [PatchName] <>''";
                }
                else if (Manager.DBType == (int)DBTypes.DB_Provider_ODBC)
                {
                    sQry = "Select Count(*) from [Catalog] Where [FileName]= N'" + sFName + "'"
                        + " " + " AND [FullPfolder]='" + SqlQuote(sSubFolder) + "'"
                        + " " + "And ([Delete]=-1"
                        + " " + " OR "
                        + " " + " [Delete]=1)"
                        + " " + "AND [PatchName] <>''";
                }
                Manager.WriteLog("CheckPatchExist() - QUERY Check patch Exists - " + sQry);

                if (PType.ToString() == "1")
                {
                    Manager.WriteLog("Tracking Module Break in CheckPatchExist : 1");
                    Manager.WriteLog("DEV LOG:Geting the Patch name CheckpatchExists() :" + sPName);
                    Manager.WriteLog("DEV LOG:Geting the Subfolder name CheckpatchExists() :" + sSubFolder);
                    Manager.WriteLog("DEV LOG:Geting the Subfolder name CheckpatchExists() :" + sFolder);
                    sPName = @"C:\Temp\RBackup\BitBackup\";// this is used because in the base table only file name along with their full paths from root drive are specified.
                    if (!string.IsNullOrEmpty(sFolder))
                    {
                        if (!string.IsNullOrEmpty(sPName))
                        {
                            Manager.WriteLog("Tracking Module Break in CheckPatchExist : 2");
                            // Example: extension "txt" gives "\txt\", which the fixed path does
                            // not contain, so the query runs. A folder named "Temp" matches a
                            // segment of the fixed path, so the check is skipped and the result is
                            // false.
                            if (!sPName.Contains("\\" + sFolder + "\\"))
                            {
                                Manager.WriteLog("Tracking Module Break in CheckPatchExist : 3");
                                if (Manager.DBType == (int)DBTypes.DB_Provider_OLEDB)
                                {
                                    OleDbCommand cmd = new OleDbCommand();
                                    try
                                    {
                                        if (oleDB == null)
                                        {
                                            InitiateConnection();
                                        }
                                        if (oleDB.State != ConnectionState.Open)
                                        {
                                            InitiateConnection();
                                        }

                                        cmd.Connection = oleDB;
                                        cmd.CommandText = sQry;

                                        NumOfRowAffected = Convert.ToInt32(cmd.ExecuteScalar());
                                        oleDB.Close();
                                        cmd = null;
                                        Manager.WriteLog("Patch count - " + NumOfRowAffected.ToString(),(int)Manager.Log_Level.Log_Trace);
                                    }
                                    catch (Exception ex)
                                    {
                                        Manager.WriteLog("ERROR in CheckPachExist() - " + ex.Message.ToString());
                                        bPatchExist = false;
                                        oleDB.Close();
                                        cmd = null;
                                    }
                                }
                                else if (Manager.DBType == (int)DBTypes.DB_Provider_ODBC)
                                {
                                    SqlCommand cmd = new SqlCommand();

                                    try
                                    {
                                        if (sqlConn == null)
                                        {
                                            InitiateConnection();
                                        }
                                        if (sqlConn.State != ConnectionState.Open)
                                        {
                                            InitiateConnection();
                                        }

                                        cmd.Connection = sqlConn;
                                        cmd.CommandText = sQry;
                                        NumOfRowAffected = Convert.ToInt32(cmd.ExecuteScalar());
                                        sqlConn.Close();
                                        cmd = null;
                                        Manager.WriteLog("Patch count - " + NumOfRowAffected.ToString());
                                    }
                                    catch (Exception ex)
                                    {
                                        Manager.WriteLog("ERROR in CheckPachExist() - " + ex.Message.ToString());
                                        bPatchExist = false;
                                        sqlConn.Close();
                                        cmd = null;
                                    }

                                }

                            }
                        }

                    }
                }
                // The field and the return value always agree.
                if (NumOfRowAffected > 0)
                {
                    bPatchExist = true;
                }
                else
                {
                    bPatchExist = false;
                }
                return bPatchExist;
            }
            catch (Exception ex)
            {
                Manager.WriteLog("ERROR in CheckPatchExist() - " + ex.Message.ToString());
                bPatchExist = false;
                return bPatchExist;
            }
        }

        /// <summary>
        /// Same check as CheckPachExist, but for patches that are not deleted (Delete = 0). A match,
        /// or a check that fails, means the base must be kept.
        /// </summary>
        public bool CheckPachExistExclude(string sExt, string sSubFolder, string sFName, string sPName, long lSetID, long PType)
        {
            string sQry;
            string sFolder = "";
            int NumOfRowAffected = 0;
            Manager.WriteLog("CALLING CheckPachExistExclude()...");
            sFolder = sExt;
            if (sExt == "" && sSubFolder != "")
            {
                sFolder = sSubFolder.Replace("//", "//");
            }
            Manager.WriteLog("CheckPachExistExclude() : " + sFName + "; " + sFolder + "; Ext " + sExt + "; SubFolder-" + sSubFolder);
            try
            {
                sFName = sFName.Replace("'", "''");
                sQry = "";
                if (Manager.DBType == (int)DBTypes.DB_Provider_OLEDB)
                {
                    sQry = "Select Count(*) from [Catalog] Where [FileName]= '" + sFName + "'"
                   + " " + " AND [FullPfolder]='" + SqlQuote(sSubFolder) + "'"
                   + " " + "And [Delete] =0"
                   + " " + "AND PatchName <>''";
                }
                else if (Manager.DBType == (int)DBTypes.DB_Provider_ODBC)
                {
                    sQry = "Select Count(*) from [Catalog] Where [FileName]= N'" + sFName + "'"
                   + " " + " AND [FullPfolder]='" + SqlQuote(sSubFolder) + "'"
                   + " " + "And [Delete] =0"
                   + " " + "AND PatchName <>''";
                }
                Manager.WriteLog("CheckPachExistExclude() - QUERY Check patch Exists - " + sQry,(int)Manager.Log_Level.Log_Trace);

                // Gated the same way as CheckPachExist, so any patch type other than 1 gives
                // false.
                if (PType.ToString() == "1")
                {
                    Manager.WriteLog("Tracking Module Break in CheckPachExistExclude : 1",(int)Manager.Log_Level.Log_Trace);
                    Manager.WriteLog("DEV LOG:Geting the Patch name CheckPachExistExclude() :" + sPName,(int)Manager.Log_Level.Log_Trace);
                    Manager.WriteLog("DEV LOG:Geting the Subfolder name CheckPachExistExclude() :" + sSubFolder,(int)Manager.Log_Level.Log_Trace);
                    Manager.WriteLog("DEV LOG:Geting the Subfolder name CheckPachExistExclude() :" + sFolder,(int)Manager.Log_Level.Log_Trace);
                    sPName = @"C:\Temp\RBackup\BitBackup\";// this is used because in the base table only file name along with their full paths from root drive are specified.
                    if (!string.IsNullOrEmpty(sFolder))
                    {
                        if (!string.IsNullOrEmpty(sPName))
                        {
                            Manager.WriteLog("Tracking Module Break in CheckPachExistExclude : 2");
                            if (!sPName.Contains("\\" + sFolder + "\\"))
                            {
                                Manager.WriteLog("Tracking Module Break in CheckPachExistExclude : 3");
                                if (Manager.DBType == (int)DBTypes.DB_Provider_OLEDB)
                                {
                                    OleDbCommand cmd = new OleDbCommand();
                                    try
                                    {
                                        if (oleDB == null)
                                        {
                                            InitiateConnection();
                                        }
                                        if (oleDB.State != ConnectionState.Open)
                                        {
                                            InitiateConnection();
                                        }

                                        cmd.Connection = oleDB;
                                        cmd.CommandText = sQry;
                                        NumOfRowAffected = Convert.ToInt32(cmd.ExecuteScalar());
                                        oleDB.Close();
                                        cmd = null;
                                        Manager.WriteLog("Patch count - " + NumOfRowAffected.ToString(),(int)Manager.Log_Level.Log_Trace);
                                    }
                                    catch (Exception ex)
                                    {
                                        Manager.WriteLog("ERROR in CheckPachExistExclude() - " + ex.Message.ToString());
                                        // A failed check keeps the base, as a live patch would.
                                        NumOfRowAffected = 1;
                                        oleDB.Close();
                                        cmd = null;
                                    }
                                }
                                else if (Manager.DBType == (int)DBTypes.DB_Provider_ODBC)
                                {
                                    SqlCommand cmd = new SqlCommand();

                                    try
                                    {
                                        if (sqlConn == null)
                                        {
                                            InitiateConnection();
                                        }
                                        if (sqlConn.State != ConnectionState.Open)
                                        {
                                            InitiateConnection();
                                        }

                                        cmd.Connection = sqlConn;
                                        cmd.CommandText = sQry;

                                        NumOfRowAffected = Convert.ToInt32(cmd.ExecuteScalar());
                                        sqlConn.Close();
                                        cmd = null;
                                        Manager.WriteLog("Patch count - " + NumOfRowAffected.ToString(),(int)Manager.Log_Level.Log_Trace);
                                    }


                                    catch (Exception ex)
                                    {
                                        Manager.WriteLog("ERROR in CheckPachExistExclude() - " + ex.Message.ToString());
                                        NumOfRowAffected = 1;
                                        sqlConn.Close();
                                        cmd = null;
                                    }

                                }

                            }
                        }

                    }
                }
                if (NumOfRowAffected > 0)
                {
                    bPatchExist = true;
                }
                else
                {
                    bPatchExist = false;
                }
                return bPatchExist;
            }
            catch (Exception ex)
            {
                Manager.WriteLog("ERROR in CheckPachExistExclude() - " + ex.Message.ToString());
                // An unexpected error also returns true, which keeps the base.
                bPatchExist = true;
                return bPatchExist;
            }
        }

        /// <summary>
        /// Sets PatchStatus 1 on Patch rows with the file name whose base patch name starts with
        /// sExt; for example, sExt "abc" matches "abc01". sFName is inserted as given, so callers
        /// pass it already escaped, while sExt goes through SqlQuote. Returns true when at least
        /// one row changed; errors give false.
        /// </summary>
        public bool UpdatePatchTable(string sFName, string sExt)
        {
            Manager.WriteLog("CALLING UpdatePatchTable()...",(int)Manager.Log_Level.Log_Trace);
            string sPathPatch = "";
            int iRowaffected = 0;

            try
            {
                if (Manager.DBType == (int)DBTypes.DB_Provider_OLEDB)
                {
                    sPathPatch = "UPDATE [PATCH] SET PatchStatus = 1 WHERE [Filename] = '" + sFName + "'"
                                                              + " " + "AND [BasePatchName] like '" + SqlQuote(sExt) + "%'";
                }
                else if (Manager.DBType == (int)DBTypes.DB_Provider_ODBC)
                {
                    sPathPatch = "UPDATE [PATCH] SET PatchStatus = 1 WHERE [Filename] = N'" + sFName + "'"
                                                              + " " + "AND [BasePatchName] like '" + SqlQuote(sExt) + "%'";
                }
                Manager.WriteLog("QUERY - " + sPathPatch,(int)Manager.Log_Level.Log_Trace);
                if (Manager.DBType == (int)DBTypes.DB_Provider_OLEDB)
                {
                    OleDbCommand cmd = new OleDbCommand();
                    try
                    {
                        if (oleDB == null)
                        {
                            InitiateConnection();
                        }
                        if (oleDB.State != ConnectionState.Open)
                        {
                            InitiateConnection();
                        }
                        cmd.Connection = oleDB;
                        cmd.CommandText = sPathPatch;
                        iRowaffected = cmd.ExecuteNonQuery();
                        oleDB.Close();
                        cmd = null;
                    }
                    catch (Exception ex)
                    {
                        Manager.WriteLog("ERROR in UpdatePatchTable() - " + ex.Message.ToString());
                        oleDB.Close();
                        cmd = null;
                    }
                }
                else if (Manager.DBType == (int)DBTypes.DB_Provider_ODBC)
                {
                    SqlCommand cmd = new SqlCommand();
                    try
                    {
                        if (sqlConn == null)
                        {
                            InitiateConnection();
                        }
                        if (sqlConn.State != ConnectionState.Open)
                        {
                            InitiateConnection();
                        }
                        cmd.Connection = sqlConn;
                        cmd.CommandText = sPathPatch;
                        iRowaffected = cmd.ExecuteNonQuery();
                        sqlConn.Close();
                        cmd = null;

                    }
                    catch (Exception ex)
                    {
                        Manager.WriteLog("ERROR in UpdatePatchTable() - " + ex.Message.ToString());
                        sqlConn.Close();
                        cmd = null;
                    }

                }
                if (iRowaffected > 0)
                {
                    return true;
                }
                else
                {
                    return false;
                }

            }
            catch (Exception ex)
            {
                Manager.WriteLog("ERROR in UpdatePatchTable() - " + ex.Message.ToString());
                return false;
            }
        }
        #endregion

        #region Check for Base file having LongPath
        /// <summary>
        /// Finds the long path ID of the file. If several rows match, the last one read wins, and
        /// it is also kept in trimend for deleteCat and in slngfile for DeleteLongPathEntry.
        /// Returns false when there is none (ID 0).
        /// </summary>
        public bool CheckLongPathEntry(string sExt, string sSubFolder, string sFName, string Lngpaths256)
        {
            Manager.WriteLog("CALLING CheckLongPathEntry()...");
            Manager.WriteLog("Longpath ID of Longfileentries................" + Lngpaths256);
            string strQuery = "";
            try
            {
                lngLongPathID = 0; //Default to 0
                sFName = sFName.Replace("'", "''");
                if (Manager.DBType == (int)DBTypes.DB_Provider_OLEDB)
                {
                    // Matches on file name plus either extension or subfolder, with no set filter,
                    // for both database types.
                    strQuery = "SELECT LPathID FROM [Catalog] WHERE [Filename] = '" + sFName + "'"
                                + " " + "And ([Extension] = '" + SqlQuote(sExt) + "'"
                                + " " + "Or "
                                + " " + "[SubFolder] = '" + SqlQuote(sSubFolder) + "')";
                }
                else if (Manager.DBType == (int)DBTypes.DB_Provider_ODBC)
                {
                    strQuery = "SELECT LPathID FROM [Catalog] WHERE [Filename] = N'" + sFName + "'"
                                + " " + "And ([Extension] = '" + SqlQuote(sExt) + "'"
                                + " " + "Or "
                                + " " + "[SubFolder] = '" + SqlQuote(sSubFolder) + "')";
                }
                Manager.WriteLog("QUERY - " + strQuery);
                if (Manager.DBType == (int)DBTypes.DB_Provider_OLEDB)
                {
                    OleDbCommand cmd = new OleDbCommand();
                    try
                    {
                        if (oleDB == null)
                        {
                            InitiateConnection();
                        }
                        // Only a Closed connection is reopened here, rather than any connection
                        // that is not Open as in the other helpers.
                        if (oleDB.State == ConnectionState.Closed)
                        {
                            InitiateConnection();
                        }
                        cmd.Connection = oleDB;
                        cmd.CommandText = strQuery;
                        OleDbDataReader dr = cmd.ExecuteReader();
                        if (dr != null)
                        {
                            if (dr.HasRows)
                            {
                                while (dr.Read())
                                {
                                    try
                                    {
                                        // A NULL or unconvertible LPathID throws inside the row
                                        // loop, and that row is skipped.
                                        lngLongPathID = Convert.ToInt32(dr.GetValue(dr.GetOrdinal("LPathID")));
                                        trimend = slngfile = lngLongPathID.ToString();
                                        Manager.WriteLog("LONGPATH ENTRY EXISTS IN CATALOG TABLE............." + Concat);
                                    }
                                    catch (Exception)
                                    {
                                    }
                                }
                            }
                        }
                        
                        dr.Close();
                        oleDB.Close();
                        cmd = null;
                    }
                    catch (Exception ex)
                    {
                        Manager.WriteLog("ERROR in CheckLongPathEntry() - " + ex.Message.ToString());
                        oleDB.Close();
                        cmd = null;
                    }
                }
                else if (Manager.DBType == (int)DBTypes.DB_Provider_ODBC)
                {
                    SqlCommand cmd = new SqlCommand();
                    try
                    {
                        if (sqlConn == null)
                        {
                            InitiateConnection();
                            Manager.WriteLog("Inside CheckLongpathentry Initiate Connection......1");
                        }
                        if (sqlConn.State == ConnectionState.Closed)
                        {
                            InitiateConnection();
                            Manager.WriteLog("Inside CheckLongpathentry Initiate Connection......2");
                        }
                        cmd.Connection = sqlConn;
                        Manager.WriteLog("Inside CheckLongpathentry Initiate Connection......3");
                        cmd.CommandText = strQuery;
                        Manager.WriteLog("Query :" + cmd.CommandText);
                        SqlDataReader dr = cmd.ExecuteReader();

                        Manager.WriteLog("Inside CheckLongpathentry Initiate Connection......5");
                        if (dr != null)
                        {
                            if (dr.HasRows)
                            {
                                Manager.WriteLog("Longpath entry has rows......");
                                while (dr.Read())
                                {
                                    try
                                    {
                                        lngLongPathID = Convert.ToInt32(dr.GetValue(dr.GetOrdinal("LPathID")));
                                        trimend = slngfile = lngLongPathID.ToString();
                                        Manager.WriteLog("Longpath ID inside checklongpathentry :" + lngLongPathID.ToString());
                                        Manager.WriteLog("Checking For LongPathEntry :" + lngLongPathID.ToString());
                                    }
                                    catch (Exception)
                                    {
                                    }
                                }
                            }
                            else
                            {
                                Manager.WriteLog("No Longpath Entry Found in Catalog table...........");
                            }
                        }
                        dr.Close();
                        sqlConn.Close();
                        cmd = null;
                    }
                    catch (Exception ex)
                    {
                        Manager.WriteLog("ERROR in CheckLongPathEntry() - " + ex.Message.ToString());
                        sqlConn.Close();
                        cmd = null;
                    }
                }
                if (lngLongPathID != 0)
                {
                    return true;
                }
                else
                    return false;
            }
            catch (Exception ex)
            {
                Manager.WriteLog("ERROR in CheckLongPathEntry() - " + ex.Message.ToString());
                return false;
            }
        }
        #endregion
        #region gettin file size
        /// <summary>
        /// Returns OrigSize as text, or "0" on a query error. Access looks the value up by store
        /// name; SQL Server uses all four keys.
        /// </summary>
        public string GetFileSize(string strFileName, string strExtension, string strStorName, long lngSetID)
        {
            Manager.WriteLog("CALLING GetFileSize()...");

            string strQuery = "";
            string strResult = "";

            try
            {
                strFileName = strFileName.Replace("'", "''");
                if (Manager.DBType == (int)DBTypes.DB_Provider_OLEDB)
                {
                    strQuery = "SELECT [OrigSize] FROM [Catalog] WHERE [StoreName] = '" + SqlQuote(strStorName) + "'";
                }
                if (Manager.DBType== (int)DBTypes.DB_Provider_ODBC)
                {
                    strQuery = "SELECT [OrigSize] FROM [Catalog] WHERE [Filename] = N'" + strFileName + "'"+ " " + "AND ([Extension] = '" + SqlQuote(strExtension) + "'" + " " + "AND [SetNameID] = '" + lngSetID + "'" + " " + "AND [StoreName] = N'" + SqlQuote(strStorName) + "')";
                }
                Manager.WriteLog("QUERY - " + strQuery);
                if (Manager.DBType == (int)DBTypes.DB_Provider_OLEDB)
                {
                    OleDbCommand cmd = new OleDbCommand();
                    try
                    {
                        if (oleDB == null)
                        {
                            InitiateConnection();
                        }
                        if (oleDB.State != ConnectionState.Open)
                        {
                            InitiateConnection();
                        }
                        cmd.Connection = oleDB;
                        cmd.CommandText = strQuery;
                        // No matching row gives an empty string rather than "0", so callers must
                        // handle both.
                        strResult = Convert.ToString(cmd.ExecuteScalar());
                        oleDB.Close();
                        cmd = null;
                        return strResult;
                    }
                    catch (Exception ex)
                    {
                        Manager.WriteLog("ERROR in GetFileSize() - " + ex.Message.ToString());
                        oleDB.Close();
                        cmd = null;
                        return "0";
                    }
                }
                else if (Manager.DBType == (int)DBTypes.DB_Provider_ODBC)
                {
                    SqlCommand cmd = new SqlCommand();
                    try
                    {
                        if (sqlConn == null)
                        {
                            InitiateConnection();
                        }
                        if (sqlConn.State != ConnectionState.Open)
                        {
                            InitiateConnection();
                        }
                        cmd.Connection = sqlConn;
                        cmd.CommandText = strQuery;
                        strResult = Convert.ToString(cmd.ExecuteScalar());
                        sqlConn.Close();
                        cmd = null;
                        return strResult;

                    }
                    catch (Exception ex)
                    {
                        Manager.WriteLog("ERROR in GetFileSize() - " + ex.Message.ToString());
                        sqlConn.Close();
                        cmd = null;
                        return "0";
                    }
                }
                return strResult;
            }
            catch (Exception)
            {
                oleDB.Close();
                return "0";
            }
        }
        #endregion
        #region Execute Exception query
        /// <summary>
        /// Runs caller-supplied SQL text on the shared connection and returns true when it changed
        /// at least one row. Errors inside the command blocks are logged and return false without
        /// being recorded; only failures that escape them reach dtDel.
        /// </summary>
        public bool DeleteExcepQuery(string sQuery)
        {
            Manager.WriteLog("CALLING DeleteExcepQuery()...");
            int iRowAffected = 0;
            try
            {
                Manager.WriteLog("QUERY - " + sQuery);
                if (Manager.DBType == (int)DBTypes.DB_Provider_OLEDB)
                {
                    OleDbCommand cmdDel = new OleDbCommand();
                    try
                    {
                        if (oleDB == null)
                        {
                            InitiateConnection();
                        }
                        if (oleDB.State != ConnectionState.Open)
                        {
                            InitiateConnection();
                        }
                        cmdDel.Connection = oleDB;
                        cmdDel.CommandText = sQuery;
                        iRowAffected = cmdDel.ExecuteNonQuery();
                        
                        oleDB.Close();
                        cmdDel = null;
                    }
                    catch (Exception ex)
                    {
                        Manager.WriteLog("ERROR in DeleteExcepQuery() - " + ex.Message.ToString());
                        oleDB.Close();
                        cmdDel = null;
                        return false;
                    }
                }
                else if (Manager.DBType == (int)DBTypes.DB_Provider_ODBC)
                {
                    SqlCommand cmdDel = new SqlCommand();
                    try
                    {
                        if (sqlConn == null)
                        {
                            InitiateConnection();
                        }
                        if (sqlConn.State != ConnectionState.Open)
                        {
                            InitiateConnection();
                        }
                        cmdDel.Connection = sqlConn;
                        cmdDel.CommandText = sQuery;
                        iRowAffected = cmdDel.ExecuteNonQuery();
                        sqlConn.Close();
                        cmdDel = null;
                    }
                    catch (Exception ex)
                    {
                        Manager.WriteLog("ERROR in DeleteExcepQuery() - " + ex.Message.ToString());
                        sqlConn.Close();
                        cmdDel = null;
                        return false;
                    }
                }
                if (iRowAffected > 0)
                {

                    return true;
                }
                else
                {

                    return false;
                }

            }
            catch (Exception ex)
            {
                if (dtDel.Columns.Contains("ExcpQuery"))
                {
                    DataRow dr3 = dtDel.NewRow();
                    dr3["ExcpQuery"] = sQuery;
                    dr3["Status"] = "No";
                    dtDel.Rows.Add(dr3);
                }
                else
                {
                    DataColumn colExceptions = new DataColumn("ExcpQuery", Type.GetType("System.String"));
                    dtDel.Columns.Add(colExceptions);
                    colExceptions = new DataColumn("Status", Type.GetType("System.String"));
                    dtDel.Columns.Add(colExceptions);
                    DataRow dr3 = dtDel.NewRow();
                    dr3["ExcpQuery"] = sQuery;
                    dr3["Status"] = "No";
                    dtDel.Rows.Add(dr3);
                }
                Manager.WriteLog("ERROR in DeleteExcepQuery() - " + ex.Message.ToString());
                return false;
            }
        }
        #endregion
        #region Update Backup location-After deleting file from the server
        /// <summary>
        /// Decides whether the catalogue row of a file may be deleted when one location is purged.
        /// If the location is "Local", "Cloud" or "Server" and the file's flags show only that
        /// location, the result is true. Otherwise that location's flag is cleared, the row is
        /// updated with the new flags, and the result is false. Any other location name, such as
        /// "All", returns true with no change.
        /// </summary>
        public bool getStatusForDeleteCatalog(string strBackupLocation, string fName, string sExtension, string sSubFolder, string strStoreName, long lngSetID)
        {
            Manager.WriteLog("CALLING getStatusForDeleteCatalog()...");
            bool bStatus = true;
            try
            {
                // Also clears the stored long path ID.
                lngLongPathID = 0; //Default to 0
                string strDetectBackupLocation;
                // strBackupLoc must hold at least four flag characters. The StringBuilder index
                // write below throws for a shorter value, and the outer catch then returns false,
                // so the row is kept.
                strDetectBackupLocation = strBackupLoc;
                System.Text.StringBuilder strbldr = new System.Text.StringBuilder(strDetectBackupLocation);
                if (strBackupLocation == "Local")
                {
                    if (strDetectBackupLocation == "0100")
                    {
                        bStatus = true;
                    }
                    else
                    {
                        // Example: strBackupLoc "1100" with location "Local" becomes "1000", the
                        // row is updated, and the method returns false; "0100" returns true.
                        strbldr[1] = '0';
                        strDetectBackupLocation = strbldr.ToString();
                        bStatus = false;
                    }
                }
                else if (strBackupLocation == "Cloud")
                {
                    if (strDetectBackupLocation == "0010")
                    {
                        bStatus = true;
                    }
                    else
                    {
                        strbldr[2] = '0';
                        strDetectBackupLocation = strbldr.ToString();
                        bStatus = false;
                    }
                }
                else if (strBackupLocation == "Server")
                {
                    if (strDetectBackupLocation == "1000")
                    {
                        bStatus = true;
                    }
                    else
                    {
                        strbldr[0] = '0';
                        strDetectBackupLocation = strbldr.ToString();
                        bStatus = false;
                    }
                }
                else
                {
                    bStatus = true;
                }
                if (!bStatus)
                {
                    string strQueryForUpdate = "";
                    if (Manager.DBType == (int)DBTypes.DB_Provider_OLEDB)
                    {
                        strQueryForUpdate = "UPDATE [Catalog] Set BackupLocation='" + SqlQuote(strDetectBackupLocation) + "'" + " " + "WHERE [Filename] = '" + fName + "'" + " " + "And [Extension] = '" + SqlQuote(sExtension) + "'" + " " + "And [SubFolder] = '" + SqlQuote(sSubFolder) + "'" + " " + "And [StoreName] = '" + SqlQuote(strStoreName) + "'";
                    }
                    else if (Manager.DBType == (int)DBTypes.DB_Provider_ODBC)
                    {
                        strQueryForUpdate = "UPDATE [Catalog] Set BackupLocation='" + SqlQuote(strDetectBackupLocation) + "'" + " " + "WHERE [Filename] = N'" + fName + "'" + " " + "And ([Extension] = '" + SqlQuote(sExtension) + "'" + " " + "AND [SetNameID] = '" + lngSetID + "'" + " " + "AND [StoreName] = N'" + SqlQuote(strStoreName) + "')";
                    }
                    Manager.WriteLog("QUERY - " + strQueryForUpdate);
                    strExcpQuery = strQueryForUpdate;
                    if (Manager.DBType == (int)DBTypes.DB_Provider_OLEDB)
                    {
                        OleDbCommand cmdForUpdate = new OleDbCommand();
                        try
                        {
                            // The update uses the shared connection without opening it, so that
                            // connection must already be open. A failure is recorded in dtLocCS,
                            // and the method still returns false.
                            cmdForUpdate.Connection = oleDB;
                            cmdForUpdate.CommandText = strQueryForUpdate;
                            strDetectBackupLocation = Convert.ToString(cmdForUpdate.ExecuteScalar());
                            oleDB.Close();
                            cmdForUpdate = null;
                        }
                        catch (Exception ex)
                        {
                            Manager.WriteLog("ERROR in getStatusForDeleteCatalog() - " + ex.Message.ToString());
                            if (dtLocCS.Columns.Contains("ExcpQuery"))
                            {
                                DataRow dr3 = dtLocCS.NewRow();
                                dr3["ExcpQuery"] = strExcpQuery;
                                dr3["Status"] = "No";
                                dtLocCS.Rows.Add(dr3);
                            }
                            else
                            {
                                DataColumn colExceptions = new DataColumn("ExcpQuery", Type.GetType("System.String"));
                                dtLocCS.Columns.Add(colExceptions);
                                colExceptions = new DataColumn("Status", Type.GetType("System.String"));
                                dtLocCS.Columns.Add(colExceptions);
                                DataRow dr3 = dtLocCS.NewRow();
                                dr3["ExcpQuery"] = strExcpQuery;
                                dr3["Status"] = "No";
                                dtLocCS.Rows.Add(dr3);
                            }
                            oleDB.Close();
                            cmdForUpdate = null;
                        }

                    }
                    else if (Manager.DBType == (int)DBTypes.DB_Provider_ODBC)
                    {

                        SqlCommand cmdForUpdate = new SqlCommand();
                        try
                        {
                            cmdForUpdate.Connection = sqlConn;
                            cmdForUpdate.CommandText = strQueryForUpdate;
                            strDetectBackupLocation = Convert.ToString(cmdForUpdate.ExecuteScalar());
                            sqlConn.Close();
                            cmdForUpdate = null;
                        }
                        catch (Exception ex)
                        {
                            Manager.WriteLog("ERROR in getStatusForDeleteCatalog() - " + ex.Message.ToString());
                            if (dtLocCS.Columns.Contains("ExcpQuery"))
                            {
                                DataRow dr3 = dtLocCS.NewRow();
                                dr3["ExcpQuery"] = strExcpQuery;
                                dr3["Status"] = "No";
                                dtLocCS.Rows.Add(dr3);
                            }
                            else
                            {
                                DataColumn colExceptions = new DataColumn("ExcpQuery", Type.GetType("System.String"));
                                dtLocCS.Columns.Add(colExceptions);
                                colExceptions = new DataColumn("Status", Type.GetType("System.String"));
                                dtLocCS.Columns.Add(colExceptions);
                                DataRow dr3 = dtLocCS.NewRow();
                                dr3["ExcpQuery"] = strExcpQuery;
                                dr3["Status"] = "No";
                                dtLocCS.Rows.Add(dr3);
                            }
                            sqlConn.Close();
                            cmdForUpdate = null;
                        }
                    }
                }
                return bStatus;
            }
            catch (Exception ex)
            {
                Manager.WriteLog("ERROR in getStatusForDeleteCatalog() - " + ex.Message.ToString());
                return false;
            }
        }
        #endregion
        /// <summary>
        /// Deletes the LongPaths256 row whose ID CheckLongPathEntry last stored in slngfile, so
        /// that method must run first. If slngfile is still empty the statement has no value and
        /// fails, giving false. Returns true only when a row was removed, and leaves the shared
        /// connection open after success.
        /// </summary>
        public bool DeleteLongPathEntry()
        {
            Manager.WriteLog("CALLING DeleteLongPathEntry()...");
            string strQuery = "";
            int iRow = 0;
            strQuery = "DELETE FROM [LongPaths256] WHERE LPathID = " + slngfile;
            Manager.WriteLog("QUERY - " + strQuery);
            try
            {
                if (Manager.DBType == (int)DBTypes.DB_Provider_OLEDB)
                {
                    OleDbCommand cmd = new OleDbCommand();
                    try
                    {
                        if (oleDB == null)
                        {
                            InitiateConnection();
                        }
                        if (oleDB.State != ConnectionState.Open)
                        {
                            oleDB.Open();
                        }

                        cmd.Connection = oleDB;
                        cmd.CommandText = strQuery;
                        iRow = cmd.ExecuteNonQuery();
                    }
                    catch (Exception ex)
                    {
                        Manager.WriteLog("ERROR in DeleteLongPathEntry() - " + ex.Message.ToString());
                        oleDB.Close();
                        cmd = null;
                        return false;
                    }


                }
                else if (Manager.DBType == (int)DBTypes.DB_Provider_ODBC)
                {
                    SqlCommand cmd = new SqlCommand();
                    try
                    {
                        if (sqlConn == null)
                        {
                            InitiateConnection();
                        }
                        if (sqlConn.State != ConnectionState.Open)
                        {
                            InitiateConnection();
                        }
                        cmd.Connection = sqlConn;
                        cmd.CommandText = strQuery;
                        iRow = cmd.ExecuteNonQuery();
                    }
                    catch (Exception ex)
                    {
                        Manager.WriteLog("ERROR in DeleteLongPathEntry() - " + ex.Message.ToString());
                        sqlConn.Close();
                        cmd = null;
                        return false;
                    }

                }

                if (iRow > 0)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            catch (Exception ex)
            {
                Manager.WriteLog("ERROR in DeleteLongPathEntry() - " + ex.Message.ToString(),(int)Manager.Log_Level.Log_Standard);
                return false;
            }
        }

        /// <summary>
        /// Doubles every single quote so that a value can sit inside a quoted SQL literal; for
        /// example, it's becomes it''s. null stays null.
        /// </summary>
        private static string SqlQuote(string strValue)
        {
            return strValue == null ? null : strValue.Replace("'", "''");
        }

        #region Make the connection
        /// <summary>
        /// Builds _ConnString from Manager's database settings and opens a new shared connection of
        /// the chosen kind, replacing the field. Failures are only logged; if Open throws, the
        /// field holds the new, closed connection, and the next helper call tries again.
        /// </summary>
        private void InitiateConnection()
        {
            try
            {
                Manager.WriteLog("CALLING InitiateConnection(colRestore)...");
                try
                {
                    intDBType = Manager.DBType;
                    sDBServer = Manager.DBServer;
                    sDBDatabase = Manager.DBName;
                    sDBUser = Manager.DBUser;
                    sDBPass = Manager.DBPass;
                    _DBPath = Manager.DBPath;

                    if (intDBType == (int)DBTypes.DB_Provider_ODBC)
                    {
                        Manager.WriteLog("SQL Instance - " + sDBServer,(int)Manager.Log_Level.Log_Trace);
                        Manager.WriteLog("Database  - " + sDBDatabase,(int)Manager.Log_Level.Log_Trace);
                        Manager.WriteLog("Database UserName - " + sDBUser, (int)Manager.Log_Level.Log_Trace);
                        Manager.WriteLog("Database Password - " + (string.IsNullOrEmpty(sDBPass) ? "" : "********"), (int)Manager.Log_Level.Log_Trace);
                    }
                    else
                    {
                        Manager.WriteLog("Database Path  - " + _DBPath,(int)Manager.Log_Level.Log_Trace);
                    }
                    // connection string initialisation--start
                    if (Manager.DBType == (int)DBTypes.DB_Provider_ODBC)
                    {
                        Manager.WriteLog("STEP 1");
                        _ConnString = "Data Source=" + sDBServer + ";" + "Initial Catalog=" + sDBDatabase + ";" + "Integrated Security=SSPI;MultipleActiveResultSets=true";
                        // A user name switches to SQL Server login with user id and password; the
                        // string then no longer sets MultipleActiveResultSets.
                        if (!string.IsNullOrEmpty(sDBUser))
                        {
                            _ConnString = "Data Source=" + sDBServer + ";" + "user id=" + sDBUser + ";" + "password=" + sDBPass + ";" + "Initial Catalog=" + sDBDatabase + ";";
                        }
                    }
                    else
                    {
                        Manager.WriteLog("STEP 2");
                        // Without a database path, a fixed default file path is used with the Jet
                        // 4.0 provider.
                        if (_DBPath == null)
                        {
                            _DBPath = "C:\\Program Files\\Remote Backup\\backup.mdb";
                        }
                        if (intDBType == (int)DBTypes.DB_Provider_OLEDB)
                        {
                            _ConnString = "Provider=Microsoft.Jet.OLEDB.4.0;User ID=Admin;Data Source=" + _DBPath;
                        }
                    }
                }
                catch(Exception ex3)
                {
                    Manager.WriteLog("ERROR STEP 3");
                    Manager.WriteLog("Error - " + ex3.Message.ToString());
                }
                // connection string initialisation--end
                Manager.WriteLog("DBType - " + Manager.DBType.ToString());
                // retained for existing OLE DB users start
                if (_ConnString == null)
                {
                    // Reached only when the first block threw before it could build the string,
                    // and it builds the same OLE DB string.
                    if (_DBPath == null)
                    {
                        _DBPath = "C:\\Program Files\\Remote Backup\\backup.mdb";
                    }
                    if (intDBType == (int)DBTypes.DB_Provider_OLEDB)
                    {
                        _ConnString = "Provider=Microsoft.Jet.OLEDB.4.0;User ID=Admin;Data Source=" + _DBPath;
                    }
                }
                // When a password is set, it is masked in the logged string.
                Manager.WriteLog("ConnString - " + (string.IsNullOrEmpty(sDBPass) ? _ConnString.ToString() : _ConnString.Replace(sDBPass, "********")));
                if (Manager.DBType == (int)DBTypes.DB_Provider_OLEDB)
                {
                    oleDB = new OleDbConnection(_ConnString);
                    oleDB.Open();
                    Manager.WriteLog("oleDB opened.");
                }
                else if (Manager.DBType == (int)DBTypes.DB_Provider_ODBC)
                {
                    sqlConn = new SqlConnection(_ConnString);
                    sqlConn.Open();
                    Manager.WriteLog("sqlConn opened.");
                }
            }
            catch (Exception ex)
            {
                Manager.WriteLog("ERROR in InitiateConnection(colRestore) - " + ex.Message);
            }
        }
        #endregion
    }
}
