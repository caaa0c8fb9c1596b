/*
 * Restores backed-up files one item at a time; status and log text call this "delete".
 * ProcessRestore works on the cRestore held in cCurrRestore. RestoreFile decrypts and unzips a
 * cached store file, ApplyPatch rebuilds a file from a base and a patch, and PluginRestore,
 * VssRestore, SQLRestore or SharePointRestore handle plugin data before the outcome is recorded in
 * cRestList. Settings such as RefPath, PatchRefPath, the backup folders, the log file and level,
 * and the SharePoint options live in static fields shared by every instance, so they must be set
 * before a restore starts. Per-restore state (cCurrRestore, cRestList, DestPath, sUnZipFile) sits
 * on the instance, and the Xceed progress handlers update the current item's extract counters
 * while an archive is copied.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Windows.Forms;
using Microsoft.Win32;
using System.IO;
using System.Security.Principal;
using System.Runtime.InteropServices;
using System.Diagnostics;
using System.Data;
using System.Data.OleDb;
using Xceed.Zip;
using Xceed.FileSystem;
using SQLBackupAgent;

namespace Delete.UIControls
{
    /// <summary>
    /// Holds process-wide restore settings in static fields and one restore's working state in
    /// instance fields; each instance works on one cRestore at a time through cCurrRestore.
    /// </summary>
    public class Manager
    {
        /// <summary>
        /// Root folder for the Cache subfolder, the decrypted intermediate zip files and the
        /// per-plugin work folders that DestFileName and PluginRestore build under it.
        /// </summary>
        private static string strRefPath = null;
        /// <summary>
        /// Base files are unzipped directly into this folder and patch or differential files into
        /// its Restore subfolder, as chosen by DestFileName.
        /// </summary>
        private static string strPatchRefPath = null;
        /// <summary>
        /// Path of the log file; while it is null, WriteLog(message, level) writes nothing, and the
        /// one-argument WriteLog replaces it with a fixed fallback path.
        /// </summary>
        private static string strLog = null;
        /// <summary>
        /// Threshold for WriteLog: a message is written only when its level is at or below this
        /// value, so the default 0 keeps only Log_Standard messages.
        /// </summary>
        private static int intLogLevel = 0;
        private static bool bProcessCancelled = false;
        private static bool bCanClose = false;
        /// <summary>
        /// Full path of stsadm.exe, found by isSharePointInstalled and run by SharePointRestore; it
        /// stays null until detection succeeds or the property is set.
        /// </summary>
        private static string sStsAdmTool = null;
        /// <summary>
        /// Set by isSharePointInstalled when it finds the 6.0 registry entry or a path containing a
        /// "60" folder.
        /// </summary>
        private static bool bWss2 = false;
        /// <summary>
        /// When true, a SharePoint "Backup Items" restore passes "-restoremethod new" with a new
        /// database server and runs stsadm with a visible window.
        /// </summary>
        private static bool bSPNewRestore = false;
        /// <summary>
        /// SQL instance and optional credentials passed to stsadm for a "new" SharePoint restore;
        /// the password is masked in the logged command line.
        /// </summary>
        private static string sSPSqlInstance = null;
        private static string sSPSqlUsername = null;
        private static string sSPSqlPassword = null;
        /// <summary>
        /// When set, a "Site Collections" restore uses this URL instead of a URL decoded from the
        /// backup file name.
        /// </summary>
        private static string sSPRestoreSite = null;

        public static string gBackupLocation = String.Empty;
        /// <summary>
        /// Compared with the ten characters starting at index 1 of a restore file name; on a match
        /// RestoreFile names the cache file and the decrypted zip after this constant instead of
        /// the store name.
        /// </summary>
        private const string RBS_DB_ONHOST = "backup!mdb";
        /// <summary>
        /// Logon type and provider passed to LogonUserA by impersonateValidUser; 2 is the
        /// interactive logon type and 0 the default provider of the Win32 API.
        /// </summary>
        public const int LOGON32_LOGON_INTERACTIVE = 2;
        public const int LOGON32_PROVIDER_DEFAULT = 0;

        /// <summary>
        /// The item being restored; ProcessRestore, RestoreFile's log lines, ApplyPatch and every
        /// plugin method read and update it, so it must be assigned through CRestoreClass before
        /// ProcessRestore runs.
        /// </summary>
        private cRestore cCurrRestore;
        /// <summary>
        /// Shared list that receives restored and failed byte counts, the restore counts, queued
        /// Exchange items and base-file download requests.
        /// </summary>
        private colRestore cRestList;
        /// <summary>
        /// Target root for a redirected restore; null or empty means the file goes back to the
        /// folder it came from.
        /// </summary>
        private string _sDestpath;
        /// <summary>
        /// Path of the file most recently written by an extraction, set by the Xceed event handlers
        /// or by the cCryptoSys unzip branch; RestoreFile judges success by whether this file
        /// exists.
        /// </summary>
        private string sUnZipFile;
        private static bool bResumeRestore = false;

        /// <summary>
        /// Flag shared by all instances around the Compression_Nopath decryption in RestoreFile: a
        /// caller waits in 100 ms steps while it is true, then sets it for the duration of its own
        /// DecryptFile call.
        /// </summary>
        public static bool bBlockingDecryption = false;
        /// <summary>
        /// Set to true after RestoreUI.Restore reports success for a System State restore.
        /// </summary>
        public static bool bSysStateRestoreCompleted = false;

        /// <summary>
        /// Shared cCryptoSys instance used by StringDecrypt to decode values read from the
        /// registry.
        /// </summary>
        public static RBSysLibNet82.cCryptoSys diCrypt = new RBSysLibNet82.cCryptoSys();
        private static string LPID = "";

        // The WINDOWS PRIVATE IMPERSONATION API
        [DllImport("advapi32.dll")]
        public static extern int LogonUserA(String lpszUserName, String lpszDomain, String lpszPassword, int dwLogonType, int dwLogonProvider, ref IntPtr phToken);

        /// <summary>
        /// Used by impersonateValidUser to turn the logon token into an impersonation token before
        /// a WindowsIdentity is built from it.
        /// </summary>
        [DllImport("advapi32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        public static extern int DuplicateToken(IntPtr hToken, int impersonationLevel, ref IntPtr hNewToken);

        /// <summary>
        /// Called first by impersonateValidUser, so any impersonation already active on the thread
        /// ends before the new logon.
        /// </summary>
        [DllImport("advapi32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        public static extern bool RevertToSelf();

        /// <summary>
        /// Closes the raw token handles from LogonUserA and DuplicateToken on both the success and
        /// the failure path of impersonateValidUser.
        /// </summary>
        [DllImport("kernel32.dll", CharSet = CharSet.Auto)]
        public static extern bool CloseHandle(IntPtr handle);

        //User Defined Functions for encryption, decryption and error handling
        [DllImport("stamin32.dll")]
        public static extern string DxXCrypted(string Txt, string Key, long Offset);

        [DllImport("stamin32.dll")]
        public static extern int DxECode();

        [DllImport("stamin32.dll")]
        public static extern string DxSystemErrorText(int ErrorNum);

        /// <summary>
        /// Values 0 to 3 in this order; WriteLog compares them numerically with LogLevel, so a
        /// larger value means a more detailed message.
        /// </summary>
        public enum Log_Level { Log_Standard, Log_Detailed, Log_Verbose, Log_Trace };
        /// <summary>
        /// Log levels named at WriteLog calls: General messages are always written, Debug ones
        /// from LogLevel 3.
        /// </summary>
        public static class LogFileFlag
        {
            public const int General = (int)Log_Level.Log_Standard;
            public const int Debug = (int)Log_Level.Log_Trace;
        }
        /// <summary>
        /// Backing field of sDEVLOG only; DevLog reads and writes the separate field sDevLog, which
        /// is the one WriteLog and GetCatalogueAndLongPaths check.
        /// </summary>
        private static string strIsDevLog = String.Empty;

        /// <summary>
        /// Compared with the DBTypes values in GetCatalogueAndLongPaths; the OLEDB and ODBC cases
        /// there build the same query.
        /// </summary>
        private static int iDBType = 0;
        private static string sDBPath = String.Empty;
        private static string sDBServer = String.Empty;
        private static string sDBName = String.Empty;
        private static string sDBUser = String.Empty;
        private static string sDBPass = String.Empty;
        private static bool bResumeDelete = false;

        /// <summary>
        /// Set by impersonateValidUser and ended by undoImpersonation; the two calls have to be
        /// paired on the same instance.
        /// </summary>
        private System.Security.Principal.WindowsImpersonationContext impersonationContext;

        /// <summary>
        /// Each construction sets the Xceed FileSystem and Zip license keys, which apply
        /// process-wide, before any instance method opens a ZipArchive.
        /// </summary>
        public Manager()
        {
            //set License Keys

            Xceed.FileSystem.Licenser.LicenseKey = "XCEED-LICENSE-KEY-PLACEHOLDER";
            Xceed.Zip.Licenser.LicenseKey = "XCEED-LICENSE-KEY-PLACEHOLDER";
        }

  
        /// <summary>
        /// Reads and writes strIsDevLog, which is separate from the field behind DevLog.
        /// </summary>
        public static string sDEVLOG
        {
            get { return strIsDevLog; }
            set { strIsDevLog = value; }
        }

        public static int DBType
        {
            get { return iDBType; }
            set { iDBType = value; }
        }


        public static string DBPath
        {
            get { return sDBPath; }
            set { sDBPath = value; }
        }

        public static string DBServer
        {
            get { return sDBServer; }
            set { sDBServer = value; }
        }

        public static string DBName
        {
            get { return sDBName; }
            set { sDBName = value; }
        }
        public static string DBUser
        {
            get { return sDBUser; }
            set { sDBUser = value; }
        }

        public static string DBPass
        {
            get { return sDBPass; }
            set { sDBPass = value; }
        }

        public static bool ResumeDelete
        {
            get { return bResumeDelete; }
            set { bResumeDelete = value; }
        }
        private static string sLocalBackupDir = null;
        /// <summary>
        /// When an item's LocalFile flag is set, RestoreFile reads its store file from this folder
        /// plus the item's subfolder instead of from the Cache folder, and leaves it in place
        /// afterwards.
        /// </summary>
        public static string LocalBackupDir
        {

            get { return sLocalBackupDir; }
            set { sLocalBackupDir = value; }
        }
        private static bool bLocalBackup = false;

        public static bool LocalBackup
        {
            get { return bLocalBackup; }
            set { bLocalBackup = value; }
        }
        private static string sCSBackupDir = null;
        /// <summary>
        /// Same role as LocalBackupDir for items whose CSFile flag is set; LocalFile is checked
        /// first when both flags are true.
        /// </summary>
        public static string CSBackupDir
        {

            get { return sCSBackupDir; }
            set { sCSBackupDir = value; }
        }
        private static bool bCSBackup = false;

        public static bool CSBackup
        {
            get { return bCSBackup; }
            set { bCSBackup = value; }
        }
        private static string sBackupLocation = "All";
        public static string BackupLocation
        {

            get { return sBackupLocation; }
            set { sBackupLocation = value; }
        }


        public static bool ProcessCancelled
        {
            get { return bProcessCancelled; }
            set { bProcessCancelled = value; }
        }
        public static bool CanClose
        {
            get { return bCanClose; }
            set { bCanClose = value; }
        }

        /// <summary>
        /// Can be set directly or filled by isSharePointInstalled; SharePointRestore starts
        /// whatever path it holds.
        /// </summary>
        public static string StsAdmTool
        {
            get { return sStsAdmTool; }
            set { sStsAdmTool = value; }
        }
        public static bool Wss2
        {
            get { return bWss2; }
            set { bWss2 = value; }
        }

        public static bool SPNewRestore
        {
            get { return bSPNewRestore; }
            set { bSPNewRestore = value; }
        }

        public static string SPSQLInstance
        {
            get { return sSPSqlInstance; }
            set { sSPSqlInstance = value; }
        }
    
        public static string SPSQLUsername
        {
            get { return sSPSqlUsername; }
            set { sSPSqlUsername = value; }
        }
        

        public static string SPSQLPassword
        {
            get { return sSPSqlPassword; }
            set { sSPSqlPassword = value; }
        }
        public static string SPRestoreSite
        {
            get { return sSPRestoreSite; }
            set { sSPRestoreSite = value; }
        }
        /// <summary>
        /// Setting this enables WriteLog(message, level); each call appends to the file and closes
        /// it again.
        /// </summary>
        public static string LogFile
        {
            get { return strLog; }
            set { strLog = value; }
        }

        /// <summary>
        /// Messages whose level is greater than this value are dropped by WriteLog(message, level).
        /// </summary>
        public static int LogLevel
        {
            get { return intLogLevel; }
            set { intLogLevel = value; }
        }

        /// <summary>
        /// Any non-empty value turns on the one-argument WriteLog; "TRUE" or "DFS", in any case,
        /// also makes GetCatalogueAndLongPaths log its SQL text.
        /// </summary>
        public static string DevLog
        {
            get { return sDevLog; }
            set { sDevLog = value; }
        }

        /// <summary>
        /// Starts empty so that developer logging is off until DevLog is set.
        /// </summary>
        private static string sDevLog = "";

        public static bool DependentFileExist
        {
            get { return bDependentFileExist; }
            set { bDependentFileExist = value; }
        }
        public static bool bDependentFileExist = false;
        public static string RefPath
        {
            get { return strRefPath; }
            set { strRefPath = value; }
        }


        public static string PatchRefPath
        {
            get { return strPatchRefPath; }
            set { strPatchRefPath = value; }
        }

        /// <summary>
        /// Must be assigned before ProcessRestore, RestoreFile or any plugin method runs, since
        /// they dereference cCurrRestore without a null check.
        /// </summary>
        public cRestore CRestoreClass
        {
            get { return cCurrRestore; }
            set { cCurrRestore = value; }
        }

        public colRestore cRestoreList
        {
            get { return cRestList; }
            set { cRestList = value; }
        }

        /// <summary>
        /// Empty or null keeps the restore in the file's original folder; otherwise the path below
        /// the drive root is rebuilt under this folder.
        /// </summary>
        public string DestPath
        {
            get { return _sDestpath; }
            set { _sDestpath = value; }
        }

        public static string strLPID
        {
            get { return LPID; }
            set { LPID = value; }
        }

        /// <summary>
        /// Adds one trailing backslash when it is missing, so "C:\a" becomes "C:\a\" while "C:\a\"
        /// is returned unchanged.
        /// </summary>
        public static string AppendBS(string strA)
        {
            string str;
            if (strA.EndsWith("\\") == true)
                str = strA;
            else
                str = strA + "\\";
            return str;
        }

        /// <summary>
        /// Removes at most one trailing backslash, so "C:\" becomes "C:" and "C:\a\\" becomes
        /// "C:\a\".
        /// </summary>
        public static string UnAppendBS(string strA)
        {
            string str;
            if (strA.EndsWith("\\") == true)
                str = strA.Substring(0, strA.Length - 1);
            else
                str = strA;
            return str;
        }

        /// <summary>
        /// Returns the last folder name of the path rather than its parent: "C:\SP\Site
        /// Collections\" gives "Site Collections"; when no backslash follows the first character,
        /// the input comes back unchanged, trailing backslash included.
        /// </summary>
        public static string GetUpOneFolderLevel(string strInput)
        {
            string strOut = UnAppendBS(strInput);
            string sOut = null;
            int j = strOut.LastIndexOf("\\");
            if (j > 0)
            {
                sOut = strOut.Substring(j + 1, strOut.Length - (j + 1));
            }
            else
            {
                sOut = strInput;
            }
            return sOut;
        }
        /// <summary>
        /// Joins with forward slashes and always ends the result with one: ("a", "/b") gives
        /// "a/b/", ("a/", "b/") gives "a/b/", and ("a", "") gives "a/".
        /// </summary>
        public static string AppendFS(string strA, string sSub)
        {
            string str;
            if (strA.EndsWith("/") == true)
                str = strA;
            else
                str = strA + "/";
        if (sSub != "")
        {
            if (sSub.StartsWith("/") == true)
            {
                str = str + sSub.Substring(1, sSub.Length - 1);
            }
            else
            {
                str = str + sSub;
            }
            if (sSub.EndsWith("/") != true)
                str = str + "/";
        }
            return str;
        }

        public static string ReverseFS(string strA)
        {
            return strA.Replace("/", "\\");
        }


        /// <summary>
        /// Walks forward from index 1 to each backslash and keeps the text after the last one: for
        /// "C:\dir\f.txt" k ends at 7 and the result is "f.txt"; a backslash at index 0 is not
        /// treated as a separator, and an empty input returns empty.
        /// </summary>
        public static string FileNameOnly(string sIn)
        {
            int j, k = 0;
            string sOut = "";
            j = 1;
            if (sIn.Length > 0)
            {
                while (j > 0)
                {
                    j = sIn.IndexOf("\\", j);
                    if (j > 0)
                    {
                        j += 1;
                        k = j;
                    }
                }
            }
            if (k > 0)
            {
                sOut = sIn.Substring(k, sIn.Length - k);
            }
            else
            {
                sOut = sIn;
            }
            return sOut;
        }//FileNameOnly

        /// <summary>
        /// Same walk as FileNameOnly with '/' as the separator: "/sub/f.zip" gives "f.zip", and a
        /// name with no '/' after index 0 is returned whole.
        /// </summary>
        public static string FileNameOnlyFS(string sIn)
        {
            int j, k = 0;
            string sOut = "";
            j = 1;
            if (sIn.Length > 0)
            {
                while (j > 0)
                {
                    j = sIn.IndexOf("/", j);
                    if (j > 0)
                    {
                        j += 1;
                        k = j;
                    }
                }
            }
            if (k > 0)
            {
                sOut = sIn.Substring(k, sIn.Length - k);
            }
            else
            {
                sOut = sIn;
            }
            return sOut;
        }//FileNameOnlyFS

        /// <summary>
        /// Returns everything up to and including the last backslash found from index 1:
        /// "C:\dir\f.txt" gives "C:\dir\"; with no such backslash the input is returned unchanged.
        /// </summary>
        public static string FilePath(string sIn)
        {
            int j, k = 0;
            string sOut = "";
            j = 1;
            while (j > 0)
            {
                j = sIn.IndexOf("\\", j);
                if (j > 0)
                {
                    j += 1;
                    k = j;
                }
            }
            if (k > 0)
            {
                sOut = sIn.Substring(0, k);
            }
            else
            {
                sOut = sIn;
            }
            return sOut;
        }

        /// <summary>
        /// Cuts at the last dot after index 0: "db.backup.zip" gives "db.backup", and ".cfg" or
        /// "name" come back unchanged.
        /// </summary>
        public static string OnlyFileName(string sIn)
        {
            int j;
            string sOut = "";
            sOut = sIn;
            string sCheck = sOut;
            for (j = sCheck.Length - 1; j >= 1; j--)
            {
                if (sCheck.Substring(j, 1) == ".")
                {
                    sOut = sCheck.Substring(0, j);
                    break;
                }
            }
            return sOut;
        }

        /// <summary>
        /// Returns the text between the first character and the last '/', so for "/sub/f.zip" the
        /// last '/' is at 4 and the result is "sub"; with no '/' after index 0 it returns an empty
        /// string.
        /// </summary>
        public static string GetFilePathFS(string strIn)
        {
            int j;
            string str = "";
            for (j = strIn.Length - 1; j > 0; j--)
            {
                if (strIn.Substring(j, 1) == "/")
                {
                    str = strIn.Substring(1, j - 1);
                    break;
                }
            }
            return str;
        }

        /// <summary>
        /// Returns the text after the last dot, such as "zip" for "a.b.zip"; a null or empty name,
        /// or one without a dot, gives an empty string.
        /// </summary>
        public static string extFromNewFileName(string sIn)
        {
            int i;
            string sext = "";
            if (sIn != "" && sIn != null)
            {
                i = sIn.LastIndexOf('.');
                if (i >= 0)
                {
                    sext = sIn.Substring(i + 1);
                }
            }
            return sext;
        }
        /// <summary>
        /// Expects twelve digits in the form yyyyMMddHHmm just before the extension, rebuilds them
        /// as "MM/dd/yyyy HH:mm" and parses that under the current culture; a missing dot, a short
        /// name or a failed parse all return the fixed default in the code.
        /// </summary>
        public static DateTime timeStampfromFilename(string sIn)
        {
            int i;
            string sDate = "";
            string sTime = "";
            DateTime dtTime = Convert.ToDateTime("1/1/2000 1:00:00 PM");
            try
            {
                if (sIn != "" && sIn != null)
                {
                    i = sIn.LastIndexOf('.');
                    if (i >= 0)
                    {
                        // Offsets count back from the dot at i: i-12 gives the four-digit year,
                        // i-8 the month, i-6 the day, i-4 the hour and i-2 the minute.
                        sDate = sIn.Substring(i - 8, 2) + "/" + sIn.Substring(i - 6, 2) + "/" + sIn.Substring(i - 12, 4);
                        sTime = sIn.Substring(i - 4, 2) + ":" + sIn.Substring(i - 2, 2);
                        dtTime = Convert.ToDateTime(sDate + " " + sTime);
                    }
                }
            }
            catch (Exception)
            {
                dtTime = Convert.ToDateTime("1/1/2000 1:00:00 PM");
            }
            return dtTime;
        }
        /// <summary>
        /// Divides by 1024 until the rounded quotient reaches zero or four divisions have been
        /// made, then labels the last quotient: 1536 gives 1.5 with i = 1 and prints "1.50 KB". An
        /// overflow in Convert.ToInt64 is logged, and the plain "Bytes" text set first is returned.
        /// </summary>
        public static string FileSize(Double dblSize)
        {
            Double size = 1024;
            int i = 0;
            double dblBigSize = dblSize;
            double sOut = dblSize;
            Int64 j = 0;
            string strFSize = dblSize.ToString() + "Bytes";
            try
            {
                // Convert.ToInt64 rounds to the nearest whole number, so the loop moves to the
                // next unit once the quotient rounds to at least 1, not only when it is 1 or more.
                sOut = (dblSize / size);
                j = Convert.ToInt64(sOut);
                while (j > 0)
                {
                    dblBigSize = sOut;
                    i++;
                    // Stopping at i == 4 makes TB the largest unit; larger values are shown as a
                    // TB figure above 1024.
                    if (i == 4)
                        break;
                    sOut = (dblBigSize / size);
                    j = Convert.ToInt64(sOut);

                }
                if (i == 0)
                {
                    strFSize = dblSize.ToString("N2") + " Bytes";
                }
                else if (i == 1)
                {
                    strFSize = dblBigSize.ToString("N2") + " KB";
                }
                else if (i == 2)
                {
                    strFSize = dblBigSize.ToString("N2") + " MB";
                }
                else if (i == 3)
                {
                    strFSize = dblBigSize.ToString("N2") + " GB";
                }
                else if (i == 4)
                {
                    strFSize = dblBigSize.ToString("N2") + " TB";
                }
                else
                {
                    strFSize = sOut.ToString("N2") + " Bytes";
                }
            }
            catch (Exception excp)
            {
                WriteLog("ERROR in converting bytes to appropriate unit, Error: " + excp.Message, (int)Log_Level.Log_Detailed);
            }
            return strFSize;
        }

        /// <summary>
        /// Receives the bBase flag as UserData through ZippedFile.CopyTo in RestoreFile and adds
        /// the processed byte count to the base-file or main-file extract counter of cCurrRestore.
        /// </summary>
        private void zEvents_ByteProgression(object source, Xceed.FileSystem.ByteProgressionEventArgs e)
        {
            sUnZipFile = e.TargetItem.FullName;
            // e.UserData has to be non-null here because ToString is called on it before the bool
            // cast.
            if (e.UserData.ToString() != "" && e.UserData.ToString() != null)
            {
                bool bBase = (bool)e.UserData;
                if (bBase == true)
                {
                    cCurrRestore.bExtractCompleted = cCurrRestore.bExtractCompleted + e.CurrentFileBytes.Processed;

                }
                else
                {

                    cCurrRestore.ExtractCompleted = cCurrRestore.ExtractCompleted + e.CurrentFileBytes.Processed;

                }
            }
        }

        /// <summary>
        /// Only records the path of the item currently being extracted in sUnZipFile.
        /// </summary>
        private void zEvents_ItemProgression(object source, Xceed.FileSystem.ItemProgressionEventArgs e)
        {
            bool bBase = (bool)e.UserData;
            sUnZipFile = e.TargetItem.FullName;
        }

        /// <summary>
        /// A read-only target file gets its ReadOnly attribute cleared and the item is retried; any
        /// other exception keeps Xceed's default action. Every exception is logged at the standard
        /// level.
        /// </summary>
        private void zEvents_ItemException(object source, Xceed.FileSystem.ItemExceptionEventArgs e)
        {
            bool bBase = (bool)e.UserData;
            sUnZipFile = e.TargetItem.FullName;
            if (e.Exception is ItemIsReadOnlyException)
            {
                e.TargetItem.Attributes &= ~FileAttributes.ReadOnly;
                e.Action = ItemExceptionAction.Retry;
            }
            WriteLog("ERROR in decompress - ItemException, Exception: " + e.Exception.ToString() + ", Error: " + e.UserData.ToString(), (int)Log_Level.Log_Standard);
        }

    /// <summary>
    /// Restores the item in cCurrRestore: it works out the target folder, takes the base or patch
    /// from the local copy or restores it with RestoreFile, applies a patch when the item is
    /// differential or dependent, passes plugin data to the matching handler, and records the
    /// result in cRestList. All input comes from cCurrRestore, cRestList and DestPath.
    /// </summary>
    public void ProcessRestore (object obj)
    {
        string strNewPath;
            string sRestoredPatchOrFullBackup = null;
            string sBaseFileRestore = null;
            bool bDecomLocalFile = false;
            bool b;
            string sDestFileName = "";
            string sDepDestFileName = "";
            string sNewFileName = "";
            string strPatchDestPath = "";
            string sUnZipRoot = null;
            bool bRestored = false;
            bool bRestoreFailed = false;

            ArrayList arrDepFiles = new ArrayList();
            bool bNotVSSDir = true;
            try
        {
        WriteLog("Extracting File, " + cCurrRestore.FileName, (int)Log_Level.Log_Verbose);
        // For an in-place restore the target is the file's own folder and the unzip root is the
        // first three characters, such as "C:\"; otherwise "C:\data\a.txt" under DestPath "D:\out"
        // becomes "data\a.txt" and the target folder becomes "D:\out\data\".
        if (DestPath == null || DestPath == "")
        {
            strNewPath = FilePath(cCurrRestore.FileName);
                    sUnZipRoot = cCurrRestore.FileName.Substring(0, 3);
                }
        else
        {
                    string strDestTemp = cCurrRestore.FileName.Substring(3, cCurrRestore.FileName.Length - 3);
                    if (strDestTemp.IndexOf("\\") >= 0)
                        strNewPath = Path.Combine(DestPath, FilePath(strDestTemp));
            else
                strNewPath = DestPath;

                    sUnZipRoot = DestPath;
        }
          // Moves the item into the extracting state so the list shows progress while decryption
          // and unzipping run.
          cCurrRestore.Status = (int)Restore_Status.Restore_Extracting;
            
        // Create needed Directories
        try
        {
        // A failure to create the folder is only logged; later steps create their own folders and
        // may still succeed.
        System.IO.DirectoryInfo tDir = new System.IO.DirectoryInfo(strNewPath);
        tDir.Create();

        }
        catch (Exception)
        {
        WriteLog("ERROR in Creating Destination Directory, " + strNewPath + " Software might be able to overcome this error.1", (int)Log_Level.Log_Standard);
        }
                    //  Check if Restored File exists in local directory.
        if (cCurrRestore.PatchType == (long)PatchType.PatchType_FullBackup)
        {
        // For a full backup whose base file is already on disk, that file is copied into the
        // destination instead of being decrypted again.
        if (cCurrRestore.bBaseExists == true)
        {
        WriteLog("Base File available in local directory, " + cCurrRestore.BasePatchName, (int)Log_Level.Log_Verbose);

                        try
        {
                            System.IO.FileInfo fiMovePatch = new System.IO.FileInfo(cCurrRestore.BasePatchName);
                            string strDestModified = null;
            // Plugin items go to the folder DestFileName picks for a full-backup file with bBase
            // false; ordinary files keep the computed target folder.
            if (cCurrRestore.PlugIn != null && cCurrRestore.PlugIn != "")
                strDestModified = DestFileName((long)PatchType.PatchType_FullBackup, cCurrRestore.PlugIn, cCurrRestore.File, AppendBS(strNewPath) + FileNameOnly(cCurrRestore.FileName), false, cCurrRestore.DependentFolder);
            else
                strDestModified = strNewPath;
            try
            {
                System.IO.DirectoryInfo tDir = new System.IO.DirectoryInfo(strDestModified);
                tDir.Create();
            }
            catch (Exception)
            {
                WriteLog("ERROR in Creating Destination Directory, " + strDestModified + " Software might be able to overcome this error.2", (int)Log_Level.Log_Standard);
            }
            // Overwrite is on, so an existing file at the destination is replaced.
            fiMovePatch.CopyTo(AppendBS(strDestModified) + FileNameOnly(cCurrRestore.FileName), true);

        }
        catch (Exception excp)
        {
            WriteLog("ERROR in moving base file, " + excp.Message, (int)Log_Level.Log_Standard);
                        }
                        // Set after the try, so the item counts as locally available even when the
                        // copy above failed.
                        bDecomLocalFile = true;

        }
        }
        else if (cCurrRestore.PatchType == (long)PatchType.PatchType_Differential)
        {
        // For a differential whose patch file is already on disk, that patch becomes the file to
        // apply, and the copy is kept after the patch is applied because bPatchExists is true.
        if (cCurrRestore.bPatchExists == true)
        {
        WriteLog("Patch File available in local directory, " + cCurrRestore.FileName, (int)Log_Level.Log_Verbose);
                        bDecomLocalFile = true;
                        sRestoredPatchOrFullBackup = cCurrRestore.PatchName;
        }
        }
        // When the file is not local, the try below sets b to true, so the patch and plugin block
        // runs whether or not a local copy was found.
        b = bDecomLocalFile;
        if (!bDecomLocalFile)
        {
        try
        {
                    b = true;
        }
        catch (Exception ex)
        {
            WriteLog("ERROR in deleting file, " + ex.Message, (int)Log_Level.Log_Standard);
        }
        }
        if (b)
        {
        // Patch handling covers differentials and full backups that depend on another file; plain
        // full backups go straight to the plugin handling further down.
        if (cCurrRestore.PatchType == (long)PatchType.PatchType_Differential || cCurrRestore.HasDependentFile == true)
        {
            // For a dependent full backup the file being restored plays the patch role, expected
            // in PatchRefPath\Restore; the dependent file, when it exists, becomes the base.
            if(cCurrRestore.PatchType == (long)PatchType.PatchType_FullBackup)
        {
        sRestoredPatchOrFullBackup = AppendBS(strPatchRefPath) + AppendBS("Restore") + FileNameOnly(cCurrRestore.FileName);
                        cCurrRestore.bPatchExists = true;
                        if (cCurrRestore.DependentFileExists == true)
                        {
                            cCurrRestore.bBaseExists = true;
                            cCurrRestore.BasePatchName = cCurrRestore.DependentFilename;
                        }
                        else
        {
            cCurrRestore.bBaseExists = false;
                            cCurrRestore.BasePatchName = null;
                        }
        }
        if (cCurrRestore.bPatchExists == false)
        {
          sRestoredPatchOrFullBackup = AppendBS(strPatchRefPath) + AppendBS("Restore") + FileNameOnly(sDestFileName);
        }

        // The base is not on disk, so it has to be restored first: through a queued download when
        // no store name is known, or directly through RestoreFile when it is.
        if (cCurrRestore.bBaseExists == false)
        {
        // Without a store name, the store details come from sDepDestFileName through the '/'
        // helpers, and the item's storage, encryption and attribute settings are copied to their
        // base-file fields.
        if (cCurrRestore.bStoreName == "" || cCurrRestore.bStoreName == null)
        {
        if (sDepDestFileName != "" || sDepDestFileName != null)
        {
            cCurrRestore.bStoreName = FileNameOnlyFS(sDepDestFileName);

                                cCurrRestore.bSubFolder = GetFilePathFS(sDepDestFileName);

                                cCurrRestore.bExt = extFromNewFileName(sDepDestFileName);
                                cCurrRestore.bDateStamp = timeStampfromFilename(cCurrRestore.bStoreName);

                                cCurrRestore.bStoreMethod = cCurrRestore.StoreMethod;
                                cCurrRestore.bEncryptMethod = cCurrRestore.EncryptMethod;
                                cCurrRestore.bAttrib = cCurrRestore.Attrib;
                                // Setting SubaFetching and queuing the item hands the base
                                // download to cRestList; the loop below ends only when code
                                // outside this method changes Status.
                                cCurrRestore.Status = (int)(Restore_Status.Restore_SubaFetching);
            cCurrRestore.SubStatus = "Collecting Information to download Base File";
                                cRestList.AddBaseDownload(cCurrRestore);
                                while (cCurrRestore.Status == (int)Restore_Status.Restore_SubaFetching)
                                {
                                    System.Threading.Thread.Sleep(1000);
                                }

                                // Restores the base with bBase true, so DestFileName sends it
                                // straight into PatchRefPath, and sDestFileName receives the
                                // unzipped path through the ref parameter.
                                bool bRestoredBase = RestoreFile(cCurrRestore, cCurrRestore.FileName, cCurrRestore.bAttrib, cCurrRestore.bStoreName, cCurrRestore.EncryptMethod, (long)PatchType.PatchType_FullBackup, cCurrRestore.PlugIn, "zqx", strNewPath, true, ref sDestFileName, ref sDepDestFileName, sUnZipRoot, cCurrRestore.LocalFile, cCurrRestore.CSFile, cCurrRestore.bSubFolder);

                                if (bRestoredBase == true)
                                {
            // BasePatchName points at the unzipped base in PatchRefPath so that later steps and
            // ApplyPatch can find it.
            cCurrRestore.BasePatchName = AppendBS(strPatchRefPath) + FileNameOnly(sDestFileName);
                                    sBaseFileRestore = cCurrRestore.BasePatchName;
        }
        else
        {
                                    // Marks the item as failed; both files are then missing, so
                                    // the existence check below reports the error.
                                    bRestored = false;
                                    bRestoreFailed = true;
        }
    }
                        }
        else
        {
             try
        {
                                // The base store name is known, so the base is decrypted and
                                // unzipped using the base-specific file name, encryption method
                                // and local or backup-folder flags.
                                b = RestoreFile(cCurrRestore, cCurrRestore.bFileName, cCurrRestore.bAttrib, cCurrRestore.bStoreName, cCurrRestore.bEncryptMethod, (long)PatchType.PatchType_FullBackup, cCurrRestore.PlugIn, "zqx", strNewPath, true, ref sDestFileName, ref sDepDestFileName, sUnZipRoot, cCurrRestore.BaseLocalFile, cCurrRestore.BaseCSFile, cCurrRestore.bSubFolder);
        }
        catch (Exception excp)
        {
            WriteLog("ERROR in deleting file, " + excp.Message, (int)Log_Level.Log_Standard);
                            }
                            if (b)
                            {
                                sBaseFileRestore = AppendBS(strPatchRefPath) + FileNameOnly(sDestFileName);
        }
                        }
        }
        else
        {
                        // The base is already on disk, so its recorded path is used as it is.
                        sBaseFileRestore = cCurrRestore.BasePatchName;
        }
        // Both the base and the patch must exist before any patch is applied or any dependent list
        // is built; otherwise the item fails with a status that depends on HasDependentFile.
        if (System.IO.File.Exists(sBaseFileRestore) && System.IO.File.Exists(sRestoredPatchOrFullBackup))
        {
                        // Now Apply Patch
        if (!cCurrRestore.HasDependentFile)
        {
            // The output file is named after the unzipped patch when RestoreFile reported one,
            // otherwise after the original file.
            if (sDestFileName != "" && sDestFileName != null)
                            sNewFileName = FileNameOnly(sDestFileName);
            else
                sNewFileName = FileNameOnly(cCurrRestore.FileName);

                            // Passes 0 as the patch type and false for bBase, so only
                            // DependentFolder or the plugin name can move the output away from
                            // strNewPath.
                            strPatchDestPath = DestFileName(0, cCurrRestore.PlugIn, cCurrRestore.File, strNewPath, false, cCurrRestore.DependentFolder);
            try
        {
              System.IO.DirectoryInfo tDir = new System.IO.DirectoryInfo(strPatchDestPath);
            tDir.Create();
        }
        catch (Exception)
        {
            WriteLog("ERROR in Creating Destination Directory, " + strPatchDestPath + " Software might be able to overcome this error.3", (int)Log_Level.Log_Standard);
        }

        // From here strPatchDestPath holds the full output file path, not the folder.
        strPatchDestPath = AppendBS(strPatchDestPath) + sNewFileName;
                            bool bPatchApplied = false;
        try
        {
                                // A base size of 0 for anything but a differential lets ApplyPatch
                                // treat an empty output file as finished.
                                double baseOrigSize;
            if (cCurrRestore.PatchType == (long)PatchType.PatchType_Differential)
                                    baseOrigSize = cCurrRestore.bOrigSize;
            else
                baseOrigSize = 0;
                    // ApplyPatch waits until the patch engine reports a final status and sets the
                    // item's SubStatus when the patch fails.
                    bPatchApplied = ApplyPatch(sBaseFileRestore, sRestoredPatchOrFullBackup, strPatchDestPath, cCurrRestore.OrigSize, baseOrigSize);

                }
        catch (Exception excp)
        {
            WriteLog("ERROR in applying patch, " + excp.Message, (int)Log_Level.Log_Standard);
        }
        // Only files restored for this run are removed; a base or patch that was already on disk
        // stays.
        if (cCurrRestore.bPatchExists == false)
        {
                            if (System.IO.File.Exists(sRestoredPatchOrFullBackup))
            {
                                System.IO.File.Delete(sRestoredPatchOrFullBackup);
                            }
        }
        // Deletion errors for the temporary base are ignored because the patched file has already
        // been written.
        if (cCurrRestore.bBaseExists == false)
        {
                            if (System.IO.File.Exists(sBaseFileRestore))
            {

            try
                                {
                                    System.IO.File.Delete(sBaseFileRestore);
                                }
            catch(Exception)
            {
                                }
            }
        }

        // A failed patch marks the item failed, which the outcome block below records.
        if (bPatchApplied)
        {
        cCurrRestore.SubStatus = "BitBackup update finished successfully.";
        }
        else
        {
                            bRestored = false;
            bRestoreFailed = true;
        }
        }
        else if (cCurrRestore.PlugIn == "SQL Server")
        {
            // The SQL handler expects the base at index 0 and the differential at index 1 of this
            // list.
            arrDepFiles.Add(sBaseFileRestore);
            arrDepFiles.Add(sRestoredPatchOrFullBackup);
                        }
        else if (cCurrRestore.PlugIn == "Active Directory(VSS)" || cCurrRestore.PlugIn == "Exchange Server(VSS)" || cCurrRestore.PlugIn == "Exchange Server-Database Level")
        {
            // VSS handlers get typed items: the base as "Full" and the patch as "Differential",
            // with their flags set for the restore session.
            PluginItem pi = new PluginItem(sBaseFileRestore, "Full", true, false);
            arrDepFiles.Add(pi);
            pi = new PluginItem(sRestoredPatchOrFullBackup, "Differential", false, false);
            arrDepFiles.Add(pi);
        }
                        }
        else
        {
            // Both messages leave the item failed; the wording tells whether a plain patch or a
            // dependent pair was missing.
            if (!cCurrRestore.HasDependentFile)
        cCurrRestore.SubStatus = "Error: Could not locate a Full or Differential Plugin file, try again";
        else
            cCurrRestore.SubStatus = "Error on Applying patch: Either BasePatch or the PatchFile doesn't exist, try again";
        // Flags the failure so a later existence check cannot mark the item restored.
        bRestored = false;
        bRestoreFailed = true;

        }
        }
        // Get new Folders after Patch Application
        strNewPath = DestFileName(0, cCurrRestore.PlugIn, cCurrRestore.File, strNewPath, false, cCurrRestore.DependentFolder);

                // Plugins Handling
                if (cCurrRestore.PlugIn == "System State")
        {
        try
        {

                        // PluginRestore unpacks the archive into RefPath\System State\SysState,
                        // the same folder DestFileName uses for this plugin, and then runs the
                        // System State restore.
                        bRestored = PluginRestore(cCurrRestore.PlugIn, "SysState", AppendBS(strNewPath) + FileNameOnly(cCurrRestore.FileName));
        }
        catch (Exception exCty)
        {
        WriteLog("ERROR in System State delete, " + exCty.Message, (int)Log_Level.Log_Standard);
        }
        }

        else if (cCurrRestore.PlugIn == "Active Directory")
        {
        try
        {
                        bRestored = PluginRestore(cCurrRestore.PlugIn, "ActDir", AppendBS(strNewPath) + FileNameOnly(cCurrRestore.FileName));
        }
        catch (Exception exCty)
        {

        WriteLog("ERROR in Active Directory delete, " + exCty.Message, (int)Log_Level.Log_Standard);
        }
        }
        else if (cCurrRestore.PlugIn == "Active Directory(VSS)" || cCurrRestore.PlugIn == "Exchange Server(VSS)" || cCurrRestore.PlugIn == "Exchange Server-Database Level")
        {
        try
        {
                        // Only "Active Directory(VSS)" passes false as the third PluginItem
                        // argument when a single full item is built below.
                        if (cCurrRestore.PlugIn == "Active Directory(VSS)")
                            bNotVSSDir = false;
        // Without a dependent pair the restored archive itself becomes the only "Full" item.
        if (arrDepFiles.Count <= 0)
        {
            PluginItem pi = new PluginItem(AppendBS(strNewPath) + FileNameOnly(cCurrRestore.FileName), "Full", bNotVSSDir, false);
            arrDepFiles.Add(pi);
        }
                        // "Exchange Server-Database Level" uses the "Exchange Server(VSS)" folder
                        // and registry key, matching the folder DestFileName picks for it.
                        if(cCurrRestore.PlugIn == "Exchange Server-Database Level")
                            bRestored = VssRestore(cCurrRestore.PlugIn, "Exchange Server(VSS)", arrDepFiles);
                        else
                            bRestored = VssRestore(cCurrRestore.PlugIn, cCurrRestore.PlugIn, arrDepFiles);
        }
        catch (Exception exCty)
        {

        WriteLog("ERROR in VSS delete, " + exCty.Message, (int)Log_Level.Log_Standard);
        }
        }
        else if (cCurrRestore.PlugIn == "SQL Server")
        {
        try
        {

                        // With no dependent files the list is empty, and SQLRestore builds the
                        // archive path under RefPath\SQL Server itself.
                        bRestored = SQLRestore(arrDepFiles);
        }
        catch (Exception exCty)
        {

        WriteLog("ERROR in SQL delete, " + exCty.Message, (int)Log_Level.Log_Standard);
        }
        }
        else if (cCurrRestore.PlugIn == "SharePoint")
        {
        // The name of the folder that held the original file decides the mode: for "C:\SP\Site
        // Collections\x.bak" it is "Site Collections", and any other folder name is handled as
        // backup items.
        string strFullName = AppendBS(strNewPath) + FileNameOnly(cCurrRestore.FileName);
        string strSharePointFolder = Path.GetDirectoryName(cCurrRestore.FileName);
        string strUpOneFolder = GetUpOneFolderLevel(strSharePointFolder);


        if (strUpOneFolder == "Site Collections")
        {
        bRestored = SharePointRestore(strFullName, "Site Collections");
        }
        else
        bRestored = SharePointRestore(strFullName, "Backup Items");
        }
        else
        {

        // Exchange items are not restored here; they are queued in cRestList and counted as
        // restored at once.
        if (cCurrRestore.PlugIn == "Exchange Server")
        {

        cCurrRestore.SubStatus = "Waiting for Exchange Data to be deleted...";
        cCurrRestore.ExchangeItem = cCurrRestore.File;
        cRestList.AddExchangeItem(cCurrRestore.File);
        cCurrRestore.ExtractinProgress = false;
        // The counters are updated here because the return below skips the outcome block, so
        // Status keeps its extracting value for these items.
        cRestList.IncrementRestoreCount();
        cRestList.AddRestoredBytes(cCurrRestore.OrigSize);
        bRestored = true;
        return;
        }
        else if (cCurrRestore.PlugIn.Length >= 14)
        {
        // Compares the fifteen characters starting at index 1, so a plugin name with one leading
        // character before "Exchange Server" is queued the same way.
        if (cCurrRestore.PlugIn.Substring(1, 15) == "Exchange Server")
        {
        cCurrRestore.SubStatus = "Waiting for Exchange Data to be deleted...";
        cCurrRestore.ExchangeItem = cCurrRestore.PlugIn;
        cRestList.AddExchangeItem(cCurrRestore.PlugIn);
        cCurrRestore.ExtractinProgress = false;
        cRestList.IncrementRestoreCount();
        cRestList.AddRestoredBytes(cCurrRestore.OrigSize);
        bRestored = true;
        return;
        }
        }
        else if ((bRestoreFailed == false) && (System.IO.File.Exists(AppendBS(strNewPath) + FileNameOnly(cCurrRestore.FileName))))
        bRestored = true;
        }

        }
        else
        bRestored = false;

        // Records the outcome once: restored items add their size to the restored bytes and count,
        // failed items to the not-restored bytes and error count.
        if (bRestored == true)
        {
        cCurrRestore.Status = (int)Restore_Status.Restore_Restored;
            cRestList.AddRestoredBytes(cCurrRestore.OrigSize);
            cRestList.IncrementRestoreCount();
        }
        else
        {
        cCurrRestore.Status = (int)Restore_Status.Restore_RestoreError;
            cRestList.AddNotRestoredBytes(cCurrRestore.OrigSize);
            cRestList.IncrementRestoreErrorCount();
        }
        // Clearing this flag tells the list that the item's worker has finished.
        cCurrRestore.ExtractinProgress = false;
        }
        catch (Exception excp)
        {
        // Any exception still ends the item's extract-in-progress state and logs the status
        // reached.
        cCurrRestore.ExtractinProgress = false;
        WriteLog("ERROR in ProcessDelete - Error Routine. Error: " + excp.Message + " File Delete Status: " + cCurrRestore.Status.ToString(), (int)Log_Level.Log_Standard);

        // Only items whose Status is still below Restore_Restored are recorded here, so an item
        // already recorded by the block above is not counted twice.
        if (cCurrRestore.Status < (int)Restore_Status.Restore_Restored)
        {
            if (bRestored == true)
            {
                cCurrRestore.Status = (int)Restore_Status.Restore_Restored;
                cRestList.AddRestoredBytes(cCurrRestore.OrigSize);
                cRestList.IncrementRestoreCount();
            }
            else
            {
                cCurrRestore.Status = (int)Restore_Status.Restore_RestoreError;
                cRestList.AddNotRestoredBytes(cCurrRestore.OrigSize);
                cRestList.IncrementRestoreErrorCount();
            }
        }

            WriteLog("ERROR in ProcessDelete - Error Routine End", (int)Log_Level.Log_Standard);
        }
    }

    /// <summary>
    /// Looks up a catalog row by store name in the local Jet database, resolves the stored path
    /// (directly or through the LongPaths table), and moves strFName to that path, replacing any
    /// existing file. Any error is thrown again to the caller after the connection is disposed.
    /// </summary>
    private void GetCatalogueAndLongPaths(string strStoreName,string strFName)
    {
            
        DataTable oDataTable = new DataTable();
                                                DataTable oDataTable1 = new DataTable();

                                                //Connection and Commands and Adapter Objects

                                                string strFile = null;
                                                string strConnection = null;
                                                // The database folder comes from the ClientDB value
                                                // under the product's Settings key; if the key or
                                                // the value cannot be read, a fixed default file
                                                // path is used.
                                                RegistryKey regKey = Registry.LocalMachine;
                                                RegistryKey settingsKey = regKey.OpenSubKey("Software\\FennoVik, Inc.\\Remote Backup\\Settings");
                                                try
                                                {
                                                    string strDBPath = settingsKey.GetValue("ClientDB").ToString();
                                                    strFile = Path.Combine(strDBPath, "backup.mdb");
                                                }
                                                catch (Exception)
                                                {
                                                    // Do Nothing
                                                }
                                                // strConnection is still null at this point, so the
                                                // Jet connection string is always built here from
                                                // the chosen file.
                                                if (strConnection == null)
                                                {
                                                    if (strFile == null)
                                                        strFile = "C:\\Program Files\\Remote Backup\\backup.mdb";
                                                    strConnection = "Provider=Microsoft.Jet.OLEDB.4.0;" + "User ID=Admin;" + "Data Source=" + strFile;
                                                }
                    OleDbConnection oConnection = new OleDbConnection(strConnection);
            OleDbCommand oCommand = new OleDbCommand();
            OleDbDataAdapter oAdapter = new OleDbDataAdapter();
            string strSqlCommand = "";

        try
        {
            string strLongPath = "";
            oConnection.Open();
            if (DBType == (int)DBTypes.DB_Provider_OLEDB)
            {
                strSqlCommand = "Select [Filename], [StoreName], [LongPathID] from [Catalog] Where [StoreName] = ?";
            }
            else if(DBType== (int)DBTypes.DB_Provider_ODBC)
            {
                strSqlCommand = "Select [Filename], [StoreName], [LongPathID] from [Catalog] Where [StoreName] = ?";
            }
            oCommand = new OleDbCommand(strSqlCommand, oConnection);
            // The store name is passed as a positional OleDb parameter rather than inserted into
            // the SQL text; a null name is sent as an empty string.
            oCommand.Parameters.AddWithValue("?", strStoreName ?? String.Empty);
            if (DevLog.ToUpper() == "TRUE" || DevLog.ToUpper() == "DFS")
            {
                WriteLog("getCatalogueAndLongPath() : Query - " + strSqlCommand,(int)Log_Level.Log_Trace);
            }
            oAdapter.SelectCommand = oCommand;
            oAdapter.Fill(oDataTable);
                                if (oDataTable != null && oDataTable.Rows.Count > 0)
                                {
                                    // Column 2 is LongPathID; when it is null, the Filename column
                                    // already holds the full target path.
                                    if (oDataTable.Rows[0].ItemArray[2] == System.DBNull.Value)
                                    {
                                        strLongPath = oDataTable.Rows[0].ItemArray[0].ToString();
                                    }
                                    else
                    {
                        // A non-null LongPathID points to a row in LongPaths whose LongPath column
                        // holds the path, for names kept in a separate table.
                        strSqlCommand = "Select [PathID], [LongPath] from [LongPaths] Where PathID = ?";
                        oCommand = new OleDbCommand(strSqlCommand, oConnection);
                        oCommand.Parameters.AddWithValue("?", oDataTable.Rows[0].ItemArray[2]);
                        oAdapter.SelectCommand = oCommand;
                        if (DevLog.ToUpper() == "TRUE" || DevLog.ToUpper() == "DFS")
                        {
                            WriteLog("getCatalogueAndLongPath() : Query - " + strSqlCommand, (int)Log_Level.Log_Trace);
                        }
                        oAdapter.Fill(oDataTable1);

                        // An id without a matching LongPaths row leaves the table empty, so this
                        // access throws and the exception reaches the caller.
                        strLongPath = oDataTable1.Rows[0].ItemArray[1].ToString();
                    } 
                                }
                    // The move only happens when the stored path differs from the current file;
                    // the target is deleted first because FileInfo.MoveTo does not overwrite an
                    // existing file.
                    if (strLongPath != strFName)
                                    {
                                        if(System.IO.File.Exists(strLongPath))
                                        {
                                            System.IO.File.Delete(strLongPath);
                                        }
                                                string strSrcPath = strFName;

                                                System.IO.FileInfo fInfo = new System.IO.FileInfo(strSrcPath);
                                                fInfo.MoveTo(strLongPath);
                                                if (System.IO.File.Exists(strFName))
                                                    System.IO.File.Delete(strFName);
                                }

                            }
        catch (Exception excp)
        {
                            throw excp;
                        }
        finally
        {
            oConnection.Dispose();
            oConnection = null;
        }
    }
    //  Difficulty is it is designed to connect to remote server only.
    private bool RestoreFile(cRestore cRest, string sFileName, string Key, string StoreName, int iEncryptMethod, long lngPatchType, string sPlugin, string sExt, string DestPath, bool bBase, ref string strUnZipFileName, ref string sFullBasePath, string strNewDestPath, bool bLocalFile,bool bCSFile, string sSubFolder)
    {
        // Takes one stored file through three stages: find it in the local, backup-folder or Cache
        // location, decrypt it into an intermediate zip under RefPath according to iEncryptMethod,
        // then unzip it into the folder DestFileName chooses, reporting the output path through
        // strUnZipFileName and the archive comment through sFullBasePath.
        RBSysLibNet82.cCryptoSys enCryption = new RBSysLibNet82.cCryptoSys();
        ZipArchive zFile;
        FileSystemEvents zEvents = new FileSystemEvents();
        string DecKey, strFileName;
        string strCachePath = "";
        string sOutput = "";
        string sUnzipOutput = null;
        string strUnzippedName = null;
        string sDestFileName, StoreFileName = "";
        string strMyFile = "";
        bool bRetVal = false;
        int iRetVal;
        Int16 iEncrypt = 0;
        string tKey = "";
            bool bRetCode = true;
            object ObjectBase;
            strFileName = sFileName;
            DecKey = Key;
            StoreFileName = StoreName;
            sDestFileName = DestPath;

            string strZipFileName = "";

            // Marker character checked against the last character of the key before unzipping; a
            // key ending with it goes to the cCryptoSys unzip routines.
            string strUnicodeSubChar = ((char)219).ToString();

            // Base and main files get separate status texts so the list shows which of the two is
            // being processed.
            if (bBase == true)
                cRest.SubStatus = "Decrypting Base File...";
            else
                cRest.SubStatus = "Decrypting File...";
            WriteLog("Decrypting File, " + sFileName, (int)Log_Level.Log_Verbose);

            // Check Path
            if (strFileName.Length > 10)
            {
                // The length check above keeps this Substring in range: it needs at least 11
                // characters to read ten from index 1.
                if(strFileName.Substring(1,10) == RBS_DB_ONHOST)
            {
                // LocalFile is checked before CSFile; both read the store file in place from the
                // backup folder plus sSubFolder, and those copies are kept after decryption.
                if(bLocalFile)
                    strCachePath = AppendBS(sLocalBackupDir) + Path.Combine(sSubFolder, StoreFileName);
                else if (bCSFile)
                    strCachePath = AppendBS(sCSBackupDir) + Path.Combine(sSubFolder, StoreFileName);
            else
                                strCachePath = AppendBS(strRefPath) + "Cache\\" + RBS_DB_ONHOST + "." + cRest.Ext;
                            strZipFileName = AppendBS(strRefPath) + RBS_DB_ONHOST;
                        }
                        else
                        {
                            if (bLocalFile)
                                strCachePath = AppendBS(sLocalBackupDir) + Path.Combine(sSubFolder, StoreFileName);
                            else if(bCSFile)
                                strCachePath = AppendBS(sCSBackupDir) + Path.Combine(sSubFolder, StoreFileName);
                            else
                            strCachePath = AppendBS(strRefPath) + "Cache\\" + StoreFileName + "." + sExt;
                            strZipFileName = AppendBS(strRefPath) + StoreFileName;
                        }
                    }
            else
                    {
                if (bLocalFile)
                    strCachePath = AppendBS(sLocalBackupDir) + Path.Combine(sSubFolder, StoreFileName);
                else if(bCSFile)
                    strCachePath = AppendBS(sCSBackupDir) + Path.Combine(sSubFolder, StoreFileName);
            else
                strCachePath = AppendBS(strRefPath) + "Cache\\" + StoreFileName + "." + sExt;
                        strZipFileName = AppendBS(strRefPath) + StoreFileName;
                    }

                    // A missing source file fails the item at once with "File doesn't Exist"; the
                    // log line names cCurrRestore's file.
                    System.IO.FileInfo sourceFile = new System.IO.FileInfo(strCachePath);
            if (!sourceFile.Exists)
            {
                WriteLog("DELETE Unable to delete " + cCurrRestore.File + " due to file error(s).", (int)Log_Level.Log_Standard);
                cRest.SubStatus = "File doesn't Exist";

                    return false;
            }
            // A zero-length store file is copied to the destination as it is, without decryption
            // or unzipping; sUnZipFile is pointed at the copy so the final existence check decides
            // the result.
            if (sourceFile.Length == 0)
            {
                    strMyFile = AppendBS(sDestFileName) + FileNameOnly(sFileName);
                    sUnZipFile = strMyFile;
                    try
                {
                        // CopyTo without overwrite fails when the target already exists; that
                        // error is swallowed, and the File.Exists check below still finds the
                        // existing file.
                        sourceFile.CopyTo(strMyFile);
                    }
                    catch (Exception)
                {
                        //Do Nothing
                    }
                if (File.Exists(strMyFile))
                {
                        if (!bLocalFile && !bCSFile)
                            System.IO.File.Delete(strCachePath);
                }
                    else
                    {
                    // ERROR - Copy earlier failed
                        WriteLog("*** Unable to copy zero-size file, FILE: " + strCachePath, (int)Log_Level.Log_Standard);
                    cRest.SubStatus = "Unable to copy zero-size file";
                }
            }
            else
            {
                    // The stored encryption method selects the decryption routine; each case
                    // writes the intermediate zip to strZipFileName, which is checked after the
                    // switch.
                    switch (iEncryptMethod)
            {
                        case ((int)EncryptMethod.Compression_Nopath):
                {
            // Waits while another thread holds the decryption flag, then takes it; the flag is
            // cleared right after DecryptFile returns or in the catch.
            while (bBlockingDecryption)
            {
                System.Threading.Thread.Sleep(100);
            }

            bBlockingDecryption = true;

            try
            {
                // This cCryptoSys overload returns 0 on success and puts any message in sOutput.
                iRetVal = enCryption.DecryptFile(strCachePath, strZipFileName, DecKey, ref sOutput);
                bBlockingDecryption = false;
                if (iRetVal == 0)
                {
                    // The decrypted store file is removed only when it came from the Cache folder,
                    // not when it was read from a local or backup folder.
                    if (!bLocalFile && !bCSFile)
                    {
                        if (sourceFile.Exists)
                            sourceFile.Delete();
                    }
                        if (bBase == true)
                        {
                            cRest.bExtractCompleted = sourceFile.Length;
                            cRest.SubStatus = "Base File Decryption Completed.";
                        }
                        else
                        {
                            cRest.ExtractCompleted = sourceFile.Length;
                            cRest.SubStatus = "Decryption Completed.";
                        }
                    }
                    else
                    {
                        WriteLog("*** Decryption of " + strMyFile + " failed - Error Code: " + iRetVal + " Error: " + sOutput, (int)Log_Level.Log_Standard);
                        if (bBase == true)
                                cRest.SubStatus = "ERROR in Decrypting Base File.";
                            else
                                cRest.SubStatus = "ERROR in Decrypting File.";
                        return false;
                    }
              
            }
            catch (Exception eryy)
            {
                bBlockingDecryption = false;
                WriteLog("ERROR in Decrypting file, File:" + cCurrRestore.FileName + " Error=" + eryy.Message, (int)Log_Level.Log_Standard);
            }
                            break;
                }
                // Unencrypted store files are already zip archives and are copied to
                // strZipFileName; a copy failure is only logged here and caught by the existence
                // check after the switch.
                case ((int)EncryptMethod.Compression_None):

                {
                            try
                    {
                                sourceFile.CopyTo(strZipFileName);

                            }
                            catch (Exception exc)
                    {
                                WriteLog("ERROR in decrypting file, File:" + cCurrRestore.FileName + " Error=" + exc.Message, (int)Log_Level.Log_Standard);
                            }
                            cRest.ExtractCompleted = sourceFile.Length;
                            break;
                }
                // All remaining methods go through the numeric cCryptoSys routine, indexed by the
                // method value minus 2 and given the key as a hex string.
                default:
                {

                            iEncrypt = Convert.ToInt16(iEncryptMethod - 2);
                            tKey = enCryption.StringToHex(ref DecKey);
                            try
                    {
                                    bRetVal = enCryption.DecryptFile(ref iEncrypt, ref strCachePath, ref strZipFileName, ref bRetCode, ref tKey, ref bRetCode);
                         // This overload's false return is handled as success and true as failure.
                         if (bRetVal == false)
                        {
                                        if (!bLocalFile && !bCSFile)
                                        {
                                            if (sourceFile.Exists)
                                                sourceFile.Delete();
                                        }
                                if (bBase == true)
                                {
                                    cRest.bExtractCompleted = sourceFile.Length;
                                    cRest.SubStatus = "Base File Decryption Completed.";
                        }
                        else
                        {
                            cRest.ExtractCompleted = sourceFile.Length;
                            cRest.SubStatus = "Decryption Completed.";
                                }

                            }
                         else
                        {
                            WriteLog("*** Decryption of " + strMyFile + " failed - Error Code: " + bRetVal, (int)Log_Level.Log_Standard);
                                    if (bBase == true)
                                        cRest.SubStatus = "ERROR in Decrypting Base File.";
                                    else
                                        cRest.SubStatus = "ERROR in Decrypting File.";
                                    return false;
                                  }
                        }
                    catch (Exception eryy)
                    {
                             WriteLog("ERROR in Decrypting file, File:" + cCurrRestore.FileName + " Error= " + eryy.Message, (int)Log_Level.Log_Standard);
                    }
                break;
                }
            }

            // Every decryption branch ends here; without the intermediate zip the item fails.
            if (!File.Exists(strZipFileName))
        {
                cRest.SubStatus = "ERROR in Decrypting File.";
                WriteLog("ERROR in Decrypting file, Decrypted File doesn't Exist", (int)Log_Level.Log_Standard);
                return false;
            }


            // The status wording follows lngPatchType, so a base restored as a full backup shows
            // "Decompressing Base file".
            if (lngPatchType == (long)PatchType.PatchType_FullBackup)
            {
                cRest.SubStatus = "Decompressing Base file...";
            }
            else
            {
                cRest.SubStatus = "Decompressing file...";
            }


            // This takes the first branch when the key ends with the marker character in
            // strUnicodeSubChar or contains any character above 125, or when the original size is
            // over 4294967296 bytes (2^32, 4 GiB). In those cases the archive goes through the
            // cCryptoSys unzip routines, and the Xceed path is kept as the fallback in the catch.
            if (DecKey.EndsWith(strUnicodeSubChar) || HasUnicodeChar(DecKey) || cRest.OrigSize > 4294967296)
            {
                // A failure inside this cCryptoSys branch falls through to the catch, which
                // retries the extraction with Xceed.
                try
                {
                    // This branch bases the output folder on strNewDestPath, the unzip root,
                    // whereas the Xceed paths use DestPath.
                    sDestFileName = DestFileName(lngPatchType, sPlugin, cRest.File, strNewDestPath, bBase, cCurrRestore.DependentFolder);

                    // Plugin items and patch types above FullBackup are unzipped without their
                    // stored folders and named after cRest.FileName; other files keep their stored
                    // relative path under the root, and the name comes back in strUnzippedName.
                    if ((sPlugin != null && sPlugin != "") || cRest.PatchType > (long)PatchType.PatchType_FullBackup)
                    {
                  
                        bRetCode = enCryption.Unzip_Nopath(strZipFileName, sDestFileName, DecKey, ref strUnzippedName, ref sFullBasePath, ref sUnzipOutput);
                        sUnZipFile = Path.Combine(sDestFileName, FileNameOnly(cRest.FileName));
                        strUnZipFileName = sUnZipFile;

                    }
                    else
                    {
                      
                        bRetCode = enCryption.Unzip(strZipFileName, sDestFileName, DecKey, ref strUnzippedName, ref sFullBasePath, ref sUnzipOutput);
                        sUnZipFile = Path.Combine(sDestFileName, strUnzippedName);
                        strUnZipFileName = sUnZipFile;

                    }

                    // A false return from either unzip routine fails the item with the routine's
                    // own message.
                    if (!bRetCode)
                    {
                        cRest.SubStatus = "ERROR in decompressing file, Error: " + sUnzipOutput;
                        WriteLog("ERROR in decompressing file, File: " + cCurrRestore.FileName + " Error: " + sUnzipOutput, (int)Log_Level.Log_Standard);

                        return false;
                    }

                }
                catch (Exception ezz)
                {
                    // The Xceed fallback reports ezz, the exception from the cCryptoSys attempt,
                    // if it also fails.
                    sDestFileName = DestFileName(lngPatchType, sPlugin, cRest.File, DestPath, bBase, cCurrRestore.DependentFolder);
                    zEvents.ByteProgression += new ByteProgressionEventHandler(zEvents_ByteProgression);
                    zEvents.ItemProgression += new ItemProgressionEventHandler(zEvents_ItemProgression);
                    zEvents.ItemException += new ItemExceptionEventHandler(zEvents_ItemException);
                    ObjectBase = bBase;

                    try
                    {
                        // The archive is opened with the key as the default password; each entry
                        // is copied to iFile, one file named after sFileName in the output folder,
                        // with overwrite on.
                        zFile = new ZipArchive(new DiskFile(strZipFileName));
                        zFile.DefaultDecryptionPassword = DecKey;
                        DiskFolder zDir = new DiskFolder(sDestFileName);
                        // sFullBasePath first takes the archive comment, and each entry's comment
                        // then replaces it, so the last entry's comment is what the caller sees.
                        sFullBasePath = zFile.Comment;

                        DiskFile iFile = new DiskFile(AppendBS(sDestFileName) + FileNameOnly(sFileName));
                        foreach (AbstractFile myItem in zFile.GetFiles(true))
                        {
                            Xceed.Zip.ZippedFile zItem = (Xceed.Zip.ZippedFile)myItem;
                            // zEvents and the boxed bBase flag let the handlers above update
                            // sUnZipFile and the matching extract counter while the entry is
                            // written.
                            zItem.CopyTo(zEvents, ObjectBase, iFile, true);
                            strUnZipFileName = sUnZipFile;
                            sFullBasePath = zItem.Comment;
                        }
                        bRetCode = true;


                    }
                    catch (Exception)
                    {

                        // Any Xceed error is turned into a false return code, handled just below.
                        bRetCode = false;
                    }


                    // When both extraction routes fail, the status combines the cCryptoSys output
                    // and the first exception's message.
                    if (!bRetCode)
                    {
                        cRest.SubStatus = "ERROR in decompressing file, Error: " + sUnzipOutput + ": " + ezz.Message;
                        WriteLog("ERROR in decompressing file,  Filename: " + cCurrRestore.FileName + " ErrorMessage: " + sUnzipOutput + ": " + ezz.Message, (int)Log_Level.Log_Standard);
                        return false;
                    }
                }
            }
            else
            {
                // Keys without the marker or characters above 125, for files of 4294967296 bytes
                // or less, go straight to Xceed extraction into the DestPath-based folder.
                sDestFileName = DestFileName(lngPatchType, sPlugin, cRest.File, DestPath, bBase, cCurrRestore.DependentFolder);
                zEvents.ByteProgression += new ByteProgressionEventHandler(zEvents_ByteProgression);
                zEvents.ItemProgression += new ItemProgressionEventHandler(zEvents_ItemProgression);
                zEvents.ItemException += new ItemExceptionEventHandler(zEvents_ItemException);
                ObjectBase = bBase;
                try
                {
                    // Same Xceed copy loop as the fallback above; an exception here fails the item
                    // with the Xceed message.
                    zFile = new ZipArchive(new DiskFile(strZipFileName));
                    zFile.DefaultDecryptionPassword = DecKey;
                    DiskFolder zDir = new DiskFolder(sDestFileName);
                    sFullBasePath = zFile.Comment;
                    DiskFile iFile = new DiskFile(AppendBS(sDestFileName) + FileNameOnly(sFileName));
                    foreach (AbstractFile myItem in zFile.GetFiles(true))
                    {
                        Xceed.Zip.ZippedFile zItem = (Xceed.Zip.ZippedFile)myItem;
                        zItem.CopyTo(zEvents, ObjectBase, iFile, true);
                        strUnZipFileName = sUnZipFile;
                        sFullBasePath = zItem.Comment;
                    }

                }
                catch (Exception excp)
                {
                    cRest.SubStatus = "ERROR in decompressing file, Error: " + excp.Message;
                    WriteLog("ERROR in decompressing file,  File: " + cCurrRestore.FileName + " Error: " + excp.Message, (int)Log_Level.Log_Standard);
                    return false;
                }
            }
            }

            // Success is judged by the file recorded in sUnZipFile; the intermediate zip is
            // deleted only on success.
            if (System.IO.File.Exists(sUnZipFile))
            {
                if (System.IO.File.Exists(strZipFileName))
                    System.IO.File.Delete(strZipFileName);

                if (bBase == true)
                {
                    cRest.SubStatus = "Base File Decompression Completed.";
                }
                else
                {
                    cRest.SubStatus = "Decompression Completed.";
                }
                WriteLog("File Successfully Decompressed, " + sUnZipFile, (int)Log_Level.Log_Verbose);

                // Returns true with strUnZipFileName already set, which ProcessRestore uses to
                // name the base or patch file.
                return true;
            }
            else
            {
                if (bBase == true)
                {
                    cRest.SubStatus = "ERROR in Decompressing Base File.";
                }
                else
                {
                    cRest.SubStatus = "ERROR in Decompressing File.";
                }
                WriteLog("ERROR in Decompressing file , " + sUnZipFile, (int)Log_Level.Log_Standard);
                return false;
            }



        }

        /// <summary>
        /// Picks an unzip folder: without strRDest it returns the first three characters of
        /// strDest, such as "C:\"; otherwise the patch type is checked first, then the plugin name,
        /// and strRDest is used when nothing else matches.
        /// </summary>
        private string UnzipPath(long lngPatchType, string sPlugin, string cExchFile, string strDest, string strRDest)
    {
        // strDest must have at least three characters for this Substring.
        string sPath = strDest.Substring(0, 3);
        if (strRDest != null)
        {
                if (lngPatchType == (int)PatchType.PatchType_FullBackup)
                {
                    sPath = AppendBS(strPatchRefPath);
                }
                else if (lngPatchType == (int)PatchType.PatchType_Differential)
                {
                    sPath = AppendBS(strPatchRefPath) + "Restore\\";
                }
                else if (sPlugin == "System State")
                {
                    sPath = AppendBS(strRefPath) + "System State\\";
                }
                else if (sPlugin == "Active Directory")
                {
                    sPath = AppendBS(strRefPath) + "Active Directory\\";
                }
                else if (sPlugin == "SQL Server")
                {
                    sPath = AppendBS(strRefPath) + "SQL Server\\";
                }
                else if (sPlugin == "Exchange Server")
                {
                    sPath = AppendBS(strRefPath) + "Exchange Server\\" + cExchFile;
                }
                else if (sPlugin.Length >= 14)
                {
                    // A plugin name of 14 or more characters that does not have "Exchange Server"
                    // at index 1 keeps the drive root rather than strRDest.
                    if (sPlugin.Substring(1, 15) == "Exchange Server")
                    {
                        sPath = AppendBS(strRefPath) + "Exchange Server\\";
                    }
                }
                else
                {
                    sPath = strRDest;
                }

            }
            return sPath;
    }

        /// <summary>
        /// Chooses the output folder by a fixed priority: a full-backup base or DependentFolder
        /// "Full" goes to PatchRefPath; a differential or any other non-empty DependentFolder goes
        /// to PatchRefPath\Restore; then known plugin names map to folders under RefPath; otherwise
        /// strDest is returned unchanged.
        /// </summary>
        private string DestFileName(long lngPatchType, string sPlugin, string cExchFile, string strDest, bool bBaseRestore, string strDepFolder)
        {
            string sPath = strDest;
            // For example, a base restore (FullBackup, bBaseRestore true) returns
            // "<PatchRefPath>\" whatever plugin the item belongs to.
            if ((lngPatchType == (long)PatchType.PatchType_FullBackup && bBaseRestore == true) || strDepFolder == "Full")
            {
                sPath = AppendBS(strPatchRefPath);
            }
            else if (lngPatchType == (int)PatchType.PatchType_Differential || (strDepFolder != "Full" && strDepFolder != "" && strDepFolder != null))
            {
                sPath = AppendBS(strPatchRefPath) + "Restore\\";
            }
            else if (sPlugin == "System State")
            {
                // The SysState and ActDir subfolders match the names ProcessRestore passes to
                // PluginRestore, which unpacks into these same folders.
                sPath = AppendBS(strRefPath) + "System State\\SysState\\";
            }
            else if (sPlugin == "Active Directory")
            {
                sPath = AppendBS(strRefPath) + "Active Directory\\ActDir\\";
            }
            else if (sPlugin == "Active Directory(VSS)")
            {
                sPath = AppendBS(strRefPath) + "Active Directory(VSS)\\";
            }
            else if (sPlugin == "Exchange Server(VSS)")
            {
                sPath = AppendBS(strRefPath) + "Exchange Server(VSS)\\";
            }
            else if (sPlugin == "Exchange Server-Database Level")
            {
                // The database-level Exchange plugin shares the Exchange Server(VSS) folder with
                // the VSS plugin.
                sPath = AppendBS(strRefPath) + "Exchange Server(VSS)\\";
            }
            else if (sPlugin == "SQL Server")
            {
                sPath = AppendBS(strRefPath) + "SQL Server\\";
            }
            else if (sPlugin == "SharePoint")
            {
                sPath = AppendBS(strRefPath) + "SharePoint\\";
            }
            else if (sPlugin == "Exchange Server")
            {
                // Exchange items get a folder per item by appending cExchFile.
                sPath = AppendBS(strRefPath) + "Exchange Server\\" + cExchFile;
            }
            else if (sPlugin.Length >= 14 && sPlugin.Substring(1, 15) == "Exchange Server")
            {
                sPath = AppendBS(strRefPath) + "Exchange Server\\" + cExchFile;
            }
            // An empty plugin name matches none of the branches and returns strDest as it is.
            return sPath;
        }
        public static string ConvertSPWebsite(string strInput, bool bConverttoWebSite)
        {
            string strRet = strInput;
            try
            {
                // Decoding replaces the markers in the order %1 to %4, the reverse mapping of the
                // encoding branch.
                if (bConverttoWebSite)
                {
                    strRet = strInput.Replace("%1", ":");
                    strRet = strRet.Replace("%2", "/");
                    strRet = strRet.Replace("%3", "\\");
                    strRet = strRet.Replace("%4", "?");
                }
                else
                {
                    strRet = strInput.Replace(":", "%1");
                    strRet = strRet.Replace("/", "%2");
                    strRet = strRet.Replace("\\", "%3");
                    strRet = strRet.Replace("?", "%4");
                }
            }
            catch (Exception eX)
            {
                WriteLog("ERROR in ConvertSpWebsite, Error: " + eX.Message, (int)Log_Level.Log_Standard);
            }
            return strRet;
        }
        /// <summary>
        /// Returns true as soon as any character code exceeds 125, so '~' (126) already counts; a
        /// null key throws inside the try and the method returns false.
        /// </summary>
        public static bool HasUnicodeChar(string strKey)
        {
            bool bRetVal = false;
            try
            {
                int intAsciiVal;
                char[] arr = strKey.ToCharArray();
                foreach (char strChar in arr)
                {
                    intAsciiVal = (int)strChar;
                    // The check is per UTF-16 char, so every non-ASCII letter and each half of a
                    // surrogate pair triggers the cCryptoSys unzip route.
                    if (intAsciiVal > 125)
                        return true;
                }
            }
            catch (Exception)
            {
                // Ignore the error. Force it to regular restore.
            }
            return bRetVal;
        }
        /// <summary>
        /// Resolves every entry name against the destination root and throws IOException if the
        /// result lies outside that folder, before any file is extracted.
        /// </summary>
        private static void CheckEntriesInsideFolder(ZipArchive zFile, string strRoot)
        {
            // The root gets a trailing backslash before the prefix test, so "C:\Root" does not
            // accept an entry that resolves into "C:\RootX".
            string sRootFull = AppendBS(Path.GetFullPath(strRoot));
            foreach (AbstractFile myItem in zFile.GetFiles(true))
            {
                // Forward slashes become backslashes and leading separators are removed, so
                // "/a/b.txt" is tested as "a\b.txt" under the root.
                string sEntry = myItem.FullName.Replace('/', '\\').TrimStart('\\');
                string sTarget = Path.GetFullPath(Path.Combine(sRootFull, sEntry));
                // An entry such as "..\x.txt" resolves above the root and stops the extraction
                // with this exception.
                if (!sTarget.StartsWith(sRootFull, StringComparison.OrdinalIgnoreCase))
                    throw new IOException("Archive entry " + myItem.FullName + " lies outside the destination folder.");
            }
        }
    /// <summary>
    /// Starts the patch engine in thread mode with patch, base and output paths, then polls its
    /// status once per second: a negative status fails, and a status of 65535 or more ends the loop
    /// once the output file exists and is usable. Temporary inputs are removed when patching
    /// finishes.
    /// </summary>
    private bool ApplyPatch(string strSource, string strPatch, string strDest, double dblOrigSize,double dblBaseOrigSize)
    {
        long iStatus;
        bool bFinished = false;
        RegistryKey regKey = Registry.LocalMachine;
        RegistryKey settingsKey = regKey.OpenSubKey("Software\\FennoVik, Inc.\\Remote Backup\\Settings");
            // The priority is read from the product's Settings key with "0" as default; the key
            // must exist, since this line runs before the try.
            int iPriority = Convert.ToInt32(settingsKey.GetValue("Priority", "0"));

        try
        {

            // Thread mode is enabled before PwaApplyPatch so that PwaGetRunningStatus can report
            // progress while the patch runs.
            RestoreUI.PwaEnableThreadMode(1);
            RestoreUI.PwaApplyPatch(strPatch, strSource, strDest);
            System.Threading.Thread.Sleep(100);
            iStatus = RestoreUI.PwaGetRunningStatus();
            // Nothing in the loop limits its duration; it ends on a negative status or when the
            // output check below passes.
            while (!bFinished)
            {
                // A negative status stops at once and puts the code into the item's SubStatus for
                // the caller.
                if (iStatus < 0)
                {
                    cCurrRestore.SubStatus = "Error on Applying Patch: couldn't apply patch, ERROR CODE: " + iStatus + " Filename: " + cCurrRestore.FileName;
                    return false;
                }
                    // The output counts as usable when it has data, or when either original size
                    // is 0, so an empty result of an empty file is accepted.
                    if (iStatus >= 65535)
                    {
                        System.IO.FileInfo f1 = new System.IO.FileInfo(strDest);
                        // If the status shows finished but the output is not ready yet, the loop
                        // waits a second and reads the status again.
                        if (f1.Exists && (f1.Length > 0 || ((dblBaseOrigSize == 0) || (dblOrigSize == 0))))
                    {
                            // The extra second before leaving gives the engine time after the
                            // output becomes visible.
                            System.Threading.Thread.Sleep(1000);
                            bFinished = true;
                            // Removes only inputs restored for this run; locked files are left in
                            // place.
                            if (cCurrRestore.bPatchExists == false)
                            {
                                try
                                {
                                    System.IO.File.Delete(strPatch);
                                }
                                catch (Exception)
                                {
                                    // Not working due to lock.                            
                                }
                            }
                            if (cCurrRestore.bBaseExists == false)
                            {
                                try
                                {
                                    System.IO.File.Delete(strSource);
                                }
                                catch (Exception)
                                {
                                    // Not working due to lock.
                                }
                            }
                        }
                        else
                        {
                            // Status reports done but the output is not usable yet, so the loop
                            // waits and polls again.
                            System.Threading.Thread.Sleep(1000);
                            iStatus = RestoreUI.PwaGetRunningStatus();
                        }
                    }
                    else
                    {
                        System.Threading.Thread.Sleep(1000);
                        iStatus = RestoreUI.PwaGetRunningStatus();
                    }
                }
                return bFinished;
            }
        catch (Exception ezz)
        {
                cCurrRestore.SubStatus = "ERROR in applying Patch to the Base File, File: " + cCurrRestore.FileName + " Error: " + ezz.Message;
            return false;
        }

    }

        /// <summary>
        /// Unpacks a plugin archive into RefPath\sPlugin\sPluginS and runs the matching RestoreUI
        /// routine: Restore for System State, ADRestore for Active Directory. Unpacking errors
        /// return false with the message in SubStatus.
        /// </summary>
        private bool PluginRestore(string sPlugin, string sPluginS, string sFileName)
    {
        // For example, ("System State", "SysState") gives "<RefPath>\System State\SysState".
        string strRoot = AppendBS(strRefPath) + sPlugin + "\\" + sPluginS;
        bool bRet = false;
        cCurrRestore.SubStatus = "UnPacking " + sPlugin + " Files...";


        try
        {
            if (!Directory.Exists(strRoot))
            {
                Directory.CreateDirectory(strRoot);
            }

            ZipArchive zFile = new ZipArchive(new DiskFile(sFileName));
            
            DiskFolder zDir = new DiskFolder(strRoot);

            // Every entry is checked before CopyFilesTo writes anything, so an archive with an
            // entry outside strRoot extracts nothing.
            CheckEntriesInsideFolder(zFile, strRoot);
            // Extracts recursively with overwrite into the plugin folder.
            zFile.CopyFilesTo(zDir,true,true,null);
            // The path deleted here is cCurrRestore.FileName, not sFileName.
            File.Delete(cCurrRestore.FileName);
        }
        catch (Exception excp)
            {
            cCurrRestore.SubStatus = "ERROR in unpacking " + sPlugin + " Files, Error: " + excp.Message;
            return false;
        }


        if (sPlugin == "System State")
        {
            cCurrRestore.SubStatus = "Deleting System State..";

                // The return value of RestoreUI.Restore becomes the plugin result; other plugin
                // names leave bRet false.
                bRet = RestoreUI.Restore(strRoot);

                if (bRet == true)
            {
                cCurrRestore.SubStatus = "System State Delete Completed.";
                    bSysStateRestoreCompleted = true;
                try
                {
                    // The non-recursive Directory.Delete only succeeds if the restore left the
                    // folder empty; any error is ignored.
                    Directory.Delete(strRoot);
                }
                catch (Exception)
                {
                    }
   
            }
            else
            {
                    cCurrRestore.SubStatus = "System State Delete Failed. Check the SysStateOutput.log in the installation folder for more information.";
            }

        }
        else if (sPlugin == "Active Directory")
        {
            cCurrRestore.SubStatus = "Deleting Active Directory..";
            // The local machine name is passed as the domain name for the Active Directory
            // restore.
            string strDomainName = Environment.MachineName;

                bRet = RestoreUI.ADRestore(strDomainName, strRoot);

                if (bRet == true)
            {
                cCurrRestore.SubStatus = "Reboot the Computer in Normal Mode for the Active Directory to take effect.";
                    // This delete is outside any try, so an error here reaches the try around
                    // PluginRestore in ProcessRestore and the item is not marked restored.
                    Directory.Delete(strRoot);
            }
            else
            {
                    cCurrRestore.SubStatus = "Active Directory Delete Failed. Check the ActiveDirOutput.Log in the installation folder for more information.";
                }
        }
        return bRet;
    }

        /// <summary>
        /// Connects to the item's SQL instance through ADO, asks SQLBackupClass for the data folder
        /// (with registry fallbacks), and restores the database named after the file from one
        /// archive or from a base and differential pair.
        /// </summary>
        private bool SQLRestore(ArrayList arrFiles)
    {
            ADODB.Connection sCon = new ADODB.Connection();
       
        SQLBackupClass oSQLBackup = new SQLBackupClass();
        bool bRestore = false;
        string sConnection=null;
        // The database name is the file name without folder or extension: "C:\SQL\Sales.bak" gives
        // "Sales".
        string sDatabaseName = OnlyFileName(FileNameOnly(cCurrRestore.FileName));
        string sDestFolder = "";
        Array objArray;
        Object oSQLObjectPath = null;
        bool bRedirectSQLLocation = false;
        Microsoft.Win32.RegistryKey SQLPluginKey;
        string strFileBaseZip = null;
        int iTimeOut;
        // chose the database to restore
            if (cCurrRestore.HasDependentFile)
            {
                // For a dependent pair, index 0 of arrFiles is the base archive, as ProcessRestore
                // added it first.
                strFileBaseZip = arrFiles[0].ToString();
            }
            else
            {
        // Without a dependent file, the archive is expected in RefPath\SQL Server under the
        // original file name.
        strFileBaseZip = AppendBS(strRefPath) + AppendBS("SQL Server") + FileNameOnly(cCurrRestore.FileName);
            }
        
                 cCurrRestore.SubStatus = "Deleting SQL Database: " + sDatabaseName;

            try
            {
                    // A new Connection is closed here, so the provider is set on the first pass.
                    if (Convert.ToInt32(ADODB.ObjectStateEnum.adStateOpen) == sCon.State)
                    {
                        sCon.Close();
                    }
                    else
                    {
                        sCon.Provider = "SQLOLEDB.1";
                    }

                    // Windows authentication is used only when both user and password are empty;
                    // otherwise SQL authentication is used, even when only one of them is filled
                    // in.
                    if (cCurrRestore.SQLUser == null || cCurrRestore.SQLUser == "")
                    {
                        if (cCurrRestore.SQLPass == null || cCurrRestore.SQLPass == "")
                        {
                            //Windows authentication Connection string
                            sCon.ConnectionString = "Server=" + cCurrRestore.SQLInstance + ";Trusted_Connection=yes;";
                            sConnection = "Server=" + cCurrRestore.SQLInstance + ";Trusted_Connection=yes;";
                        }
                        else
                        {
                            sCon.ConnectionString = "Server=" + cCurrRestore.SQLInstance + "; Uid =" + cCurrRestore.SQLUser + "; Pwd =" + cCurrRestore.SQLPass + ";";
                            sConnection = "Server=" + cCurrRestore.SQLInstance + "; Uid =" + cCurrRestore.SQLUser + "; Pwd =" + cCurrRestore.SQLPass + ";";

                        }
                    }
                    else
                    {
                        sCon.ConnectionString = "Server=" + cCurrRestore.SQLInstance + "; Uid =" + cCurrRestore.SQLUser + "; Pwd =" + cCurrRestore.SQLPass + ";";
                        sConnection = "Server=" + cCurrRestore.SQLInstance + "; Uid =" + cCurrRestore.SQLUser + "; Pwd =" + cCurrRestore.SQLPass + ";";

                    }

                    // A client-side cursor is set before the connection opens.
                    sCon.CursorLocation = ADODB.CursorLocationEnum.adUseClient;
                    RegistryKey Reg = Registry.LocalMachine;

                    // Get Timeout value.
                    RegistryKey sqlTimeOut = Reg.OpenSubKey("Software\\FennoVik, Inc.\\Remote Backup\\Plugins\\SQL Server");
                    // A missing key or value leaves iTimeOut at 0, which ADO treats as no command
                    // time limit.
                    try
                    {
                        oSQLObjectPath = sqlTimeOut.GetValue("Timeout");
                      iTimeOut = Convert.ToInt32(oSQLObjectPath);
                    }
                    catch (Exception)
                    {
                        iTimeOut = 0;
                    }

                    sCon.CommandTimeout = iTimeOut;

                    // Credentials are passed both in the connection string and as Open arguments.
                    sCon.Open(sConnection, cCurrRestore.SQLUser, cCurrRestore.SQLPass, 0);

                    // A connection that did not reach the open state fails with a "make sure SQL
                    // Server is Running" status instead of an exception.
                    if (Convert.ToInt32(ADODB.ObjectStateEnum.adStateOpen) == sCon.State)
                    {
                    oSQLBackup.ADO_SQLConnection = sCon;
                    // GetDbDefaultLocation returns a folder whose first three characters are
                    // checked as a drive root such as "C:\"; a folder of three characters or fewer
                    // counts as missing.
                    sDestFolder = oSQLBackup.GetDbDefaultLocation(strFileBaseZip);
                    string driveLetter = null;
                    // The drive check only works for local drive-letter paths; any other form
                    // fails Directory.Exists and goes to the fallbacks below.
                    if (sDestFolder.Length > 3)
                    {
                        driveLetter = sDestFolder.Substring(0, 3);
                    }
                    // First fallback round: the RedirectSQLLocation value if set, else the
                    // instance's Setup SQLPath, and the same instance SQLPath again if the
                    // redirected drive is missing.
                    if (driveLetter == null || !(System.IO.Directory.Exists(driveLetter)))
                    {
                        bRedirectSQLLocation = false;
                        try
                        {
                            // sqlTimeOut is the plugin key opened earlier; if it is missing, this
                            // throws and sDestFolder becomes empty.
                            oSQLObjectPath = sqlTimeOut.GetValue("RedirectSQLLocation");
                            sDestFolder = Convert.ToString(oSQLObjectPath);
                        }
                        catch (Exception)
                        {
                            sDestFolder = "";
                        }
                        try
                        {
                            if (sDestFolder != "")
                            {
                                bRedirectSQLLocation = true;
                            }
                            if (bRedirectSQLLocation)
                            {
                                // The instance Setup key is consulted only when the redirected
                                // folder's drive does not exist.
                                if (!System.IO.Directory.Exists(sDestFolder.Substring(0, 3)))
                                {
                                    SQLPluginKey = Reg.OpenSubKey("Software\\Microsoft\\Microsoft SQL Server\\" + cCurrRestore.SQLInstance + "\\Setup");
                                    oSQLObjectPath = SQLPluginKey.GetValue("SQLPath");
                                    sDestFolder = Convert.ToString(oSQLObjectPath);
                                }
                            }
                            else
                            {
                                SQLPluginKey = Reg.OpenSubKey("Software\\Microsoft\\Microsoft SQL Server\\" + cCurrRestore.SQLInstance + "\\Setup");
                                oSQLObjectPath = SQLPluginKey.GetValue("SQLPath");
                                sDestFolder = Convert.ToString(oSQLObjectPath);
                            }

                        }
                        catch (Exception)
                        {

                            sDestFolder = "";
                        }
                        // Second round, run on the result of the first: a non-empty folder on a
                        // missing drive, or an empty result, falls back to the MSSQLServer Setup
                        // SQLPath, and becomes empty if that drive is missing too.
                        bRedirectSQLLocation = false;
                        try
                        {
                            if (sDestFolder != "")
                            {
                                bRedirectSQLLocation = true;
                            }
                            if (bRedirectSQLLocation)
                            {
                                if (!System.IO.Directory.Exists(sDestFolder.Substring(0, 3)))
                                {
                                    // Substring(0, 3) throws for paths shorter than three
                                    // characters; the catch turns that into an empty folder.
                                    SQLPluginKey = Reg.OpenSubKey("Software\\Microsoft\\MSSQLServer\\Setup");
                                    oSQLObjectPath = SQLPluginKey.GetValue("SQLPath");
                                    sDestFolder = Convert.ToString(oSQLObjectPath);
                                    if (!System.IO.Directory.Exists(sDestFolder.Substring(0, 3)))
                                    {
                                        sDestFolder = "";
                                    }
                                }
                            }
                            else
                            {
                                SQLPluginKey = Reg.OpenSubKey("Software\\Microsoft\\MSSQLServer\\Setup");
                                oSQLObjectPath = SQLPluginKey.GetValue("SQLPath");
                                sDestFolder = Convert.ToString(oSQLObjectPath);
                                if (!System.IO.Directory.Exists(sDestFolder.Substring(0, 3)))
                                {
                                    sDestFolder = "";
                                }
                            }
                        }
                        catch
                        {
                            sDestFolder = "";
                        }
                    }


                 // An empty folder after both rounds fails with a message telling the user to set
                 // RedirectSQLLocation.
                 if (sDestFolder != "")
                {
                    if (cCurrRestore.HasDependentFile == true)
                    {
                        // The array is sized one larger than the file count, and slot 0 is left
                        // unset, so files start at index 1: base at 1 and differential at 2.
                        objArray = new String[3];

                        for (int i = 0; i < arrFiles.Count; i++)
                        {
                            objArray.SetValue(arrFiles[i].ToString(), i + 1);
                        }
                    }
                    else
                    {
                        // A single archive also starts at index 1 of a two-slot array.
                        objArray = new String[2];

                        objArray.SetValue(strFileBaseZip, 1);
                    }

                    // The array is passed by reference to RestoreBackupSet together with the
                    // database name and data folder.
                    bRestore = oSQLBackup.RestoreBackupSet(sDatabaseName, sDestFolder, ref objArray);

                    if (bRestore)
                {
                        cCurrRestore.SubStatus = "SQL Server Delete Successful. Database: " + sDatabaseName;
                            // Only the base or single archive is removed after a successful
                            // restore; the differential path in arrFiles is left as it is.
                            if (System.IO.File.Exists(strFileBaseZip))
                            {
                                System.IO.File.Delete(strFileBaseZip);
                            }
                            // Tries to set ForceFull under the SQL Server plugin key; any error is
                            // ignored and does not change the result.
                            try
                            {
                                RegistryKey regKey1 = Registry.LocalMachine;
                                RegistryKey backupKey = regKey1.OpenSubKey("Software\\FennoVik, Inc.\\Remote Backup\\Plugins\\SQL Server");
                                if (backupKey != null)
                                {
                                    backupKey.SetValue("ForceFull", true);
                                }
                            }
                            catch (Exception)
                            {
                                //igonore the error
                            }
                        }
                    else
                    {
                            cCurrRestore.SubStatus = "SQL Server Delete Failed. Database: " + sDatabaseName + " Check SessionLog for more information.";
                            WriteLog("SQL Server Delete Failed. Database: " + sDatabaseName + " Check SessionLog for more information.", (int)Log_Level.Log_Standard);
                        }
                }
                else
                {
                        // The same text goes to SubStatus and the log so the user sees which
                        // registry value to create.
                        cCurrRestore.SubStatus = "SQL Server Delete Failed. Database: " + sDatabaseName + " Data File Location is null, Please create a Registry Key RedirectSQLLocation in Software\\FennoVik, Inc.\\Remote Backup\\Plugins\\SQL Server and set this key to a valid path.";
                        WriteLog("SQL Server Delete Failed. Database: " + sDatabaseName + " Data File Location is null, Please create a Registry Key RedirectSQLLocation in Software\\FennoVik, Inc.\\Remote Backup\\Plugins\\SQL Server and set this key to a valid path.", (int)Log_Level.Log_Standard);
                }

            }
            else
            {

                    cCurrRestore.SubStatus = "SQL Server Connection not established, make sure SQL Server is Running.";
                    WriteLog("SQL Server Connection not established, make sure SQL Server is Running.", (int)Log_Level.Log_Standard);
            }
        }
        catch (Exception ezz)
        {
                // An exception anywhere in the connection or restore steps returns false with the
                // message in SubStatus and the log.
                cCurrRestore.SubStatus = "ERROR in deleting SQL Databases, File: " + cCurrRestore.FileName + " , Error: " + ezz.Message;
                WriteLog("ERROR in deleting SQL Databases, File: " + cCurrRestore.FileName + " , Error: " + ezz.Message, (int)Log_Level.Log_Standard);
            return false;
        }
        return bRestore;
    }


        /// <summary>
        /// Builds an stsadm restore command for a site collection or for backup items, runs it
        /// (under stored credentials when both a user name and a password are configured), waits
        /// for it, and removes the backup file; the result does not depend on the tool's exit code
        /// or on whether impersonation succeeded.
        /// </summary>
        private bool SharePointRestore(string strFile, string strType)
    {
        // Fixed work folder for unpacked backup items; it is deleted and recreated on each items
        // restore.
        string strRoot = AppendBS(strRefPath) + "SharePoint-Temp";
            bool bInteract = false;
            ZipArchive zFile = null;
        System.Diagnostics.Process myprocess = new System.Diagnostics.Process();
        string strMyArgs = null;
        char cQuote = '"';
        char cMinus = '-';

        // A site collection restores to SPRestoreSite when it is set, otherwise to the URL decoded
        // from the file name, and overwrites the existing site.
        if (strType == "Site Collections")
        {
            if (sSPRestoreSite != null && sSPRestoreSite != "")
            {
                // Passes the same URL as the host header web application URL.
                strMyArgs = cMinus + "o restore " + cMinus + "url " + cQuote + sSPRestoreSite + cQuote + " " + cMinus + "filename " + cQuote + strFile + cQuote + " " + cMinus + "hostheaderwebapplicationurl " + cQuote + SPRestoreSite + cQuote + " " + cMinus + "overwrite";
            }
            else
            {
                string sSiteName = Path.GetFileNameWithoutExtension(strFile);
                string sSiteNameConverted = ConvertSPWebsite(sSiteName, true);
                strMyArgs = cMinus + "o restore " + cMinus + "url " + cQuote + sSiteNameConverted + cQuote + " " + cMinus + "filename " + cQuote + strFile + cQuote + " " + cMinus + "overwrite";
            }

        }
        else if (strType == "Backup Items")
        {



            cCurrRestore.SubStatus = "UnPacking SharePoint Files...";


            try
            {
                // The recursive delete clears leftovers from an earlier run before unpacking.
                if (Directory.Exists(strRoot))
                {
                    Directory.Delete(strRoot, true);
                }
                Directory.CreateDirectory(strRoot);
                zFile = new ZipArchive(new DiskFile(strFile));

                DiskFolder zDir = new DiskFolder(strRoot);

                // Entry checks run before extraction, so an archive with an entry outside the work
                // folder is rejected without writing any file.
                CheckEntriesInsideFolder(zFile, strRoot);
                zFile.CopyFilesTo(zDir, true, true, null);
                File.Delete(strFile);
            }
            catch (Exception excp)
            {
                cCurrRestore.SubStatus = "ERROR in unpacking SharePoint Files, Error: " + excp.Message;
                return false;
            }
            // The item to restore is the archive name without extension, taken from strFile after
            // the file itself was deleted.
            string sProcName = Path.GetFileNameWithoutExtension(strFile);


            
            // The directory argument drops the trailing backslash so the closing quote is not
            // escaped.
            strMyArgs = cMinus + "o restore " + cMinus + "directory " + cQuote + UnAppendBS(strRoot) + cQuote + " " + cMinus + "item " + cQuote + sProcName + cQuote;
            // A "new" restore runs with a visible window and adds the new database server, with
            // SQL credentials only when a user name is set.
            if (bSPNewRestore)
            {
                bInteract = true;
                if (sSPSqlUsername != null && sSPSqlUsername != "")
                {
                    strMyArgs = strMyArgs + " " + cMinus + "restoremethod new " + cMinus + "suppressprompt " + cMinus + "username " + cQuote + sSPSqlUsername + cQuote + " " + cMinus + "password " + cQuote + sSPSqlPassword + cQuote + " " + cMinus + "newdatabaseserver " + cQuote + sSPSqlInstance + cQuote;
                }
                else
                {
                    strMyArgs = strMyArgs + " " + cMinus + "restoremethod new " + cMinus + "suppressprompt " + cMinus + "newdatabaseserver " + cQuote + sSPSqlInstance + cQuote;
                }

            }
            else
            {
                // Without SPNewRestore the items overwrite the existing content and prompts are
                // suppressed.
                strMyArgs = strMyArgs + " " + cMinus + "restoremethod overwrite " + cMinus + "suppressprompt";
            }


        }

        cCurrRestore.SubStatus = "Deleting SharePoint...";
            // User name, password and domain are read from the SharePoint plugin key and
            // decrypted; missing values decrypt to empty strings.
            string sspUsername = StringDecrypt(getRegistryKey("Local Machine", "SOFTWARE\\FennoVik, Inc.\\Remote Backup\\Plugins\\SharePoint", "Username", ""));



        string sspPassword = StringDecrypt(getRegistryKey("Local Machine", "SOFTWARE\\FennoVik, Inc.\\Remote Backup\\Plugins\\SharePoint", "Password", ""));
        string sspDomain = StringDecrypt(getRegistryKey("Local Machine", "SOFTWARE\\FennoVik, Inc.\\Remote Backup\\Plugins\\SharePoint", "Domain", ""));

        string strLogArgs = strMyArgs;
        // Only the quoted form of the SQL password is replaced, so the logged command hides it
        // while the real arguments keep it.
        if (strLogArgs != null && !String.IsNullOrEmpty(sSPSqlPassword))
            strLogArgs = strLogArgs.Replace(cQuote + sSPSqlPassword + cQuote, cQuote + "********" + cQuote);
        WriteLog("SharePoint Delete Command Log " + sStsAdmTool + " " + strLogArgs, (int)Log_Level.Log_Standard);
        myprocess.StartInfo.FileName = sStsAdmTool;
        myprocess.StartInfo.Arguments = strMyArgs;
            // Non-interactive runs hide the console window.
            if (!bInteract)
            {
                myprocess.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                myprocess.StartInfo.CreateNoWindow = true;
            }
        // Impersonation is used only when both user name and password are non-empty; the domain
        // may be empty.
        if ((sspUsername != "") && (sspPassword != ""))
        {
            if (impersonateValidUser(sspUsername, sspDomain, sspPassword))
            {
                myprocess.Start();
                myprocess.WaitForExit();
                // The impersonation is undone after the tool exits, so only this run uses the
                // other account.
                undoImpersonation();
            }
            else
            {
                // When impersonation fails, stsadm is not started and the failure appears only in
                // the log.
                WriteLog("User Impersonation Failed, Please enter valid username, password", (int)Log_Level.Log_Standard);
            }
        }
        else
        {
            myprocess.Start();
                myprocess.WaitForExit();
        }
        try
        {
            // In the items case the file was already deleted after unpacking, so this only acts in
            // the site collection case.
            if (System.IO.File.Exists(strFile))
                System.IO.File.Delete(strFile);
        }
        catch (Exception)
        {
        }

        cCurrRestore.SubStatus = "Delete Finished.";
        // Returns true on every path that reaches this line.
        return true;

    }
        /// <summary>
        /// Unpacks each PluginItem archive into its own numbered folder, reads writer settings from
        /// the registry, runs a VSS restore through either the 64-bit remote client or a local
        /// VssLibrary session, and removes the unpacked folders after a success.
        /// </summary>
        private bool VssRestore(string sPlugin, string sPluginFolder, ArrayList sFiles)
    {
        string strRoot = null;
        bool bRet = false;
        ZipArchive zFile = null;
        ArrayList tPathList = new ArrayList();
        int iDepFileCount = 0;
        string[] arrWriters;
        string sWriterId = null, sReaders;
        bool b64Bit = false;
        VssLibrary.Session VssSession = new VssLibrary.Session();
        cCurrRestore.SubStatus = "UnPacking " + sPlugin + " Files...";


            try
            {
                // Each element must be a PluginItem; any other element type throws on the cast and
                // the catch below fails the restore.
                foreach (PluginItem sPathName in sFiles)
                {
                    iDepFileCount += 1;
                    // Folder numbers start at 1: for "Exchange Server(VSS)" the second item goes
                    // to "<RefPath>\Exchange Server(VSS)\Exchange Server(VSS)2".
                    strRoot = AppendBS(strRefPath) + sPluginFolder + "\\" + AppendBS(sPluginFolder) + iDepFileCount.ToString();
                    if (!Directory.Exists(strRoot))
                    {
                        Directory.CreateDirectory(strRoot);
                    }

                    zFile = new ZipArchive(new DiskFile(sPathName.Filename));
                    DiskFolder zDir = new DiskFolder(strRoot);
                    CheckEntriesInsideFolder(zFile, strRoot);
                    zFile.CopyFilesTo(zDir, true, true, null);
                    // The folder is stored on the item so the restore list and the cleanup below
                    // can find it.
                    sPathName.Folder = strRoot;
                    // The archive is deleted right after its contents are extracted, before the
                    // restore runs.
                    File.Delete(sPathName.Filename);
            }
            }
            catch (Exception excp)
            {
                cCurrRestore.SubStatus = "ERROR in unpacking " + sPlugin + " Files, Error: " + excp.Message;
                return false;
            }

        cCurrRestore.SubStatus = "Deleting " + sPlugin + "..";

            /// Get Plugin Details
            try
            {
                // The 64-bit choice is read from the Exchange Server plugin key for every VSS
                // plugin; a missing key or value leaves it false.
                RegistryKey regKey1 = Registry.LocalMachine;
                RegistryKey backupKey = regKey1.OpenSubKey("Software\\FennoVik, Inc.\\Remote Backup\\Plugins\\Exchange Server");
                string strBit = backupKey.GetValue("64Bit").ToString();
                if (strBit.ToLower() == "true")
                    b64Bit = true;
            }
            catch (Exception)
            {
            }

            try
            {
                // The writer id and component list come from the plugin's own key; the components
                // are separated by ';'.
                RegistryKey regKey1 = Registry.LocalMachine;
                RegistryKey backupKey = regKey1.OpenSubKey("Software\\FennoVik, Inc.\\Remote Backup\\Plugins\\" + sPluginFolder);
                sWriterId = backupKey.GetValue("WriterId", "").ToString();
                sReaders = backupKey.GetValue("ExIncrComponent", "").ToString();
                // With no component list, both Exchange VSS variants default to "*.chk" and other
                // plugins to an empty entry.
                if (sReaders != null && sReaders != "")
                {
                    arrWriters = sReaders.Split(';');
                }
                else
                {
                    // A one-element array is used whenever no list is configured.
                    arrWriters = new string[1];
                    if (sPlugin == "Exchange Server(VSS)")
                    {
                        arrWriters[0] = "*.chk";
                    }
                    else if (sPlugin == "Exchange Server-Database Level")
                    {
                        arrWriters[0] = "*.chk";
                    }
                    else //Exchange 2010 - restores from the last incremental folders
                    {
                        arrWriters[0] = "";
                    }
                }

            }
            catch (Exception)
            {
                // The same defaults apply when the key or a value cannot be read.
                arrWriters = new string[1];
                if (sPlugin == "Exchange Server(VSS)")
                {
                    arrWriters[0] = "*.chk";
                }
                else if (sPlugin == "Exchange Server-Database Level")
                {
                    arrWriters[0] = "*.chk";
                }
                else //Exchange 2010 - restores from the last incremental folders
                {
                    arrWriters[0] = "";
                }
            }
            /////// End Plugin Details


            if (b64Bit)
            {
                // The remote client takes the same four item properties as the local session and
                // restores with the same writer id and components.
                RemoteExchClient.VssClient newExch = new RemoteExchClient.VssClient();
                foreach (PluginItem pathName in sFiles)
                {
                    newExch.AddtoRestoreList(pathName.Folder, pathName.BackupType, pathName.HasMoreRestore, pathName.ComponentMode);
                }
                bRet = newExch.PerformRestore(sWriterId, arrWriters);
            }
            else
            {
                // Items are added in list order, so the full item precedes its differential.
                foreach (PluginItem pathName in sFiles)
                {
                    VssSession.AddtoRestoreList(pathName.Folder, pathName.BackupType, pathName.HasMoreRestore, pathName.ComponentMode);
                }

                // The local session keeps its error text, which the failure message below reads.
                bRet = VssSession.PerformRestore(sWriterId, arrWriters);
            }
            // On success the Exchange Server(VSS) key gets ForceFull (looked up under Wow6432Node
            // as well) and the unpacked folders are removed recursively; errors in both steps are
            // ignored.
            if (bRet)
        {
        cCurrRestore.SubStatus = sPlugin + " delete finished successfully.";
                ////// Reset Force Full

                try
                {
                    // ForceFull is written under the Exchange Server(VSS) key whichever VSS plugin
                    // ran.
                    RegistryKey regKey1 = Registry.LocalMachine;
                    RegistryKey backupKey = regKey1.OpenSubKey("Software\\FennoVik, Inc.\\Remote Backup\\Plugins\\Exchange Server(VSS)");
                    if (backupKey == null)
                    {
                        backupKey = regKey1.OpenSubKey("Software\\Wow6432Node\\FennoVik, Inc.\\Remote Backup\\Plugins\\Exchange Server(VSS)");
                    }
                    if (backupKey != null)
                    {
                        backupKey.SetValue("ForceFull", true);
                    }
                }
                catch (Exception)
                {
                   // Do nothing - not critical
                }

                /////////// End of forcefull reset
                try
                {
                    // Deletion stops at the first folder that fails; any remaining folders stay on
                    // disk.
                    foreach (PluginItem pathName in sFiles)
                    {
                        System.IO.Directory.Delete(pathName.Folder, true);
                    }
                }
                catch (Exception)
                {
                }

        }
            else
            {
                cCurrRestore.SubStatus = sPlugin + " delete failed. Error: "+ VssSession.GetSessionError()+".Check the EventLog for more information.";
            }
            return bRet;
        }

        /// <summary>
        /// Looks for stsadm.exe in order: the 6.0 registry entry, the 12.0 registry entry, the
        /// fixed "60" and "12" bin folders, then the stsadm value under the SharePoint plugin key;
        /// the first file found is kept in sStsAdmTool.
        /// </summary>
        public static bool isSharePointInstalled()
    {

        bool bRet = false;
        string strInstalled = null;
        string strSharePointPath = null;
        try
        {
            // getRegistryKey returns "" instead of null on failure, so ToLower is safe here.
            strInstalled = getRegistryKey("Local Machine", "SOFTWARE\\Microsoft\\Shared Tools\\Web Server Extensions\\6.0", "SharePoint", "");
            if (strInstalled.ToLower() == "installed")
            {
                strSharePointPath = getRegistryKey("Local Machine", "SOFTWARE\\Microsoft\\Shared Tools\\Web Server Extensions\\6.0", "Location", "");
                sStsAdmTool = AppendBS(strSharePointPath) + AppendBS("BIN") + "stsadm.exe";
                if (File.Exists(sStsAdmTool))
                {
                    bRet = true;
                }

                // An installed 6.0 entry sets bWss2 even when stsadm.exe is not found at its
                // location.
                bWss2 = true;
            }

            // The 12.0 check runs only if the 6.0 path did not yield an existing stsadm.exe; it
            // does not set bWss2.
            if (!bRet)
            {
                strInstalled = getRegistryKey("Local Machine", "SOFTWARE\\Microsoft\\Shared Tools\\Web Server Extensions\\12.0", "SharePoint", "");
                if (strInstalled.ToLower() == "installed")
                {
                    strSharePointPath = getRegistryKey("Local Machine", "SOFTWARE\\Microsoft\\Shared Tools\\Web Server Extensions\\12.0", "Location", "");
                    sStsAdmTool = AppendBS(strSharePointPath) + AppendBS("BIN") + "stsadm.exe";
                    if (File.Exists(sStsAdmTool))
                    {
                        bRet = true;
                    }
                }
            }

            if (!bRet)
            {
                // The fixed paths on drive C: are tried only after both registry checks failed.
                if (File.Exists(AppendBS("C:\\Program Files\\Common Files\\Microsoft Shared\\Web Server Extensions\\60\\bin") + "stsadm.exe"))
                {
                    sStsAdmTool = AppendBS("C:\\Program Files\\Common Files\\Microsoft Shared\\Web Server Extensions\\60\\bin") + "stsadm.exe";
                    bRet = true;
                    bWss2 = true;
                }

                if (!bRet)
                {
                    if (File.Exists(AppendBS("C:\\Program Files\\Common Files\\Microsoft Shared\\Web Server Extensions\\12\\bin") + "stsadm.exe"))
                    {
                        sStsAdmTool = AppendBS("C:\\Program Files\\Common Files\\Microsoft Shared\\Web Server Extensions\\12\\bin") + "stsadm.exe";
                        bRet = true;
                    }
                }

                if (!bRet)
                {
                    // Last resort: the folder named in the plugin key's stsadm value.
                    strSharePointPath = getRegistryKey("Local Machine", "SOFTWARE\\FennoVik, Inc.\\Remote Backup\\Plugins\\SharePoint", "stsadm", "");
                    if (File.Exists(AppendBS(strSharePointPath) + "stsadm.exe"))
                    {
                        sStsAdmTool = AppendBS(strSharePointPath) + "stsadm.exe";
                        bRet = true;
                        // A path containing "\60\" marks a 6.0 install, the same as the registry
                        // case.
                        if (StsAdmTool.IndexOf("\\60\\") > 0)
                            bWss2 = true;
                    }
                }
            }
        }
        catch (Exception excp)
        {
            WriteLog("ERROR in detecting SharePoint, Error: " + excp.Message, (int)Log_Level.Log_Standard);
        }
        return bRet;
    }

        /// <summary>
        /// Reads a string value from a subkey of HKEY_LOCAL_MACHINE. A missing value under an
        /// existing key comes back as an empty string from Convert.ToString, so strDefaultValue
        /// applies only when the key cannot be opened or an error occurs.
        /// </summary>
        public static string getRegistryKey(string strType, string strRegPath, string strKey, string strDefaultValue)
    {
        RegistryKey regKey = null;
        RegistryKey hiveKey = null;
        string strValue = null;
        try
        {
            // Only "Local Machine" is handled; any other hive name leaves hiveKey null, the next
            // line throws, and the default is returned.
            if (strType == "Local Machine")
            {
                hiveKey = Registry.LocalMachine;
            }

            regKey = hiveKey.OpenSubKey(strRegPath);
            if (regKey != null)
            {
                // Non-string values such as DWORDs are converted to their text form.
                strValue = Convert.ToString(regKey.GetValue(strKey, null));
            }
        }
        catch (Exception)
        {
            strValue = null;
        }
        // A null here means the key was missing or reading failed.
        if (strValue == null)
        {
            strValue = strDefaultValue;
        }
        return strValue;
    }

        /// <summary>
        /// Appends one line with the local time and a fixed tag when the level is at or below
        /// LogLevel and LogFile is set; the file is opened and closed on every call, and write
        /// errors are ignored.
        /// </summary>
        public static void WriteLog(string strMessage, int iLevel)
    {
            // For example, with LogLevel 1 (Log_Detailed), Log_Verbose (2) and Log_Trace (3)
            // messages are dropped.
            if (iLevel <= intLogLevel)
            {
                try
                {
                    if (strLog != null)
                    {
                        // The timestamp uses the current culture's default date and time format.
                        strMessage = DateTime.Now.ToString() + " 12.00.006: " + strMessage;
                        StreamWriter sw = new StreamWriter(strLog, true);
                        sw.WriteLine(strMessage);
                        sw.Close();
                    }
                }
            catch (Exception)
            {
                // Do Not write any log
            }
            }
        }
    /// <summary>
    /// Logs on the given account interactively, duplicates the token at impersonation level 2
    /// (SecurityImpersonation) and impersonates it on this thread, storing the context for
    /// undoImpersonation; returns false if any step fails.
    /// </summary>
    private bool impersonateValidUser(String userName, String domain, String password)
    {
        System.Security.Principal.WindowsIdentity tempWindowsIdentity;
        IntPtr token = IntPtr.Zero;
        IntPtr tokenDuplicate = IntPtr.Zero;

        // Ends any earlier impersonation first; if RevertToSelf fails, no logon is tried.
        if (RevertToSelf())
        {
            // LogonUserA returns nonzero on success, and the primary token is written to token.
            if (LogonUserA(userName, domain, password, LOGON32_LOGON_INTERACTIVE,
        LOGON32_PROVIDER_DEFAULT, ref token) != 0)
            {
                // A primary token cannot be passed directly to WindowsIdentity for impersonation,
                // so an impersonation-level duplicate is made.
                if (DuplicateToken(token, 2, ref tokenDuplicate) != 0)
                {
                    tempWindowsIdentity = new WindowsIdentity(tokenDuplicate);
                    impersonationContext = tempWindowsIdentity.Impersonate();
                    if (impersonationContext != null)
                    {
                        // Both raw handles are closed once the WindowsIdentity and the
                        // impersonation context exist.
                        CloseHandle(token);
                        CloseHandle(tokenDuplicate);

                        return true;
                    }
                }
            }
        }
        // On every failure path, whichever handles were opened are closed before returning false.
        if (token != System.IntPtr.Zero)
            CloseHandle(token);
        if (tokenDuplicate != System.IntPtr.Zero)
            CloseHandle(tokenDuplicate);
        return false;
    }
    /// <summary>
    /// Must follow a successful impersonateValidUser; otherwise impersonationContext is null and
    /// Undo throws.
    /// </summary>
    private void undoImpersonation()
    {
        impersonationContext.Undo();
    }
        /// <summary>
        /// Decrypts a registry string with the shared diCrypt instance; an empty input returns
        /// empty without calling it.
        /// </summary>
        public static string StringDecrypt(string sIn)
    {
            string strRet = "";
            try
            {
                // A null input is not equal to "" and is passed to stringDecrypt; any exception
                // there returns an empty string.
                if (sIn == "")
            {
                    strRet = "";
            }
            else
            {
                    strRet = diCrypt.stringDecrypt(sIn, "");
                }

            }
            catch (Exception excp)
            {
                // The error is logged only when nothing was decoded before the exception.
                if(strRet == null || strRet == "")
                   WriteLog("ERROR in decryption, Error Information: " + excp.Message.ToString(), (int)Log_Level.Log_Standard);
        }
            return strRet;
    }
        /// <summary>
        /// Shows InputBoxDialog modally with the given prompt, caption and default, and returns its
        /// InputResponse once it closes.
        /// </summary>
        public static string InputBox(string prompt,string title,string defaultValue)
        {
            InputBoxDialog fInputBox = new InputBoxDialog();
            fInputBox.FormPrompt = prompt;
            fInputBox.FormCaption = title;
            fInputBox.DefaultValue = defaultValue;
            // ShowDialog blocks until the user closes the dialog, so InputResponse is read after
            // input has ended.
            fInputBox.ShowDialog();
            string INStr = fInputBox.InputResponse;
            fInputBox.Close();
            return INStr;
        }
        /// <summary>
        /// Developer log: writes only when DevLog is non-empty, ignores LogLevel, and tags each
        /// line with "[DEVLOG]".
        /// </summary>
        public static void WriteLog(string strMessage)
        {
            try
            {
                // A null DevLog makes this comparison true and then fails later inside the try;
                // the catch swallows the error.
                if (DevLog != "")
                {
                    // With no log file set, a fixed path becomes the log file for every later
                    // WriteLog call as well, including the level-based one.
                    if (String.IsNullOrEmpty(strLog))
                        strLog = ("C:\\DeleteTemp.log");
                    if (strLog != null)
                    {
                        strMessage = DateTime.Now.ToString() + " 12.00.006: " + "[DEVLOG] " + strMessage;
                        StreamWriter sw = new StreamWriter(strLog, true);
                        sw.WriteLine(strMessage);
                        sw.Close();
                    }
                }
                
            }
            catch (Exception)
            {
                // Do Not write any log
            }
        }

    }
}
