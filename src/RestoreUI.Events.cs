/*
 * Handles the user's actions on a restore and delete control and drives the transfer loop that
 * follows. Checking tree nodes adds entries to cRestoreList or removes them, updates the count and
 * size labels and status line, and raises Checked. Apply asks about plug-in and Exchange 2010
 * choices, raises RestoreStarted, logs in when downloads remain, resets the progress lists and
 * enables tmrRestore. Restore_Tick then polls cRestoreList every 100 ms, starting one FTP transfer
 * at a time on the thread pool and one extraction per pass, until every item is counted, the run
 * is cancelled or an exception occurs. The handlers share cRestoreList, intPluginFiles,
 * strRedirect, bSwitchDelete, bLoadCustom and bLoading, and fCheckArgs is reused for every Checked
 * event.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;
using System.Threading;
using GlacialComponents.Controls;

namespace Delete.UIControls
{
    public partial class RestoreUI : System.Windows.Forms.UserControl
    {
        /// <summary>
        /// Apply starts a run only when at least one entry is selected; with an empty list it does
        /// nothing. It confirms plug-in and Exchange choices, raises RestoreStarted, logs in only
        /// when downloads remain, and then hands the periodic work to tmrRestore.
        /// </summary>
        private void btnApply_Click(object sender, System.EventArgs e)
        {

             string sMSG;
             string sTitle;
             // bResult stays true unless DoLogin below returns false. It decides whether the
             // progress lists are reset and the timer is enabled.
             bool bResult = true;
             if (cRestoreList.Count > 0 )
             {
                 // Apply always runs in delete mode. This flag is read later by the status texts
                 // and by Restore_Tick, which copies it into cRestoreList.
                 bSwitchDelete = true;

                 if (strRedirect == "" && (!bSwitchDelete))
                 {
                	
                    if(bLoadCustom) {
                    			sMSG = GetIniFileString(langfile, "restore", "sMsg", "Warning, your program is set to delete files to their original location?");
								sTitle = GetIniFileString(langfile, "restore", "sMsgTitle", "Delete");
                    }
                    else {
                    			sMSG = "Warning, your program is set to delete files to their original location?";
								sTitle = "Delete";
                    }
                     if (System.Windows.Forms.DialogResult.Yes == System.Windows.Forms.MessageBox.Show(sMSG, sTitle, System.Windows.Forms.MessageBoxButtons.YesNo, System.Windows.Forms.MessageBoxIcon.Question) && System.Windows.Forms.DialogResult.OK == this.fldrRestore.ShowDialog())
                     {
                        
                         this.strRedirect = this.fldrRestore.SelectedPath;
                         // The setting is written to the local machine's
                         // registry. Any failure to open the key or write the value is swallowed,
                         // so the folder applies to this session only.
                         Microsoft.Win32.RegistryKey regBase = Microsoft.Win32.Registry.LocalMachine;
                         Microsoft.Win32.RegistryKey regSettings;
                         try
                         {
                             regSettings = regBase.OpenSubKey("Software\\Example Vendor\\Remote Backup\\Settings", true);
                             regSettings.SetValue("RestoreFolder", this.strRedirect);
                         }
                         catch (Exception)
                         {
                         }

                         lblRedirect.Text = "";
                         txtRedirectLocation.Text = "";

                         if (bSwitchDelete == false)
                         {
                             if (strRedirect == "")
                             {
                             	
								if(bLoadCustom) {
									lblRedirect.Text = GetIniFileString(langfile, "restore", "lblRedirect", "Delete to: Original Location");
								}
								else {
								 	lblRedirect.Text = "Delete to: Original Location";
								}
                             }
                             else if (strRedirect.Length > 40)
                             {
                             	
                             	if(bLoadCustom) {
                             				lblRedirect.Text = GetIniFileString(langfile, "restore", "RestoreTo", "Delete to: ") + strRedirect.Substring(0, 19) + "...";
							                 lblRedirect.ToolTipText = strRedirect;
							                 txtRedirectLocation.Text = strRedirect.Substring(0, 29) + "...";
                             	}
                             	else {
	                                 		lblRedirect.Text = "Delete to: " + strRedirect.Substring(0, 19) + "...";
							                 lblRedirect.ToolTipText = strRedirect;
							                 txtRedirectLocation.Text = strRedirect.Substring(0, 29) + "...";
                             	}
                             }
                             else
                             {
                             	
                             	if(bLoadCustom) {
                             				 lblRedirect.Text = GetIniFileString(langfile, "restore", "RestoreTo", "Delete to: ") + strRedirect;
                             	}
                             	else {
	                                 lblRedirect.Text = "Delete to: " + strRedirect;
                             	}
                                 txtRedirectLocation.Text = strRedirect;
                             }
                         }

                     }
                 }
                 // intPluginFiles is kept by tvwSelection_AfterCheck. When a redirect folder is
                 // set and at least one plug-in entry is selected, answering No returns before
                 // RestoreStarted is raised, so nothing starts and the selection stays as it is.
                 if (!string.IsNullOrEmpty(strRedirect) && intPluginFiles > 0)
                 {
                     if(DialogResult.No == MessageBox.Show("Plugin Files(System State, Active Directory, SQL Server, Exchange Server, SharePoint) will always be deleted from the Original Location. Do you wish to continue?.", "Plugin Delete", MessageBoxButtons.YesNo, MessageBoxIcon.Question))
                    {
                    	return;
                    }
                 }
                 // DevLog is compared after upper-casing, so "true", "True" or "dfs" all turn on
                 // the debug line that reports the Exchange item count.
                 if (Manager.DevLog.ToUpper() == "TRUE" || Manager.DevLog.ToUpper() == "DFS")
                 {
                     Manager.WriteLog("ExchDeleteCount - " + cRestoreList.ExchRestoreCount().ToString() , Manager.LogFileFlag.Debug);
                 }
                 // bExchItemSelected is set when an "Exchange Server" entry is added under a
                 // checked collection node. Answering Yes picks a PST target folder, and answering
                 // No keeps the output on the server.
                 if (bExchItemSelected && isExch2010())
                 {
                     sMSG = "Exchange Server 2010 data can be deleted to PST file format, instead of deleting back to Exchange Server.\nSelect 'Yes' to delete selected mailboxes to PST format?\nSelect 'No' to delete to Exchange Server";
                     sTitle = "Delete to PST file?";
                     if (DialogResult.Yes == MessageBox.Show(sMSG, sTitle, MessageBoxButtons.YesNo, MessageBoxIcon.Question))
                     {
                         // An existing redirect folder is reused for PST output. Otherwise the
                         // folder dialog asks, and cancelling it leaves Exch2010RedirectLocation
                         // with whatever value it already held.
                         if (this.strRedirect == "" || this.strRedirect == null)
                         {
                             if(System.Windows.Forms.DialogResult.OK == this.fldrRestore.ShowDialog())
                             {
                                Exch2010RedirectLocation = this.fldrRestore.SelectedPath;
                             }
                         }
                         else
                         {
                             Exch2010RedirectLocation = this.strRedirect;
                         }
                         // bExch2010Redirect becomes true only when a non-empty folder was
                         // obtained, and the chosen folder is written to the general log. Every
                         // other outcome sets it false.
                         if (Exch2010RedirectLocation != "" && Exch2010RedirectLocation != null)
                         {
                            Manager.WriteLog("Exchange Redirect Location: " + Exch2010RedirectLocation, Manager.LogFileFlag.General);
                            bExch2010Redirect = true;
                         }
                         else
                         {
                             bExch2010Redirect = false;
                         }
                     }
                     else
                     {
                         bExch2010Redirect = false;
                     }
                 }

                 // RestoreStarted is raised before the login. Listeners therefore hear of the
                 // start even when DoLogin then fails and the timer is never enabled.
                 this.OnRestoreStarted(e);

                 if (cRestoreList.Count > 0)
                 {
                     cRestoreList.DownloadRetryCount = intDownloadRetryCount;

                     // For example, with Count 5, DownloadDoneCount 3 and DownloadErrorCount 2,
                     // the sum is 5, which is not below 5, so no login is tried and bResult is
                     // true. With 3 done and 1 failed the sum is 4, so DoLogin(true) runs and its
                     // result decides the rest.
                     if (cRestoreList.DownloadDoneCount + cRestoreList.DownloadErrorCount < cRestoreList.Count)
                         bResult = DoLogin(true);
                     else
                     {
                         bResult = true;
                     }

                     // After a successful login the progress lists get delete headers and Exchange
                     // errors from an earlier run are cleared. btnRestore and btnList are disabled
                     // here, and enabling tmrRestore begins the periodic work.
                     if (bResult)
                     {
                         this.InitializeProgressForDelete();
                         Manager.WriteLog ("Logging in ......" );
                         hasExchangeRestoreErrors = false;
                         btnRestore.Enabled = false;
                         btnList.Enabled = false;
                         tmrRestore.Enabled = true;
                     }
                 }

             }


        }

        private void tvwSelection_AfterSelect(object sender, System.Windows.Forms.TreeViewEventArgs e)
        {

        }

        /// <summary>
        /// Checking or unchecking a node adds its entries to cRestoreList or removes them. It then
        /// updates the file count, byte size and status text and raises Checked with each entry's
        /// RcdID. Only entries with a FileName and RealRestore set are touched.
        /// </summary>
        private void tvwSelection_AfterCheck(object sender, System.Windows.Forms.TreeViewEventArgs e)
        {
            int intNode = 0;
            int X = 0;
            // The caller's cursor is saved here and put back at the end and before each early
            // return. The wait cursor therefore shows during the dialogs and the list updates.
            System.Windows.Forms.Cursor Curs = this.Cursor;
            this.Cursor = System.Windows.Forms.Cursors.WaitCursor;

            // strFiles only feeds the status line and the count label. It stays "0" when no entry
            // is added or removed.
            string strFiles = "0";
            intNode = e.Node.ImageIndex;

            // Nodes with ImageIndex 6 to 11 carry a colRestore, and all its entries are handled
            // together. For example, ImageIndex 8 takes this path, while 5 or 12 take the
            // single-entry path below.
            if (intNode >= 6 && intNode < 12)
            {

                cColRest = ((colRestore)(e.Node.Tag));

                if ((cColRest != null))
                {
                    X = 0;

                    // Each qualifying entry is handled on its own, so the labels, status and
                    // Checked event are updated once per entry, not once per node. Entries reached
                    // through a collection do not change intPluginFiles, bVM or bHV.
                    while (X < cColRest.Count)
                    {
                        cRest = cColRest.EntryByIndex(X);
                        if (cRest.FileName != null && cRest.RealRestore == true)
                        {
                            string aName = cRest.FileName;
                            if (e.Node.Checked == true)
                            {
                                if (cRest.FileName != null)
                                {

                                    cRestoreList.Add(cRest);
                                    // Apply reads bExchItemSelected to offer PST output for
                                    // Exchange 2010. Removing the entry later leaves the flag set.
                                    if (cRest.PlugIn == "Exchange Server")
                                    {
                                        bExchItemSelected = true;
                                    }
                                    strFiles = cRestoreList.FileCount.ToString();
                                    AddStatus("Updating File Selection (" + strFiles + " Files)");
                                    this.lblFilesSelected.Text = strFiles;
                                    this.lblBytesSelected.Text = Manager.FileSize(cRestoreList.RestoreSize);
                                    // fCheckArgs is one shared args object. SetSelection fills it
                                    // with the entry's RcdID and checked state just before the
                                    // event is raised, so handlers should read it during the call.
                                    fCheckArgs.SetSelection(cRest.RcdID, true);
                                    this.OnChecked(fCheckArgs);
                                }
                            }
                            else
                            {
                                if (cRest.FileName != null)
                                {
                                    cRestoreList.Remove(cRest);

                                    strFiles = cRestoreList.FileCount.ToString();

                                    // With bLoadCustom, the prefix and suffix come from the
                                    // language file's "delete" or "restore" section, chosen by
                                    // bSwitchDelete, and a space is put before the suffix. Without
                                    // it the built-in texts give, for 3 files, "Updating File
                                    // Selection (3 Files)". The add path above always uses that
                                    // fixed English text.
                                    if (bLoadCustom)
                                    {
                                        if (bSwitchDelete)
                                        {
                                        		this.sMsg1 = GetIniFileString(langfile, "delete", "Msg7", "Updating File Delete (");
   												this.sMsg2 = " " + GetIniFileString(langfile, "delete", "Msg6", " Files)");
                                        }
                                        else
                                        {
                                        		this.sMsg1 = GetIniFileString(langfile, "restore", "Msg7", "Updating File Selection (");
   												this.sMsg2 = " " + GetIniFileString(langfile, "restore", "Msg6", " Files)");
                                        }
                                    }
                                    else
                                    {
                                        this.sMsg1 = "Updating File Selection (";
                                        this.sMsg2 = " Files)";
                                    }
                                    AddStatus(this.sMsg1 + strFiles + this.sMsg2);
                                    this.lblFilesSelected.Text = strFiles;
                                    this.lblBytesSelected.Text = Manager.FileSize(cRestoreList.RestoreSize);
                                    fCheckArgs.SetSelection(cRest.RcdID, false);
                                    this.OnChecked(fCheckArgs);
                                    
                                }
                            }

                        }

                        X = X + 1;

                    }
                }
            }
            else
            {
                // Outside the collection range the node's Tag must be a cRestore. A null Tag makes
                // the FileName test throw, and a Tag of another type makes the cast throw.
                cRest = (cRestore)(e.Node.Tag);

                if (cRest.FileName != null && cRest.RealRestore == true)
                {
                    string aName = cRest.FileName;
                        if (e.Node.Checked == true)
                        {
                            if (cRest.FileName != null)
                            {
                                // SharePoint entries need the StsAdm tool. When
                                // Manager.isSharePointInstalled() is false, the user is asked for
                                // the folder that holds StsAdm.exe, and Manager.StsAdmTool is set
                                // only if that file exists there.
                                if (cRest.PlugIn == "SharePoint")
                                {
                                    if (!Manager.isSharePointInstalled())
                                    {
                                        MessageBox.Show("SharePoint has to be installed on the local machine for this delete to work, Please click on ok and select the folder that has the StsAdm tool", "SharePoint", MessageBoxButtons.OK, MessageBoxIcon.Error);
                                        // The dialog result is not checked; the File.Exists test
                                        // below decides. A cancelled dialog is judged by whatever
                                        // SelectedPath already holds.
                                        this.fldrRestore.ShowDialog();

                                        string strStspath;
                                        strStspath = fldrRestore.SelectedPath;

                                        if (System.IO.File.Exists(Manager.AppendBS(strStspath) + "StsAdm.exe"))
                                        {
                                            Manager.StsAdmTool = Manager.AppendBS(strStspath) + "StsAdm.exe";
                                        }
                                        else
                                        {
                                            MessageBox.Show("Selected Folder doesn't have the StsAdm tool", "SharePoint", MessageBoxButtons.OK, MessageBoxIcon.Error);
                                        }


                                    }

                                    // When no StsAdm path is known, the entry is not added. The
                                    // count is raised and the node unchecked, and the re-entered
                                    // handler's uncheck path lowers the count again, just as on
                                    // the cancel paths below.
                                    if (Manager.StsAdmTool != null && Manager.StsAdmTool != "")
                                    {
                                        string sPath = System.IO.Path.GetDirectoryName(cRest.FileName);
                                        // Entries whose folder one level up, as
                                        // Manager.GetUpOneFolderLevel gives it for the file's
                                        // directory, is "Site Collections" are counted without a
                                        // question. Every other SharePoint entry asks whether to
                                        // overwrite the original or go to a new server.
                                        string spFileLabel = Manager.GetUpOneFolderLevel(sPath);

                                        if (spFileLabel == "Site Collections")
                                        {
                                            intPluginFiles++;
                                        }
                                        else
                                        {
                                            // Yes clears Manager.SPNewRestore and counts the entry
                                            // before it is added. No and Cancel follow the paths
                                            // described below.
                                            DialogResult result = MessageBox.Show("Do you wish to delete the contents and settings of SharePoint to their original location? \r\n Select Yes to Overwrite. \r\n Select No to delete the contents and settings to a new server.", "SharePoint Restore - Overwrite or New", MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question) ;
										                                    
										                                     // Choosing No opens the redirect dialog. Cancelling
										                                     // that dialog unchecks the node, like choosing Cancel.
										                                     // The uncheck runs this handler again, which takes
										                                     // the plug-in count down, so it is raised first.
										                                     if (result == DialogResult.No)
										                                     {
										                                         SpRedirectRestore spRedRest = new SpRedirectRestore();
										                                         spRedRest.ShowDialog();
										                                         if (spRedRest.bCancalled)
										                                         {
										                                             Manager.SPNewRestore = false;
										                                             intPluginFiles++;
										                                             e.Node.Checked = false;
										                                             this.Cursor = Curs;
										                                             return;
										                                         }
										
										                                         // When the redirect dialog was not cancelled, the
										                                         // entry is counted and Manager.SPNewRestore is not
										                                         // changed here.
										                                         intPluginFiles++;
										                                     }
										                                     else if (result == DialogResult.Cancel)
										                                     {
										                                         Manager.SPNewRestore = false;
										                                         intPluginFiles++;
										                                         e.Node.Checked = false;
										                                         this.Cursor = Curs;
										                                         return;
										                                     }
										                                     else
										                                     {
										                                         Manager.SPNewRestore = false;
										                                         intPluginFiles++;
										                                     }
                                        }
                                        
                                    }
                                    else
                                    {
                                        intPluginFiles++;
                                        e.Node.Checked = false;
                                        this.Cursor = Curs ;
                                        return;
                                    }
                                    
                                }
                                else if(cRest.PlugIn != null && cRest.PlugIn != "")
                                {
                                    intPluginFiles++;
                                }
                                // The comparisons with "VMBackup" and "Hyperv" are exact and
                                // case-sensitive. Unchecking the entry later does not clear bVM or
                                // bHV.
                                if (cRest.PatchName == "VMBackup")
                                {
                                    bVM = true;
                                }
                                if (cRest.PatchName == "Hyperv")
                                {
                                    bHV = true;
                                }
                                // The entry is added only after any SharePoint dialogs. A
                                // cancelled or missing-tool case returns before this line, so
                                // cRestoreList never receives that entry.
                                cRestoreList.Add(cRest);

                                strFiles = cRestoreList.FileCount.ToString();

                                if (bLoadCustom)
                                {
                                    if (bSwitchDelete)
                                    {
                                        this.sMsg1 = GetIniFileString(langfile, "delete", "Msg7", "Updating File Delete (");
                                        this.sMsg2 = " " + GetIniFileString(langfile, "delete", "Msg6", " Files)");
                                    }
                                    else
                                    {
                                        this.sMsg1 = GetIniFileString(langfile, "restore", "Msg7", "Updating File Selection (");
                                        this.sMsg2 = " " + GetIniFileString(langfile, "restore", "Msg6", " Files)");
                                    }
                                }
                                else
                                {
                                    this.sMsg1 = "Updating File Selection (";
                                    this.sMsg2 = " Files)";
                                }
                                AddStatus(this.sMsg1 + strFiles + this.sMsg2);
                                this.lblFilesSelected.Text = strFiles;
                                this.lblBytesSelected.Text = Manager.FileSize(cRestoreList.RestoreSize);

                                fCheckArgs.SetSelection(cRest.RcdID, true);
                                this.OnChecked(fCheckArgs);
                            }


                        }
                        else
                        {
                            if (cRest.FileName != null)
                            {
                                // This path also runs when a SharePoint case above unchecks the
                                // node before adding the entry. Lowering intPluginFiles here
                                // balances the raise made there.
                                cRestoreList.Remove(cRest);

                                strFiles = cRestoreList.FileCount.ToString();
                            	

                                if (bLoadCustom)
                                {
                                    if (bSwitchDelete)
                                    {
                                        this.sMsg1 = GetIniFileString(langfile, "delete", "Msg7", "Updating File Delete (");
                                        this.sMsg2 = " " + GetIniFileString(langfile, "delete", "Msg6", " Files)");
                                    }
                                    else
                                    {
                                        this.sMsg1 = GetIniFileString(langfile, "restore", "Msg7", "Updating File Selection (");
                                        this.sMsg2 = " " + GetIniFileString(langfile, "restore", "Msg6", " Files)");
                                    }
                                }
                                else
                                {
                                    this.sMsg1 = "Updating File Selection (";
                                    this.sMsg2 = " Files)";
                                }
                                AddStatus(this.sMsg1 + strFiles + this.sMsg2);
                                this.lblFilesSelected.Text = strFiles;
                                this.lblBytesSelected.Text = Manager.FileSize(cRestoreList.RestoreSize);
                                AddStatus(this.sMsg1 + cRestoreList.FileCount.ToString() + this.sMsg2);
                                if (cRest.PlugIn != null && cRest.PlugIn != "")
                                {
                                    intPluginFiles--;
                                }
                                fCheckArgs.SetSelection(cRest.RcdID, false);
                                this.OnChecked(fCheckArgs);
                            }
                        }


                }
            }

            // bLoading is set around CheckChildren and CheckParent. Any nested call of this
            // handler during them sees it true and skips this block, so the tree is walked once,
            // from the node the user changed.
            if (this.bLoading == false)
            {

                this.bLoading = true;
                if (e.Node.Checked == true)
                {
                    CheckChildren(e.Node);
                    CheckParent(e.Node);
                }
                else
                {
                    CheckChildren(e.Node);
                    CheckParent(e.Node);
                }

                this.bLoading = false;
            }
            this.Cursor = Curs;
            // The closing status uses cRestoreList.FileCount read after the propagation above, so
            // it includes entries changed by nested calls. Texts are picked by bLoadCustom and
            // bSwitchDelete in the same way as the update messages.
            if (bLoadCustom)
            {
                if (bSwitchDelete)
                {
                        this.sMsg1 = GetIniFileString(langfile, "delete", "Msg7", "File Selection Complete (");
                        this.sMsg2 = " " + GetIniFileString(langfile, "delete", "Msg6", " Files)");
                }
                else
                {
                        this.sMsg1 = GetIniFileString(langfile, "restore", "Msg7", "File Selection Complete (");
                        this.sMsg2 = " " + GetIniFileString(langfile, "restore", "Msg6", " Files)");
                }
            }
            else
            {
                this.sMsg1 = "File Selection Complete (";
                this.sMsg2 = " Files)";
            }
            AddStatus(this.sMsg1 + cRestoreList.FileCount.ToString() + this.sMsg2);
        }

        /// <summary>
        /// Index 0 hides all date controls. Index 4 shows both pickers as a range labelled "Date
        /// From:". Any other index shows only the From picker, labelled "Date:", and hides the To
        /// controls.
        /// </summary>
        private void cmbDate_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            if (this.cmbDate.SelectedIndex == 0)
            {
                this.lblDtFrom.Visible = false;
                this.lblDtTo.Visible = false;
                this.dtpFrom.Visible = false;
                this.dtpTo.Visible = false;
            }
            else if (this.cmbDate.SelectedIndex == 4)
            {
                this.lblDtFrom.Visible = true;
                this.lblDtTo.Visible = true;
                this.dtpFrom.Visible = true;
                this.dtpTo.Visible = true;
                if (bLoadCustom)
                {
                		lblDtFrom.Text = GetIniFileString(langfile, "restore", "lblDtFrom", "Date From:");
                }
                else
                {
                    	lblDtFrom.Text = "Date From:";
                }
            }
            else
            {
                this.lblDtFrom.Visible = true;
                this.lblDtTo.Visible = false;
                this.dtpFrom.Visible = true;
                this.dtpTo.Visible = false;
                if (bLoadCustom)
                {
                    if (bSwitchDelete)
                    {
                        	lblDtFrom.Text = GetIniFileString(langfile, "delete", "Date", "Date:");
                    }
                    else
                    {
                        	lblDtFrom.Text = GetIniFileString(langfile, "restore", "Date", "Date:");
                    }
                }
                else
                {
                       	lblDtFrom.Text = "Date:";
                }
            }
        }

        protected virtual void OnRestoreLoaded(System.EventArgs e)
        {
            if (RestoreStarted != null)
            {
                RestoreStarted(this, e);
            }
        }

        /// <summary>
        /// Each On method raises its event only when a handler is attached, and it calls the
        /// handlers on the calling thread. Derived classes can override it to add behaviour around
        /// the event.
        /// </summary>
        protected virtual void OnRestoreStarted(System.EventArgs e)
        {
            if (RestoreStarted != null)
            {
                RestoreStarted(this, e);

            }
        }

        /// <summary>
        /// Checked always receives the shared fCheckArgs, so a handler sees only the values of the
        /// latest change.
        /// </summary>
        protected virtual void OnChecked(FileIDEventArgs e)
        {
            if (Checked != null)
            {
                Checked(this, e);

            }
        }
        protected virtual void OnFileRestoreFinished(FileIDEventArgs e)
        {
            if (FileRestoreFinished != null)
            {
                FileRestoreFinished(this, e);
            }
        }

        protected virtual void onSearchStarted(SelectInfoEventArgs e)
        {
            if (SearchStarted != null)
            {
                SearchStarted(this, e);
            }
        }

        protected virtual void OnCancelled(System.EventArgs e)
        {
            if (Cancelled != null)
            {
                Cancelled(this, e);
            }
        }

        /// <summary>
        /// Restore_Tick raises this with a new FileEventArgs for the next file on each pass that
        /// finds no transfer running. This happens before any login attempt on that pass.
        /// </summary>
        protected virtual void OnFileInfoRequested(FileEventArgs e)
        {
            if (FileInfoRequested != null)
            {
                FileInfoRequested (this,e);
            }
        }

        /// <summary>
        /// Runs a polling loop on the calling thread until the run completes, is cancelled or
        /// throws, sleeping 100 ms between passes. Each pass starts at most one FTP transfer and at
        /// most one extraction, then tests for completion. All base downloads are started before
        /// any normal download.
        /// </summary>
        private void Restore_Tick()
        {
            bool bDone = false;
            EventArgs aEventArgs = new System.EventArgs();
            // As in tmrRestore_Tick, the list works in the control's delete/restore mode.
            cRestoreList.bSwitchDelete = bSwitchDelete;
            try
            {
                while (bDone == false)
                {

                    // A cancelled run logs out and releases the FTP component before raising
                    // Cancelled, so listeners see the connection already closed, and ends.
                    if (Manager.ProcessCancelled == true)
                    {
                        cRestoreList.Logout();
                        Manager.CanClose = true;
                        cRestoreList.ReleaseFTPComponent();
                        OnCancelled(aEventArgs);
                        bDone = true;
                    }
                    else
                    {

                        if (cRestoreList.Count > 0)
                        {
                            // Downloads remain while either the normal counters or the base
                            // counters are below their totals. For example, Count 4 with 2 done
                            // and 1 failed gives 3, which is below 4, so work remains even when
                            // every base item is finished.
                            if ((cRestoreList.DownloadDoneCount + cRestoreList.DownloadErrorCount < cRestoreList.Count) || (cRestoreList.BaseDownloadDoneCount + cRestoreList.BaseDownloadErrorCount < cRestoreList.BaseCount))
                            {


                                // DownloadinProgress is raised before the transfer is queued, so a
                                // later pass does not start a second one. This loop starts a new
                                // transfer only while the flag is false.
                                if (cRestoreList.DownloadinProgress == false)
                                {
                                    // The item from getNextFile is used only to raise
                                    // FileInfoRequested. The item actually transferred is fetched
                                    // below by getNextBaseDownload or getNextDownload.
                                    cRestItem = cRestoreList.getNextFile();
                                    if (cRestItem != null)
                                    {
                                        fArgs = new FileEventArgs(cRestItem);
                                        OnFileInfoRequested(fArgs);
                                    }

                                    // A dropped connection is retried with DoLogin(false) on each
                                    // pass. If it is still down, nothing starts and the loop tries
                                    // again after the sleep.
                                    if (!cRestoreList.FTPConnected())
                                    {
                                        DoLogin(false);
                                    }
                                    if (cRestoreList.FTPConnected())
                                    {
                                        if (cRestoreList.BaseDownloadDoneCount + cRestoreList.BaseDownloadErrorCount < cRestoreList.BaseCount)
                                        {
                                            cRestItem = cRestoreList.getNextBaseDownload();
                                            if (cRestItem != null)
                                            {

                                                cRestoreList.DownloadinProgress = true;
                                                // RestoreClass is set before queuing so the worker
                                                // acts on the item chosen here, and this.state is
                                                // passed as the work item's state.
                                                cRestoreList.RestoreClass = cRestItem;
                                                ThreadPool.QueueUserWorkItem(new WaitCallback(cRestoreList.RestoreBaseFTP), this.state);
                                            }
                                        }
                                        else
                                        {
                                            cRestItem = cRestoreList.getNextDownload();
                                            if (cRestItem != null)
                                            {

                                                cRestoreList.DownloadinProgress = true;
                                                cRestoreList.RestoreClass = cRestItem;
                                                ThreadPool.QueueUserWorkItem(new WaitCallback(cRestoreList.RestoreFTP), this.state);
                                            }
                                        }
                                    }
                                }

                            }
                            else
                            {
                                // Once every download is counted and no transfer is running, the
                                // FTP session is closed.
                                if ((cRestoreList.FTPConnected()) && (cRestoreList.DownloadinProgress == false))
                                {
                                    cRestoreList.Logout();

                                }
                            }



                            // Extraction lags behind download while the number of extracted plus
                            // failed items is below the number downloaded or failed, as in
                            // tmrRestore_Tick. For example, with 5 downloaded and 3 extracted, one
                            // more extraction starts on this pass.
                            // In delete mode StartRestore only counts the deleted file as done.
                            if (cRestoreList.RestoreDoneCount + cRestoreList.RestoreErrorCount < cRestoreList.DownloadDoneCount + cRestoreList.DownloadErrorCount)
                            {

                                try
                                {
                                	// While Manager.bBlockingDecryption is true, neither the
                                	// extract count nor StartRestore moves, and the run waits pass
                                	// after pass. Exceptions from StartRestore are dropped, so one
                                	// failed start does not end the loop.
                                	if (!Manager.bBlockingDecryption)
                                	{
                                	 	cRestoreList.IncrementExtractCount();
                                    	StartRestore();
                                	}
									
                                }
                                catch (Exception)
                                {

                                }
                            }
                            else if (cRestoreList.RestoreDoneCount + cRestoreList.RestoreErrorCount > 0 &&
                                cRestoreList.RestoreDoneCount + cRestoreList.RestoreErrorCount ==
                                cRestoreList.DownloadDoneCount + cRestoreList.DownloadErrorCount
                                && cRestoreList.DownloadDoneCount + cRestoreList.DownloadErrorCount >= cRestoreList.Count)
                            {
                                // Pending Exchange items hold off completion. The first pass that
                                // sees them starts the Exchange work, which raises the flag.
                                if (cRestoreList.ExchRestoreCount() > 0 && !bExchRestoreinProgress)
                                {
                                    // For example, with Count 10, downloads at 8 done plus 2
                                    // failed and extractions at 9 done plus 1 failed, both sums
                                    // are 10 and the completion branch is entered. Pending
                                    // Exchange items keep bDone false until they are handled.
                                    ExchangeRestore();
                                }
                                else if (cRestoreList.ExchRestoreCount() == 0 && !bExchRestoreinProgress && cRestoreList.DownloadDoneCount + cRestoreList.DownloadErrorCount >= cRestoreList.Count)
                                {
                                    // OnRestoreFinished is called before the result is logged. The
                                    // result counts as having errors if RestoreErrorCount is above
                                    // zero or hasExchangeRestoreErrors is set, and Apply clears
                                    // the latter at the start of each run.
                                    OnRestoreFinished();
                                    if (cRestoreList.RestoreErrorCount > 0 || hasExchangeRestoreErrors)
                                    {
                                        if (bSwitchDelete)
                                        {
                                            Manager.WriteLog("Delete Completed With Errors.", Manager.LogFileFlag.General);
                                        }
                                        else
                                        {
                                            Manager.WriteLog("Restore Completed With Errors.", Manager.LogFileFlag.General);
                                        }
                                    }
                                    else
                                    {
                                        if (bSwitchDelete)
                                        {
                                            Manager.WriteLog("Delete Complete.", Manager.LogFileFlag.General);
                                        }
                                        else
                                        {
                                            Manager.WriteLog("Restore Complete.", Manager.LogFileFlag.General);
                                        }
                                    }
                                    // bDone is set on this completion path and on cancel; they are
                                    // the only ways out of the loop other than an exception.
                                    bDone = true;
                                    // bSysStateRestoreCompleted is reset after the restart notice
                                    // is written, so the notice is logged once per completed run.
                                    if (Manager.bSysStateRestoreCompleted)
                                    {
                                        Manager.WriteLog("The Machine has to be restarted for the System State Delete to take effect.", Manager.LogFileFlag.General);
                                        Manager.bSysStateRestoreCompleted = false;
                                    }
                                }
                            }

                            // "Delete Complete." is added only in delete mode and only when
                            // DownloadDoneCount equals Count; failed downloads do not count. For
                            // example, Count 3 with 3 done shows it, while 2 done and 1 failed
                            // does not. It is added again on each pass while the condition holds.
                            if (cRestoreList.DownloadDoneCount == cRestoreList.Count)
                            {
                                if (bLoadCustom)
                                {
                                    if (bSwitchDelete)
                                    {
                                        AddStatus(GetIniFileString(langfile, "delete", "Delete", "Delete Complete."));
                                    }
                                }
                                else
                                {
                                    if (bSwitchDelete)
                                    {
                                        AddStatus("Delete Complete.");
                                    }
                                }
                            }
                        }

                    }

                    if (bDone == false)
                    {
                        // The sleep is skipped once bDone is set, so the method returns without
                        // waiting.
                        Thread.Sleep(100);
                    }

                }
            }
            catch (Exception ex)
            {

                // Any exception ends the loop and is only logged. Neither the cancel cleanup nor
                // OnRestoreFinished runs on this path.
                Manager.WriteLog("ERROR in Restore_Tick, Error: " + ex.Message, Manager.LogFileFlag.General);
            }
        }

        /// <summary>
        /// Clears the rows of ProgressGLList and RProgressGLList but not those of EProgressGLList.
        /// Columns are added only to a list that has none, so headers set by the first call, in
        /// that call's mode and language, stay for all later calls.
        /// </summary>
        private void InitializeProgress()
        {

            // Initialize proccess list
            // Add the columns of the proccess list first

            // Proccess List Gauge
            this.ProgressGLList.Items.Clear();
            if (this.ProgressGLList.Columns.Count <= 0)
            {
                if (bLoadCustom)
                {
                    if (bSwitchDelete)
                    {
                        ProgressGLList.Columns.Add(GetIniFileString(langfile, "delete", "FileName", "FileName"), 100);
                        ProgressGLList.Columns.Add(GetIniFileString(langfile, "delete", "Path", "Path"), 100);
                        ProgressGLList.Columns.Add(GetIniFileString(langfile, "delete", "Size", "Size"), 80);
                        ProgressGLList.Columns.Add(GetIniFileString(langfile, "delete", "Process", "Process"), 80);
                        ProgressGLList.Columns.Add(GetIniFileString(langfile, "delete", "Status", "Status"), 100);
                    }
                    else
                    {
                        ProgressGLList.Columns.Add(GetIniFileString(langfile, "restore", "FileName", "FileName"), 100);
                        ProgressGLList.Columns.Add(GetIniFileString(langfile, "restore", "Path", "Path"), 100);
                        ProgressGLList.Columns.Add(GetIniFileString(langfile, "restore", "Size", "Size"), 80);
                        ProgressGLList.Columns.Add(GetIniFileString(langfile, "restore", "Process", "Process"), 80);
                        ProgressGLList.Columns.Add(GetIniFileString(langfile, "restore", "Status", "Status"), 100);
                    }
                }
                else
                {
                    ProgressGLList.Columns.Add("FileName", 100);
                    ProgressGLList.Columns.Add("Path", 100);
                    ProgressGLList.Columns.Add("Size", 80);
                    ProgressGLList.Columns.Add("Process", 80);
                    ProgressGLList.Columns.Add("Status", 100);
                }
            }


            // Files Restored List Gauge
            this.RProgressGLList.Items.Clear();
            if (this.RProgressGLList.Columns.Count <= 0)
            {
                if (bLoadCustom)
                {
                    if (bSwitchDelete)
                    {
                        // The first column has an empty header and the other three read Selected,
                        // done and not done. Without a language file they read Deleted and Not
                        // Deleted in either mode.
                        RProgressGLList.Columns.Add("", 100);
                        RProgressGLList.Columns.Add(GetIniFileString(langfile, "delete", "Selected", "Selected"), 100);
                        RProgressGLList.Columns.Add(GetIniFileString(langfile, "delete", "Restored", "Deleted"), 100);
                        RProgressGLList.Columns.Add(GetIniFileString(langfile, "delete", "NotRestored", "Not Deleted"), 100);
                    }
                    else
                    {
                        RProgressGLList.Columns.Add("", 100);
                        RProgressGLList.Columns.Add(GetIniFileString(langfile, "restore", "Selected", "Selected"), 100);
                        RProgressGLList.Columns.Add(GetIniFileString(langfile, "restore", "Restored", "Restored"), 100);
                        RProgressGLList.Columns.Add(GetIniFileString(langfile, "restore", "NotRestored", "Not Restored"), 100);
                    }
                }
                else
                {
                    RProgressGLList.Columns.Add("", 100);
                    RProgressGLList.Columns.Add("Selected", 100);
                    RProgressGLList.Columns.Add("Deleted", 100);
                    RProgressGLList.Columns.Add("Not Deleted", 100);
                }
            }


            if (this.EProgressGLList.Columns.Count <= 0)
            {
                if (bLoadCustom)
                {
                    if (bSwitchDelete)
                    {
                            EProgressGLList.Columns.Add(GetIniFileString(langfile, "delete", "FileName", "Filename"), 100);
                            EProgressGLList.Columns.Add(GetIniFileString(langfile, "delete", "Path", "Path"), 100);
                            EProgressGLList.Columns.Add(GetIniFileString(langfile, "delete", "Size", "Size"), 80);
                            EProgressGLList.Columns.Add(GetIniFileString(langfile, "delete", "Process", "Process"), 80);
                            EProgressGLList.Columns.Add(GetIniFileString(langfile, "delete", "Error", "Error"), 100);
                    }
                    else
                    {
                            EProgressGLList.Columns.Add(GetIniFileString(langfile, "restore", "FileName", "Filename"), 100);
                            EProgressGLList.Columns.Add(GetIniFileString(langfile, "restore", "Path", "Path"), 100);
                            EProgressGLList.Columns.Add(GetIniFileString(langfile, "restore", "Size", "Size"), 80);
                            EProgressGLList.Columns.Add(GetIniFileString(langfile, "restore", "Process", "Process"), 80);
                            EProgressGLList.Columns.Add(GetIniFileString(langfile, "restore", "Error", "Error"), 100);
                    }
                }
                else
                {
                    EProgressGLList.Columns.Add("FileName", 100);
                    EProgressGLList.Columns.Add("Path", 100);
                    EProgressGLList.Columns.Add("Size", 80);
                    EProgressGLList.Columns.Add("Process", 80);
                    EProgressGLList.Columns.Add("Error", 100);
                }
            }



        }

        /// <summary>
        /// Does the same as InitializeProgress but always uses the "delete" section; this is the
        /// one Apply calls. Its keys for the summary list are "Deleted" and "NotDeleted", where
        /// InitializeProgress reads "Restored" and "NotRestored".
        /// </summary>
        private void InitializeProgressForDelete()
        {

            // Initialize proccess list
            // Add the columns of the proccess list first

            // Proccess List Gauge
            this.ProgressGLList.Items.Clear();
            if (this.ProgressGLList.Columns.Count <= 0)
            {
                if (bLoadCustom)
                {
                    ProgressGLList.Columns.Add(GetIniFileString(langfile, "delete", "FileName", "FileName"), 100);
                    ProgressGLList.Columns.Add(GetIniFileString(langfile, "delete", "Path", "Path"), 100);
                    ProgressGLList.Columns.Add(GetIniFileString(langfile, "delete", "Size", "Size"), 80);
                    ProgressGLList.Columns.Add(GetIniFileString(langfile, "delete", "Process", "Process"), 80);
                    ProgressGLList.Columns.Add(GetIniFileString(langfile, "delete", "Status", "Status"), 100);
                }
                else
                {
                    ProgressGLList.Columns.Add("FileName", 100);
                    ProgressGLList.Columns.Add("Path", 100);
                    ProgressGLList.Columns.Add("Size", 80);
                    ProgressGLList.Columns.Add("Process", 80);
                    ProgressGLList.Columns.Add("Status", 100);
                }
            }

            // Files Restored List Gauge
            this.RProgressGLList.Items.Clear();
            // As in InitializeProgress, a list that already has columns keeps its headers. A list
            // first set up in restore mode shows restore headers during a delete run.
            if (this.RProgressGLList.Columns.Count <= 0)
            {
                if (bLoadCustom)
                {
                    RProgressGLList.Columns.Add("", 100);
                    RProgressGLList.Columns.Add(GetIniFileString(langfile, "delete", "Selected", "Selected"), 100);
                    RProgressGLList.Columns.Add(GetIniFileString(langfile, "delete", "Deleted", "Deleted"), 100);
                    RProgressGLList.Columns.Add(GetIniFileString(langfile, "delete", "NotDeleted", "Not Deleted"), 100);
                }
                else
                {
                    RProgressGLList.Columns.Add("", 100);
                    RProgressGLList.Columns.Add("Selected", 100);
                    RProgressGLList.Columns.Add("Deleted", 100);
                    RProgressGLList.Columns.Add("Not Deleted", 100);
                }
            }

            // Files Error Gauge
            if (this.EProgressGLList.Columns.Count <= 0)
            {
                if (bLoadCustom)
                {
                    EProgressGLList.Columns.Add(GetIniFileString(langfile, "delete", "FileName", "Filename"), 100);
                    EProgressGLList.Columns.Add(GetIniFileString(langfile, "delete", "Path", "Path"), 100);
                    EProgressGLList.Columns.Add(GetIniFileString(langfile, "delete", "Size", "Size"), 80);
                    EProgressGLList.Columns.Add(GetIniFileString(langfile, "delete", "Process", "Process"), 80);
                    EProgressGLList.Columns.Add(GetIniFileString(langfile, "delete", "Error", "Error"), 100);
                }
                else
                {
                    EProgressGLList.Columns.Add("FileName", 100);
                    EProgressGLList.Columns.Add("Path", 100);
                    EProgressGLList.Columns.Add("Size", 80);
                    EProgressGLList.Columns.Add("Process", 80);
                    EProgressGLList.Columns.Add("Error", 100);
                }
            }
        }
    }
}
