/*
 * Processes the queued Exchange items through an ExchangeBackup.Session on a worker thread.
 * Connection and overwrite settings are read from the registry and the session is opened. The
 * queue in cRestoreList is then walked one item at a time: each outcome is recorded with
 * UpdateExchItems and RemoveExchangeItem, and progress goes to the UI thread through Invoke and
 * AddThreadStatus. Public-folder paths run through the synchronous startRestore; all others start
 * with initiateRestore and are polled. Both overloads end by removing the staging folders they
 * collected and settling hasExchangeRestoreErrors and bExchRestoreinProgress, the state they share
 * with the rest of the control.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using System.IO;
using System.Threading;
using Microsoft.Win32;
using Delete;
using DIO = System.IO;

namespace Delete.UIControls
{
    public partial class RestoreUI : UserControl
    {
		#region "Exchange Restore"
        /// <summary>
        /// Worker-thread entry point; the object parameter fits a thread-start or thread-pool
        /// callback and is not read. It reads the Exchange settings, opens its own session,
        /// processes every queued item, and then removes the local staging folders of the items
        /// that succeeded. It always clears bExchRestoreinProgress on exit, including on
        /// cancellation.
        /// </summary>
        private void RestoreExchange( object state )
        {

            // Folders to remove once processing ends. Only items that succeeded are added, except
            // after a login failure, when every queued item is added.
            ArrayList deleteExchItems = new ArrayList();
            // These connection values stay null unless the registry block reaches them, and Open
            // receives whatever was read.
            string domainName = null;
            string hostName = null;
            string userName = null;
            string passWord = null;
            // Defaults used when the registry read stops early: "1" selects StringDecrypt, and
            // "false" leaves overwrite off.
            string bEncipher = "1";
            string overWrite = "false";
            bool bOverWrite = false;
            // Collects any failure in this run. It alone sets the final hasExchangeRestoreErrors,
            // so a true value left in the field by an earlier run does not carry over.
            bool hasError = false;
            // True when the current polled item's failure has already been reported.
            bool bItemAborted = false;
            // Set only by a 64Bit value of "true". When it is set, RestoreRecoverableError is
            // ignored for items that otherwise succeed.
            bool b64Bit = false;

            // This overload creates its own session on each call, so no connection is shared with
            // other callers.
            ExchangeBackup.Session exchBackup = new ExchangeBackup.Session();

            // A single-space placeholder keeps the list non-empty. The cleanup loop skips it by
            // comparing against " ", so a change here must also change that check.
            deleteExchItems.Add(" ");
            // An empty queue skips the registry, the session and the cleanup, and only the two
            // fields at the end are reset.
            if (cRestoreList.ExchRestoreCount() > 0)
            {
                // The local machine's HKLM hive is opened.
                RegistryKey key = Registry.LocalMachine;
                // OpenSubKey opens the key read-only and returns null when the subkey is absent.
                // The first GetValue then throws into the catch below, so every setting keeps its
                // default.
                RegistryKey Exchangekey = key.OpenSubKey("Software\\FennoVik, Inc.\\Remote Backup\\Plugins\\Exchange Server");

                // Every value in this block is read inside one try. If any value is missing,
                // GetValue returns null and ToString throws, so the reads after it are skipped and
                // their defaults stay in place. For example, a missing FQDN also leaves bOverWrite
                // false.
                try
                {
                    domainName = Exchangekey.GetValue("Domain").ToString();
                    hostName = Exchangekey.GetValue("FQDN").ToString();
                    bEncipher = Exchangekey.GetValue("EncryptionMethod").ToString();
                    // EncryptionMethod "1" selects StringDecrypt; any other value selects
                    // DecryptString. If the key cannot be read, bEncipher keeps its default of
                    // "1".
                    if (bEncipher == "1")
                    {
                        // Username and Password both pass through the selected decrypt method
                        // before they reach Open.
                        userName = this.StringDecrypt(Exchangekey.GetValue("Username").ToString());
                        passWord = this.StringDecrypt(Exchangekey.GetValue("Password").ToString());
                    }
                    else
                    {
                        userName = this.DecryptString(Exchangekey.GetValue("Username").ToString());
                        passWord = this.DecryptString(Exchangekey.GetValue("Password").ToString());
                    }
                    // 64Bit has its own try, so a missing value leaves b64Bit false without
                    // skipping the RestoreOverwrite read.
                    try
                    {
                        string str64Bit = Exchangekey.GetValue("64Bit").ToString();
                        // ToLower makes this test case-insensitive, so "TRUE" and "True" both set
                        // b64Bit.
                        if (str64Bit.ToLower() == "true")
                        {
                            b64Bit = true;
                        }
                    }
                    catch (Exception ex)
                    {
                    }
                    overWrite = Exchangekey.GetValue("RestoreOverwrite").ToString();
                    // The comparison ignores case, so "True" and "TRUE" both turn overwrite on.
                    // Any other text, or a missing value, leaves it off.
                    if (overWrite.ToLower() == "true")
                    {
                        bOverWrite = true;
                    }
                }
                catch (Exception ex)
                {
                }

                try
                {
                    // An already-open session is reused without reconnecting.
                    if (!exchBackup.IsOpened)
                    {
                        RestoreUI.UpdateStatus clientInvoker = new RestoreUI.UpdateStatus(this.AddThreadStatus);
                        // Invoke runs AddThreadStatus on the UI thread and blocks this worker
                        // until it returns.
                        this.Invoke(clientInvoker, "Connecting to Exchange Server");
                        // Connects with whatever the registry block left. After an early stop,
                        // some of these values can still be null.
                        exchBackup.Open(hostName, domainName, userName, passWord);
                    }
                }
                catch (Exception ex)
                {
                    // The exception text is logged and shown here. If the session is not open
                    // afterwards, the login-failure branch below also reports SessionError.
                    Manager.WriteLog("\n Error: " + ex.Message, (int)Manager_MessageType.Status_Message);
                    RestoreUI.UpdateStatus clientInvoker = new RestoreUI.UpdateStatus(this.AddThreadStatus);
                    this.Invoke(clientInvoker, "Error: " + ex.Message);
                    hasExchangeRestoreErrors = true;
                    // Once hasError is true here, the run ends with hasExchangeRestoreErrors true.
                    hasError = true;
                }

                // If Open threw or did not connect, the session is not open and control goes to
                // the login-failure branch, which marks every queued item Failed.
                if (exchBackup.IsOpened)
                {
                    ArrayList temp = cRestoreList.ExchangeList;
                    // An empty ExchangeList makes the first MoveNext return false, so no item is
                    // processed and the cleanup finds only the placeholder.
                    IEnumerator tempEnum = temp.GetEnumerator();

                    // Each pass removes the handled item from cRestoreList, and the enumerator is
                    // rebuilt afterwards, so every pass starts again at the first remaining item.
                    // An item still in the list after its pass is visited again.
                    while (tempEnum.MoveNext())
                    {
                        // strPath is the queue entry as stored, and it is the key passed to
                        // UpdateExchItems and RemoveExchangeItem. restorepath goes only to the
                        // session and to the cleanup list.
                        string strPath = (string)tempEnum.Current;
                        Manager.WriteLog("Delete Exchange Item " + strPath, (int)Manager_MessageType.Status_Message);
                        // The local staging path for the item. Path.Combine returns strPath
                        // unchanged when it is rooted. When AppendBS yields "C:\Ref\", the folder
                        // "Public Folders\A" gives "C:\Ref\Exchange Server\Public Folders\A".
                        string restorepath = Path.Combine(Manager.AppendBS(Manager.RefPath) + "Exchange Server", strPath);
                        Manager.WriteLog("Deleting Exchange Objects: " + strPath, (int)Manager_MessageType.Status_Message);
                        RestoreUI.UpdateStatus clientInvoker = new RestoreUI.UpdateStatus(this.AddThreadStatus);
                        // The status line shows the queue path, not the staging path.
                        this.Invoke(clientInvoker, "Updating " + strPath);
                        try
                        {
                            // Public-folder items run synchronously through startRestore. All
                            // other items start with initiateRestore and are then polled until
                            // they finish.
                            if (restorepath.Contains("Exchange Server\\Public Folders"))
                            {
                                // A false return fails the item and removes it from the list.
                                if (!exchBackup.startRestore(restorepath, bOverWrite))
                                {
                                    // Each failure runs the same steps in order: a status line on
                                    // the UI thread, UpdateExchItems with the reason text,
                                    // RemoveExchangeItem, a log line, and then both error flags.
                                    RestoreUI.UpdateStatus updateInvoker = new RestoreUI.UpdateStatus(this.AddThreadStatus);
                                    this.Invoke(updateInvoker, "Update Failed, " + strPath);
                                    cRestoreList.UpdateExchItems(strPath, "Exchange Server Folder Delete Failed, Path(" + strPath + ") Reason: " + exchBackup.RestoreErrorMessage, (int)BackupStatus.Failed);
                                    cRestoreList.RemoveExchangeItem(strPath);
                                    Manager.WriteLog("Exchange Server Folder Delete Failed, Path(" + strPath + ") Reason: " + exchBackup.RestoreErrorMessage, (int)Manager_MessageType.Status_Message);
                                    // hasError decides the field's final value. The field is also
                                    // set now, so it already reads true while later items run.
                                    hasError = true;
                                    hasExchangeRestoreErrors = true;
                                }

                                else
                                {
                                    // After each reported failure, the session's error fields are
                                    // cleared so that the next item starts without the previous
                                    // item's error.
                                    if (exchBackup.hasRestoreErrors)
                                    {
                                        // Here startRestore returned true but the session still
                                        // flagged an error, so the item fails and the session's
                                        // three error fields are cleared.
                                        RestoreUI.UpdateStatus updateInvoker = new RestoreUI.UpdateStatus(this.AddThreadStatus);
                                        this.Invoke(updateInvoker, "Update Failed, " + strPath);
                                        cRestoreList.UpdateExchItems(strPath, "Exchange Server Folder Delete Failed, Path(" + strPath + ") Reason: " + exchBackup.RestoreErrorMessage, (int)BackupStatus.Failed);
                                        cRestoreList.RemoveExchangeItem(strPath);
                                        Manager.WriteLog("Exchange Server Folder Delete Failed, Path(" + strPath + ") Reason: " + exchBackup.RestoreErrorMessage, (int)Manager_MessageType.Status_Message);
                                        hasError = true;
                                        exchBackup.RestoreErrorMessage = "";
                                        exchBackup.hasRestoreErrors = false;
                                        exchBackup.RestoreRecoverableError = null;
                                        hasExchangeRestoreErrors = true;
                                    }
                                    else if (!b64Bit)
                                    {
                                        // Reached only when 64Bit is off. A non-empty
                                        // RestoreRecoverableError fails the item even though
                                        // startRestore returned true and no hard error was
                                        // flagged; null and "" both count as no error.
                                        if (exchBackup.RestoreRecoverableError != null && exchBackup.RestoreRecoverableError != "")
                                        {
                                            RestoreUI.UpdateStatus updateInvoker = new RestoreUI.UpdateStatus(this.AddThreadStatus);
                                            this.Invoke(updateInvoker, "Update Failed, " + strPath);
                                            cRestoreList.UpdateExchItems(strPath, "Exchange Server Folder Delete Failed, Path(" + strPath + ") Reason: " + exchBackup.RestoreRecoverableError, (int)BackupStatus.Failed);
                                            cRestoreList.RemoveExchangeItem(strPath);
                                            Manager.WriteLog("Exchange Server Folder Delete Failed, Path(" + strPath + ") Reason: " + exchBackup.RestoreRecoverableError, (int)Manager_MessageType.Status_Message);
                                            hasError = true;
                                            exchBackup.RestoreErrorMessage = "";
                                            exchBackup.hasRestoreErrors = false;
                                            exchBackup.RestoreRecoverableError = null;
                                            hasExchangeRestoreErrors = true;
                                        }
                                        else
                                        {
                                            // The success path removes the item before updating
                                            // its status, the reverse of the failure paths.
                                            RestoreUI.UpdateStatus updateInvoker = new RestoreUI.UpdateStatus(this.AddThreadStatus);
                                            this.Invoke(updateInvoker, "Update Successful, " + strPath);
                                            // Only successful items add their staging folder to
                                            // deleteExchItems, so failed items keep their local
                                            // files.
                                            cRestoreList.RemoveExchangeItem(strPath);
                                            cRestoreList.UpdateExchItems(strPath, "Exchange Server Folder Delete Finished Successfully.", (int)BackupStatus.InProgress);
                                            // The try covers only the cleanup-list bookkeeping. An
                                            // exception here is swallowed, and the item still
                                            // counts as done.
                                            try
                                            {
                                                // Contains prevents the same folder from being added
                                                // twice. The placeholder keeps Count above zero, so
                                                // the first branch is the one taken.
                                                if (deleteExchItems.Count > 0)
                                                {
                                                    // A repeated queue path gives the same restorepath,
                                                    // so its folder is listed once.
                                                    if (!deleteExchItems.Contains(restorepath))
                                                    {
                                                        deleteExchItems.Add(restorepath);
                                                    }
                                                }
                                                else
                                                {
                                                    deleteExchItems.Add(restorepath);
                                                }
                                            }
                                            catch (Exception ex)
                                            {
                                            }
                                        }
                                    }
                                    else
                                    {
                                        // With 64Bit on, a true return from startRestore with no
                                        // hard error is enough for success.
                                        // RestoreRecoverableError is neither read nor cleared in
                                        // this case.
                                        RestoreUI.UpdateStatus updateInvoker = new RestoreUI.UpdateStatus(this.AddThreadStatus);
                                        this.Invoke(updateInvoker, "Update Successful, " + strPath);
                                        cRestoreList.RemoveExchangeItem(strPath);
                                        cRestoreList.UpdateExchItems(strPath, "Exchange Server Folder Delete Finished Successfully.", (int)BackupStatus.InProgress);
                                        try
                                        {
                                            if (deleteExchItems.Count > 0)
                                            {
                                                if (!deleteExchItems.Contains(restorepath))
                                                {
                                                    deleteExchItems.Add(restorepath);
                                                }
                                            }
                                            else
                                            {
                                                deleteExchItems.Add(restorepath);
                                            }
                                        }
                                        catch (Exception ex)
                                        {
                                        }
                                    }
                                }
                            }
                            else
                            {
                                // Without this reset, an earlier item's reported failure would
                                // hide a silent failure of this item.
                                bItemAborted = false;
                                // Completion is taken from the session's flags in the loop below,
                                // not from a return value of this call.
                                exchBackup.initiateRestore(restorepath, bOverWrite);
                                // This loop polls the session's flags without waiting between
                                // checks. It ends when isRestoreRunning turns false.
                                while (exchBackup.isRestoreRunning)
                                {
                                    // Cancellation returns at once. It skips the staging-folder
                                    // cleanup and the final recalculation of
                                    // hasExchangeRestoreErrors, but it still clears
                                    // bExchRestoreinProgress.
                                    if (Manager.ProcessCancelled)
                                    {
                                        // Items still queued stay in cRestoreList with whatever
                                        // status they had when cancellation was seen.
                                        RestoreUI.UpdateStatus updateInvoker = new RestoreUI.UpdateStatus(this.AddThreadStatus);
                                        this.Invoke(updateInvoker, "Delete Cancelled");
                                        this.bExchRestoreinProgress = false;
                                        return;
                                    }

                                    // An error reported while the item runs is handled at once:
                                    // the item is failed and removed, and the flags are cleared so
                                    // the next poll does not report it again. Polling goes on
                                    // until isRestoreRunning is false.
                                    if (exchBackup.hasRestoreErrors)
                                    {
                                        // In the polling branch, a failure calls UpdateExchItems
                                        // first, then shows the status line, then removes the
                                        // item.
                                        cRestoreList.UpdateExchItems(strPath, "Exchange Server Folder Delete Failed, Path(" + strPath + ") Reason: " + exchBackup.RestoreErrorMessage, (int)BackupStatus.Failed);
                                        RestoreUI.UpdateStatus updateInvoker = new RestoreUI.UpdateStatus(this.AddThreadStatus);
                                        this.Invoke(updateInvoker, "Update Failed, " + strPath);
                                        cRestoreList.RemoveExchangeItem(strPath);
                                        Manager.WriteLog("Exchange Server Folder Delete Failed, Path(" + strPath + ") Reason: " + exchBackup.RestoreErrorMessage, (int)Manager_MessageType.Status_Message);
                                        hasError = true;
                                        exchBackup.RestoreErrorMessage = "";
                                        exchBackup.hasRestoreErrors = false;
                                        // Marks that this failure was already reported, so the
                                        // "Not Reported" branch below does not report it again.
                                        // It is reset for each item.
                                        bItemAborted = true;
                                        hasExchangeRestoreErrors = true;
                                    }
                                }

                                // isRestoreSuccess is read only after polling ends. A recoverable
                                // error on a finished item counts as a partial failure and keeps
                                // its staging folder.
                                if (exchBackup.isRestoreSuccess)
                                {
                                    if (!b64Bit)
                                    {
                                        if (exchBackup.RestoreRecoverableError != null && exchBackup.RestoreRecoverableError != "")
                                        {
                                            // Partially Failed is used when the run ended with
                                            // isRestoreSuccess true but left a recoverable error.
                                            cRestoreList.UpdateExchItems(strPath, "Exchange Server Folder Delete Partially Failed, Path(" + strPath + ") Reason: " + exchBackup.RestoreRecoverableError, (int)BackupStatus.Failed);
                                            RestoreUI.UpdateStatus updateInvoker = new RestoreUI.UpdateStatus(this.AddThreadStatus);
                                            this.Invoke(updateInvoker, "Update Failed, " + strPath);
                                            cRestoreList.RemoveExchangeItem(strPath);
                                            Manager.WriteLog("Exchange Server Folder Delete Partially Failed, Path(" + strPath + ") Reason: " + exchBackup.RestoreRecoverableError, (int)Manager_MessageType.Status_Message);
                                            hasError = true;
                                            exchBackup.RestoreErrorMessage = "";
                                            exchBackup.hasRestoreErrors = false;
                                            exchBackup.RestoreRecoverableError = null;
                                            bItemAborted = true;
                                            hasExchangeRestoreErrors = true;
                                        }
                                        else
                                        {
                                            // The success bookkeeping is the same as on the
                                            // public-folder path: status line, removal, finished
                                            // message, and the folder added for cleanup.
                                            RestoreUI.UpdateStatus updateInvoker = new RestoreUI.UpdateStatus(this.AddThreadStatus);
                                            this.Invoke(updateInvoker, "Update Successful, " + strPath);
                                            cRestoreList.RemoveExchangeItem(strPath);
                                            cRestoreList.UpdateExchItems(strPath, "Exchange Server Folder Delete Finished Successfully.", (int)BackupStatus.InProgress);
                                            try
                                            {
                                                if (deleteExchItems.Count > 0)
                                                {
                                                    if (!deleteExchItems.Contains(restorepath))
                                                    {
                                                        deleteExchItems.Add(restorepath);
                                                    }
                                                }
                                                else
                                                {
                                                    deleteExchItems.Add(restorepath);
                                                }
                                            }
                                            catch (Exception ex)
                                            {
                                            }
                                        }
                                    }
                                    else
                                    {
                                        // As on the public-folder path, 64Bit on skips the
                                        // recoverable-error check after a successful run.
                                        RestoreUI.UpdateStatus updateInvoker = new RestoreUI.UpdateStatus(this.AddThreadStatus);
                                        this.Invoke(updateInvoker, "Update Successful, " + strPath);
                                        cRestoreList.RemoveExchangeItem(strPath);
                                        cRestoreList.UpdateExchItems(strPath, "Exchange Server Folder Delete Finished Successfully.", (int)BackupStatus.InProgress);
                                        try
                                        {
                                            if (deleteExchItems.Count > 0)
                                            {
                                                if (!deleteExchItems.Contains(restorepath))
                                                {
                                                    deleteExchItems.Add(restorepath);
                                                }
                                            }
                                            else
                                            {
                                                deleteExchItems.Add(restorepath);
                                            }
                                        }
                                        catch (Exception ex)
                                        {
                                        }
                                    }
                                }
                                else
                                {
                                    // This branch covers an item that ended without success and
                                    // without an error being reported while polling.
                                    if(!bItemAborted)
                                    {
                                        // The log line carries "(Not Reported)" to tell this case
                                        // apart from failures flagged while polling. The status
                                        // line is the same for both.
                                        cRestoreList.UpdateExchItems(strPath, "Exchange Server Folder Delete Failed, Path(" + strPath + ") Reason: " + exchBackup.RestoreErrorMessage, (int)BackupStatus.Failed);
                                        RestoreUI.UpdateStatus updateInvoker = new RestoreUI.UpdateStatus(this.AddThreadStatus);
                                        this.Invoke(updateInvoker, "Update Failed, " + strPath);
                                        cRestoreList.RemoveExchangeItem(strPath);
                                        Manager.WriteLog("Exchange Server Folder Delete Failed(Not Reported), Path(" + strPath + ") Reason: " + exchBackup.RestoreErrorMessage, (int)Manager_MessageType.Status_Message);
                                        hasError = true;
                                        exchBackup.RestoreErrorMessage = "";
                                        exchBackup.hasRestoreErrors = false;
                                        hasExchangeRestoreErrors = true;
                                    }
                                }
                            }
                        }

                        catch (Exception ex)
                        {
                            // Removing the item on exception lets the rebuilt enumerator move on
                            // to the next item instead of retrying this one.
                            cRestoreList.RemoveExchangeItem(strPath);
                            // The exception text reaches only the status line. The item gets no
                            // UpdateExchItems call on this path.
                            RestoreUI.UpdateStatus uInvoker = new RestoreUI.UpdateStatus(this.AddThreadStatus);
                            this.Invoke(uInvoker, "ERROR in Updating Exchange Objects,Error: " + ex.Message);
                            hasExchangeRestoreErrors = true;
                            hasError = true;
                        }

                        // The list is fetched again because RemoveExchangeItem changed it.
                        // Continuing the old enumerator after a change to an ArrayList would
                        // throw.
                        temp = cRestoreList.ExchangeList;
                        // The new enumerator starts before the first element, so the next MoveNext
                        // returns whatever item is now at the head of the queue.
                        tempEnum = temp.GetEnumerator();
                    }
                }
                else
                {
                    // When Open returned without throwing, SessionError is the only reason shown.
                    // After a thrown Open, both the exception and this text are reported.
                    Manager.WriteLog("\n Error: " + exchBackup.SessionError, (int)Manager_MessageType.Status_Message);
                    RestoreUI.UpdateStatus clientInvoker = new RestoreUI.UpdateStatus(this.AddThreadStatus);
                    this.Invoke(clientInvoker, "Error: " + exchBackup.SessionError);
                    hasError = true;
                    ArrayList temp1 = new ArrayList(cRestoreList.ExchangeList);
                    // On login failure, every queued item is marked Failed and removed (from the
                    // list, so a copy is walked). Its staging folder is queued for deletion.
                    foreach (string strPath in temp1)
                    {
                        // Each item's status is set before it is removed, the same order the
                        // failure paths above use.
                        cRestoreList.UpdateExchItems(strPath, "Exchange Server Login Failed", (int)BackupStatus.Failed);
                        cRestoreList.RemoveExchangeItem(strPath);
                        // The staging path is built exactly as in the processing loop. Duplicate
                        // queue entries therefore give one path, which the Contains check adds
                        // only once.
                        string restorepath = Path.Combine(Manager.AppendBS(Manager.RefPath) + "Exchange Server", strPath);
                        if (deleteExchItems.Count > 0)
                        {
                            if (!deleteExchItems.Contains(restorepath))
                            {
                                deleteExchItems.Add(restorepath);
                            }
                        }
                        else
                        {
                            deleteExchItems.Add(restorepath);
                        }
                    }
                    // The worker waits ten seconds after a login failure before cleaning up and
                    // returning.
                    Thread.Sleep(10000);
                }

                // Directory.Delete without the recursive flag removes only empty folders. A folder
                // that still has contents throws, the exception is swallowed, and the folder stays
                // in place.
                foreach (string strDestFolder in deleteExchItems)
                {
                    try
                    {
                        // Each entry is logged before the attempt, including folders that then
                        // fail to delete.
                        Manager.WriteLog("Delete Item: " + strDestFolder, (int)Manager_MessageType.Status_Message);
                        // The placeholder is still written to the log before this check skips it.
                        if (strDestFolder != " ")
                            Directory.Delete(strDestFolder);
                    }
                    catch (Exception ex)
                    {
                    }
                }
            }
            // Only hasError decides the final value, replacing any value set on the field earlier
            // in this run.
            if (hasError)
            {
                hasExchangeRestoreErrors = true;
            }
            else
            {
                hasExchangeRestoreErrors = false;
            }
            // This is cleared after hasExchangeRestoreErrors is final, except on the cancellation
            // return above.
            this.bExchRestoreinProgress = false;
        }

        /// <summary>
        /// Overload that uses a session supplied by the caller and opens it only if it is not open.
        /// It does not read 64Bit, so a recoverable error on any item always counts as a failure.
        /// </summary>
        private void RestoreExchange(ExchangeBackup.Session exchBackup)
        {
            // Folders to remove once processing ends: items that succeeded, and every queued item
            // after a login failure.
            ArrayList deleteExchItems = new ArrayList();
            string domainName = null;
            string hostName = null;
            string userName = null;
            string passWord = null;
            // Same defaults as the other overload. There is no 64Bit setting in this one.
            string bEncipher = "1";
            string overWrite = "false";
            bool bOverWrite = false;
            bool hasError = false;
            bool bItemAborted = false;

            // Single-space placeholder, skipped by the cleanup loop through the " " comparison.
            deleteExchItems.Add(" ");
            // An empty queue skips all work, including any use of the supplied session.
            if (cRestoreList.ExchRestoreCount() > 0)
            {
                RegistryKey key = Registry.LocalMachine;
                // Same subkey as the other overload. When it is absent, OpenSubKey returns null,
                // the first read throws, and every value keeps its default.
                RegistryKey Exchangekey = key.OpenSubKey("Software\\FennoVik, Inc.\\Remote Backup\\Plugins\\Exchange Server");

                // As in the other overload, a missing registry value skips the reads after it and
                // leaves their defaults in place.
                try
                {
                    domainName = Exchangekey.GetValue("Domain").ToString();
                    hostName = Exchangekey.GetValue("FQDN").ToString();
                    bEncipher = Exchangekey.GetValue("EncryptionMethod").ToString();
                    // The decrypt method is chosen by the same "1" test as in the other overload.
                    if (bEncipher == "1")
                    {
                        userName = this.StringDecrypt(Exchangekey.GetValue("Username").ToString());
                        passWord = this.StringDecrypt(Exchangekey.GetValue("Password").ToString());
                    }
                    else
                    {
                        userName = this.DecryptString(Exchangekey.GetValue("Username").ToString());
                        passWord = this.DecryptString(Exchangekey.GetValue("Password").ToString());
                    }
                    overWrite = Exchangekey.GetValue("RestoreOverwrite").ToString();
                    if (overWrite.ToLower() == "true")
                    {
                        bOverWrite = true;
                    }
                }
                catch (Exception ex)
                {
                }

                try
                {
                    // The caller's session is used as given. When it is already open, the registry
                    // credentials read above are not used.
                    if (!exchBackup.IsOpened)
                    {
                        RestoreUI.UpdateStatus clientInvoker = new RestoreUI.UpdateStatus(this.AddThreadStatus);
                        this.Invoke(clientInvoker, "Connecting to Exchange Server");
                        exchBackup.Open(hostName, domainName, userName, passWord);
                    }
                }
                catch (Exception ex)
                {
                    Manager.WriteLog("\n Error: " + ex.Message, (int)Manager_MessageType.Status_Message);
                    RestoreUI.UpdateStatus clientInvoker = new RestoreUI.UpdateStatus(this.AddThreadStatus);
                    this.Invoke(clientInvoker, "Error: " + ex.Message);
                    hasExchangeRestoreErrors = true;
                    hasError = true;
                }

                if (exchBackup.IsOpened)
                {
                    ArrayList temp = cRestoreList.ExchangeList;
                    // An empty ExchangeList makes the first MoveNext return false, and only the
                    // placeholder reaches the cleanup.
                    IEnumerator tempEnum = temp.GetEnumerator();

                    // The list is rebuilt after each item, so every pass handles the first item
                    // still queued. An item that is not removed is visited again.
                    while (tempEnum.MoveNext())
                    {
                        string strPath = (string)tempEnum.Current;
                        Manager.WriteLog("Delete Exchange Item " + strPath, (int)Manager_MessageType.Status_Message);
                        string restorepath = Path.Combine(Manager.AppendBS(Manager.RefPath) + "Exchange Server", strPath);
                        Manager.WriteLog("Deleting Exchange Objects: " + strPath, (int)Manager_MessageType.Status_Message);
                        RestoreUI.UpdateStatus clientInvoker = new RestoreUI.UpdateStatus(this.AddThreadStatus);
                        this.Invoke(clientInvoker, "Updating " + strPath);
                        try
                        {
                            // Worked example: "Public Folders\A" becomes "...\Exchange
                            // Server\Public Folders\A" and takes this branch, while "Mail\B"
                            // becomes "...\Exchange Server\Mail\B" and is polled. A rooted item
                            // path keeps its own text, so it takes this branch only if that text
                            // contains the string.
                            if (restorepath.Contains("Exchange Server\\Public Folders"))
                            {
                                // A false return fails the item and removes it from the list.
                                if (!exchBackup.startRestore(restorepath, bOverWrite))
                                {
                                    RestoreUI.UpdateStatus updateInvoker = new RestoreUI.UpdateStatus(this.AddThreadStatus);
                                    this.Invoke(updateInvoker, "Update Failed, " + strPath);
                                    cRestoreList.UpdateExchItems(strPath, "Exchange Server Folder Delete Failed, Path(" + strPath + ") Reason: " + exchBackup.RestoreErrorMessage, (int)BackupStatus.Failed);
                                    cRestoreList.RemoveExchangeItem(strPath);
                                    Manager.WriteLog("Exchange Server Folder Delete Failed, Path(" + strPath + ") Reason: " + exchBackup.RestoreErrorMessage, (int)Manager_MessageType.Status_Message);
                                    hasError = true;
                                    hasExchangeRestoreErrors = true;
                                }

                                else if (exchBackup.hasRestoreErrors)
                                {
                                    // startRestore returned true but the session flagged an error.
                                    // In this overload the check is made directly, with no 64Bit
                                    // branch.
                                    RestoreUI.UpdateStatus updateInvoker = new RestoreUI.UpdateStatus(this.AddThreadStatus);
                                    this.Invoke(updateInvoker, "Update Failed, " + strPath);
                                    cRestoreList.UpdateExchItems(strPath, "Exchange Server Folder Delete Failed, Path(" + strPath + ") Reason: " + exchBackup.RestoreErrorMessage, (int)BackupStatus.Failed);
                                    cRestoreList.RemoveExchangeItem(strPath);
                                    Manager.WriteLog("Exchange Server Folder Delete Failed, Path(" + strPath + ") Reason: " + exchBackup.RestoreErrorMessage, (int)Manager_MessageType.Status_Message);
                                    hasError = true;
                                    exchBackup.RestoreErrorMessage = "";
                                    exchBackup.hasRestoreErrors = false;
                                    // RestoreRecoverableError is also cleared here, so a leftover
                                    // recoverable error cannot make the next item fail.
                                    exchBackup.RestoreRecoverableError = null;
                                    hasExchangeRestoreErrors = true;
                                }
                                else
                                {
                                    if (exchBackup.RestoreRecoverableError != null && exchBackup.RestoreRecoverableError != "")
                                    {
                                        RestoreUI.UpdateStatus updateInvoker = new RestoreUI.UpdateStatus(this.AddThreadStatus);
                                        this.Invoke(updateInvoker, "Update Failed, " + strPath);
                                        cRestoreList.UpdateExchItems(strPath, "Exchange Server Folder Delete Failed, Path(" + strPath + ") Reason: " + exchBackup.RestoreErrorMessage, (int)BackupStatus.Failed);
                                        cRestoreList.RemoveExchangeItem(strPath);
                                        Manager.WriteLog("Exchange Server Folder Delete Failed, Path(" + strPath + ") Reason: " + exchBackup.RestoreErrorMessage, (int)Manager_MessageType.Status_Message);
                                        hasError = true;
                                        exchBackup.RestoreErrorMessage = "";
                                        exchBackup.hasRestoreErrors = false;
                                        exchBackup.RestoreRecoverableError = null;
                                        hasExchangeRestoreErrors = true;
                                    }
                                    else
                                    {
                                        // Success removes the item first and then records the
                                        // finished message, the same order as in the other
                                        // overload.
                                        RestoreUI.UpdateStatus updateInvoker = new RestoreUI.UpdateStatus(this.AddThreadStatus);
                                        this.Invoke(updateInvoker, "Update Successful, " + strPath);
                                        cRestoreList.RemoveExchangeItem(strPath);
                                        cRestoreList.UpdateExchItems(strPath, "Exchange Server Folder Delete Finished Successfully.", (int)BackupStatus.InProgress);
                                        try
                                        {
                                            if (deleteExchItems.Count > 0)
                                            {
                                                if (!deleteExchItems.Contains(restorepath))
                                                {
                                                    deleteExchItems.Add(restorepath);
                                                }
                                            }
                                            else
                                            {
                                                deleteExchItems.Add(restorepath);
                                            }
                                        }
                                        catch (Exception ex)
                                        {
                                        }
                                    }
                                }
                            }
                            else
                            {
                                // Reset for each item, as in the other overload.
                                bItemAborted = false;
                                // Completion is read from the session's flags in the loop below,
                                // which checks them with no delay between checks.
                                exchBackup.initiateRestore(restorepath, bOverWrite);
                                while (exchBackup.isRestoreRunning)
                                {
                                    // Cancellation returns without cleaning up staging folders and
                                    // without the final recalculation of hasExchangeRestoreErrors.
                                    if (Manager.ProcessCancelled)
                                    {
                                        RestoreUI.UpdateStatus updateInvoker = new RestoreUI.UpdateStatus(this.AddThreadStatus);
                                        this.Invoke(updateInvoker, "Delete Cancelled");
                                        this.bExchRestoreinProgress = false;
                                        return;
                                    }

                                    // A flagged error fails the item at once, and polling goes on
                                    // until the session stops running.
                                    if (exchBackup.hasRestoreErrors)
                                    {
                                        cRestoreList.UpdateExchItems(strPath, "Exchange Server Folder Delete Failed, Path(" + strPath + ") Reason: " + exchBackup.RestoreErrorMessage, (int)BackupStatus.Failed);
                                        RestoreUI.UpdateStatus updateInvoker = new RestoreUI.UpdateStatus(this.AddThreadStatus);
                                        this.Invoke(updateInvoker, "Update Failed, " + strPath);
                                        cRestoreList.RemoveExchangeItem(strPath);
                                        Manager.WriteLog("Exchange Server Folder Delete Failed, Path(" + strPath + ") Reason: " + exchBackup.RestoreErrorMessage, (int)Manager_MessageType.Status_Message);
                                        hasError = true;
                                        exchBackup.RestoreErrorMessage = "";
                                        exchBackup.hasRestoreErrors = false;
                                        exchBackup.RestoreRecoverableError = null;
                                        // Suppresses the duplicate "Not Reported" failure below.
                                        // It is reset for each item.
                                        bItemAborted = true;
                                        hasExchangeRestoreErrors = true;
                                    }
                                }

                                // Checked once, after polling ends.
                                if (exchBackup.isRestoreSuccess)
                                {
                                    if (exchBackup.RestoreRecoverableError != null && exchBackup.RestoreRecoverableError != "")
                                    {
                                        // The partial failure is reported with
                                        // RestoreRecoverableError as its reason, and all three
                                        // error fields are cleared afterwards.
                                        cRestoreList.UpdateExchItems(strPath, "Exchange Server Folder Delete Partially Failed, Path(" + strPath + ") Reason: " + exchBackup.RestoreRecoverableError, (int)BackupStatus.Failed);
                                        RestoreUI.UpdateStatus updateInvoker = new RestoreUI.UpdateStatus(this.AddThreadStatus);
                                        this.Invoke(updateInvoker, "Update Failed, " + strPath);
                                        cRestoreList.RemoveExchangeItem(strPath);
                                        Manager.WriteLog("Exchange Server Folder Delete Partially Failed, Path(" + strPath + ") Reason: " + exchBackup.RestoreRecoverableError, (int)Manager_MessageType.Status_Message);
                                        hasError = true;
                                        exchBackup.RestoreErrorMessage = "";
                                        exchBackup.hasRestoreErrors = false;
                                        exchBackup.RestoreRecoverableError = null;
                                        bItemAborted = true;
                                        hasExchangeRestoreErrors = true;
                                    }
                                    else
                                    {
                                        // A staging folder is queued for deletion only from this
                                        // success path, from the public-folder success path, or
                                        // after a login failure.
                                        RestoreUI.UpdateStatus updateInvoker = new RestoreUI.UpdateStatus(this.AddThreadStatus);
                                        this.Invoke(updateInvoker, "Update Successful, " + strPath);
                                        cRestoreList.RemoveExchangeItem(strPath);
                                        cRestoreList.UpdateExchItems(strPath, "Exchange Server Folder Delete Finished Successfully.", (int)BackupStatus.InProgress);
                                        try
                                        {
                                            if (deleteExchItems.Count > 0)
                                            {
                                                if (!deleteExchItems.Contains(restorepath))
                                                {
                                                    deleteExchItems.Add(restorepath);
                                                }
                                            }
                                            else
                                            {
                                                deleteExchItems.Add(restorepath);
                                            }
                                        }
                                        catch (Exception ex)
                                        {
                                        }
                                    }
                                }
                                else
                                {
                                    // This branch covers an item that ended without success and
                                    // without an error being reported while polling.
                                    if (!bItemAborted)
                                    {
                                        // Unlike the other overload, this path also clears
                                        // RestoreRecoverableError.
                                        cRestoreList.UpdateExchItems(strPath, "Exchange Server Folder Delete Failed, Path(" + strPath + ") Reason: " + exchBackup.RestoreErrorMessage, (int)BackupStatus.Failed);
                                        RestoreUI.UpdateStatus updateInvoker = new RestoreUI.UpdateStatus(this.AddThreadStatus);
                                        this.Invoke(updateInvoker, "Update Failed, " + strPath);
                                        cRestoreList.RemoveExchangeItem(strPath);
                                        Manager.WriteLog("Exchange Server Folder Delete Failed(Not Reported), Path(" + strPath + ") Reason: " + exchBackup.RestoreErrorMessage, (int)Manager_MessageType.Status_Message);
                                        hasError = true;
                                        exchBackup.RestoreErrorMessage = "";
                                        exchBackup.hasRestoreErrors = false;
                                        exchBackup.RestoreRecoverableError = null;
                                        hasExchangeRestoreErrors = true;
                                    }
                                }
                            }
                        }

                        catch (Exception ex)
                        {
                            // Removing the item on exception keeps the rebuilt enumerator from
                            // returning to it.
                            cRestoreList.RemoveExchangeItem(strPath);
                            // Only the status line gets the exception text. Neither the log nor
                            // UpdateExchItems is called on this path.
                            RestoreUI.UpdateStatus uInvoker = new RestoreUI.UpdateStatus(this.AddThreadStatus);
                            this.Invoke(uInvoker, "ERROR in Updating Exchange Objects,Error: " + ex.Message);
                            hasExchangeRestoreErrors = true;
                            hasError = true;
                        }
                        // The list is fetched again because the item was removed while it was
                        // being processed.
                        temp = cRestoreList.ExchangeList;
                        // The new enumerator starts before the first element, so the next MoveNext
                        // reads the current head of the queue.
                        tempEnum = temp.GetEnumerator();
                    }
                }
                else
                {
                    // On login failure, this overload marks every queued item with a single
                    // UpdateAllExchItems call instead of marking them one by one.
                    Manager.WriteLog("\n Error: " + exchBackup.SessionError, (int)Manager_MessageType.Status_Message);
                        RestoreUI.UpdateStatus clientInvoker = new RestoreUI.UpdateStatus(this.AddThreadStatus);
                        this.Invoke(clientInvoker, "Error: " + exchBackup.SessionError);
                    hasError = true;
                    // Paths are added without a Contains check. A path queued twice therefore
                    // appears twice, and the second Directory.Delete on it fails and is swallowed.
                    ArrayList temp = cRestoreList.ExchangeList;
                    // The staging folders of the queued items are added to the deletion list
                    // before RemoveAllExchangeItems empties the queue.
                    foreach (string strPath in temp)
                        deleteExchItems.Add(Path.Combine(Manager.AppendBS(Manager.RefPath) + "Exchange Server", strPath));
                    // Every queued item gets the same login-failure message and the Failed status.
                    cRestoreList.UpdateAllExchItems("Exchange Server Login Failed", (int)BackupStatus.Failed);
                    cRestoreList.RemoveAllExchangeItems();
                }

                // Non-recursive Directory.Delete removes only empty folders; any failure is
                // swallowed.
                foreach (string strDestFolder in deleteExchItems)
                {
                    try
                    {
                        Manager.WriteLog("Delete Item: " + strDestFolder, (int)Manager_MessageType.Status_Message);
                        // The placeholder is logged but never passed to Directory.Delete.
                        if (strDestFolder != " ")
                            Directory.Delete(strDestFolder);
                    }
                    catch (Exception ex)
                    {
                    }
                }
            }
            // Only hasError decides the final value, replacing any value set on the field earlier
            // in this run.
            if (hasError)
            {
                hasExchangeRestoreErrors = true;
            }
            else
            {
                hasExchangeRestoreErrors = false;
            }
            // This is cleared only after the error flag is final, except on the cancellation
            // return above.
            this.bExchRestoreinProgress = false;
        }
		#endregion
	}
}
