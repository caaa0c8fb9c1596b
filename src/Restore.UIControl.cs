/*
 * Drives a screen that lets the user pick backed-up files and Exchange items for restore or
 * delete. Settings come from the local machine registry, and label text comes from INI files, with
 * an English default for each label. A SQL Server or Access connection string is built from
 * Manager's settings and used to query catalog rows flagged for delete. Exchange items queued in
 * cRestoreList are processed on a pool thread: RestoreExch picks a handler from registry flags,
 * and the 2010 handler either runs each item through a session or copies its files as .pst files
 * to a redirect folder, posting status to the UI through Invoke. setTempPathParams supplies the
 * temp and item paths that the Exchange run reads, so it must be called before a run starts.
 */
using System;
using System.Collections;
using System.Windows.Forms;
using System.Data;
using System.Data.OleDb;
using System.Data.SqlClient;
using System.Threading;
using Microsoft.VisualBasic;

namespace Delete.UIControls
{
	/// <summary>
	/// Summary description for RestoreUI.
	/// </summary>
	public partial class RestoreUI : System.Windows.Forms.UserControl
	{
		/// <summary>
		/// Reads a flag value named strKey and a path value named strKey + "Path" from the Settings
		/// key. For strKey "SQL" it reads "SQL" and "SQLPath". The method returns true only when
		/// the flag equals "true", compared without case, and the path value also exists.
		/// </summary>
		private bool GetLocalBackupPath(ref string strPath, string strKey)
		{
			bool b = false;
			string sFlag = null;
			try
			{
				// The local HKLM hive is opened. If the
				// Settings key is missing, the null dereference below lands in the outer catch and
				// the method returns false.
				Microsoft.Win32.RegistryKey masterKey = Microsoft.Win32.Registry.LocalMachine;
				Microsoft.Win32.RegistryKey rbSettingKey = masterKey.OpenSubKey("Software\\Quantum Tech, Inc.\\Remote Backup\\Settings");
				try
				{
					// A missing value, or a Settings key that OpenSubKey returned as null, throws
					// here. The inner catch then returns false and sets strPath to an empty
					// string.
					sFlag = rbSettingKey.GetValue(strKey).ToString();
					if(sFlag.ToLower() == "true")
						b = true;
					else
						b = false;
					// This read comes after b has been set, so a flag of "true" with no path value
					// still ends as false with an empty path, because the catch resets both.
					strPath = rbSettingKey.GetValue(strKey + "Path").ToString();
				}
				catch (Exception)
				{
					//doesnt have custom label for Exchange/SQL.
					b = false;
					strPath = "";
				}
			}
			catch (Exception)
			{
				//doesnt have custom label for Exchange/SQL.
			}
			return b;
		}
		#region FUNCTIONS
		/// <summary>
		/// Returns the raw registry string for strKey. Both an empty value and a missing value give
		/// "0". The result is null only if the Settings key itself cannot be opened.
		/// </summary>
		private string GetRestoreOverrideStatus(string strKey)
		{
			string sFlag=null;
			try
			{
				Microsoft.Win32.RegistryKey masterKey = Microsoft.Win32.Registry.LocalMachine;
				Microsoft.Win32.RegistryKey rbSettingKey = masterKey.OpenSubKey("Software\\Quantum Tech, Inc.\\Remote Backup\\Settings");
				try
				{
					sFlag = rbSettingKey.GetValue(strKey).ToString();
					//overriden to restore to original path when unchecked
					if (sFlag == "")
						sFlag = "0";
				}
				catch (Exception)
				{
					//doesnt have custom label for Exchange/SQL.
					sFlag = "0";
				}
			}
			catch (Exception)
			{
				//doesnt have custom label for Exchange/SQL.
			}
			return sFlag;
		}
		/// <summary>
		/// Only a value equal to "true", compared without case, gives true. "false", any other
		/// text, a missing value or a missing key all give false.
		/// </summary>
		public bool GetSwitchDeleteStatus(string strKey)
		{
			string sFlag=null;
			try
			{
				bSwitchDelete = true;
				Microsoft.Win32.RegistryKey masterKey = Microsoft.Win32.Registry.LocalMachine;
				Microsoft.Win32.RegistryKey rbSettingKey = masterKey.OpenSubKey("Software\\Quantum Tech, Inc.\\Remote Backup\\Settings");
				try
				{
					sFlag = rbSettingKey.GetValue(strKey).ToString();
					if(sFlag.ToLower()=="true")
						return true;
					else if(sFlag.ToLower()=="false")
						return false;
					else
						return false;
				}
				catch (Exception)
				{
					//doesnt have custom label for Exchange/SQL.
					return false;
				}
			}
			catch (Exception)
			{
				//doesnt have custom label for Exchange/SQL.
				return false;
			}
		}

		/// <summary>
		/// The same two reference paths are copied to cRestoreList, to this control's fields and to
		/// Manager. The Exchange 2010 run reads strRefpath for the session temp folder and
		/// Manager.RefPath for item folders, so all three copies must agree.
		/// </summary>
		public void setTempPathParams(string sRefpath,string sPatchRefPath)
		{
			cRestoreList.RefPath = sRefpath;
			cRestoreList.PatchRefPath = sPatchRefPath;
			strRefpath = sRefpath;
			strPatchRefPath =sPatchRefPath;
			Manager.RefPath = sRefpath;
			Manager.PatchRefPath =sPatchRefPath;
		}

		/// <summary>
		/// Gets the language code from the database
		/// </summary>
		/// <param name="c">Language code</param>
		/// <returns>Language file path</returns>
		public string GetCultureCode(string c)
		{
			// The ClientDB registry value names a folder that holds cinfo.ini. Its "Culture Info"
			// section maps c to a result. If the key is missing, the file is missing or any step
			// throws, the result is an empty string.
			try
			{
				Microsoft.Win32.RegistryKey masterKey = Microsoft.Win32.Registry.LocalMachine;
				Microsoft.Win32.RegistryKey rbSettingKey = masterKey.OpenSubKey("Software\\Quantum Tech, Inc.\\Remote Backup\\Settings");
				string dbPath = rbSettingKey.GetValue("ClientDB").ToString();
				//Determine the language details
				string strCIFile = AppendBS(dbPath) + "cinfo.ini";
				System.IO.FileInfo fileci = new System.IO.FileInfo(strCIFile);
				string strCIResult = GetIniFileString(fileci.FullName, "Culture Info", c, "");
				return strCIResult;
			}
			catch (Exception) { return ""; }
		}

		/// <summary>
		/// Get the INI file contents
		/// </summary>
		/// <param name="iniFile">INI file Name</param>
		/// <param name="category">Category</param>
		/// <param name="key">key to read</param>
		/// <param name="defaultValue">Any default value</param>
		/// <returns></returns>
		private static string GetIniFileString(string iniFile, string category, string key, string defaultValue)
		{
			// Returns the text that GetPrivateProfileString wrote into the buffer. When the
			// section or key is absent, that text is defaultValue. An exception gives "" instead.
			System.Text.StringBuilder file;
			try
			{
				// GetPrivateProfileString writes the value into a 1024-character buffer. Values
				// longer than the buffer are cut off.
				file = new System.Text.StringBuilder(1024);

				// DEVNOTE: This function excludes spaces ahead of the value when it is read from the file
				GetPrivateProfileString(category, key, defaultValue, file, 1024, iniFile);
				return file.ToString();
			}
			catch (Exception) { return ""; }

		}

		/// <summary>
		/// Get the Language file path
		/// </summary>
		/// <param name="lang"></param>
		/// <returns></returns>
		public string GetLangFilePath(string lang)
		{
			// The path is built as the ClientDB folder, then "Culture", then lang, then lang +
			// ".ini", joined through AppendBS. The result is null when that file does not exist
			// and "" when the registry read throws, so callers must handle both.
			string sPath = null;

			try
			{
				Microsoft.Win32.RegistryKey masterKey = Microsoft.Win32.Registry.LocalMachine;
				Microsoft.Win32.RegistryKey rbSettingKey = masterKey.OpenSubKey("Software\\Quantum Tech, Inc.\\Remote Backup\\Settings");
				string dbPath = rbSettingKey.GetValue("ClientDB").ToString();
				string strFile = null;
				strFile = AppendBS(AppendBS(dbPath) + "Culture\\" + lang) + lang;
				strFile = strFile + ((lang == "") ? ".ini" : ".ini");
				if (System.IO.File.Exists(strFile))
				{
					sPath = strFile;
				}
			}
			catch (Exception) { return ""; }
			return sPath;
		}

		/// <summary>
		/// Load the strings into the form as per culture info.
		/// </summary>
		/// <returns></returns>
		public bool LoadCustomizedText()
		{
			// Every label is looked up in the language file held in langfile, under the "delete"
			// or "restore" section chosen by bSwitchDelete. A missing key falls back to the
			// English text given. If any assignment throws, the method returns false, and the
			// labels already set keep their new text.
			try
			{


				// Delete mode hides the redirect label and text box by blanking them. The Backup
				// Location label still reads from the "restore" section.
				if (bSwitchDelete) //LOAD DELETE SCREEN
				{

					this.Text = GetIniFileString(langfile, "delete", "Title", "Select Files To Delete");

					label2.Text = GetIniFileString(langfile, "delete", "label2", "Select Files To Delete");
					//search
					lblSearch.Text = GetIniFileString(langfile, "delete", "lblSearch", "All or part of filename:");
					lblbackupset.Text = GetIniFileString(langfile, "delete", "lblbackupset", "Backup Set:");
					lblDate.Text = GetIniFileString(langfile, "delete", "lblDate", "Date Search:");
					lblDtFrom.Text = GetIniFileString(langfile, "delete", "lblDtFrom", "Date From:");
					lblDtTo.Text = GetIniFileString(langfile, "delete", "lblDtTo", "Date To:");
					chkLatest.Text = GetIniFileString(langfile, "delete", "chkLatest", "Only Most Recent Version");
					btnAdd.Text = GetIniFileString(langfile, "delete", "btnAdd", "Clear Search");
					btnSearch.Text = GetIniFileString(langfile, "delete", "btnSearch", "Search");
					//dest folder
					label1.Text = GetIniFileString(langfile, "delete", "label1", "Delete Location:");
					btnChange.Text = GetIniFileString(langfile, "delete", "btnChange", "Change Location");
					//statistics
					lblDFilesSelected.Text = GetIniFileString(langfile, "delete", "lblDFilesSelected", "Files Selected for Delete:");
					lblDBytesSelected.Text = GetIniFileString(langfile, "delete", "lblDBytesSelected", "Bytes Selected for Delete:");
					//list
					btnList.Text = GetIniFileString(langfile, "delete", "btnList", "Clear Search");
					//restore button
					btnRestore.Text = GetIniFileString(langfile, "delete", "btnRestore", "Start Delete");
					//tabsettings
					tabFileProgress.Text = GetIniFileString(langfile, "delete", "tabFileProgress", "File Progress");
					tabRestoreProgress.Text = GetIniFileString(langfile, "delete", "tabRestoreProgress", "Delete Progress");
					tabErrorProgress.Text = GetIniFileString(langfile, "delete", "tabErrorProgress", "Errors");
					//lblparent
					lblParentNode.Text = GetIniFileString(langfile, "delete", "lblParentnode", "(none)");
					lblCurrentSet.Text = GetIniFileString(langfile, "delete", "lblCurrentset", "Current Set:");
					//tooltip text
					toolTip1.SetToolTip(this.btnRestore, GetIniFileString(langfile, "delete", "tooltipdelete", "Click to start deleting files."));
					//Switch delete
					lblRedirect.Text = "";
					txtRedirectLocation.Text = "";
					lblBackupLocation.Text = GetIniFileString(langfile, "restore", "BackupLocation", "Backup Location:");
				}
				else
				{
					// Restore mode uses the same control set as delete mode, keyed under
					// "restore". It also fills the redirect label and text box with their
					// original-location text.
					this.Text = GetIniFileString(langfile, "restore", "Title", "Select Files To Restore");
					label2.Text = GetIniFileString(langfile, "restore", "label2", "Select Files To Restore");
					//search
					lblSearch.Text = GetIniFileString(langfile, "restore", "lblSearch", "All or part of filename:");
					lblbackupset.Text = GetIniFileString(langfile, "restore", "lblbackupset", "Backup Set:");
					lblDate.Text = GetIniFileString(langfile, "restore", "lblDate", "Date Search:");
					lblDtFrom.Text = GetIniFileString(langfile, "restore", "lblDtFrom", "Date From:");
					lblDtTo.Text = GetIniFileString(langfile, "restore", "lblDtTo", "Date To:");
					chkLatest.Text = GetIniFileString(langfile, "restore", "chkLatest", "Only Most Recent Version");
					btnAdd.Text = GetIniFileString(langfile, "restore", "btnAdd", "Clear Search");
					btnSearch.Text = GetIniFileString(langfile, "restore", "btnSearch", "Search");
					//dest folder
					label1.Text = GetIniFileString(langfile, "restore", "label1", "Restore Location:");
					btnChange.Text = GetIniFileString(langfile, "restore", "btnChange", "Change Location");
					
					//statistics
					
					lblDFilesSelected.Text = GetIniFileString(langfile, "restore", "lblDFilesSelected", "Files Selected for Restore:");
					lblDBytesSelected.Text = GetIniFileString(langfile, "restore", "lblDBytesSelected", "Bytes Selected for Restore:");
					//list
					btnList.Text = GetIniFileString(langfile, "restore", "btnList", "Clear Search");
					//restore button
					btnRestore.Text = GetIniFileString(langfile, "restore", "btnRestore", "Start Restore");
					//tabsettings
					tabFileProgress.Text = GetIniFileString(langfile, "restore", "tabFileProgress", "File Progress");
					tabRestoreProgress.Text = GetIniFileString(langfile, "restore", "tabRestoreProgress", "Restore Progress");
					tabErrorProgress.Text = GetIniFileString(langfile, "restore", "tabErrorProgress", "Errors");
					//Backup location
					lblBackupLocation.Text = GetIniFileString(langfile, "restore", "BackupLocation", "Backup Location:");
					//Switch delete
					lblRedirect.Text = "";
					txtRedirectLocation.Text = "";
					if (!bSwitchDelete)
					{
						lblRedirect.Text = GetIniFileString(langfile, "restore", "lblRedirect", "Restore to: Original Location");
						txtRedirectLocation.Text = GetIniFileString(langfile, "restore", "txtRedirectLocation", "Original Location");
					}
				}
				return true;
			}
			catch (Exception) { return false; }
		}

		#endregion

		#region InitDB Stuff

		/// <summary>
		/// Copies the database settings from Manager into fields, builds _ConnString and opens a
		/// connection kept in oleDB or sqlConn. Every failure is logged and not rethrown, so
		/// callers must check the connection state themselves.
		/// </summary>
		private void InitiateConnection()
		{
			try
			{
				Manager.WriteLog("CALLING InitiateConnection(UI)...");
				try
				{
					intDBType = Manager.DBType;
					sDBServer = Manager.DBServer;
					sDBDatabase = Manager.DBName;
					sDBUser = Manager.DBUser;
					sDBPass = Manager.DBPass;
					_DBPath = Manager.DBPath;

					// Only the server, database and user are logged as they are. The password is
					// logged as asterisks when present.
					if (intDBType == (int)DBTypes.DB_Provider_ODBC)
					{
						Manager.WriteLog("SQL Instance - " + sDBServer,(int)Manager.Log_Level.Log_Trace);
						Manager.WriteLog("Database  - " + sDBDatabase,(int)Manager.Log_Level.Log_Trace);
						Manager.WriteLog("Database UserName - " + sDBUser,(int)Manager.Log_Level.Log_Trace);
						Manager.WriteLog("Database Password - " + (string.IsNullOrEmpty(sDBPass) ? "" : "********"),(int)Manager.Log_Level.Log_Trace);
					}
					else
					{
						Manager.WriteLog("Database Path  - " + _DBPath,(int)Manager.Log_Level.Log_Trace);
					}

					if (Manager.DBType == (int)DBTypes.DB_Provider_ODBC) //or the new SQL Server
					{
						Manager.WriteLog("STEP 1");
						// The ODBC type is served through SqlClient. Integrated Windows security
						// is the default, and a non-empty sDBUser switches the string to a SQL
						// login with user id and password.
						this._ConnString = "Data Source=" + sDBServer + ";Initial Catalog=" + sDBDatabase + ";Integrated Security=SSPI;";
						if (!string.IsNullOrEmpty(sDBUser))
						{	this._ConnString = "Data Source=" + sDBServer + ";user id=" + sDBUser + ";password=" + sDBPass + ";Initial Catalog=" + sDBDatabase + ";";
						}
					}
					else //We are using the ACCESS DB
					{
						Manager.WriteLog("STEP 2");
						// When Manager gives no path, a fixed default .mdb path under Program
						// Files is used. A Jet OLE DB string is built only for the OLEDB type.
						if (_DBPath == null)
						{	_DBPath = @"C:\Program Files\Remote Backup\backup.mdb";
						}
						if (intDBType == (int)DBTypes.DB_Provider_OLEDB)
						{	this._ConnString = @"Provider=Microsoft.Jet.OLEDB.4.0;User ID=Admin;Data Source=" + _DBPath;
						}
					}
				}
				catch (Exception err)
				{
					Manager.WriteLog("ERROR STEP 3");
					Manager.WriteLog("Error - " + err.Message.ToString());
				}
				//Final Check
				if (_ConnString == null)
				{
					// The fallback is repeated here so that an exception thrown inside the
					// settings block, before _ConnString was assigned, still leaves an Access
					// connection string for the OLEDB type.
					if (_DBPath == null)
					{
						_DBPath = @"C:\Program Files\Remote Backup\backup.mdb";
					}
					if (intDBType == (int)DBTypes.DB_Provider_OLEDB)
					{
						_ConnString = @"Provider=Microsoft.Jet.OLEDB.4.0;User ID=Admin;Data Source=" + _DBPath;
					}
				}
				
				// The password text is replaced by asterisks inside the connection string before
				// it is logged.
				Manager.WriteLog("ConnString - " + (string.IsNullOrEmpty(sDBPass) ? _ConnString.ToString() : _ConnString.Replace(sDBPass, "********")));
				if (Manager.DBType == (int)DBTypes.DB_Provider_OLEDB) //MSACCESS DB
				{
					// The connection is opened on the field and left open after this method
					// returns.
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
			catch (Exception err)
			{
				Manager.WriteLog("ERROR in InitiateConnection(UI) - " + err.Message);
			}
		}

		#endregion

		#region Delete Query
		/// <summary>
		/// Delete Query
		/// </summary>
		/// <returns>Result DataSet</returns>
		public DataSet DeleteQuery()
		{
			// Returns a DataSet with one table of flagged catalog rows, joined to their set names
			// and long paths. It opens its own short-lived connection for the query rather than
			// using the field connection.
			Manager.WriteLog("CALLING DeleteQuery()...");
			DataSet m_dSelected = new DataSet();
			string strBaseQuery = string.Empty;
			// The right join keeps catalog rows that have no long path. OrigName then falls back
			// to Filename. Only rows flagged for delete (Access's True is -1, SQL Server's 1) are
			// selected, in each database's own syntax.
			if (string.IsNullOrEmpty(_ConnString))
				InitiateConnection();
			// The OrigName expression uses ISNULL on SQL Server and IIf(IsNull()) on Access, so
			// the same column list works on both databases.
			strBaseQuery = "SELECT [Catalog].ID, [Catalog].DateStamp, [Catalog].SetNameID, [Catalog].Extension, [Catalog].[File], " +
				"[Catalog].[Restore], [Catalog].Status, [Catalog].Attributes, [Catalog].Filename, " +
				"[Catalog].StoreMethod, [Catalog].StoreName, [Catalog].LongPathID, [Catalog].OrigSize, [Catalog].PrepSize, [Catalog].TrfResult, " +
                "[Catalog].PrepResult, [Catalog].Patch, [Catalog].FullPFolder, LongPaths.LongPath, " + (Manager.DBType == (int)DBTypes.DB_Provider_ODBC ? "ISNULL([LongPath],[Filename])" : "IIf(IsNull([LongPath]),[Filename],[LongPath])") + " AS OrigName, SetNames.Name AS SetName, " +
                "[Catalog].SubFolder, [Catalog].EncryptMethod, [Catalog].Plugin, [Catalog].ModifiedDate, [Catalog].PatchName, " +
                "[Catalog].DependentFolder " +
				"FROM SetNames INNER JOIN (LongPaths RIGHT JOIN [Catalog] ON LongPaths.PathID = [Catalog].LongPathID) ON SetNames.ID = [Catalog].SetNameID " +
				"Where [Catalog].[Delete]=" + (Manager.DBType == (int)DBTypes.DB_Provider_ODBC ? "1" : "-1");
			if (Manager.DBType == (int)DBTypes.DB_Provider_OLEDB)
			{
				try
				{
					// The using block disposes the connection even when Fill throws. On failure
					// the DataSet returned may hold no table.
					using (OleDbConnection cn = new OleDbConnection(_ConnString))//This will gracefully close the connection
					{
						OleDbCommand cmd = new OleDbCommand(strBaseQuery, cn);
						cn.Open();
						OleDbDataAdapter da = new OleDbDataAdapter();
						da.SelectCommand = cmd;
						da.Fill(m_dSelected);
						cn.Close();
						da = null;
						cmd = null;
					}
				}
				catch (Exception) { oleDB.Close(); }
			}
			else if (Manager.DBType == (int)DBTypes.DB_Provider_ODBC)
			{
				try
				{
					using (SqlConnection cn = new SqlConnection(_ConnString))//This will gracefully close the connection
					{
						SqlCommand cmd = new SqlCommand(strBaseQuery, cn);
						cn.Open();
						SqlDataAdapter da = new SqlDataAdapter();
						da.SelectCommand = cmd;
						da.Fill(m_dSelected);
						cn.Close();
						da = null;
						cmd = null;
					}
				}
				catch (Exception) { sqlConn.Close(); }
			}
			return m_dSelected;
		}

		#endregion
		#region Exchange Restore
		/// <summary>
		/// Verifies if the Exchange is 2010 version.
		/// </summary>
		/// <returns>True if Exchange 2010; False if not.</returns>
		public bool isExch2010()
		{
			// Any non-empty "exch2010" value under the Exchange plugin key counts as 2010. A
			// missing key or value throws and gives false.
			try
			{
				Microsoft.Win32.RegistryKey masterKey = Microsoft.Win32.Registry.LocalMachine;
				Microsoft.Win32.RegistryKey rbPluginKey = masterKey.OpenSubKey("Software\\Quantum Tech, Inc.\\Remote Backup\\Plugins\\Exchange Server");
				string sE2010 = rbPluginKey.GetValue("exch2010").ToString();
				if (sE2010 != "")
				{
					return true;
				}
				else
				{
					return false;
				}
			}
			catch (Exception)
			{
				return false;
			}
		}

		/// <summary>
		/// Call the Exchange Restore thread
		/// </summary>
		private void ExchangeRestore()
		{
			// The work item gets a null state, because RestoreExch reads everything it needs from
			// fields and the registry.
			object state = null;
			bExchRestoreinProgress = true;
			// The work runs on a pool thread. UI updates go through Invoke, and
			// bExchRestoreinProgress stays true until RestoreExch ends.
			ThreadPool.QueueUserWorkItem(new WaitCallback(RestoreExch),state);
		}

		/// <summary>
		/// Exchange Restore thread handler
		/// </summary>
		/// <param name="state"></param>
		private void RestoreExch(object state)
		{
			// Dispatch order: a non-empty "exch2010" value wins. Otherwise a "64Bit" value of
			// "true" selects the RemoteExchClient session, and anything else selects the
			// ExchangeBackup session.
			bool bIs2003 = false;
			bool isE2010 = false;
			// Nothing happens when no Exchange items are queued. The in-progress flag is cleared
			// at the end either way.
			if (cRestoreList.ExchRestoreCount() > 0)
			{
				try
				{
					#region GET EXCH PLUGIN
					try
					{
						Microsoft.Win32.RegistryKey masterKey = Microsoft.Win32.Registry.LocalMachine;
						Microsoft.Win32.RegistryKey rbPluginKey = masterKey.OpenSubKey("Software\\Quantum Tech, Inc.\\Remote Backup\\Plugins\\Exchange Server");
						// If "64Bit" is "true" but "exch2010" is missing, the exception comes
						// after bIs2003 was set. The catch keeps it, so the RemoteExchClient path
						// runs.
						string sIs2003 = rbPluginKey.GetValue("64Bit", "").ToString();
						if (sIs2003.ToLower() == "true")
							bIs2003 = true;
						string sE2010 = rbPluginKey.GetValue("exch2010").ToString();
						if (sE2010 != "")
						{
							isE2010 = true;
						}
					}
					catch (Exception) { }
					#endregion
					if (isE2010) //Exchange 2010 restore - RBExchange2010 dll.
					{
						Manager.WriteLog("Exchange 2010 detected", (int)Manager.Log_Level.Log_Standard);
						RestoreExch2010();
					}
					else if (bIs2003) //Exchange 2007 restore - RemoteExchClient dll.
					{
						Manager.WriteLog("Exchange 2007 detected", (int)Manager.Log_Level.Log_Standard);
						RemoteExchClient.ExchangeClient exchClient = new RemoteExchClient.ExchangeClient();
						RestoreExchange(exchClient);
					}
					else //Exchange 2003 restore - ExchangeBackup dll.
					{
						ExchangeBackup.Session exchClient = new ExchangeBackup.Session();
						RestoreExchange(exchClient);
					}
				}
				catch (Exception x)
				{
					Manager.WriteLog("ERROR in Exchange Delete: " + x.Message, (int)Manager.Log_Level.Log_Standard);
				}
			}//count>0
			// This is reached whether the handler returned normally or threw, because the
			// handler's exceptions are caught above.
			bExchRestoreinProgress = false;
		}

		#region RestoreExch2010
		/// <summary>
		/// Exchange 2010 Restore
		/// </summary>
		private void RestoreExch2010()
		{
			#region RESTORE EXCHANGE 2010
			// dirRmv collects item folders to delete recursively once all items are handled.
			// restoreError becomes the final hasExchangeRestoreErrors. bExch2010Redirect chooses
			// between restoring through a session and copying files as .pst to
			// Exch2010RedirectLocation.
			ArrayList alist;
			ArrayList dirRmv = new ArrayList();
			string server_name = null;
			string ex_uname = null;
			string ex_pwd = null;

			string sRID = "1";
			bool restoreError = false;
			if (!bExch2010Redirect)
			{

				#region INIT

				try
				{
					// A failure to create the session is reported to the UI and flagged. The run
					// then goes on, and later session calls land in the connection catch below.
					rExch2010 = new RBExch2010.session();
					// A new session is not connected yet.
					gExch2010Connected = false;
					rExch2010.IsRestore = true;
					rExch2010.RestoreLog = Manager.LogFile;
				}
				catch (Exception x)
				{
					Manager.WriteLog("ERROR in creating Exchange Session: " + x.Message, (int)Manager.Log_Level.Log_Standard);
					object[] param = new object[1];
					param[0] = "Error: " + x.Message;
					UpdateStatus stat = new UpdateStatus(AddThreadStatus);
					this.Invoke(stat, param);
					hasExchangeRestoreErrors = true;
					restoreError = true;
				}
				#endregion
				// The single-space entry is skipped by both cleanup loops, so only real folders
				// are deleted.
				dirRmv.Add(" ");
				if (cRestoreList.ExchRestoreCount() > 0)
				{
					#region EXCHANGE INFORMATION AND SESSION
					//LOADS Exchange Session DLL (This is already set in Exchange tab.
					Microsoft.Win32.RegistryKey masterKey = Microsoft.Win32.Registry.LocalMachine;
					Microsoft.Win32.RegistryKey rbPluginKey = masterKey.OpenSubKey("Software\\Quantum Tech, Inc.\\Remote Backup\\Plugins\\Exchange Server");
					try
					{
						// ServerName, Username and Password are read from the Exchange plugin key.
						// The user name and password are passed through StringDecrypt. A missing
						// value is logged and leaves the rest null.
						server_name = rbPluginKey.GetValue("ServerName").ToString();
						if (sRID == "1")
						{
							ex_uname = StringDecrypt(rbPluginKey.GetValue("Username").ToString());
							ex_pwd = StringDecrypt(rbPluginKey.GetValue("Password").ToString());
						}
						else
						{
							ex_uname = DecryptString(rbPluginKey.GetValue("Username").ToString());
							ex_pwd = DecryptString(rbPluginKey.GetValue("Password").ToString());
						}
					}
					catch (Exception ex)
					{
						Manager.WriteLog("ERROR in reading Exchange Server Connection parameters: " + ex.Message, (int)Manager.Log_Level.Log_Standard);
					}


					try
					{
						#region EXCH SESSION
						// The new session is set up and connected once per run.
						if (!gExch2010Connected)
						{
							// Status text is posted through Invoke, which runs AddThreadStatus on
							// the UI thread and waits until it returns.
							object[] param = new object[1];
							param[0] = "Connecting to Exchange Server";
							UpdateStatus stat = new UpdateStatus(AddThreadStatus);
							this.Invoke(stat, param);
							rExch2010.ExchServerName = server_name;
							rExch2010.ExchUsername = ex_uname;
							rExch2010.ExchPassword = ex_pwd;
							string sExt = AppendBS(strRefpath) + "Exchange Server";
							rExch2010.ExchTemp = AppendBS(sExt);
							rExch2010.LogLevel = 2;
							rExch2010.Version = "V11.3.0";
							// A non-empty server list is taken as proof that the session can reach
							// Exchange with these credentials. An empty list marks the run as
							// failed and skips straight to the login-failure branch below.
							string serverlist = rExch2010.GetExchangeServers();
							if (serverlist != "") //Success (GetExchangeServerList)
							{
								gExch2010Connected = true;
							}
							else
							{
								gExch2010Connected = false;
								Manager.WriteLog("\n Error connecting to Exchange 2010: " + rExch2010.Messages(), (int)Manager.Log_Level.Log_Standard);
								object[] param1 = new object[1];
								param1[0] = "Error connecting to Exchange Server";
								UpdateStatus stat1 = new UpdateStatus(AddThreadStatus);
								this.Invoke(stat1, param1);
								hasExchangeRestoreErrors = true;
								restoreError = true;
							}
						}
						#endregion
					}
					catch (Exception x)
					{
						Manager.WriteLog("\n Error: " + x.Message, (int)Manager.Log_Level.Log_Standard);
						object[] param = new object[1];
						param[0] = "Error: " + x.Message;
						UpdateStatus stat = new UpdateStatus(AddThreadStatus);
						this.Invoke(stat, param);
						hasExchangeRestoreErrors = true;
						restoreError = true;
					}
					#endregion
					if (gExch2010Connected)
					{
						//Proceed with restore
						alist = cRestoreList.ExchangeList;
						// Every path through the loop body removes the current item from
						// cRestoreList. Re-reading the list and restarting its enumerator at the
						// bottom therefore picks up the next item, and the loop ends once the list
						// is empty.
						IEnumerator exchItems = alist.GetEnumerator();
						while (exchItems.MoveNext())
						{
							string sExchObj = (string)exchItems.Current;
							Manager.WriteLog("Delete Exchange Item " + sExchObj, (int)Manager.Log_Level.Log_Standard);
							// For an item "Mailbox1", the folder is Manager.RefPath, then
							// "Exchange Server", then "Mailbox1". Each file in that folder is
							// restored by name.
							String sPath = System.IO.Path.Combine(Manager.AppendBS(Manager.RefPath) + "Exchange Server", sExchObj);    
							Manager.WriteLog("Item path: " + sPath,(int)Manager.Log_Level.Log_Standard); 
							object[] param = new object[1];
							param[0] = "Updating " + sExchObj;
							UpdateStatus stat = new UpdateStatus(AddThreadStatus);
							this.Invoke(stat, param);
							try
							{
								//GET THE FILES NAME not the entire path
								String[] sDBFileName = System.IO.Directory.GetFiles(sPath);
								foreach (String file in sDBFileName)
								{
									// Each restore runs inside the session. The loop below polls
									// it until it stops running, checking for a cancel and for
									// session errors on each pass.
									rExch2010.StartRestore(sExchObj, sPath, FileNameOnly(file));
									while (rExch2010.isRestoreRunning())
									{
										// A cancel ends the whole run at once. The in-progress
										// flag is cleared here, the cleanup loop is skipped and
										// the remaining items stay queued.
										if (Manager.ProcessCancelled)
										{
											object[] param1;
											param1 = new object[1];
											param1[0] = "Restore Cancelled";
											UpdateStatus stat2;
											stat2 = new UpdateStatus(AddThreadStatus);
											this.Invoke(stat2, param1);
											bExchRestoreinProgress = false;
											return;
										}

										// Session errors fail and remove the item, and they are
										// counted toward the final error flag. The error flag on
										// the session is reset so that the next file starts clean.
										if (rExch2010.hasRestoreErrors)
										{
											cRestoreList.UpdateExchItems(sExchObj, "Exchange Server Folder Delete Failed, Path(" + sExchObj + ") Reason: " + rExch2010.sessionerror(), (int)BackupStatus.Failed);
											object[] param1;
											param1 = new object[1];
											param1[0] = "Update Failed, " + sExchObj;
											UpdateStatus stat2;
											stat2 = new UpdateStatus(AddThreadStatus);
											this.Invoke(stat2, param1);
											cRestoreList.RemoveExchangeItem(sExchObj);
											Manager.WriteLog("Exchange Server Folder Delete Failed, Path(" + sExchObj + ") Reason: " + rExch2010.sessionerror(), (int)Manager.Log_Level.Log_Standard);
											restoreError = true;
											rExch2010.hasRestoreErrors = false;
											hasExchangeRestoreErrors = true;
										}
									}
								}
								// Success is checked once, after all files of the item have run,
								// so the result covers the whole item. Only successful items have
								// their folder queued for deletion.
								if (rExch2010.isRestoreSucessful())
								{
									cRestoreList.UpdateExchItems(sExchObj, "Exchange Server Folder Delete Finished Successfully.", (int)BackupStatus.InProgress);
									object[] param1;
									param1 = new object[1];
									param1[0] = "Update Successful, " + sExchObj;
									UpdateStatus stat2;
									stat2 = new UpdateStatus(AddThreadStatus);
									this.Invoke(stat2, param1);
									cRestoreList.RemoveExchangeItem(sExchObj);
									rExch2010.hasRestoreErrors = false;
									hasExchangeRestoreErrors = true;
									try
									{
										if (dirRmv.Count > 0)
										{
											if (!dirRmv.Contains(sPath))
												dirRmv.Add(sPath);
										}
										else
										{
											dirRmv.Add(sPath);
										}
									}
									catch (Exception) { }
								}
								else
								{
									cRestoreList.UpdateExchItems(sExchObj, "Exchange Server Folder Delete Failed, Path(" + sExchObj + ") Reason: " + rExch2010.sessionerror(), (int)BackupStatus.Failed);
									object[] param1;
									param1 = new object[1];
									param1[0] = "Update Failed, " + sExchObj;
									UpdateStatus stat2;
									stat2 = new UpdateStatus(AddThreadStatus);
									this.Invoke(stat2, param1);
									cRestoreList.RemoveExchangeItem(sExchObj);
									Manager.WriteLog("Exchange Server Folder Delete Failed, Path(" + sExchObj + ") Reason: " + rExch2010.sessionerror(), (int)Manager.Log_Level.Log_Standard);
									restoreError = true;
									rExch2010.hasRestoreErrors = false;
									hasExchangeRestoreErrors = true;
								}
							}
							catch (Exception x)
							{
								// An exception, for example a missing item folder in GetFiles,
								// still removes the item so that the outer loop can move on.
								cRestoreList.RemoveExchangeItem(sExchObj);
								object[] param1 = new object[1];
								param1[0] = "ERROR in Updating Exchange Objects,Error: " + x.Message;
								UpdateStatus stat1 = new UpdateStatus(AddThreadStatus);
								this.Invoke(stat1, param1);
								hasExchangeRestoreErrors = true;
								restoreError = true;
							}
							alist = cRestoreList.ExchangeList;
							exchItems = alist.GetEnumerator();
						}
					}
					else
					{
						// The login-failure branch fails every queued item and queues each item's
						// folder for deletion.
						Manager.WriteLog("\n Error: Error connecting to Exchange Server", (int)Manager.Log_Level.Log_Standard);
						object[] param1 = new object[1];
						param1[0] = "Error: Error connecting to Exchange Server";
						UpdateStatus stat1 = new UpdateStatus(AddThreadStatus);
						this.Invoke(stat1, param1);
						restoreError = true;
						// A copy of the list is walked, as items are removed from it.
						alist = new ArrayList(cRestoreList.ExchangeList);
						// Failed logins mark every queued item, and its folder is queued for
						// deletion.
						foreach (string sExchObj in alist)
						{
							cRestoreList.UpdateExchItems(sExchObj, "Exchange Server Login Failed", (int)BackupStatus.Failed);
							cRestoreList.RemoveExchangeItem(sExchObj);
							String sPath = System.IO.Path.Combine(Manager.AppendBS(Manager.RefPath) + "Exchange Server", sExchObj);
							if (dirRmv.Count > 0)
							{
								if (!dirRmv.Contains(sPath))
									dirRmv.Add(sPath);
							}
							else
							{
								dirRmv.Add(sPath);
							}
						}
						// The pool thread waits ten seconds here before the cleanup loop deletes
						// the folders.
						System.Threading.Thread.Sleep(10000);
					}
					// Each queued folder is deleted with its contents. A folder that cannot be
					// deleted is skipped silently.
					foreach (string rm in dirRmv)
					{
						try
						{
							Manager.WriteLog("Delete Item: " + rm, (int)Manager.Log_Level.Log_Standard);
							if (rm != " ")
								System.IO.Directory.Delete(rm, true);
						}
						catch (Exception) { }
					}
				}
			}
			else
			{
				// The redirect branch copies each backed-up file into a folder named after the
				// item, under Exch2010RedirectLocation. The copy is named from the text before the
				// first dot of the file name: "a.b.dat" splits into "a", "b" and "dat", and
				// becomes "a.pst".
				dirRmv.Add(" ");
				if (cRestoreList.ExchRestoreCount() > 0)
				{
					try
					{
						object[] param = new object[1];
						param[0] = "Deleting Exchange data to PST format";
						UpdateStatus stat = new UpdateStatus(AddThreadStatus);
						this.Invoke(stat, param);
						// A copy of the list is walked, as each item is removed from it when done.
						alist = new ArrayList(cRestoreList.ExchangeList);
						IEnumerator exchItems = alist.GetEnumerator();
						while (exchItems.MoveNext())
						{
							string sExchObj = (string)exchItems.Current;
							Manager.WriteLog("Delete Exchange Item " + sExchObj, (int)Manager.Log_Level.Log_Standard);
							String sPath = System.IO.Path.Combine(Manager.AppendBS(Manager.RefPath) + "Exchange Server", sExchObj);
							Manager.WriteLog("Item path: " + sPath,(int)Manager.Log_Level.Log_Standard);
							try
							{
								//GET THE FILES NAME not the entire path
								String[] sDBFileName = System.IO.Directory.GetFiles(sPath);
								foreach (String file in sDBFileName)
								{
									string sFilename = FileNameOnly(file);
									string[] sMainName = Strings.Split(sFilename, ".", -1, CompareMethod.Text);
									string sCompletePath = System.IO.Path.Combine(Manager.AppendBS(sPath), sFilename);
									string sDestPath = AppendBS(System.IO.Path.Combine(AppendBS(Exch2010RedirectLocation), sExchObj)) + sMainName[0] + ".pst";
									Manager.WriteLog("Complete path: " + sCompletePath, (int)Manager.Log_Level.Log_Standard);
									Manager.WriteLog("Destination path: " + sDestPath, (int)Manager.Log_Level.Log_Standard);
									object[] param1;
									param1 = new object[1];
									param1[0] = "Updating " + sExchObj;
									UpdateStatus stat2;
									stat2 = new UpdateStatus(AddThreadStatus);
									this.Invoke(stat2, param1);
									// When the redirect root does not exist, each file of the item
									// fails and tries to remove the item again. The per-item
									// folder under the root is created on demand.
									if (System.IO.Directory.Exists(Exch2010RedirectLocation))
									{
										if (!System.IO.Directory.Exists(System.IO.Path.Combine(AppendBS(Exch2010RedirectLocation), sExchObj)))
										{
											System.IO.Directory.CreateDirectory(System.IO.Path.Combine(AppendBS(Exch2010RedirectLocation), sExchObj));
										}
										// The copy overwrites an existing .pst of the same name.
										// Its existence check decides between queuing the source
										// folder for deletion and failing the item.
										System.IO.File.Copy(sCompletePath, sDestPath, true);
										if (System.IO.File.Exists(sDestPath))
										{
											try
											{
												if (dirRmv.Count > 0)
												{
													if (!dirRmv.Contains(sPath))
														dirRmv.Add(sPath);
												}
												else
												{
													dirRmv.Add(sPath);
												}
												// After a good copy, the loop goes straight to the
												// next file of the same item.
												continue;
											}
											catch (Exception) { continue; }
										}
										else
										{
											// A failed copy removes the item, but later files of
											// that item are still copied. The Contains check below
											// then skips the success message for it.
											object[] param11;
											param11 = new object[1];
											param11[0] = "Copy Failed, " + sExchObj;
											UpdateStatus stat21;
											stat21 = new UpdateStatus(AddThreadStatus);
											this.Invoke(stat21, param11);
											cRestoreList.UpdateExchItems(sExchObj, "Exchange Item Copy Failed.", (int)BackupStatus.Failed);
											cRestoreList.RemoveExchangeItem(sExchObj);
											restoreError = true;
											hasExchangeRestoreErrors = true;
										}
									}
									else
									{
										cRestoreList.UpdateExchItems(sExchObj, "Exchange Item delete failed. Redirected path does not exist.", (int)BackupStatus.Failed);
										Manager.WriteLog("Exchange Redirected path does not exist.", (int)Manager.Log_Level.Log_Standard);
										cRestoreList.RemoveExchangeItem(sExchObj);
										restoreError = true;
										hasExchangeRestoreErrors = true;
									}
								}
								// A failed copy has already removed the item, so an item still
								// queued has copied all its files.
								if (cRestoreList.ExchangeList.Contains(sExchObj))
								{
									cRestoreList.UpdateExchItems(sExchObj, "Exchange Server Folder Delete Finished Successfully.", (int)BackupStatus.InProgress);
									object[] param11;
									param11 = new object[1];
									param11[0] = "Copy Successful, " + sExchObj;
									UpdateStatus stat21;
									stat21 = new UpdateStatus(AddThreadStatus);
									this.Invoke(stat21, param11);
									cRestoreList.RemoveExchangeItem(sExchObj);
								}
							}
							catch (Exception x)
							{
								// Any exception fails and removes the current item, and the walk
								// goes on over the copied list.
								cRestoreList.UpdateExchItems(sExchObj, "Exchange Item Delete Failed, Path(" + sExchObj + ") Reason: " + x.Message, (int)BackupStatus.Failed);
								cRestoreList.RemoveExchangeItem(sExchObj);
								Manager.WriteLog("ERROR in Deleting Exchange Objects,Error: " + x.Message, (int)Manager.Log_Level.Log_Standard);
								object[] param1 = new object[1];
								param1[0] = "ERROR in Deleting Exchange Objects,Error: " + x.Message;
								UpdateStatus stat1 = new UpdateStatus(AddThreadStatus);
								this.Invoke(stat1, param1);
								hasExchangeRestoreErrors = true;
								restoreError = true;
							}
						}
						alist = cRestoreList.ExchangeList;
						exchItems = alist.GetEnumerator();
					}
					catch (Exception) { }
					foreach (string rm in dirRmv)
					{
						try
						{
							Manager.WriteLog("Delete Item: " + rm, (int)Manager.Log_Level.Log_Standard);
							if (rm != " ")
								System.IO.Directory.Delete(rm, true);
						}
						catch (Exception) { }
					}
				}
			}
			// The shared error flag is set from this run's restoreError, replacing any value set
			// earlier in the run.
			if (restoreError)
			{
				hasExchangeRestoreErrors = true;
			}
			else
			{
				hasExchangeRestoreErrors = false;
			}
			// Clearing this flag tells the rest of the control that the Exchange pool-thread work
			// has finished.
			bExchRestoreinProgress = false;
			#endregion
		}
		#endregion

		#endregion
	}
}
