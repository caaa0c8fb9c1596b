/*
 * Builds and drives a user control that deletes backed-up files, or restores them when
 * bSwitchDelete is false. Both constructors read database, log and redirect settings from a
 * machine-wide registry key into the static Manager and name a timestamped log file; the designer
 * constructor also loads localized text and binds the search lists. btnRestore_Click confirms the
 * run, may ask for a redirect folder, logs in and enables tmrRestore. Each tick then advances the
 * run on cRestoreList: it queues the next base or regular download on a pool thread, starts
 * extraction of finished downloads, waits for ExchangeRestore work and reports completion. When
 * the tick finds the timer switched off, it runs the queries held in the static colRestore tables
 * and resets the screen, so colRestore state and the bOperationinProgress and DownloadinProgress
 * flags tie ticks, buttons and worker calls together.
 */
using System;
using System.Data;
using System.Drawing;
using System.Windows.Forms;
using System.IO;
using System.Threading;
using Microsoft.VisualBasic;
using Microsoft.Win32;

namespace Delete.UIControls
{
    public partial class RestoreUI : System.Windows.Forms.UserControl
	{
        #region Declarations...

        /// <summary>
        /// Four of these events are raised in this file through their On… helpers: Cancelled and
        /// FileInfoRequested from the timer, RestoreStarted from the start button, and
        /// RestoreFinished when a run completes.
        /// </summary>
        public event CheckEventHandler Checked;
        public event SearchEventHandler SearchStarted;
        public event RestoreEventHandler RestoreStarted;
        public event EventHandler Cancelled;
        public event FileInfoEventHandler FileInfoRequested;
        public event FileRestoreDoneEventHandler FileRestoreFinished;
        public event RestoreDoneEventHandler RestoreFinished;


        private DESBytes.clsDESBytesClass desNEW = new DESBytes.clsDESBytesClass();
        public FileIDEventArgs fCheckArgs = new FileIDEventArgs();
        public colRestore cColRest = new colRestore();
        private ManualResetEvent mExitEvent = new ManualResetEvent(false);
        /// <summary>
        /// True selects delete mode and false selects restore mode. The designer constructor may
        /// change it through LoadSwitchDeleteSettings and the silent one through
        /// GetSwitchDeleteStatus, and every timer tick copies it into cRestoreList.
        /// </summary>
        public bool bSwitchDelete = true;
        public string sProcess = "";
        frmLoading fLoading = new frmLoading();
        private RBSysLibNet82.cCryptoSys disys = new RBSysLibNet82.cCryptoSys();
        /// <summary>
        /// Holds the working queue for the current run. The buttons clear and fill it,
        /// btnRestore_Click sets its retry count and login, and every tmrRestore tick reads its
        /// done and error counters to choose the next step.
        /// </summary>
        private colRestore cRestoreList = new colRestore();
        /// <summary>
        /// An empty value means files go to their original location. A non-empty value is a folder
        /// path that the labels show and that the plugin prompt in btnRestore_Click checks.
        /// </summary>
        private string strRedirect = "";
        private string sMsg2 = "";

        #endregion

        /// <summary>
        /// Designer constructor for the full interface. A failure in InitializeComponent is shown
        /// in a message box rather than thrown, so the settings code still runs against whatever
        /// controls were created.
        /// </summary>
        public RestoreUI()
        {
            try
            {
                InitializeComponent();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString());
            }

            // The mode is read before anything else, so the redirect-label logic at the end of the
            // constructor sees the final bSwitchDelete value.
            LoadSwitchDeleteSettings();
            // This opens HKLM on the local machine. If
            // the settings key is missing, regKey is null and the try blocks below fall back to
            // their defaults.
            Microsoft.Win32.RegistryKey reg =
                      Microsoft.Win32.Registry.LocalMachine;
            // OpenSubKey without a writable flag opens the key read-only; btnRestore_Click reopens
            // it writable only to store a chosen redirect folder.
            Microsoft.Win32.RegistryKey regKey = reg.OpenSubKey("Software\\Quantum Tech, Inc.\\Remote Backup\\Settings");
            string logFile = AppDomain.CurrentDomain.BaseDirectory;
            intDownloadRetryCount = 10;
            try
            {
                String strIsVista = regKey.GetValue("IsVista", "false").ToString();
                String sDisableNewFolder = regKey.GetValue("DisableNewFolder", "false").ToString();
                // A missing LogFolder or RestoreFolder keeps its default. Another missing value
                // skips the rest of the setup, so the retry count falls back to 5.
                logFile = regKey.GetValue("LogFolder", logFile).ToString();
                // Convert.ToInt32 turns a missing value (null) into 0, so an absent LogLevel sets
                // level 0 instead of failing. A non-numeric string throws and jumps to the outer
                // catch, which skips the rest of the setup.
                Manager.LogLevel = Convert.ToInt32(regKey.GetValue("LogLevel"));
                intDownloadRetryCount = Convert.ToInt32(regKey.GetValue("RetryDownload", 5));
                strRedirect = regKey.GetValue("RestoreFolder", "").ToString();

                // If ClientDB is absent, GetValue returns null and ToString throws. The database
                // settings, language text and the bind and cleanup calls further down are then all
                // skipped.
                string clientDBPath = regKey.GetValue("ClientDB").ToString();

                // For example, a ClientDB of C:\Data gives C:\Data\backup.mdb, and rbicon.ico is
                // looked for in the same folder.
                _DBPath = Path.Combine(clientDBPath, "backup.mdb");
                string strIcoPath = Path.Combine(clientDBPath, "rbicon.ico");
                if (File.Exists(strIcoPath))
                {
                    Icon reader = new Icon(strIcoPath);

                }
                // The inner try keeps a bad DBType from aborting the whole setup. Non-numeric text
                // falls back to 0, and a missing value also gives 0 through Convert.
                try
                {
                    intDBType = Convert.ToInt32(regKey.GetValue("DBType"));
                }
                catch (Exception )
                {
                    intDBType = 0;
                }

                //------------- tracking devlog -------------- 

                try
                {
                    // Convert.ToString turns a missing DLog into an empty string, so ToUpper does
                    // not throw. Upper-casing lets later comparisons against "TRUE" and "DFS"
                    // ignore case.
                    Manager.DevLog = Convert.ToString(regKey.GetValue("DLog"));
                    Manager.DevLog = Manager.DevLog.ToUpper();
                }
                catch (Exception )
                {
                    Manager.DevLog = "FALSE";
                }

                // Convert.ToString turns each missing value into an empty string rather than null.
                // These four values, plus the path and type, are copied into the static Manager,
                // where code outside this control reads them.
                sDBDatabase = Convert.ToString(regKey.GetValue("DBName"));
                sDBServer = Convert.ToString(regKey.GetValue("DBServer"));
                sDBUser = Convert.ToString(regKey.GetValue("DBUser"));
                sDBPass = Convert.ToString(regKey.GetValue("DBPass"));

                Manager.DBName = sDBDatabase;
                Manager.DBServer = sDBServer;
                Manager.DBUser = sDBUser;
                Manager.DBPass = sDBPass;
                Manager.DBPath = _DBPath;
                Manager.DBType = intDBType;

                #region Language Settings

                // Language loading has its own catch that swallows everything. A missing Culture
                // value (ToString on null throws) leaves bLoadCustom unchanged, and the rest of
                // the setup continues.
                try
                {
                    gCulture = regKey.GetValue("Culture").ToString();
                    if (gCulture != null)
                    {
                        // "English US" keeps the built-in text. Any other culture switches to
                        // custom text only when GetLangFilePath returns an existing file;
                        // otherwise bLoadCustom is set false and the hard-coded English strings
                        // are used.
                        if (!(gCulture.Equals("English US")))
                        {
                            langfile = GetLangFilePath(gCulture);
                            if (langfile != null && File.Exists(langfile))
                            {
                                bLoadCustom = true;
                            }
                            else
                            {
                                bLoadCustom = false;
                            }
                        }
                    }
                    if (bLoadCustom)
                    {
                        Manager.WriteLog("Loading Customized Text :(4)");
                        LoadCustomizedText();
                    }
                }
                catch (Exception)
                {

                }

                #endregion


                // These calls run only when every registry read above succeeded. A key without
                // ClientDB, or with a non-numeric LogLevel or RetryDownload, leaves the date and
                // location lists unbound.
                BindDateSearch();
                BindBackupLocation();
                CleanUp();
            }
            catch (Exception )
            {
                intDownloadRetryCount = 5;
            }

            //-------------tracking the devlog-------------   
            try
            {
                // DLog is read a second time outside the large try, so it still gets a value when
                // that block threw early. With no key at all, regKey is null and the catch sets
                // "FALSE".
                Manager.DevLog = Convert.ToString(regKey.GetValue("DLog"));
                Manager.DevLog = Manager.DevLog.ToUpper();
            }
            catch (Exception )
            {
                Manager.DevLog = "FALSE";
            }

            //--------------setting up the log-----------------
            string rightNow, n;
            // Concatenates month, day, year, hour, minute and second with no separators. The "00"
            // format only pads, so the year stays four digits and the name reads
            // MMddyyyyHHmmss.log; two controls built in the same second get the same file name.
            rightNow = DateTime.Now.Month.ToString("00") + DateTime.Now.Day.ToString("00") + DateTime.Now.Year.ToString("00") + DateTime.Now.Hour.ToString("00") + DateTime.Now.Minute.ToString("00") + DateTime.Now.Second.ToString("00") + ".log";

            // A LogFolder stored as an empty string also falls back to the application folder.
            if (string.IsNullOrEmpty(logFile))
            {
                logFile = AppDomain.CurrentDomain.BaseDirectory;
            }

            Manager.LogFile = Path.Combine(logFile, "DeleteLog_" + rightNow);
            // DevLog is forced to "TRUE" here whatever DLog held. As a result, every DevLog-gated
            // trace line in the tick and start handlers is written for a control built this way.
            Manager.DevLog = "TRUE";
            Manager.WriteLog("Calling - DeleteUI()...", (int)Manager.Log_Level.Log_Verbose);
            // DevLog was just set to "TRUE", so this test always passes and the label starts
            // empty. It is filled again below only in restore mode.
            if (!string.IsNullOrEmpty(Manager.DevLog.ToString()))
            {
                lblRedirect.Text = "";
            }
 
            txtRedirectLocation.Text = "";
            // In delete mode the redirect label and text box stay empty. In restore mode they show
            // either the original-location text or the redirect folder.
            if (!bSwitchDelete)
            {
                if (strRedirect == "")
                {
                    if (bLoadCustom)
                    {
                        n = GetIniFileString(langfile, "restore", "lblRedirect", "Restore to: Original Location");
                        lblRedirect.Text = n;
                        txtRedirectLocation.Text = GetIniFileString(langfile, "restore", "txtRedirectLocation", "Original Location");
                    }
                    else
                    {
                        lblRedirect.Text = "Restore to: Original Location";
                        txtRedirectLocation.Text = "Original Location";
                    }
                }
                else
                {
                    txtRedirectLocation.Text = strRedirect;
                    // Long paths are shortened in the label and kept whole in the tooltip: a
                    // 50-character folder shows its first 19 characters plus "...", while a
                    // 40-character folder is shown in full. The text box always gets the full
                    // path.
                    if (strRedirect.Length > 40)
                    {
                        if (bLoadCustom)
                        {
                            lblRedirect.Text = GetIniFileString(langfile, "restore", "RestoreTo", "Restore to: ") + strRedirect.Substring(0, 19) + "...";
                            lblRedirect.ToolTipText = strRedirect;
                        }
                        else
                        {
                            lblRedirect.Text = "Restore to: " + strRedirect.Substring(0, 19) + "...";
                            lblRedirect.ToolTipText = strRedirect;
                        }
                    }
                    else
                    {
                        if (bLoadCustom)
                        {
                            lblRedirect.Text = GetIniFileString(langfile, "restore", "RestoreTo", "Restore to: ") + strRedirect;
                        }
                        else
                        {
                            lblRedirect.Text = "Restore to: " + strRedirect;
                        }
                    }
                }
                
            }
            
            AddStatus("");
        }
 
        /// <summary>
        /// Silent constructor. InitializeControls creates only the FTP component and tmrRestore and
        /// wires the Tick handler, so this path touches no labels or lists, and any failure in
        /// InitializeControls is ignored.
        /// </summary>
        public RestoreUI(bool bSilent, string strRedirectPath)
		{
            try
            {
                InitializeControls();
            }
            catch (Exception)
            {
            }
            bSilentInterface = bSilent;
            // In this constructor the mode comes from GetSwitchDeleteStatus rather than
            // LoadSwitchDeleteSettings.
            bSwitchDelete = GetSwitchDeleteStatus("SwitchDelete");
            Microsoft.Win32.RegistryKey reg =
                      Microsoft.Win32.Registry.LocalMachine;
            Microsoft.Win32.RegistryKey regKey = reg.OpenSubKey("Software\\Quantum Tech, Inc.\\Remote Backup\\Settings");

            string logFile = AppDomain.CurrentDomain.BaseDirectory;
            intDownloadRetryCount = 5;
            try
            {
                String strIsVista = Convert.ToString(regKey.GetValue("IsVista", "false"));
                String sDisableNewFolder = Convert.ToString(regKey.GetValue("DisableNewFolder", "false"));
                logFile = regKey.GetValue("LogFolder", logFile).ToString();
                Manager.LogLevel = Convert.ToInt32(regKey.GetValue("LogLevel"));
                intDownloadRetryCount = Convert.ToInt32(regKey.GetValue("RetryDownload", 5));
                strRedirect = regKey.GetValue("RestoreFolder", "").ToString();
                // The catalogue is found from the same settings as in the designer constructor.
                Manager.DBPath = Path.Combine(regKey.GetValue("ClientDB").ToString(), "backup.mdb");
                // If ClientDB is missing, the line above throws, and DBType, DBName, DBServer,
                // DBUser and DBPass on Manager keep whatever values they held before.
                Manager.DBType = Convert.ToInt32(regKey.GetValue("DBType"));
                Manager.DBName = Convert.ToString(regKey.GetValue("DBName"));
                Manager.DBServer = Convert.ToString(regKey.GetValue("DBServer"));
                Manager.DBUser = Convert.ToString(regKey.GetValue("DBUser"));
                Manager.DBPass = Convert.ToString(regKey.GetValue("DBPass"));
            }
            catch (Exception )
            { 
                intDownloadRetryCount = 5;
            }
            // Unlike the designer constructor, DevLog keeps the registry value here, so
            // DevLog-gated traces appear only when DLog is TRUE or DFS.
            try
            {
                Manager.DevLog = Convert.ToString(regKey.GetValue("DLog"));
                Manager.DevLog = Manager.DevLog.ToUpper();
            }
            catch (Exception )
            {
                Manager.DevLog = "FALSE";
            }

            
            string rightNow;
            rightNow = DateTime.Now.Month.ToString("00") + DateTime.Now.Day.ToString("00") + DateTime.Now.Year.ToString("00") + DateTime.Now.Hour.ToString("00") + DateTime.Now.Minute.ToString("00") + DateTime.Now.Second.ToString("00") + ".log";

            if (string.IsNullOrEmpty(logFile))
            {
                logFile = AppDomain.CurrentDomain.BaseDirectory;
            }
            Manager.LogFile = Path.Combine(logFile, "DeleteLog_" + rightNow);
            Manager.WriteLog("Welcomee");
			// The caller's path replaces the RestoreFolder value read above, so the registry
			// setting has no effect on a silent instance. An empty string means the original
			// location.
			strRedirect = strRedirectPath;
		}

        /// <summary>
        /// Each tick advances the run by at most one queued download, one extraction start and one
        /// completion check. It then runs the end-of-run cleanup if the timer has been switched
        /// off, so the pace is set by the timer interval and the single-transfer flag rather than
        /// by loops.
        /// </summary>
        private void tmrRestore_Tick(object sender, EventArgs e)
        {
            // Copied on every tick so the collection follows the current mode even if
            // bSwitchDelete changed after construction.
            cRestoreList.bSwitchDelete = bSwitchDelete;

            // Guards against reentry. MessageBox.Show inside the tick pumps messages, so the
            // Windows Forms timer can fire again before this tick returns; a nested tick skips
            // straight to the refresh and cleanup check below.
            if (!bOperationinProgress)
            {
                bOperationinProgress = true;

                try //on the evil off chance that something really bad happens on the timer event, to keep from making methods non-responsive, and never releasing the bOperationinProgress flag.
                {
                    // Cancellation is checked first. It logs out, releases the FTP component,
                    // raises Cancelled and stops the timer, which makes the cleanup block at the
                    // end of this same tick run.
                    if (Manager.ProcessCancelled)
                    {
                        AddStatus("Process Cancelled by the user.");
                        cRestoreList.Logout();
                        Manager.CanClose = true;
                        cRestoreList.ReleaseFTPComponent();
                        OnCancelled(e);
                        tmrRestore.Enabled = false;
                    }
                    else if (cRestoreList.Count > 0)
                    {
                        //Check to see if downloads are done, if not kick off a download
                        //This takes more logic, if it is the last one then the download controlls should be turned on again
                        if (((cRestoreList.DownloadDoneCount + cRestoreList.DownloadErrorCount) < cRestoreList.Count) || ((cRestoreList.BaseDownloadDoneCount + cRestoreList.BaseDownloadErrorCount) < cRestoreList.BaseCount))
                        {
                            // Download work remains while regular or base items are not all
                            // counted as done or failed. For example, Count 3 with 2 done and 1
                            // failed, and BaseCount 0, takes the logout branch instead. Only one
                            // transfer runs at a time: while one is running, the tick skips
                            // straight to extraction.
                            if (!cRestoreList.DownloadinProgress)
                            {
                                //Call onFileInfoRequested to get the URL and path
                                cRestItem = cRestoreList.getNextFile();
                                // FileInfoRequested is raised for the next file so subscribers can
                                // supply its details. cRestItem is then replaced by the item
                                // picked for download below.
                                if (cRestItem != null)
                                {
                                    fArgs = new FileEventArgs(cRestItem);
                                    OnFileInfoRequested(fArgs);
                                }
                                // A missing connection is re-established without the interactive
                                // flag. If it still fails, nothing is queued, and the next tick
                                // tries again.
                                if (!cRestoreList.FTPConnected())
                                {
                                    DoLogin(false);
                                }
                                if (cRestoreList.FTPConnected())
                                {
                                    //After logininthe download ftp opject should be running. 
                                    if (bLoadCustom)
                                    {
                                        if (bSwitchDelete)
                                            AddStatus(GetIniFileString(langfile, "delete", "Msg2", "Delete in Progress..."));
                                        else
                                            AddStatus(GetIniFileString(langfile, "restore", "Msg2", "Restore in Progress..."));
                                    }
                                    else
                                    {
                                        if (bSwitchDelete)
                                            AddStatus("Delete in Progress...");
                                        else
                                            AddStatus("Restore in Progress...");
                                    }

                                    // All base downloads are drained before any regular download
                                    // starts.
                                    if (cRestoreList.BaseDownloadDoneCount + cRestoreList.BaseDownloadErrorCount < cRestoreList.BaseCount)
                                    {
                                        cRestItem = cRestoreList.getNextBaseDownload();
                                        if (cRestItem != null)
                                        {
                                            // The in-progress flag and RestoreClass are set on the
                                            // UI thread before the work item is queued, so the
                                            // next tick cannot start a second transfer. The state
                                            // field is passed as the callback argument.
                                            cRestoreList.DownloadinProgress = true;
                                            cRestoreList.RestoreClass = cRestItem;
                                            if (Manager.DevLog.ToUpper() == "TRUE" || (Manager.DevLog.ToUpper() == "DFS"))
                                            {
                                                Manager.WriteLog("calling RestoreBaseFTP()...", 4);
                                            }
                                            ThreadPool.QueueUserWorkItem(new WaitCallback(cRestoreList.RestoreBaseFTP), state);
                                            UpdateProgressItem(cRestItem);
                                        }
                                    }
                                    else
                                    {
                                        // Uses the same hand-off as the base branch, for regular
                                        // files.
                                        cRestItem = cRestoreList.getNextDownload();//Get the Right cRestoreClass responsibile for this download
                                        if (cRestItem != null)
                                        {
                                            cRestoreList.DownloadinProgress = true;
                                            //Pass it the URL. The callback will reset the downloadinProgress flag when it is finished
                                            cRestoreList.RestoreClass = cRestItem;
                                            if (Manager.DevLog.ToUpper() == "TRUE" || (Manager.DevLog.ToUpper() == "DFS"))
                                            {
                                                Manager.WriteLog("calling RestoreFTP()...", 4);
                                            }
                                            ThreadPool.QueueUserWorkItem(new WaitCallback(cRestoreList.RestoreFTP), state);
                                            UpdateProgressItem(cRestItem);
                                        }
                                    }
                                }
                            }                            
                        }
                        else
                        {
                            // Once every download is counted, the session is closed, but only when
                            // no transfer is still running.
                            if (cRestoreList.FTPConnected() && !cRestoreList.DownloadinProgress)
                            {
                                cRestoreList.Logout();
                            }
                        }
                        //Restore the files that are declared
                        if (cRestoreList.RestoreDoneCount + cRestoreList.RestoreErrorCount < cRestoreList.DownloadDoneCount + cRestoreList.DownloadErrorCount)
                        {
                            //----Handle Delete's file.exe.zip decryption
                            try
                            {
                                //If it is a delete then we have to decrypt the selfextracting zip being downloaded. So check to see if the file was unzipped.
                                //If it is still available we have to do the decryption
                                if (!Manager.bBlockingDecryption)
                                {
                                    // Extraction trails downloads by one start per tick. For
                                    // example, with 3 downloads counted and 1 restore counted, one
                                    // extraction starts now and another on a later tick. The
                                    // extract count is raised before StartRestore, and exceptions
                                    // from either are swallowed so the tick continues.
                                    cRestoreList.IncrementExtractCount();
                                    StartRestore();
                                }
                            }
                            catch (Exception )
                            {
                             }
                        }
                        else if ((cRestoreList.RestoreDoneCount + cRestoreList.RestoreErrorCount > 0) && (cRestoreList.RestoreDoneCount + cRestoreList.RestoreErrorCount == cRestoreList.DownloadDoneCount + cRestoreList.DownloadErrorCount) && (cRestoreList.DownloadDoneCount + cRestoreList.DownloadErrorCount >= cRestoreList.Count))
                        {
                            // Completion needs at least one restore counted, restores caught up
                            // with downloads, and downloads covering Count. For example, Count 4
                            // with downloads 3 done + 1 failed and restores 3 done + 1 failed
                            // meets all three conditions; a run with nothing restored yet never
                            // does.
                            if (Manager.DevLog.ToUpper() == "TRUE" || (Manager.DevLog.ToUpper() == "DFS"))
                            {
                                Manager.WriteLog("Error Handling - tmrRestoreTick()", (int)Manager.Log_Level.Log_Trace);
                            }
                            // Any pending Exchange work holds back completion. It runs on a pool
                            // thread, which clears bExchRestoreinProgress when it is done.
                            if ((cRestoreList.ExchRestoreCount() > 0) && !bExchRestoreinProgress)
                            {
                                ExchangeRestore();
                            }

                            // Final reporting waits until ExchRestoreCount is zero and no such
                            // work is running, so pending items keep the timer going over further
                            // ticks.
                            if (cRestoreList.ExchRestoreCount() == 0 && !bExchRestoreinProgress && (cRestoreList.DownloadDoneCount + cRestoreList.DownloadErrorCount >= cRestoreList.Count))
                            {
                                UpdateAllItems();
                                if (!bSilentInterface)
                                {
                                    tabRestoreProgress.Show();
                                }
                                // RestoreFinished subscribers run before the summary status is
                                // added and before the buttons are re-enabled. The "with errors"
                                // text is chosen when any restore failed or
                                // hasExchangeRestoreErrors is set; btnRestore_Click resets that
                                // flag when a run starts.
                                OnRestoreFinished();
                                //Completed with Errors or Completed
                                if (cRestoreList.RestoreErrorCount > 0 || hasExchangeRestoreErrors)
                                {
                                    if (bLoadCustom)
                                    {
                                        if (bSwitchDelete)
                                            AddStatus(GetIniFileString(langfile, "delete", "Msg3", "Delete Completed With Errors."));
                                        else
                                            AddStatus(GetIniFileString(langfile, "restore", "Msg3", "Restore Completed With Errors."));
                                        Manager.WriteLog("Delete completed with Errors ...", (int)Manager.Log_Level.Log_Standard);
                                    }
                                    else
                                    {
                                        if (bSwitchDelete)
                                        {
                                            AddStatus("Delete Completed With Errors.");
                                            Manager.WriteLog("Delete completed with Errors ...", (int)Manager.Log_Level.Log_Standard);
                                        }
                                        else
                                            AddStatus("Restore Completed With Errors.");
                                    }
                                }
                                else
                                {
                                    if (bLoadCustom)
                                    {
                                        if (bSwitchDelete)
                                            AddStatus(GetIniFileString(langfile, "delete", "Deleted", "Delete Completed."));
                                        else
                                            AddStatus(GetIniFileString(langfile, "restore", "RestoreCompleted", "Restore Completed."));
                                        Manager.WriteLog("Delete completed ...", (int)Manager.Log_Level.Log_Standard);
                                    }
                                    else
                                    {
                                        if (bSwitchDelete)
                                            AddStatus("Delete Completed.");
                                        else
                                            AddStatus("Restore Complete.");
                                        Manager.WriteLog("Delete completed ...", (int)Manager.Log_Level.Log_Standard);
                                    }
                                }
                                // Switching the timer off here is what triggers the cleanup block
                                // after the try in this same tick.
                                tmrRestore.Enabled = false;
                                if (!bSilentInterface)
                                {
                                    btnList.Enabled = true;
                                    btnRestore.Enabled = true;
                                }
                                
                                // The flag is cleared after the notice so it appears once per
                                // system-state operation. Silent instances write the notice to the
                                // log instead of showing a dialog.
                                if (Manager.bSysStateRestoreCompleted)
                                {
                                    if (bSilentInterface)
                                    {
                                        Manager.WriteLog("The Machine has to be restarted for the System State Delete to take effect.", (int)Manager.Log_Level.Log_Standard);
                                    }
                                    else
                                    {
                                        MessageBox.Show("The Machine has to be restarted for the System State Delete to take effect.", "System State Delete", MessageBoxButtons.OK, MessageBoxIcon.Information);
                                    }
                                    Manager.bSysStateRestoreCompleted = false;
                                }

                            }
                        }

                        // Runs on any tick where every regular item downloaded without error, and
                        // it adds its status after anything added above in the same tick. Only
                        // delete mode produces text here, and DependentFileExist turns it into a
                        // warning.
                        if (cRestoreList.DownloadDoneCount == cRestoreList.Count)
                        {
                            if (Manager.DevLog.ToUpper() == "TRUE" || (Manager.DevLog.ToUpper() == "DFS"))
                            {
                                Manager.WriteLog("Final step : bLoadCustom - " + bLoadCustom.ToString(), (int)Manager.Log_Level.Log_Trace);
                                Manager.WriteLog("DependentFileExist - " + Manager.DependentFileExist.ToString(), (int)Manager.Log_Level.Log_Trace);
                            }
                            if (bLoadCustom)
                            {
                                if (bSwitchDelete)
                                {
                                    if (Manager.DependentFileExist)
                                    {
                                        AddStatus("Delete completed with warning(s).");
                                        Manager.WriteLog("Delete completed with warning(s) ...", (int)Manager.Log_Level.Log_Standard);
                                    }
                                    else
                                    {
                                        AddStatus(GetIniFileString(langfile, "delete", "Delete", "Delete Complete."));
                                        Manager.WriteLog("Delete completed  ...", (int)Manager.Log_Level.Log_Standard);
                                    }
                                }
                            }
                            else
                            {
                                if (bSwitchDelete)
                                {
                                    if (Manager.DependentFileExist)
                                    {
                                        AddStatus("Delete completed with warning(s).");
                                        btnRestore.Enabled = true;
                                        Manager.WriteLog("Delete completed with warning(s) ...", (int)Manager.Log_Level.Log_Standard);
                                        Manager.WriteLog("Update Progress Item .....", (int)Manager.Log_Level.Log_Trace);
                                    }
                                    else
                                    {
                                        AddStatus("Delete Completed.");
                                        Manager.WriteLog("Delete completed  ...", (int)Manager.Log_Level.Log_Standard);
                                    }
                                }
                            }
                        }
                        UpdateAllItems();
                    }
                    UpdateAllItems();
                }
                //tracks all code errors which are classified as programmatic errors
                catch (Exception AllEx)
                {
                    Manager.WriteLog("ERROR in Timer_Event, Error: " + AllEx.Message, (int)Manager.Log_Level.Log_Standard);
                }
                bOperationinProgress = false;
            }
            // Runs on every tick, including ticks turned away by the reentry guard, so progress
            // rows are refreshed even while another tick is busy.
            UpdateAllItems();

            // The post-delete cleanup starts once the run is complete, when the completion block
            // above has stopped the timer, whatever the outcome of the files.
            if (!tmrRestore.Enabled)
            {

                // sComp marks the static tables as processed. It is set true after the queries and
                // back to false in the reset below, so each finished run handles its tables
                // afresh.
                if (!colRestore.sComp)
                {
                    // Each row holds query text in column 0 and a status in column 1, and only
                    // rows still marked "No" go to DeleteExcepQuery. The "Yes" mark is written on
                    // a copy, and the static tables are replaced in the reset below.
                    if (colRestore.dtExcep != null && colRestore.dtExcep.Rows.Count > 0)
                    {
                        DataTable dt = new DataTable();
                        dt = colRestore.dtExcep.Copy();
                        for (int t = 0; t < dt.Rows.Count; t++)
                        {
                            if (dt.Rows[t].ItemArray[1].ToString() == "No")
                            {
                                string f_delqry = "";
                                f_delqry = dt.Rows[t].ItemArray[0].ToString();
                                cRestoreList.DeleteExcepQuery(f_delqry);
                                dt.Rows[t]["Status"] = "Yes";
                            }
                        }
                    }

                    // dtLocCS rows get the same treatment as dtExcep rows.
                    if (colRestore.dtLocCS != null && colRestore.dtLocCS.Rows.Count > 0)
                    {
                        DataTable dt = new DataTable();
                        dt = colRestore.dtLocCS.Copy();
                        for (int t = 0; t < dt.Rows.Count; t++)
                        {
                            if (dt.Rows[t].ItemArray[1].ToString() == "No")
                            {
                                string f_delqry = "";
                                f_delqry = dt.Rows[t].ItemArray[0].ToString();
                                cRestoreList.DeleteExcepQuery(f_delqry);
                                dt.Rows[t]["Status"] = "Yes";
                            }
                        }
                    }

                    if (colRestore.dtDel != null && colRestore.dtDel.Rows.Count > 0)
                    {
                        DataTable dt = new DataTable();
                        dt = colRestore.dtDel.Copy();
                        for (int i = 0; i < dt.Rows.Count; i++)
                        {
                            if (dt.Rows[i].ItemArray[1].ToString() == "No")
                            {
                                // The one-second pause runs on the UI thread before every pending
                                // row, so five pending rows freeze the control for about five
                                // seconds.
                                System.Threading.Thread.Sleep(1000);
                                string del_qry = "";
                                del_qry = dt.Rows[i].ItemArray[0].ToString();
                                cRestoreList.DeleteExcepQuery(del_qry);
                                dt.Rows[i]["Status"] = "Yes";
                            }
                        }
                    }

                    colRestore.sComp = true;
                }
                
                // Resets the screen for the next selection. The Add, Search and Start buttons come
                // back, the static selection strings and tables of colRestore are emptied, and
                // sComp returns to false.
                SearchFinishedDelegate();
                btnAdd.Enabled = true;
                btnSearch.Enabled = true;
                btnRestore.Enabled = true;
                tmrRestore.Stop();
                tmrRestore.Enabled = false;
                colRestore.sFileSelected = "";
                colRestore.sByteSelected = "";
                colRestore.bFileDeleted = "";
                colRestore.bFileNotDeleted = "";
                colRestore.bByteNotDeleted = "";
                colRestore.bByteDeleted = "";
                colRestore.dtLocCS = new DataTable();
                colRestore.dtExcep = new DataTable();
                colRestore.dtDel = new DataTable();
                colRestore.sComp = false;
                EnableControls(true);

            }
        }

        /// <summary>
        /// Starts a fresh selection. It clears the tree, the queue, the totals and all three
        /// progress lists, and moves the filters back to their first entries. Setting SelectedIndex
        /// to 0 throws ArgumentOutOfRangeException on an empty combo box and raises
        /// SelectedIndexChanged wherever the index changes.
        /// </summary>
        private void btnAdd_Click(object sender, EventArgs e)
        {
            tvwSelection.Nodes.Clear();
            cRestoreList.Clear();
            lblFilesSelected.Text = "";
            lblBytesSelected.Text = "";
            EProgressGLList.Items.Clear();
            RProgressGLList.Items.Clear();
            ProgressGLList.Items.Clear();
            btnRestore.Enabled = true;

            TreeNodeCollection nodeCol = tvwSelection.Nodes;
            foreach (TreeNode tNode in nodeCol)
            {
                tNode.TreeView.Enabled = true;
            }
            
            tvwSelection.Enabled = true;
            cmbBackupset.SelectedIndex = 0;
            cmbBackupset.SelectedIndex = 0;
            cmbBackupLocation.SelectedIndex = 0;
            cmbDate.SelectedIndex = 0;
            chkLatest.Checked = true;
            lblStatus.Text = "";
            ClearMarkedFiles();
            Manager.ResumeDelete = false;
        }
        
        /// <summary>
        /// Resets the static sdblCompSize total and the progress lists, re-enables the tree and
        /// empties the queue before searching, so a new search never mixes with the previous
        /// selection.
        /// </summary>
        private void btnSearch_Click(object sender, EventArgs e)
        {
            colRestore.sdblCompSize = 0;
            EProgressGLList.Items.Clear();
            RProgressGLList.Items.Clear();
            ProgressGLList.Items.Clear();
            
            TreeNodeCollection nodeCol = tvwSelection.Nodes;
            foreach (TreeNode tNode in nodeCol)
            {
                tNode.TreeView.Enabled = true;
            }

            tvwSelection.Enabled = true;
            tvwSelection.Nodes.Clear();
            cRestoreList.Clear();
            {
                string mySearchString = txtSearchString.Text;
                // The box text is passed exactly as typed, including an empty string, with 0 as
                // the second argument.
                SearchFiles(mySearchString, 0);
            }
        }

        /// <summary>
        /// The same button starts a run and, while its caption is "Cancel", stops one. Search and
        /// Add are disabled before either branch.
        /// </summary>
        private void btnRestore_Click(object sender, EventArgs e)
        {
            string sFileAlert, sFileDelete;
            string sMsg, sMsgTitle;

            btnSearch.Enabled = false;
            btnAdd.Enabled = false;
            // Cancel path: sets cancelflg, stops the timer and calls Clear. Because the timer is
            // stopped here, no later tick runs the cleanup block for this run.
            if (btnRestore.Text == "Cancel")
            {
                cancelflg = true;
                Manager.WriteLog("Cancelled by user", (int)Manager.Log_Level.Log_Standard);
                tmrRestore.Enabled = false;
                Clear();
                return;
            }
            
            // The warning text always speaks of deleting, whichever mode is set, and only a Yes
            // answer continues.
            sFileAlert = "You are about to delete backed up files. \nOnce you proceed with this you will not be able to restore the Deleted Files.";
            sFileDelete = "Do you want to Delete?";

            if (DialogResult.Yes == MessageBox.Show(sFileAlert, sFileDelete, MessageBoxButtons.YesNo, MessageBoxIcon.Warning))
            {
                TreeNodeCollection nodeCol;
                nodeCol = tvwSelection.Nodes;
                foreach (TreeNode tNode in nodeCol)
                {
                    tNode.TreeView.Enabled = false;
                }
                
                tvwSelection.Enabled = false;
                    {
                        {
                            Microsoft.Win32.RegistryKey reg, regKs;
                            // An empty queue skips all prompts and simply re-enables the controls.
                            if (cRestoreList.Count > 0)
                            {
                                // The caption changes before the later prompts. If the user then
                                // declines the plugin prompt, the screen is given back.
                                btnRestore.Text = "Cancel";
                                // The redirect question is asked only in restore mode with no
                                // redirect set. Inside this branch bSwitchDelete is therefore
                                // false, so the localized branch reads the restore section.
                                if (strRedirect == "" && !bSwitchDelete)
                                {
                                    if (bLoadCustom)
                                    {
                                        if (bSwitchDelete)
                                        {
                                            sMsg = GetIniFileString(langfile, "delete", "sMsg", "Warning, your program is set to delete files to their original location.\nDo you wish to redirect the delete to another location?");
                                            sMsgTitle = GetIniFileString(langfile, "delete", "sMsgTitle", "Redirect Delete");
                                        }
                                        else
                                        {
                                            sMsg = GetIniFileString(langfile, "restore", "sMsg", "Warning, your program is set to restore files to their original location.\nDo you wish to redirect the restore to another location?");
                                            sMsgTitle = GetIniFileString(langfile, "restore", "sMsgTitle", "Redirect Restore");
                                        }
                                    }
                                    else
                                    {
                                        sMsg = "Warning, your program is set to delete files to their original location.\nDo you wish to redirect the delete to another location?";
                                        sMsgTitle = "Redirect Delete";
                                    }
                                    // Yes opens the folder dialog. Cancelling the dialog, or
                                    // answering No, keeps the original location.
                                    if ((DialogResult.Yes == MessageBox.Show(sMsg, sMsgTitle, MessageBoxButtons.YesNo, MessageBoxIcon.Question)))
                                    {
                                        if (DialogResult.OK == fldrRestore.ShowDialog())
                                        {
                                            strRedirect = fldrRestore.SelectedPath;
                                            reg = Microsoft.Win32.Registry.LocalMachine;
                                            // Writing under HKLM needs a writable key. If the key
                                            // is missing (null) or access is refused, the
                                            // exception is swallowed, and the chosen folder is
                                            // still used for this run but not saved.
                                            regKs = reg.OpenSubKey("Software\\Quantum Tech, Inc.\\Remote Backup\\Settings", true);
                                            try
                                            {
                                                regKs.SetValue("RestoreFolder", strRedirect);
                                            }
                                            catch (Exception )
                                            {
                                            }
                                            lblRedirect.Text = "";
                                            txtRedirectLocation.Text = "";
                                            if (!bSwitchDelete)
                                            {
                                                if (strRedirect == "")
                                                {
                                                    if (bLoadCustom)
                                                    {
                                                        lblRedirect.Text = GetIniFileString(langfile, "restore", "lblRedirect", "Delete from: Original Location");
                                                    }
                                                    else
                                                    {
                                                        lblRedirect.Text = "Delete from: Original Location";
                                                    }
                                                }
                                                else if (strRedirect.Length > 40)
                                                {
                                                    // For a path over 40 characters, the label keeps 19
                                                    // characters and the text box 29, each followed by
                                                    // "...", and the tooltip holds the full path. A
                                                    // 45-character path therefore shows 19 and 29
                                                    // characters.
                                                    if (bLoadCustom)
                                                    {
                                                        lblRedirect.Text = GetIniFileString(langfile, "restore", "RestoreTo", "Delete to: ") + strRedirect.Substring(0, 19) + "...";
                                                        lblRedirect.ToolTipText = strRedirect;
                                                        txtRedirectLocation.Text = strRedirect.Substring(0, 29) + "...";
                                                    }
                                                    else
                                                    {
                                                        lblRedirect.Text = "Restore to: " + strRedirect.Substring(0, 19) + "...";
                                                        lblRedirect.ToolTipText = strRedirect;
                                                        txtRedirectLocation.Text = strRedirect.Substring(0, 29) + "...";
                                                    }
                                                }
                                                else
                                                {
                                                    if (bLoadCustom)
                                                    {
                                                        lblRedirect.Text = GetIniFileString(langfile, "restore", "RestoreTo", "Delete to: ") + strRedirect;
                                                    }
                                                    else
                                                    {
                                                        lblRedirect.Text = "Delete to: " + strRedirect;
                                                    }
                                                    txtRedirectLocation.Text = strRedirect;
                                                }
                                            }
                                        }
                                    }
                                }
                                // The prompt appears when a redirect is set, plugin files are
                                // selected, and neither bVM nor bHV is set. Answering No restores
                                // the "Start Delete" caption, the controls and the tree.
                                if (!bVM && !bHV && strRedirect != "" && strRedirect != null && (intPluginFiles > 0))
                                {
                                    if (DialogResult.No == MessageBox.Show("Plugin Files(System State, Active Directory, SQL Server, Exchange Server, SharePoint) will always be deleted from the Original Location. Do you wish to continue?.", "Plugin Delete", MessageBoxButtons.YesNo, MessageBoxIcon.Question))
                                    {
                                        btnRestore.Text = "Start Delete";
                                        EnableControls(true);
                                        tvwSelection.Enabled = true;
                                        return;
                                    }
                                }
                                if (Manager.DevLog.ToUpper() == "TRUE" || (Manager.DevLog.ToUpper() == "DFS"))
                                {
                                    Manager.WriteLog("Exchange Delete Count - " + cRestoreList.ExchRestoreCount().ToString(), (int)Manager.Log_Level.Log_Trace);
                                }

                                // isExch2010 is called only when bExchItemSelected is set, and it
                                // runs before RestoreStarted is raised.
                                if (bExchItemSelected)
                                {
                                    isExch2010();
                                }

                                // RestoreStarted fires before the login, so subscribers are
                                // notified even when the login below fails.
                                OnRestoreStarted(e);
                                if (cRestoreList.Count > 0)
                                {
                                    // Uses the retry count taken from RetryDownload in the
                                    // constructor.
                                    cRestoreList.DownloadRetryCount = intDownloadRetryCount;
                                    bool bLogin;
                                    // A login is needed only while downloads remain, so a queue
                                    // whose items are all downloaded or failed skips it. This call
                                    // passes true, while the timer's reconnect passes false.
                                    if (cRestoreList.DownloadDoneCount + cRestoreList.DownloadErrorCount < cRestoreList.Count)
                                        bLogin = DoLogin(true);
                                    else
                                        bLogin = true;
                                    // On a failed login the timer is not started, so no tick runs
                                    // for this attempt.
                                    if (bLogin)
                                    {
                                        if (bSwitchDelete)
                                        {
                                            InitializeProgressForDelete();                                            
                                        }
                                        else
                                        {
                                            InitializeProgress();
                                        }
                                        // The flag is cleared so errors from a previous run cannot
                                        // mark this one as failed. The controls are then locked,
                                        // and enabling the timer starts the tick pipeline.
                                        hasExchangeRestoreErrors = false;
                                        btnList.Enabled = false;
                                        EnableControls(false);
                                        tmrRestore.Enabled = true;
                                    }
        


                                }
                            }
                            else
                            {
                                // The queue was empty, so the screen is handed back without
                                // starting a run.
                                EnableControls(true);
                                tvwSelection.Enabled = true;
                            }
                        }
                    }
            }
            else
            {
                // The user declined the delete warning, so the controls come back without a run.
                EnableControls(true);
            }
        }
        
        private void btnCancel_Click(object sender, EventArgs e)
        {
            
        }
        
        /// <summary>
        /// Empties the tree, queue, totals and two of the progress lists. Unlike btnAdd_Click, it
        /// leaves ProgressGLList and the filters as they are.
        /// </summary>
        private void btnList_Click(object sender, EventArgs e)
        {
            tvwSelection.Nodes.Clear();
            cRestoreList.Clear();
            lblFilesSelected.Text = "";
            lblBytesSelected.Text = "";
            EProgressGLList.Items.Clear();
            RProgressGLList.Items.Clear();
        }

        private void lblRedirect_Click(object sender, EventArgs e)
        {
            UpdateRestoreLocation();
        }

        /// <summary>
        /// The action label changes the location only in restore mode, whereas lblRedirect and
        /// btnChange call UpdateRestoreLocation in either mode.
        /// </summary>
        private void lblRedirectAction_Click(object sender, EventArgs e)
        {
            if (!bSwitchDelete)
                UpdateRestoreLocation();
        }

        private void ProgressGLList_Click(object sender, EventArgs e)
        {

        }

        private void tableLayoutRight_Paint(object sender, PaintEventArgs e)
        {

        }

        private void btnChange_Click(object sender, EventArgs e)
        {
            UpdateRestoreLocation();
        }

        private void tableLayoutLeftBottom_Paint(object sender, PaintEventArgs e)
        {

        }
    }
}
