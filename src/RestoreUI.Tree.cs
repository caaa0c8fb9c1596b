/*
 * Builds and manages the tree of backed-up items that the user picks for delete or restore, and
 * connects to the FTP server that holds them. Worker threads call DelegateAddItem, which marshals
 * AddItem onto the UI thread. AddItem splits each backslash path into nested nodes, using
 * GetChild, FindByText and CustomIcon, and stores a cRestore or colRestore in each node's Tag.
 * SelectedNodes later gathers the checked leaves into cRestoreList. CheckParent and CheckChildren
 * keep check marks consistent. LoadControls and FTPParameters must fill the settings and server
 * list before DoLogin and CurrentServer share the failover index, and Clear resets the tree
 * together with the static colRestore counters.
 */
namespace Delete.UIControls
{

	public partial class RestoreUI : System.Windows.Forms.UserControl
	{
		
		/// <summary>
		/// Resets the selection tree, restore list, labels and progress lists, and re-enables the
		/// buttons. It then writes the last run's totals from the static colRestore fields into the
		/// "Files" and "Bytes" rows and posts a completion or cancel status. The counters are
		/// blanked only at the end, after they have been shown.
		/// </summary>
		private void Clear()
		{
			Manager.WriteLog("Calling ClearFileselection()...");
			this.tvwSelection.Nodes.Clear();
			cRestoreList.Clear();
			this.lblFilesSelected.Text = "";
			this.lblBytesSelected.Text = "";
			this.EProgressGLList.Items.Clear();
			this.RProgressGLList.Items.Clear();
			this.btnRestore.Enabled = true;
			this.btnAdd.Enabled = true;
			this.btnSearch.Enabled = true;
			this.btnRestore.Text = "Start Delete";
			this.tvwSelection.Enabled = true;
			
			foreach (System.Windows.Forms.TreeNode tNode in tvwSelection.Nodes) {
				tNode.TreeView.Enabled = true;
			}
			
			GlacialComponents.Controls.GLItem ProgressItem = null;
			{
				System.Collections.ArrayList alRemoveSub = new System.Collections.ArrayList();

				GlacialComponents.Controls.GLItemCollection glItem = this.ProgressGLList.Items;
				if (alRemoveSub.Count > 0) {
					foreach (GlacialComponents.Controls.GLItem node in alRemoveSub) {
						this.ProgressGLList.Items.Remove(node);
					}
				}

				glItem = this.RProgressGLList.Items;
				// When the selected-file text equals the deleted-file text, the selected-byte text
				// is overwritten with the deleted-byte text, so the two byte columns match. For
				// example, if both file fields read "12", the deleted byte count is shown as
				// selected too.
				if (colRestore.sFileSelected == colRestore.bFileDeleted) {
					colRestore.sByteSelected = colRestore.bByteDeleted;
				}

				foreach (GlacialComponents.Controls.GLItem temp in glItem) {
					ProgressItem = temp;

					if (ProgressItem.Text == "Files") {
						ProgressItem.SubItems[1].Text = colRestore.sFileSelected;
						// In delete mode both figures come from colRestore text. In restore mode
						// column 2 shows the done count and column 3 the error count from
						// cRestoreList.
						if (bSwitchDelete) {
							ProgressItem.SubItems[2].Text = colRestore.bFileDeleted;
						} else {
							ProgressItem.SubItems[2].Text = cRestoreList.RestoreDoneCount.ToString();
							ProgressItem.SubItems[3].Text = cRestoreList.RestoreErrorCount.ToString();
						}
					} else if (ProgressItem.Text == "Bytes") {
						ProgressItem.SubItems[1].Text = colRestore.sByteSelected;
						if (bSwitchDelete) {
							ProgressItem.SubItems[2].Text = colRestore.bByteDeleted;
						} else {
							ProgressItem.SubItems[2].Text = Manager.FileSize(cRestoreList.RestoredSize);
							ProgressItem.SubItems[3].Text = Manager.FileSize(cRestoreList.NotRestoredSize);
						}
					}
				}
				// RProgressGLList was emptied at the start of this method, so this branch rebuilds
				// the two rows with the same values, without the third column.
				if (glItem.Count == 0) {
					ProgressItem = this.RProgressGLList.Items.Add("Files");
					ProgressItem.SubItems[1].Text = colRestore.sFileSelected;
					if (bSwitchDelete) {
						ProgressItem.SubItems[2].Text = colRestore.bFileDeleted;
					} else {
						ProgressItem.SubItems[2].Text = cRestoreList.RestoreDoneCount.ToString();
					}

					ProgressItem = this.RProgressGLList.Items.Add("Bytes");
					ProgressItem.SubItems[1].Text = colRestore.sByteSelected;
					if (bSwitchDelete) {
						ProgressItem.SubItems[2].Text = colRestore.bByteDeleted;
					} else {
						ProgressItem.SubItems[2].Text = Manager.FileSize(cRestoreList.RestoredSize);
					}
				}

				//Update The Status Text
				if (bLoadCustom) {
					if (bSwitchDelete) {
						AddStatus(GetIniFileString(this.langfile, "delete", "Msg3", "Delete Completed."));
						this.btnRestore.Enabled = true;
					} else {
						AddStatus(GetIniFileString(this.langfile, "restore", "Msg3", "Restore Completed."));
					}
				} else {
					if (!cancelflg) {
						if (bSwitchDelete) {
							AddStatus("Delete Completed.");
							this.btnRestore.Enabled = true;
						}
					} else {
						AddStatus("operation cancelled by  the user.");
						this.btnRestore.Enabled = true;
						EnableControls(true);
					}
				}
			}
			// These fields are static on colRestore and shared by every caller, so they are
			// blanked here so the next run starts from empty text and zero compressed size.
			colRestore.sFileSelected = "";
			colRestore.sByteSelected = "";
			colRestore.bFileDeleted = "";
			colRestore.bByteDeleted = "";
			colRestore.bFileNotDeleted = "";
			colRestore.bByteNotDeleted = "";
			colRestore.sdblCompSize = 0;
		}

		#region "Form Handling Functions"

		//Form Functions
		private void LoadControls()
		{
			// Reads all settings from the local-machine registry subkey, then names the log file
			// and fills the redirect labels. Any exception that escapes the inner blocks is only
			// logged.
			Manager.WriteLog("Loading Controls...", (int)Manager.Log_Level.Log_Standard);
			try {
				// Runs first because bSwitchDelete, set by these settings, decides below whether
				// redirect labels are shown.
				this.LoadSwitchDeleteSettings();
				Microsoft.Win32.RegistryKey objRegEdit = default(Microsoft.Win32.RegistryKey);
				objRegEdit = Microsoft.Win32.Registry.LocalMachine;
				Microsoft.Win32.RegistryKey objSubKey = default(Microsoft.Win32.RegistryKey);
				// OpenSubKey returns null when the key is absent. The first GetValue then throws,
				// and the catch below sets the retry count to 5 and skips every later step of the
				// block, including the binds and CleanUp.
				objSubKey = objRegEdit.OpenSubKey("Software\\FennoVik, Inc.\\Remote Backup\\Settings");
				string sLogFolder = System.AppDomain.CurrentDomain.BaseDirectory;
				intDownloadRetryCount = 10;

				try {
					bool isVista = objSubKey.GetValue("IsVista", "false").ToString().ToLower().EndsWith("true");
					bool DisableNewFolder = objSubKey.GetValue("DisableNewFolder", "false").ToString().ToLower().EndsWith("true");

					sLogFolder = objSubKey.GetValue("LogFolder", sLogFolder).ToString();
					// Convert.ToInt32 of a missing value (null) yields 0, so an absent LogLevel
					// gives level 0. A missing RetryDownload gives 5.
					Manager.LogLevel = System.Convert.ToInt32(objSubKey.GetValue("LogLevel"));
					intDownloadRetryCount = System.Convert.ToInt32(objSubKey.GetValue("RetryDownload", 5));

					strRedirect = objSubKey.GetValue("RestoreFolder", "").ToString();

					// A missing ClientDB value makes ToString throw. Control then jumps to the
					// catch below, leaving _DBPath and the later settings unset.
					string sDBPath = objSubKey.GetValue("ClientDB").ToString();
                    _DBPath = System.IO.Path.Combine(sDBPath, "backup.mdb");

					//set the path for ICON from db path.
					string sIconPath = System.IO.Path.Combine(sDBPath, "rbicon.ico");
					if (System.IO.File.Exists(sIconPath)) {
						new System.Drawing.Icon(sIconPath);
					}

					// and DBETC
					try {
						// A DBType value that cannot be converted falls back to type 0 instead of
						// aborting the settings load.
						this.intDBType = System.Convert.ToInt32(objSubKey.GetValue("DBType"));
					} catch (System.Exception ex) {
						this.intDBType = 0;
					}

					// Convert.ToString turns a missing value into an empty string rather than
					// throwing, so these four fields are never null.
					sDBDatabase = System.Convert.ToString(objSubKey.GetValue("DBName"));
					sDBServer = System.Convert.ToString(objSubKey.GetValue("DBServer"));
					sDBUser = System.Convert.ToString(objSubKey.GetValue("DBUser"));
					sDBPass = System.Convert.ToString(objSubKey.GetValue("DBPass"));
					try {
						// Only a culture other than "English US" looks up a language file, and
						// bLoadCustom becomes true only if that file exists. A missing Culture
						// value throws, and the inner catch leaves the language settings
						// untouched.
						this.gCulture = objSubKey.GetValue("Culture").ToString();
						if ((this.gCulture != null) && this.gCulture != "English US") {
							this.langfile = this.GetLangFilePath(this.gCulture);
							if (this.langfile != null && System.IO.File.Exists(this.langfile))
							{
								bLoadCustom = true;
							}
							else
							{
								bLoadCustom = false;
							}
						}

						if (this.bLoadCustom) {
							Manager.WriteLog("Loading Customized Text :(5)");
							LoadCustomizedText();
						}
					} catch (System.Exception objCultureEx) {
						// Do Nothing
					}

					// These run only when every registry read above succeeded.
					this.BindDateSearch();
					this.BindBackupLocation();
					this.CleanUp();
				} catch (System.Exception ex) {
					intDownloadRetryCount = 5;
				}

				//define Local Log filename
				string sTimeStringNow = null;
				// File name is month, day, four-digit year, 24-hour hour, minute and second, each
				// padded to at least two digits, then ".log", all taken from separate DateTime.Now
				// reads.
				sTimeStringNow = System.DateTime.Now.Month.ToString("00") + System.DateTime.Now.Day.ToString("00") + System.DateTime.Now.Year.ToString("00") + System.DateTime.Now.Hour.ToString("00") + System.DateTime.Now.Minute.ToString("00") + System.DateTime.Now.Second.ToString("00") + ".log";
				Manager.LogFile = System.IO.Path.Combine(sLogFolder, "DeleteLog_" + sTimeStringNow);
				lblRedirect.Text = "";
				this.txtRedirectLocation.Text = "";
				// Redirect labels are filled only in restore mode. In delete mode both stay blank.
				if (!bSwitchDelete) {
					if (strRedirect == "") {
						string strRedirectOrigLocation = null;
						if (this.bLoadCustom) {
							strRedirectOrigLocation = GetIniFileString(this.langfile, "restore", "lblRedirect", "Restore to: Original Location");
							this.lblRedirect.Text = strRedirectOrigLocation;
							this.txtRedirectLocation.Text = GetIniFileString(this.langfile, "restore", "txtRedirectLocation", "Original Location");
						} else {
							this.lblRedirect.Text = "Restore to: Original Location";
							this.txtRedirectLocation.Text = "Original Location";
						}
					} else {
						this.txtRedirectLocation.Text = strRedirect;
						// A path longer than 40 characters is shown as its first 19 characters
						// plus "...", with the full path in the tooltip. A 50-character folder
						// therefore shows 19 characters then "...".
						if (strRedirect.Length > 40) {
							if (this.bLoadCustom) {
								this.lblRedirect.Text = GetIniFileString(this.langfile, "restore", "RestoreTo", "Restore to: ") + strRedirect.Substring(0, 19) + "...";
								this.lblRedirect.ToolTipText = strRedirect;
							} else {
								this.lblRedirect.Text = "Restore to: " + strRedirect.Substring(0, 19) + "...";
								this.lblRedirect.ToolTipText = strRedirect;
							}
						} else {
							if (this.bLoadCustom) {
								this.lblRedirect.Text = GetIniFileString(this.langfile, "restore", "RestoreTo", "Restore to: ") + strRedirect;
							} else {
								this.lblRedirect.Text = "Restore to: " + strRedirect;
							}
						}
					}
				}

				// Clears the status label after loading.
				this.AddStatus("");
			} catch (System.Exception ex) {
				Manager.WriteLog("LoadControls - " + ex.Message.ToString(), (int)Manager.Log_Level.Log_Standard);
			}
		}

		/// <summary>
		/// Returns the server to use from the semicolon-separated strFTPURL, keeping its place in
		/// miFailsafeIX and mIPArray. It returns null when no URL is set. Example with "a;b": the
		/// first call returns "a", a failsafe call returns "b", and another failsafe call moves the
		/// index to 2, which is at least the count 2, so it resets to 0 and returns null.
		/// </summary>
		private string CurrentServer(bool bFailsafe)
		{
			string strCurServer = null;
			if (((strFTPURL != null)) && strFTPURL != "") {
				// Index 0 without failsafe counts as a first call. It re-splits the list, so
				// DoLogin resets the index before calling.
				if (miFailsafeIX == 0 && bFailsafe == false) {
					//First time
					mIPArray = strFTPURL.Split(';');
					miFailsafeCount = mIPArray.Length;

					if (strFTPURL.IndexOf(";") > 0) {
						strCurServer = mIPArray.GetValue(miFailsafeIX).ToString();
					} else {
						strCurServer = strFTPURL;
					}
				} else if (bFailsafe) {
					miFailsafeIX += 1;
					if (miFailsafeIX >= miFailsafeCount) {
						miFailsafeIX = 0;
						//Reset to prime FTPURL
						strCurServer = null;
					} else {
						strCurServer = mIPArray.GetValue(miFailsafeIX).ToString();
					}
				} else {
					//Retry
					strCurServer = mIPArray.GetValue(miFailsafeIX).ToString();
				}
			}
			return strCurServer;
		}

		/// <summary>
		/// Tries to connect until ConnectToServer succeeds or a break leaves the loop, and returns
		/// whether it connected. bPrompt chooses between message boxes that let the user choose and
		/// status-only messages with automatic decisions.
		/// </summary>
		public bool DoLogin(bool bPrompt)
		{
			//Do Login 
			string strIP = null;
			string strPort = null;
			string strMsg = null;
			string strNewURL = null;
			string[] strAdd = null;
			bool status = false;

			// Resetting the index makes the CurrentServer(false) call below start again from the
			// first configured server.
			miFailsafeIX = 0;
			this.cRestoreList.SetFtpProperties();
			this.AddStatus("Connecting to server...");
			Manager.WriteLog("CALLING DoLogin()...");

			strNewURL = CurrentServer(false);
			while (!status) {
				if (((strNewURL != null)) && strNewURL != "") {
					// A "host:port" entry is split, so "server:2121" gives host "server" and port
					// "2121". Entries without a colon, or a null address, use strFTPPort.
					if (strNewURL.IndexOf(":") > 0) {
						strAdd = strNewURL.Split(':');
						if (strAdd.Length > 0) {
							strIP = strAdd.GetValue(0).ToString();
							strPort = strAdd.GetValue(1).ToString();
						}
					} else {
						strIP = strNewURL;
						strPort = strFTPPort;
					}
				} else {
					strIP = strNewURL;
					strPort = strFTPPort;
				}

				this.AddStatus("Connecting to server..." + strIP);
				Manager.WriteLog("Connecting to Server, Address: " + strIP + " ,Port: " + strPort, (int)Manager.Log_Level.Log_Standard);
				status = this.cRestoreList.ConnectToServer(strIP, System.Convert.ToInt32(strPort));

				Manager.WriteLog("Connected  to server, Result : " + status, (int)Manager.Log_Level.Log_Standard);
				Manager.WriteLog("Selected location(s) for delete : " + Manager.BackupLocation.ToUpper(), (int)Manager.Log_Level.Log_Standard);
				// The flag is cleared after every connection attempt.
				Manager.bDependentFileExist = false;

				if (!status) {
					string sFailSafeURL = null;
					// Called before the error is examined, so the index moves on every failure.
					// With servers "a;b", failing on "a" and choosing No retries "a". A second
					// failure then wraps the index and returns null, which leads to the
					// no-failsafe prompt.
					sFailSafeURL = CurrentServer(true);

					// A refused login (reply 530) is not retried.

					if (this.cRestoreList.FtpError.Contains("Response: 530")) {
						if (bPrompt) {
							System.Windows.Forms.MessageBox.Show(this.cRestoreList.FtpError, "Connection Failed");
						} else {
							this.AddStatus(this.cRestoreList.FtpError);
						}
						break;
					}
					// This is for FailSafe

					if (((sFailSafeURL != null))) {
						strMsg = "Failed to establish connection to the server, Error: " + this.cRestoreList.FtpError + "\n";
						strMsg = strMsg + "Would you like to connect to the next configured server? \n\n";
						strMsg = strMsg + "Select Yes to connect to the next configured server, \n";
						strMsg = strMsg + "Select No to try the connection again to the current server\n";
						strMsg = strMsg + "Select Cancel to stop connecting to the server";

						if (bPrompt) {
							System.Windows.Forms.DialogResult drAnswer = System.Windows.Forms.MessageBox.Show(strMsg, "Connection Failed", System.Windows.Forms.MessageBoxButtons.YesNoCancel);
							if (drAnswer == System.Windows.Forms.DialogResult.Yes) {
								strNewURL = sFailSafeURL;
							} else if (drAnswer == System.Windows.Forms.DialogResult.Cancel) {
								break;
							}
						} else {
							this.AddStatus(this.cRestoreList.FtpError);

							strNewURL = sFailSafeURL;
						}
					} else {
						// No failsafe
						if (this.bLoadCustom) {
							if (bSwitchDelete) {
								strMsg = GetIniFileString(this.langfile, "restore", "Msg0", "Failed to establish connection to the server, Error: ") + this.cRestoreList.FtpError + "\n";
								strMsg += GetIniFileString(this.langfile, "restore", "Msg1", "Would you like to try the connection again? \n");
							}
						} else {
							strMsg = "Failed to establish connection to the server, Error: " + this.cRestoreList.FtpError + "\n";
							strMsg = strMsg + "Would you like to try the connection again? \n";
						}
						// Without a failsafe server, only a prompted Yes retries. The unprompted
						// path stops after one failure.
						if (bPrompt) {
							if (System.Windows.Forms.MessageBox.Show(strMsg, "Connection Failed", System.Windows.Forms.MessageBoxButtons.YesNo) == System.Windows.Forms.DialogResult.No) {
								break;
							}
						} else {
							this.AddStatus(this.cRestoreList.FtpError);
							break;
						}
					}
				}
			}

			// The final connected or failed message is skipped when cancelflg is set.
			if (!cancelflg) {
				if (status) {
					this.AddStatus("Connected to server");
				} else {
					this.AddStatus("Failed to connect to server");
				}
			}
			return status;
		}

		/// <summary>
		/// Copies credentials, reference paths and local-transfer settings into both cRestoreList
		/// and the static Manager, so both work from the same values. DoLogin relies on strFTPURL
		/// and strFTPPort set here. The CS backup folder is looked up through GetLocalBackupPath,
		/// whose return value enables CS backup.
		/// </summary>
		public void FTPParameters(string sUser, string sPass, string sURL, string sPort, string sAccount, string sRefpath, string sPatchRefPath, bool bLocalTransfer, string sLocalTransferPath)
		{
			cRestoreList.FTPUser = sUser;
			cRestoreList.FTPPass = sPass;
			cRestoreList.FTPAccount = sAccount;
			strFTPURL = sURL;
			strFTPPort = sPort;
			strRefpath = sRefpath;
			strPatchRefPath = sPatchRefPath;
			cRestoreList.RefPath = sRefpath;
			cRestoreList.PatchRefPath = sPatchRefPath;
			bool bCSBackup = false;
			string csBackupDir = "";
			bCSBackup = this.GetLocalBackupPath(ref csBackupDir, "CS");
			cRestoreList.LocalBackup = bLocalTransfer;
			cRestoreList.LocalBackupDir = sLocalTransferPath;
			cRestoreList.CSBackup = bCSBackup;
			cRestoreList.CSBackupDir = csBackupDir;
			Manager.RefPath = sRefpath;
			Manager.PatchRefPath = sPatchRefPath;
			Manager.LocalBackup = bLocalTransfer;
			Manager.LocalBackupDir = sLocalTransferPath;
			Manager.CSBackup = bCSBackup;
			Manager.CSBackupDir = csBackupDir;
		}

		public void AddBackupset(string strBackupset)
		{
			// Items are appended in call order, and setDefaultBackupSet later matches against
			// their text.
			this.cmbBackupset.Items.Add(strBackupset);
		}

		/// <summary>
		/// Selects the first combo item whose text equals sSetName exactly. A null or empty name,
		/// or no match, leaves the current selection. Errors are swallowed.
		/// </summary>
		public void setDefaultBackupSet(string sSetName)
		{
			try {
				if (sSetName != null) {
					if (!string.IsNullOrEmpty(sSetName)) {
						for (int ix = 0; ix <= this.cmbBackupset.Items.Count - 1; ix++) {
							if (this.cmbBackupset.Items[ix].ToString() == sSetName) {
								this.cmbBackupset.SelectedIndex = ix;
								break;
							}
						}
					}
				}
			} catch (System.Exception ex) {
			}
		}

		/// <summary>
		/// bLeast sets the earliest allowed date of the From picker, and otherwise the latest.
		/// ToDate below does the same for the To picker.
		/// </summary>
		public void FromDate(System.DateTime dtFrom, bool bLeast)
		{
			if (bLeast)
				this.dtpFrom.MinDate = dtFrom;
			else
				this.dtpFrom.MaxDate = dtFrom;
		}

		public void ToDate(System.DateTime dtTo, bool bLeast)
		{
			if (bLeast)
				this.dtpTo.MinDate = dtTo;
			else
				this.dtpTo.MaxDate = dtTo;
		}

		/// <summary>
		/// strStatus must not be null, since its Length is read. Text longer than 60 characters is
		/// cut to 60 and the full text goes to the tooltip. Shorter text leaves the tooltip from an
		/// earlier long message in place. Nothing is shown in silent mode.
		/// </summary>
		public void AddStatus(string strStatus)
		{
			string strNewText = null;
			if (!bSilentInterface) {
				if (strStatus.Length > 60) {
					strNewText = strStatus.Substring(0, 60);
					this.lblStatus.ToolTipText = strStatus;
				} else {
					strNewText = strStatus;
				}
				this.lblStatus.Text = strNewText;
			}
		}

		public void AddThreadStatus(string strStatus)
		{
			// Forwards on the calling thread, with no Invoke.
			AddStatus(strStatus);
		}

		//Add Treebranch
		public void DelegateAddItem(string strRootNode, string strNode, cRestore cRest)
		{
			// Invoke runs AddItem on the thread that owns the control and blocks the worker until
			// it returns, since tree nodes may only be changed on that thread.
			AddItemDelegate objItemDelegate = new AddItemDelegate(this.AddItem);
			object[] objAddDelarr = {
				strRootNode,
				strNode,
				cRest
			};
			Invoke(objItemDelegate, objAddDelarr);
		}

		/// <summary>
		/// Adds one backed-up item as a chain of nodes under its root. Each node's Name is its path
		/// key with a trailing backslash. Example: root "C:\" and node "C:\Data\a.txt" give root
		/// "C:" with key "C:\", then "Data" with key "C:\Data\", then "a.txt" with key
		/// "C:\Data\a.txt\". The last node's Tag receives cRest. Any failure is shown in a message
		/// box.
		/// </summary>
		public void AddItem(string strRootNode, string strNode, cRestore cRest)
		{
			string strContRoot = "";
			string strContNode = "";
			string strNodeChild = null;
			string strRootAbsPath = "";
			System.Windows.Forms.TreeNode tnnode = null;
			System.Windows.Forms.TreeNode tnParent = null;
			int intDelimPos1 = 0;
			int intDelimPos2 = 0;
			int intNodeIconType = 0;
			//Default Node Image
			cRestore cRestHolder = new cRestore(false);
			colRestore ColRest = new colRestore();
			Manager.WriteLog("Calling - Additem Method....", (int)Manager.Log_Level.Log_Trace);
			try {
				// Entries containing this marker text are ignored entirely.
				if (strNode.Contains("Permission Files:\\p@") == false) {
					if (strRootNode.EndsWith("\\")) {
						strContRoot = strRootNode.Substring(0, (strRootNode.Length) - 1);
					} else {
						strContRoot = strRootNode;
					}
					if (strNode.EndsWith("\\")) {
						strContNode = strNode.Substring(0, (strNode.Length) - 1);
					} else {
						strContNode = strNode;
					}
					// Root lookup matches the root text before the first backslash of strRootNode.
					tnParent = this.FindByText(strContRoot, strRootNode, true, null);
					strRootAbsPath = strContRoot + "\\";
					// A missing root is created with an image index chosen by its name. The
					// "Exchange Server" root gets a colRestore tag and other roots get a
					// cRestore(false) placeholder.
					if (tnParent == null) {
						if (strContRoot == "System State") {
							tnParent = this.tvwSelection.Nodes.Add(strRootAbsPath, strContRoot, 3, 3);
						} else if (strContRoot == "Active Directory") {
							tnParent = this.tvwSelection.Nodes.Add(strRootAbsPath, strContRoot, 4, 4);
						} else if (strContRoot == "SQL Server") {
							tnParent = this.tvwSelection.Nodes.Add(strRootAbsPath, strContRoot, 5, 5);
						} else if (strContRoot == "SharePoint") {
							tnParent = this.tvwSelection.Nodes.Add(strRootAbsPath, strContRoot, 14, 14);
						} else if (strContRoot == "Exchange Server") {
							tnParent = this.tvwSelection.Nodes.Add(strRootAbsPath, strContRoot, 6, 6);
						} else {
							tnParent = this.tvwSelection.Nodes.Add(strRootAbsPath, strContRoot) as System.Windows.Forms.TreeNode;
						}
						if (strContRoot == "Exchange Server") {
							tnParent.Tag = ColRest;
						} else {
							tnParent.Tag = cRestHolder;
						}
					}
					// Roots are expanded, except roots whose text contains VMware or Hyper-V,
					// which are collapsed again.
					tnParent.Expand();
					if (strContRoot.Contains("VMware")) {
						tnParent.Collapse();
					} else if (strContRoot.Contains("Hyper-V")) {
						tnParent.Collapse();
					}
					intDelimPos2 = strContRoot.Length;
					strNodeChild = strContNode;
					// The text before the first backslash is the root and is skipped. The loop
					// handles each later segment, with GetChild reading the segment after the
					// current backslash.
					intDelimPos1 = strNodeChild.IndexOf("\\");
					if (intDelimPos1 > 0) {
						while (intDelimPos1 > 0) {
							intDelimPos2 = intDelimPos1;
							strNodeChild = GetChild(strContNode, intDelimPos1 - 1);
							if (strNodeChild != null) {
								strRootAbsPath = strRootAbsPath + strNodeChild + "\\";
								// With a parent given, FindByText searches only that parent's
								// direct children. On a miss it returns the parent itself, never
								// null.
								tnnode = this.FindByText(strNodeChild, strRootAbsPath, false, tnParent);
								if (tnnode == null) {
									// CustomIcon code 1 uses image 1 with selected image 2, and
									// code 12 uses image key "ini". Other codes use the same index
									// for both images. Codes 7 to 11 get the shared colRestore
									// tag, and all others get the placeholder.
									intNodeIconType = CustomIcon(strContRoot, strNodeChild, strRootAbsPath);
									if (intNodeIconType == 1) {
										tnnode = tnParent.Nodes.Add(strRootAbsPath, strNodeChild, 1, 2);
									} else if (intNodeIconType == 12) {
										tnnode = tnParent.Nodes.Add(strRootAbsPath, strNodeChild, "ini");
									} else {
										tnnode = tnParent.Nodes.Add(strRootAbsPath, strNodeChild, intNodeIconType, intNodeIconType);
									}
									if (intNodeIconType > 6 && intNodeIconType < 12) {
										tnParent.Tag = ColRest;
										tnnode.Tag = ColRest;
									} else {
										tnParent.Tag = cRestHolder;
										tnnode.Tag = cRestHolder;
									}
									tnParent = tnnode;
								} else {
									// A found node counts as a match only if its FullPath equals
									// the key without the trailing backslash. Otherwise a new
									// child with the same text is added, so a miss on which
									// FindByText returned the parent leads here.
									if (tnnode.FullPath == Manager.UnAppendBS(strRootAbsPath)) {
										tnParent = tnnode;
									} else {
										intNodeIconType = CustomIcon(strContRoot, strNodeChild, strRootAbsPath);
										if (intNodeIconType == 1) {
											tnParent = (System.Windows.Forms.TreeNode)tnParent.Nodes.Add(strRootAbsPath, strNodeChild, 1, 2);
										} else if (intNodeIconType == 12) {
												tnParent = (System.Windows.Forms.TreeNode)tnParent.Nodes.Add(strRootAbsPath, strNodeChild, "ini");
										} else {
											tnParent = (System.Windows.Forms.TreeNode)tnParent.Nodes.Add(strRootAbsPath, strNodeChild, intNodeIconType, intNodeIconType);
										}
										if (intNodeIconType > 6 && intNodeIconType < 12) {
											tnParent.Tag = ColRest;
										} else {
											tnParent.Tag = cRestHolder;
										}
									}
								}
							}
							intDelimPos1 = strContNode.IndexOf("\\", intDelimPos2 + 1);
						}
					} else {
						// A node path without backslashes becomes a single child directly under
						// the root.
						strNodeChild = strNode;
						strRootAbsPath = strRootAbsPath + strNodeChild + "\\";
						tnnode = this.FindByText(strNodeChild, strRootAbsPath, false, tnParent);
						if (tnnode == null) {
							intNodeIconType = CustomIcon(strContRoot, strNodeChild, strRootAbsPath);
							if (intNodeIconType == 1) {
								tnnode = tnParent.Nodes.Add(strRootAbsPath, strNodeChild, 1, 2);
							} else if (intNodeIconType == 12) {
								tnnode = tnParent.Nodes.Add(strRootAbsPath, strNodeChild, "ini");
							} else {
								tnnode = tnParent.Nodes.Add(strRootAbsPath, strNodeChild, intNodeIconType, intNodeIconType);
							}

							if (intNodeIconType > 6 && intNodeIconType < 12) {
								tnnode.Tag = ColRest;
							} else {
								tnnode.Tag = cRestHolder;
							}
							tnParent = tnnode;
						} else if (tnnode.FullPath == Manager.UnAppendBS(strRootAbsPath)) {
							tnParent = tnnode;
						} else {
							intNodeIconType = CustomIcon(strContRoot, strNodeChild, strRootAbsPath);
							if (intNodeIconType == 1) {
								tnParent = (System.Windows.Forms.TreeNode)tnParent.Nodes.Add(strRootAbsPath, strNodeChild, 1, 2);
							} else if (intNodeIconType == 12) {
								tnParent = (System.Windows.Forms.TreeNode)tnParent.Nodes.Add(strRootAbsPath, strNodeChild, "ini");
							} else {
								tnParent = (System.Windows.Forms.TreeNode)tnParent.Nodes.Add(strRootAbsPath, strNodeChild, intNodeIconType, intNodeIconType);
							}
							if (intNodeIconType > 6 && intNodeIconType < 12) {
								tnParent.Tag = ColRest;
							} else {
								tnParent.Tag = cRestHolder;
							}
						}
					}

					// tnParent is now the deepest node. If code 1 comes back for its text, its
					// images become index 12. Codes 6 to 11 append cRest to the node's colRestore,
					// and a Tag of another type makes the cast throw, so the entry is only logged.
					// For all other codes the Tag is replaced by cRest, which SelectedNodes reads
					// later.
					if ((tnParent != null)) {
						intNodeIconType = CustomIcon(strContRoot, tnParent.Text, strRootAbsPath);
						if (intNodeIconType == 1) {
							tnParent.ImageIndex = 12;
							tnParent.SelectedImageIndex = 12;
						}

						if (intNodeIconType >= 6 && intNodeIconType < 12) {
							try {
								ColRest = (colRestore)tnParent.Tag;
								if (ColRest == null) {
									ColRest = new colRestore();
								}
								ColRest.Add(cRest);
								tnParent.Tag = ColRest;
							} catch (System.Exception ex) {
								Manager.WriteLog("Exchange Entry couldn't be added to the TreeView List, Item: " + strNode + " Error: " + ex.Message, (int)Manager.Log_Level.Log_Standard);
							}
						} else {
							tnParent.Tag = cRest;
						}
					}
					Manager.WriteLog("Tree node Checked ...()", (int)Manager.Log_Level.Log_Trace);
					//Check Only if file selected.
					if (colRestore.SChecked) {
						tnParent.Checked = true;
					}

					if (colRestore.SChecked) {
						this.lblFilesSelected.Text = cRestoreList.FileCount.ToString();
					}
				}
			} catch (System.Exception ex) {
				System.Windows.Forms.MessageBox.Show(ex.Message + "in loading items");
			}
		}

		public void UpdateFileDelegate(cRestore cRest)
		{
			// Same marshalling pattern as DelegateAddItem, for UpdateFileInformation.
			UpdateFileInfo UpdFileDelegate = new UpdateFileInfo(this.UpdateFileInformation);
			object[] objUpdDelArr = {
				cRest
			};
			Invoke(UpdFileDelegate, objUpdDelArr);
		}

		private int CustomIcon(string strRootNode, string strNodeText, string strFullText)
		{
			int intIconIndex = 0;
			try {
				if (strRootNode == "System State") {
					intIconIndex = 3;
				} else if (strRootNode == "Active Directory") {
					intIconIndex = 4;
				} else if (strRootNode == "SQL Server") {
					intIconIndex = 5;
				} else if (strRootNode == "SharePoint") {
					intIconIndex = 14;
				} else if (strRootNode == "Exchange Server") {
					if (strNodeText == "Exchange Server") {
						intIconIndex = 6;
					} else if (strNodeText == "Public Folders") {
						intIconIndex = 7;
					} else if (strNodeText == "Address Lists") {
						intIconIndex = 9;
					} else if (strNodeText == "MailBoxes") {
						intIconIndex = 10;
					} else if (strFullText.IndexOf("Public Folders") > 0) {
						intIconIndex = 8;
					} else if (strFullText.IndexOf("Address Lists") > 0) {
						intIconIndex = 9;
					} else if (strFullText.IndexOf("MailBoxes") > 0) {
						intIconIndex = 11;
					} else {
						intIconIndex = 2;
					}
				} else {
					intIconIndex = 1;
				}
			} catch (System.Exception exp) {
			}
			return intIconIndex;
		}

		/// <summary>
		/// Recursively get the selected files inside a given folder
		/// </summary>
		/// <param name="tNode"></param>
		/// <remarks></remarks>
        private void SelectedNodes(System.Windows.Forms.TreeNode tNode)
        {
            // Walks the subtree depth-first and adds each checked node whose Tag is a cRestore
            // with RealRestore set and a non-null FileName. colRestore tags fail the "as" cast and
            // are skipped. Children are visited even under unchecked folders, so a checked file
            // beneath one is still collected.
            cRestore tmp_cRestore;
            foreach (System.Windows.Forms.TreeNode tn in tNode.Nodes)
            {
                if (tn.Checked)
                {
                    tmp_cRestore = tn.Tag as cRestore;

                    if (tmp_cRestore != null && tmp_cRestore.RealRestore && tmp_cRestore.FileName != null)
                    {
                        cRestoreList.Add(tmp_cRestore);
                    }
                }
                if (tn.GetNodeCount(false) > 0)
                {
                    SelectedNodes(tn);
                }
            }
        }

		//This method would be called by newrestore form
		public void AddItemToRestore(cRestore cRest)
		{
			// Adds directly to cRestoreList, bypassing the tree and its check marks.
			this.cRestoreList.Add(cRest);
		}

		/// <summary>
		/// Check the parent nodes if at least one child has been checked
		/// </summary>
		/// <param name="nodeSource"></param>
		/// <remarks></remarks>
		private void CheckParent(System.Windows.Forms.TreeNode nodeSource)
		{
			// Top-level nodes have no parent to update, so the method returns at once for them.
			foreach (System.Windows.Forms.TreeNode tnNode in this.tvwSelection.Nodes) {
				if ((tnNode == nodeSource))
					return;
			}
            if (nodeSource.Parent == null)
            {
                return;
            }
			System.Windows.Forms.TreeNode tmp_nodeChild = null;
			int intCount = 0;
			System.Windows.Forms.TreeNodeCollection tot_Nodes = this.tvwSelection.Nodes;

            try
            {
                bool rootNodes = false;
                // A checked node with children checks its parent only if one of its own children
                // is checked. A checked leaf always checks its parent.
                if (nodeSource.Checked)
                {
                     tmp_nodeChild = nodeSource.FirstNode;

                     if (tmp_nodeChild != null)
                     {
                         while ((tmp_nodeChild != null))
                         {
                             if (tmp_nodeChild.Checked)
                             {
                                 intCount += 1;
                             }
                             tmp_nodeChild = tmp_nodeChild.NextNode;
                         }

                         if (intCount > 0)
                         {
                             nodeSource.Parent.Checked = true;
                         }
                         else
                         {
                             nodeSource.Parent.Checked = false;
                         }
                    }
                    else if (nodeSource.Checked)
                    {
                        nodeSource.Parent.Checked = true;
                    }
                }
                else
                {
                    // An unchecked node leaves its parent checked only if any sibling, or the node
                    // itself, is still checked.
                    intCount = 0;
                    foreach (System.Windows.Forms.TreeNode tmp_nodeChild_loopVariable in nodeSource.Parent.Nodes)
                    {
                        tmp_nodeChild = tmp_nodeChild_loopVariable;
                        if (tmp_nodeChild.Checked)
                        {
                            intCount += 1;
                        }
                    }

                    if (intCount > 0)
                    {
                        nodeSource.Parent.Checked = true;
                    }
                    else
                    {
                       nodeSource.Parent.Checked = false;
                    }
                }

                // The upward walk stops once the parent is a top-level node. The root's check mark
                // is set here, but CheckParent is not called on it.
                foreach (System.Windows.Forms.TreeNode tmp_nodeChild_loopVariable in tot_Nodes)
                {
                    tmp_nodeChild = tmp_nodeChild_loopVariable;
                    if (((nodeSource.Parent) == (tmp_nodeChild)))
                    {
                        rootNodes = true;
                    }
                }

                if (!rootNodes)
                {
                    CheckParent(nodeSource.Parent);
                }
            }
            catch(System.Exception exp)
            {
				System.Windows.Forms.MessageBox.Show("ERROR in making selection (parent node), Error Information: " + exp.Message.ToString());
			}

		}

		/// <summary>
		/// check all the child node under the specified node
		/// </summary>
		/// <param name="nodeSource"></param>
		/// <remarks></remarks>
		private void CheckChildren(System.Windows.Forms.TreeNode nodeSource)
		{
			// Copies the node's check state to every descendant, depth-first, so unchecking a
			// folder unchecks all files below it.
			try {
					foreach (System.Windows.Forms.TreeNode tmp_nodeChild in nodeSource.Nodes) {
						tmp_nodeChild.Checked = nodeSource.Checked;
						CheckChildren(tmp_nodeChild);
				}
			} catch (System.Exception exp) {
				System.Windows.Forms.MessageBox.Show("ERROR in making selection (child nodes), Error Information: " + exp.Message);
			}
		}

		/// <summary>
		/// Returns the segment after the first backslash found at or after intStartIndex, up to the
		/// next backslash or the end. Example: "C:\Data\a.txt" with index 1 gives "Data". It
		/// returns null when no backslash is found past position 0, or when the segment is empty,
		/// as with two backslashes in a row.
		/// </summary>
		private string GetChild(string sText, int intStartIndex)
		{
			int intStart = 0;
			int intEnd = 0;
			string retVal = null;

			intStart = sText.IndexOf("\\", intStartIndex);
			if (intStart > 0) {
				intEnd = sText.IndexOf("\\", intStart + 1);
			}

			if (intEnd <= 0) {
				intEnd = sText.Length;
			}

			if (intStart > 0) {
				retVal = sText.Substring(intStart + 1, intEnd - intStart - 1);
			}

			if (retVal == "")
				retVal = null;

			return retVal;
		}

		/// <summary>
		/// Locates the root whose text equals the part of sNodeTag before the first backslash, or
		/// uses cNode when given. With bRoot false and no cNode, it descends one segment at a time
		/// and stays at the deepest match, skipping segments that have no child. With cNode, it
		/// checks only cNode's direct children for sNodeName and otherwise returns cNode.
		/// </summary>
		private System.Windows.Forms.TreeNode FindByText(string sNodeName, string sNodeTag, bool bRoot, System.Windows.Forms.TreeNode cNode)
		{
			System.Windows.Forms.TreeNode tnDummy = null;
			System.Windows.Forms.TreeNode tnRetVal = null;
			System.Windows.Forms.TreeNodeCollection tnRootNodes = this.tvwSelection.Nodes;
			int intStart = 0;
			string sTxt = sNodeTag;

			intStart = sNodeTag.IndexOf("\\");
			if (intStart > 0) {
				sTxt = sNodeTag.Substring(0, intStart);
			}

			if (cNode == null) {
				foreach (System.Windows.Forms.TreeNode tmp_tnNode in tnRootNodes) {
					if (tmp_tnNode.Text == sTxt) {
						tnRetVal = tmp_tnNode;
						break;
					}
				}
			} else {
				tnRetVal = cNode;
			}

			if (bRoot == false) {
				if (cNode == null) {
					intStart = sNodeTag.IndexOf("\\", intStart);
					while (intStart > 0) {
						sTxt = this.GetChild(sNodeTag, intStart);
						if (sTxt != null) {
							tnDummy = null;
							foreach (System.Windows.Forms.TreeNode tmp_tnNode in tnRetVal.Nodes) {
								if (tmp_tnNode.Text == sTxt) {
									tnDummy = tmp_tnNode;
									break;
								}
							}
							if (tnDummy != null) {
								tnRetVal = tnDummy;
							}
						}
						intStart = sNodeTag.IndexOf("\\", intStart + 1);
					}
				} else {
					foreach (System.Windows.Forms.TreeNode tmp_tnNode in tnRetVal.Nodes) {
						if (tmp_tnNode.Text == sNodeName) {
							tnDummy = tmp_tnNode;
							break;
						}
					}
					if (tnDummy != null) {
						tnRetVal = tnDummy;
					}
				}
			}
			return tnRetVal;
		}
		/// <summary>
		/// Same search as FindByText, but compares each node's Tag.ToString() instead of its text.
		/// The root tag is compared with the first segment plus a trailing backslash. The segment
		/// walk starts at the second backslash of sNodeTag.
		/// </summary>
		private System.Windows.Forms.TreeNode FindByTag(string sNodeName, string sNodeTag, bool bRoot, System.Windows.Forms.TreeNode cNode)
		{
			System.Windows.Forms.TreeNode tnDummy = null;
			System.Windows.Forms.TreeNode tnRetVal = null;
			System.Windows.Forms.TreeNode tnDummyEx = null;
			System.Windows.Forms.TreeNodeCollection tnRootNodes = this.tvwSelection.Nodes;
			int intStart = 0;
			string sTxt = sNodeTag;

			intStart = sNodeTag.IndexOf("\\");
			if (intStart > 0) {
				sTxt = sNodeTag.Substring(0, intStart);
			}

			if (!sTxt.EndsWith("\\")) {
				sTxt = sTxt + "\\";
			}

			if (cNode == null) {
				foreach (System.Windows.Forms.TreeNode tmp_tnNode in tnRootNodes) {
					if (tmp_tnNode.Tag.ToString() == sTxt) {
						tnRetVal = tmp_tnNode;
						break;
					}
				}
			} else {
				tnRetVal = cNode;
			}

			if (bRoot == false) {
				if (cNode == null) {
					intStart = sNodeTag.IndexOf("\\", intStart + 1);
					while (intStart > 0) {
						sTxt = this.GetChild(sNodeTag, intStart);
						if (sTxt != null) {
							tnDummy = null;
							tnDummyEx = tnRetVal.FirstNode;
							while ((tnDummyEx != null)) {
								if (tnDummyEx.Tag.ToString() == sTxt) {
									tnDummy = tnDummyEx;
									break;
								}
								tnDummyEx = tnDummyEx.NextNode;
							}
							if (tnDummy != null) {
								tnRetVal = tnDummy;
							}
						}
						intStart = sNodeTag.IndexOf("\\", intStart + 1);
					}
				} else {
					foreach (System.Windows.Forms.TreeNode tmp_tnNode in tnRetVal.Nodes) {
						if (tmp_tnNode.Tag.ToString() == sNodeTag) {
							tnDummy = tmp_tnNode;
							break;
						}
					}
					if (tnDummy != null) {
						tnRetVal = tnDummy;
					}
				}
			}
			return tnRetVal;
		}
		/// <summary>
		/// Empty callback whose signature matches an asynchronous completion callback.
		/// </summary>
		private void DoNothingCallBack(System.IAsyncResult ar)
		{
		}

		/// <summary>
		/// These three helpers only forward to the matching Manager methods.
		/// </summary>
		public string OnlyFileName(string sIn)
		{
			return Manager.OnlyFileName(sIn);
		}

		public string FileNameOnly(string sIn)
		{
			return Manager.FileNameOnly(sIn);
		}

		public string FilePath(string sIn)
		{
			return Manager.FilePath(sIn);
		}

		/// <summary>
		/// Returns "" for empty input. Input made only of hex digits goes to desNEW.DecryptBYTES.
		/// Other text is converted to hex and decrypted with single DES in ECB mode, using
		/// sPassword as the key, then turned back into a string. On failure, with nothing
		/// decrypted, the error is logged in silent mode or shown in a box, and "" is returned.
		/// </summary>
		public string DecryptString(string sIn)
		{
			string strRetVal = "";
			string sPassword = "YOUR_DES_KEY";
			string strHex = null;
			string strKeyHex = null;
			string des2Val = null;
			char[] cTrim = { ' ', '\0' };
			string km;

			try {
				if (sIn == "") {
					return strRetVal;
				}
				if (OnlyHexInString(sIn)) {
					strRetVal = desNEW.DecryptBYTES(ref sIn);
				} else {
					des2Val = sIn;
					strHex = CryptoSysAPI.Cnv.ToHex(des2Val);
					strKeyHex = CryptoSysAPI.Cnv.ToHex(sPassword);
					km = new string(' ', strHex.Length);
					km = CryptoSysAPI.Des.Decrypt(strHex, strKeyHex, CryptoSysAPI.Mode.ECB, null);
					string str = CryptoSysAPI.Cnv.StringFromHex(km);
					// DES works in 8-byte blocks, so padding spaces and NUL characters are trimmed
					// from the end. A 5-character value decrypts to 8 bytes and loses 3 trailing
					// NULs.
					strRetVal = str.TrimEnd(cTrim);
				}
			} catch (System.Exception ex) {
				if ((strRetVal == null || strRetVal == "")) {
					if (bSilentInterface) {
						Manager.WriteLog("Erron in decryption, Error Information: " + ex.Message, (int)Manager.Log_Level.Log_Standard);
					} else {
						System.Windows.Forms.MessageBox.Show("Erron in decryption, Error Information: ", ex.Message);
					}
				}
			}
			return strRetVal;
		}

		public bool OnlyHexInString(string test)
		{
			// True only when the whole string is one or more hex digits. For example "0A1f"
			// passes, while "0A 1f" and "" fail. \Z also allows a single trailing newline.
			return System.Text.RegularExpressions.Regex.IsMatch(test, "\\A\\b[0-9a-fA-F]+\\b\\Z");
		}

		/// <summary>
		/// Empty input returns "" without calling disys. A failed decryption is logged and "" is
		/// returned.
		/// </summary>
		public string StringDecrypt(string sIn)
		{
			string retVal = "";
			try {
				if (sIn == "") {
					retVal = "";
				} else {
					retVal = disys.stringDecrypt(sIn, "");
				}
			} catch (System.Exception ex) {
				if (retVal == null || retVal == "") {
					Manager.WriteLog("ERROR in decryption, Error Information: " + ex.Message.ToString(), (int)Manager.Log_Level.Log_Standard);
				}
			}
			return retVal;
		}

		public string AppendBS(string strA)
		{
			// Forwards to Manager.AppendBS.
			return Manager.AppendBS(strA);
		}

		public bool hasActDir(string sServer)
		{
			// Forwards to hasActiveDirectory.
			return hasActiveDirectory(sServer);
		}

		#endregion

	}
}
