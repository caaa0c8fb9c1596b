/*
 * Runs the pending Exchange Server items in cRestoreList through a remote exchange client, and
 * reports each item's outcome to the list, the log and the status display. RestoreExchange reads
 * connection settings from the registry and opens the client session. It then hands each item's
 * local path under RefPath to the client: a blocking call for public folders, and a
 * started-and-polled call for everything else. Afterwards it deletes the local folders of the
 * items that succeeded or, after a login failure, of the whole pending list, and leaves its
 * outcome in the shared fields hasExchangeRestoreErrors and bExchRestoreinProgress.
 * ClearMarkedFiles resets the Delete flag on catalog rows through OleDb or SqlClient, and
 * EnableControls switches the selection and search controls together.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Data;
using System.Data.OleDb;
using System.Data.Common;
using System.Data.SqlClient;
using System.Windows.Forms;
using Microsoft.Win32;
using Ionic.Zip;
using Microsoft.VisualBasic;
using System.Collections;
using Microsoft.VisualBasic.Logging;

namespace Delete.UIControls
{
    public partial class RestoreUI : System.Windows.Forms.UserControl
    {
        /// <summary>
        /// Decides each item's outcome only from the client's isOpened, isRestoreRunning,
        /// isRestoreSuccess, hasRestoreErrors and RestoreErrorMessage members. It clears
        /// bExchRestoreinProgress both on the cancel return and at the normal end.
        /// </summary>
        private void RestoreExchange(RemoteExchClient.ExchangeClient exchBackup)
        {
            ArrayList exchItems = null;
            // Collects local folders to remove once all items are processed. The single-space seed
            // entry added below keeps the list non-empty and is skipped by the delete loop.
            ArrayList delItems = new ArrayList();
            string exchServer = null;
            string exchFQDN = null;
            string exchUser = null;
            string exchPassword = null;
            string sROPSEncryption = "1";
            string sConfigValue = "false";
            // Stays false unless RestoreOverwrite reads "true" in any letter case. It is passed to
            // both restore calls for every item.
            bool overWriteData = false;
            bool bexchError = false;
            bool findError = false;

            delItems.Add(" ");

            if (cRestoreList.ExchRestoreCount() > 0)
            {

                RegistryKey colRegKey_LM = Registry.LocalMachine;
                // OpenSubKey opens the key read-only and gives null when the key is absent. The
                // first GetValue below then throws inside the try and is logged.
                RegistryKey objRegKey_Excg = colRegKey_LM.OpenSubKey("Software\\FennoVik, Inc.\\Remote Backup\\Plugins\\Exchange Server");

                // Any missing registry value throws on ToString and lands in the catch, which logs
                // it. Values read before that point are kept, and the rest keep their defaults, so
                // a partial read still goes on to attempt the connection.
                try
                {
                    exchServer = objRegKey_Excg.GetValue("Domain").ToString();
                    exchFQDN = objRegKey_Excg.GetValue("FQDN").ToString();
                    sROPSEncryption = objRegKey_Excg.GetValue("EncryptionMethod").ToString();
                    // An EncryptionMethod of "1" selects StringDecrypt for the stored credentials,
                    // and any other value selects DecryptString.
                    if (sROPSEncryption=="1")
                    {
                        exchUser = StringDecrypt(objRegKey_Excg.GetValue("Username").ToString());
                        exchPassword = StringDecrypt(objRegKey_Excg.GetValue("Password").ToString());
                    }
                    else
                    {
                        exchUser = DecryptString(objRegKey_Excg.GetValue("Username").ToString());
                        exchPassword = DecryptString(objRegKey_Excg.GetValue("Password").ToString());
                    }
                    sConfigValue = objRegKey_Excg.GetValue("RestoreOverwrite").ToString();

                    if (sConfigValue.ToLower() == "true")
                    {
                        overWriteData = true;
                    }
                }
                catch (Exception ex)
                {
                    Manager.WriteLog("ERROR in reading Exchange Server Connection parameters: " + ex.Message, (int)Manager.Log_Level.Log_Standard);
                }
                try
                {


                    // The session is opened only when CreateConn succeeds and the client is not
                    // already open. Any failure here is logged and flagged, but execution still
                    // reaches the isOpened check, which then takes the login-failure branch.
                    if (exchBackup.CreateConn())
                    {
                        if (!exchBackup.isOpened)
                        {

                            // Control.Invoke runs AddThreadStatus on the control's UI thread and
                            // waits for it, so status text can be posted while this method works
                            // on another thread.
                            this.Invoke(new UpdateStatus(AddThreadStatus), new object[] { "Connecting to Exchange Server" });

                            Manager.WriteLog("\n Login to Exchange Server(FQDN:" + exchFQDN + ",Domain: " + exchServer, (int)Manager.Log_Level.Log_Standard);
                            exchBackup.Open(exchFQDN, exchServer, exchUser, exchPassword);
                        }

                    }
                    else
                    {
                        Manager.WriteLog("CreateConnection Failed", (int)Manager.Log_Level.Log_Standard);
                    }
                }
                catch (Exception e)
                {
                    Manager.WriteLog("\n Error: " + e.Message, (int)Manager.Log_Level.Log_Standard);
                    this.Invoke(new UpdateStatus(AddThreadStatus), new object[] { "Error: " + e.Message });
                    hasExchangeRestoreErrors = true;
                    bexchError = true;
                }
                if (exchBackup.isOpened)
                {
                    exchItems = cRestoreList.ExchangeList;
                    // The enumerator is taken afresh from ExchangeList after each item. The loop
                    // therefore relies on every path calling RemoveExchangeItem for the current
                    // item; otherwise the same item would be fetched again.
                    IEnumerator exchEnum = exchItems.GetEnumerator();
                    while (exchEnum.MoveNext())
                    {
                        string exchItem = (string)exchEnum.Current;

                        Manager.WriteLog("Delete Exchange Item " + exchItem, (int)Manager.Log_Level.Log_Standard);
                        // The item path is joined under an "Exchange Server" folder. For example,
                        // if AppendBS(RefPath) gives C:\Ref\ and the item is Public Folders\Sales,
                        // the path is C:\Ref\Exchange Server\Public Folders\Sales, which takes the
                        // public-folder branch.
                        string exchvpath = Path.Combine(Manager.AppendBS(Manager.RefPath) + @"Exchange Server", exchItem);
                        
                        Manager.WriteLog("Deleting Exchange Objects: " + exchItem, (int)Manager.Log_Level.Log_Standard);
                        this.Invoke(new UpdateStatus(AddThreadStatus), new object[] { "Updating " + exchItem });

                        try
                        {

                            if(exchvpath.Contains(@"Exchange Server\Public Folders"))
                            {
                                // startRestore runs to completion and returns false on failure.
                                // Even a true result can carry errors in hasRestoreErrors, which
                                // is why the else branch checks that flag too.
                                if (!exchBackup.startRestore(exchvpath, overWriteData))
                                {
                                    this.Invoke(new UpdateStatus(AddThreadStatus), new object[] { "Update Failed, " + exchItem });
                                    cRestoreList.UpdateExchItems(exchItem, "Exchange Server Folder Delete Failed, Path(" + exchItem + ") Reason: " + exchBackup.RestoreErrorMessage, (int)BackupStatus.Failed);
                                    cRestoreList.RemoveExchangeItem(exchItem);
                                    Manager.WriteLog("Exchange Server Folder Delete Failed, Path(" + exchItem + ") Reason: " + exchBackup.RestoreErrorMessage, (int)Manager.Log_Level.Log_Standard);
                                    bexchError = true;
                                    hasExchangeRestoreErrors = true;
                                }
                                else
                                {
                                                                      
                                    if (exchBackup.hasRestoreErrors)
                                    {
                                        this.Invoke(new UpdateStatus(AddThreadStatus), new object[] { "Update Failed, " + exchItem });
                                        cRestoreList.UpdateExchItems(exchItem, "Exchange Server Folder Delete Failed, Path(" + exchItem + ") Reason: " + exchBackup.RestoreErrorMessage, (int)BackupStatus.Failed);
                                        cRestoreList.RemoveExchangeItem(exchItem);
                                        Manager.WriteLog("Exchange Server Folder Delete Failed, Path(" + exchItem + ") Reason: " + exchBackup.RestoreErrorMessage, (int)Manager.Log_Level.Log_Standard);
                                        bexchError = true;
                                        // Clearing the client's error state keeps the next item
                                        // from inheriting this failure.
                                        exchBackup.RestoreErrorMessage = "";
                                        exchBackup.hasRestoreErrors = false;
                                        hasExchangeRestoreErrors = true;
                                    }
                                    else
                                    {
                                        this.Invoke(new UpdateStatus(AddThreadStatus), new object[] { "Update Successful, " + exchItem });
                                        cRestoreList.RemoveExchangeItem(exchItem);
                                        // A successful item is recorded with
                                        // BackupStatus.InProgress, and its folder is queued for
                                        // deletion. The Contains check keeps each path in delItems
                                        // once.
                                        cRestoreList.UpdateExchItems(exchItem, "Exchange Server Folder Delete Finished Successfully.", (int)BackupStatus.InProgress);
                                        try
                                        {
                                            if (delItems.Count > 0)
                                            {
                                                if (!(delItems.Contains(exchvpath)))
                                                {
                                                    delItems.Add(exchvpath);
                                                }

                                            }
                                            else
                                            {
                                                delItems.Add(exchvpath);
                                            }
                                        }
                                        catch (Exception) { }
                                    }
                                }
                            }
                            else
                            {
                                // Reset for every item, so a failure reported while polling one
                                // item does not hide the failure of the next.
                                findError = false;
                                // initiateRestore only starts the work. The loop below checks
                                // isRestoreRunning, cancellation and errors back to back until the
                                // client reports it has stopped.
                                exchBackup.initiateRestore(exchvpath, overWriteData);
                                while (exchBackup.isRestoreRunning)
                                {
                                    if (Manager.ProcessCancelled)
                                    {
                                        this.Invoke(new UpdateStatus(AddThreadStatus), new object[] { "Delete Cancelled" });
                                        bExchRestoreinProgress = false;
                                        // Returning here skips the folder deletion and the final
                                        // recomputation of hasExchangeRestoreErrors. Items not yet
                                        // processed stay in ExchangeList.
                                        return;
                                    }
                                    // The error flag is cleared after it is reported, so one
                                    // failure is logged once rather than on every poll. findError
                                    // records that this item's failure was already reported.
                                    if (exchBackup.hasRestoreErrors)
                                    {
                                        cRestoreList.UpdateExchItems(exchItem, "Exchange Server Folder Delete Failed, Path(" + exchItem + ") Reason: " + exchBackup.RestoreErrorMessage, (int)BackupStatus.Failed);
                                        this.Invoke(new UpdateStatus(AddThreadStatus), new object[] { "Update Failed, " + exchItem });
                                        cRestoreList.RemoveExchangeItem(exchItem);
                                        Manager.WriteLog("Exchange Server Folder Delete Failed, Path(" + exchItem + ") Reason: " + exchBackup.RestoreErrorMessage, (int)Manager.Log_Level.Log_Standard);
                                        bexchError = true;
                                        exchBackup.RestoreErrorMessage = "";
                                        exchBackup.hasRestoreErrors = false;
                                        findError = true;
                                        hasExchangeRestoreErrors = true;

                                    }

                                }

                                // The outcome is read only after polling ends. isRestoreSuccess
                                // decides between queuing the folder and reporting a failure.
                                if (exchBackup.isRestoreSuccess)
                                {

                                    this.Invoke(new UpdateStatus(AddThreadStatus), new object[] { "Update Successful, " + exchItem });
                                    cRestoreList.RemoveExchangeItem(exchItem);
                                    cRestoreList.UpdateExchItems(exchItem, "Exchange Server Folder Delete Finished Successfully.", (int)BackupStatus.InProgress);
                                    try
                                    {
                                        if (delItems.Count > 0)
                                        {
                                            if (!(delItems.Contains(exchvpath)))
                                            {
                                                delItems.Add(exchvpath);
                                            }

                                        }
                                        else
                                        {
                                            delItems.Add(exchvpath);
                                        }
                                    }
                                    catch (Exception) { }
                                }
                                else
                                {
                                    // A failure already reported during polling is not reported
                                    // again. Otherwise the item is marked failed here, with "(Not
                                    // Reported)" in the log text.
                                    if (!findError)
                                    {
                                        cRestoreList.UpdateExchItems(exchItem, "Exchange Server Folder Delete Failed, Path(" + exchItem + ") Reason: " + exchBackup.RestoreErrorMessage, (int)BackupStatus.Failed);
                                        this.Invoke(new UpdateStatus(AddThreadStatus), new object[] { "Update Failed, " + exchItem });
                                        cRestoreList.RemoveExchangeItem(exchItem);
                                        Manager.WriteLog("Exchange Server Folder Delete Failed(Not Reported), Path(" + exchItem + ") Reason: " + exchBackup.RestoreErrorMessage, (int)Manager.Log_Level.Log_Standard);
                                        bexchError = true;
                                        exchBackup.RestoreErrorMessage = "";
                                        exchBackup.hasRestoreErrors = false;
                                        hasExchangeRestoreErrors = true;
                                    }
                                }
                            }
                            

                         
                        }
                        catch (Exception e)
                        {
                            // An item that throws is removed from the pending list without a
                            // status update, and its folder is not queued for deletion.
                            cRestoreList.RemoveExchangeItem(exchItem);
                            this.Invoke(new UpdateStatus(AddThreadStatus), new object[] { "ERROR in Updating Exchange Objects,Error: " + e.Message });
                            hasExchangeRestoreErrors = true;
                            bexchError = true;
                        }
                        exchItems = cRestoreList.ExchangeList;
                        exchEnum = exchItems.GetEnumerator();
                    }
                }
                else
                {
                    // Login failure: SessionError is reported once, and every pending item is
                    // failed together instead of one at a time.
                    Manager.WriteLog("\n Error: " + exchBackup.SessionError, (int)Manager.Log_Level.Log_Standard);
                    this.Invoke(new UpdateStatus(AddThreadStatus), new object[] { "Error: " + exchBackup.SessionError });
                    bexchError = true;
                                    
                    exchItems = cRestoreList.ExchangeList;
                    // On login failure, the folders of the whole pending list are queued for
                    // cleanup before every item is marked failed and removed.
                    foreach (string exchItem in exchItems)
                        delItems.Add(Path.Combine(Manager.AppendBS(Manager.RefPath) + @"Exchange Server", exchItem));
                    // UpdateAllExchItems marks all pending items, and RemoveAllExchangeItems then
                    // empties the list in that order, so the paths gathered above are taken before
                    // the list is cleared.
                    cRestoreList.UpdateAllExchItems("Exchange Server Login Failed", 5);
                    cRestoreList.RemoveAllExchangeItems();


                }

                // Directory.Delete without the recursive flag removes only empty directories. Any
                // failure, such as a non-empty or missing folder, is swallowed so the remaining
                // paths are still tried.
                foreach (String delItem in delItems)
                {
                    try
                    {
                        if (delItem != " ")
                        {
                            Manager.WriteLog("Delete Item: " + delItem, (int)Manager.Log_Level.Log_Standard);
                            System.IO.Directory.Delete(delItem);
                        }
                    }
                    catch (Exception) { }
                    
                }
                

            }

            // The shared error flag is set from this run's result, and it ends false when no
            // Exchange items were pending.
            if (bexchError)
            {
                hasExchangeRestoreErrors = true;
            }
            else
            {
                hasExchangeRestoreErrors = false;
            }
            bExchRestoreinProgress = false;
        }

        private void VersplitContainer_SplitterMoved(object sender, System.Windows.Forms.SplitterEventArgs e)
        {

        }

        /// <summary>
        /// Switches the list, add, search and change buttons, the date filters, the backup set and
        /// location pickers, and the search text box together. This lets a caller lock or release
        /// the whole selection area with one call.
        /// </summary>
        private void EnableControls(bool bStatus)
        {
            btnList.Enabled = bStatus;
            btnAdd.Enabled = bStatus;
            btnSearch.Enabled = bStatus;
            btnChange.Enabled = bStatus;
            chkLatest.Enabled = bStatus;
            dtpFrom.Enabled = bStatus;
            dtpTo.Enabled = bStatus;
            cmbDate.Enabled = bStatus;
            cmbBackupset.Enabled = bStatus;
            cmbBackupLocation.Enabled = bStatus;
            txtSearchString.Enabled = bStatus;

        }

        //This function will clear all items marked for deletion in the catalog.
        private void ClearMarkedFiles()
        {
            // Resets the catalog's Delete flag on every row where it is set, through whichever
            // database provider Manager.DBType names.
            Manager.WriteLog("CALLING ClearMarkedFiles()...");
            string sSQLCmd = "";
            try
            {
                // Matching both 1 and -1 clears the flag whichever value the database uses to
                // store true.
                sSQLCmd = "UPDATE [Catalog] Set [Delete] = 0 WHERE (([Delete] = 1) OR ([Delete] = -1))";
                Manager.WriteLog("QUERY - " + sSQLCmd);

                // When no connection string is set yet, InitiateConnection is called before either
                // provider branch uses _ConnString.
                if (string.IsNullOrEmpty(_ConnString) == true)
                    InitiateConnection();

                // Each provider branch has its own catch, so a database error is logged there. Any
                // DBType other than these two values runs no statement and logs nothing beyond the
                // query text.
                if (Manager.DBType == (int)DBTypes.DB_Provider_OLEDB)
                {
                    try
                    {
                        using (OleDbConnection _Conn = new OleDbConnection(_ConnString))
                        {
                            OleDbCommand _Cmd = new OleDbCommand(sSQLCmd, _Conn);
                            // A CommandTimeout of 0 makes ADO.NET wait without limit, so a large
                            // catalog update is not cut off.
                            _Cmd.CommandTimeout = 0;
                            _Conn.Open();
                            _Cmd.ExecuteNonQuery();
                            _Conn.Close();
                            _Cmd = null;
                        }
                    }
                    catch (Exception e)
                    {
                        Manager.WriteLog("Excp(ClearMarkedFiles) - " + e.Message.ToString(), (int)Manager.Log_Level.Log_Standard);
                    }
                }
                else if (Manager.DBType == (int)DBTypes.DB_Provider_ODBC)
                {
                    // For this provider value the same statement runs through SqlClient. The using
                    // block disposes the connection even when ExecuteNonQuery throws.
                    try
                    {
                        using (SqlConnection _Conn = new SqlConnection(_ConnString))
                        {
                            SqlCommand _Cmd = new SqlCommand(sSQLCmd, _Conn);
                            _Cmd.CommandTimeout = 0;
                            _Conn.Open();
                            _Cmd.ExecuteNonQuery();
                            _Conn.Close();
                            _Cmd = null;
                        }
                    }
                    catch (Exception e)
                    {
                        Manager.WriteLog("Excp(ClearMarkedFiles) - " + e.Message.ToString(), (int)Manager.Log_Level.Log_Standard);
                    }
                }
               
            }
            catch (Exception e)
            {
                // Catches anything thrown outside the provider branches, such as from
                // InitiateConnection, and only logs it.
                Manager.WriteLog("Excp(ClearMarkedFiles) - " + e.Message.ToString(), (int)Manager.Log_Level.Log_Standard);

            }
        }


        #region Delegates

        /// <summary>
        /// Signature of AddThreadStatus, used with Invoke to post a status line from the restore
        /// work.
        /// </summary>
        public delegate void UpdateStatus(string strMessage);


        public delegate void IdleDelegate();


        /// <summary>
        /// Takes the cRestore entry whose file details are to be shown.
        /// </summary>
        public delegate void UpdateFileInfo(cRestore cRest);

        /// <summary>
        /// Takes a root node name, a node name and the cRestore entry, which suits adding an item
        /// under a parent node.
        /// </summary>
        public delegate void AddItemDelegate(string strRootNode, string strNode, cRestore cRest);
       
        #endregion

    }
    
}
