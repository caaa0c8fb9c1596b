// Plain stand-ins for host programs and servers that cannot be had here: the Exchange clients
// (ExchangeBackup, RemoteExchClient, RBExch2010), the VSS writer session (VssLibrary), the SQL
// Server backup agent (SQLBackupAgent) and ADO (ADODB). They hold the members the control calls;
// every connection attempt reports that the server is not available, so the calling code takes
// its own failure branches.
using System;
using System.Collections;

namespace ExchangeBackup
{
    public class Session
    {
        public bool IsOpened { get; private set; }
        public string SessionError { get; private set; }
        public string RestoreErrorMessage { get; set; }
        public bool hasRestoreErrors { get; set; }
        public string RestoreRecoverableError { get; set; }
        public bool isRestoreRunning { get { return false; } }
        public bool isRestoreSuccess { get; private set; }

        public void Open(string host, string domain, string user, string password) { SessionError = "Exchange Server " + host + " is not available."; }
        public bool startRestore(string path, bool overwrite) { throw new InvalidOperationException("No Exchange session is open."); }
        public void initiateRestore(string path, bool overwrite) { throw new InvalidOperationException("No Exchange session is open."); }
    }
}

namespace RemoteExchClient
{
    public class ExchangeClient
    {
        public bool isOpened { get; private set; }
        public string SessionError { get; private set; }
        public string RestoreErrorMessage { get; set; }
        public bool hasRestoreErrors { get; set; }
        public bool isRestoreRunning { get { return false; } }
        public bool isRestoreSuccess { get; private set; }

        public bool CreateConn() { SessionError = "The Exchange client service is not available."; return false; }
        public void Open(string host, string domain, string user, string password) { SessionError = "Exchange Server " + host + " is not available."; }
        public bool startRestore(string path, bool overwrite) { throw new InvalidOperationException("No Exchange session is open."); }
        public void initiateRestore(string path, bool overwrite) { throw new InvalidOperationException("No Exchange session is open."); }
    }

    public class VssClient
    {
        public void AddtoRestoreList(string folder, string backupType, bool hasMoreRestore, bool componentMode) { throw new InvalidOperationException("The VSS writers are not available."); }
        public bool PerformRestore(string writerId, string[] writers) { throw new InvalidOperationException("The VSS writers are not available."); }
    }
}

namespace RBExch2010
{
    public class session
    {
        public bool IsRestore { get; set; }
        public string RestoreLog { get; set; }
        public string ExchServerName { get; set; }
        public string ExchUsername { get; set; }
        public string ExchPassword { get; set; }
        public string ExchTemp { get; set; }
        public int LogLevel { get; set; }
        public string Version { get; set; }
        public bool hasRestoreErrors { get; set; }

        public string GetExchangeServers() { return ""; }
        public string Messages() { return "Exchange Server " + ExchServerName + " is not available."; }
        public string sessionerror() { return Messages(); }
        public void StartRestore(string item, string path, string file) { throw new InvalidOperationException(Messages()); }
        public bool isRestoreRunning() { return false; }
        public bool isRestoreSucessful() { return false; }
    }
}

namespace VssLibrary
{
    public class Session
    {
        public string GetSessionError() { return "The VSS writers are not available."; }
        public void AddtoRestoreList(string folder, string backupType, bool hasMoreRestore, bool componentMode) { throw new InvalidOperationException("The VSS writers are not available."); }
        public bool PerformRestore(string writerId, string[] writers) { throw new InvalidOperationException("The VSS writers are not available."); }
    }
}

namespace SQLBackupAgent
{
    public class SQLBackupClass
    {
        public ADODB.Connection ADO_SQLConnection { get; set; }
        public string GetDbDefaultLocation(string backupFile) { throw new InvalidOperationException("SQL Server is not available."); }
        public bool RestoreBackupSet(string database, string folder, ref Array files) { throw new InvalidOperationException("SQL Server is not available."); }
    }
}

namespace ADODB
{
    public enum ObjectStateEnum { adStateClosed = 0, adStateOpen = 1 }
    public enum CursorLocationEnum { adUseServer = 2, adUseClient = 3 }

    public class Connection
    {
        public int State { get; private set; }
        public string Provider { get; set; }
        public string ConnectionString { get; set; }
        public CursorLocationEnum CursorLocation { get; set; }
        public int CommandTimeout { get; set; }

        public void Open(string connectionString, string user, string password, int options) { throw new InvalidOperationException("SQL Server is not available."); }
        public void Close() { State = (int)ObjectStateEnum.adStateClosed; }
    }
}
