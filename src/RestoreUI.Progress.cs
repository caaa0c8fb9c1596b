/*
 * Keeps the screen's progress, error and summary lists in step with the cRestore entries in
 * cRestoreList, and handles starting a run, searching and choosing the redirect folder.
 * UpdateAllItems walks every progress row and refreshes it through the two-argument
 * UpdateProgressItem. It reports each newly finished entry once through MarkFileRestored, then
 * rewrites the "Files" and "Bytes" summary rows. Both UpdateProgressItem overloads find or create
 * the row tagged with an entry and send statuses 5 and 7 on to UpdateErrorProgressItem.
 * bSwitchDelete chooses the delete wording and behaviour, bLoadCustom chooses text from the
 * language file, and a set bSilentInterface turns off every list update here. When intFast is 0, a
 * search runs StartSearch asynchronously while a modal loading dialog waits for SearchFinished to
 * close it.
 */
using System;
using System.Collections;
using System.Windows.Forms;
using System.Runtime.Remoting;
using Microsoft.Win32;
using GL = GlacialComponents.Controls;

namespace Delete.UIControls
{
	public partial class RestoreUI : System.Windows.Forms.UserControl
	{
		/// <summary>
		/// Refreshes every row of ProgressGLList and the Files/Bytes rows of RProgressGLList from
		/// cRestoreList. bUpdateAllItemRunning makes a call that arrives while another is still
		/// inside the loop return without doing anything. It is cleared only after all the work is
		/// done.
		/// </summary>
		private void UpdateAllItems()
		{
			// Local and reset to zero on each call, so in the Bytes row it ends up equal to
			// sdblCompSize rather than a total carried across calls.
			double TotalFileSize=0;
			// Trace logging happens only when DevLog reads TRUE or DFS in any letter case.
			if (Manager.DevLog.ToUpper() == "TRUE"|| Manager.DevLog.ToUpper() == "DFS")
			{
				Manager.WriteLog("UpdateAllItems()... ", (int)Manager.Log_Level.Log_Trace);
			}
			if (!bSilentInterface)
			{
				GL.GLItem cItem = null;
				cRestore cRest;
				// Rows are collected here and removed after the loop, because removing them inside
				// the foreach would change the collection being enumerated.
				ArrayList aRemove = new ArrayList();
				if(!bUpdateAllItemRunning)
				{
					bUpdateAllItemRunning = true;
				
					// Each row's Tag holds the cRestore entry it shows. The cast relies on every
					// row having been added by UpdateProgressItem, which sets Tag.
					foreach (GL.GLItem cItem_loopVariable in ProgressGLList.Items) {
						cItem = cItem_loopVariable;
						cRest = ((cRestore) cItem.Tag);
						UpdateProgressItem(cRest, cItem);
						// Rows whose entry is not in status 5 or 7 are queued for removal, so rows
						// in those error statuses stay in the list.
						if ((cRest.Status != 5) && (cRest.Status != 7)) {
							aRemove.Add(cItem);
						}
						// A file that finished (status 4) is reported once; delstatus records
						// that it was.
						if (cRest.Status == 4 && cRest.delstatus != 4) {
							cRest.delstatus = 4;
							MarkFileRestored(cRest.RcdID);
						}
					}
					// Rows are removed only when more than two qualify. With three queued rows all
					// three go; with one or two, nothing is removed on this call.
					if (aRemove.Count > 2) {
						foreach (GL.GLItem loopVariable in aRemove) {
							cItem = loopVariable;
							ProgressGLList.Items.Remove(cItem);
						}
					}
				
					// The summary list holds a "Files" row and a "Bytes" row, matched by their
					// text. Column 1 is what was selected, column 2 what is done, and column 3 the
					// remaining or errored amount.
					foreach (GL.GLItem cItem_loopVariable in RProgressGLList.Items) {
						cItem = cItem_loopVariable;
						if (cItem.Text == "Files")
						{
							cItem.SubItems[1].Text = cRestoreList.FileCount.ToString();
							// colRestore keeps text copies of the shown values, so the Bytes
							// branch below can compare selected and deleted counts as strings.
							colRestore.sFileSelected = cItem.SubItems[1].Text;
							if(bSwitchDelete) // 'switch stuff
							{
								// In delete mode, a non-zero patchexistcount goes into column 3
								// and leaves column 2 untouched. Otherwise column 2 shows
								// DownloadDoneCount. bFileDeleted is copied from column 2 in both
								// cases.
								if(cRestoreList.patchexistcount !=0) //'switch stuff
								{
									cItem.SubItems[3].Text = cRestoreList.patchexistcount.ToString();
								}
								else
									cItem.SubItems[2].Text = cRestoreList.DownloadDoneCount.ToString();	//'switch stuff

								colRestore.bFileDeleted = cItem.SubItems[2].Text;
							}
							else
							{
								cItem.SubItems[2].Text = cRestoreList.RestoreDoneCount.ToString();
								cItem.SubItems[3].Text = cRestoreList.RestoreErrorCount.ToString();
							}
						}
						else if (cItem.Text == "Bytes")
						{
							cItem.SubItems[1].Text = Manager.FileSize(cRestoreList.RestoreSize);
							colRestore.sByteSelected = cItem.SubItems[1].Text;
							if(bSwitchDelete) //'switch stuff
							{
								if(cRestoreList.patchexistcount !=0)
								{
									Manager.WriteLog("Update All items...........", (int)Manager.Log_Level.Log_Trace);
									cItem.SubItems[2].Text = "0.00";
									// Because TotalFileSize starts at 0, column 3 shows
									// sdblCompSize converted to a long, while column 2 is forced
									// to "0.00".
									TotalFileSize = TotalFileSize + colRestore.sdblCompSize; //'switch stuff
									cItem.SubItems[3].Text  = Manager.FileSize(Convert.ToInt64(TotalFileSize));//'switch stuff
									Manager.WriteLog("Update All items :" + cItem.SubItems[3].Text.ToString(), (int)Manager.Log_Level.Log_Trace);		
								
								}
								else
								{
									cItem.SubItems[2].Text = Manager.FileSize(Convert.ToInt64(colRestore.sdblCompSize));    //'switch stuff
									colRestore.bByteDeleted= cItem.SubItems[2].Text;
									// When the selected and deleted file counts have the same
									// text, for example "12" and "12", the selected bytes take the
									// deleted bytes' text, so both byte columns match once every
									// selected file is done.
									if(colRestore.sFileSelected == colRestore.bFileDeleted)
									{
										colRestore.sByteSelected = colRestore.bByteDeleted;
										cItem.SubItems[2].Text = colRestore.bByteDeleted;
									}
								}
							}
							else
							{
								cItem.SubItems[2].Text = Manager.FileSize(cRestoreList.RestoredSize);
								cItem.SubItems[3].Text = Manager.FileSize(cRestoreList.NotRestoredSize);
							}
						}
					}
					// The two summary rows are created only when the list is empty, on the first
					// call. Later calls reach them through the loop above. Column 3 is left for
					// those later calls.
					if (RProgressGLList.Items.Count == 0) 
					{
							cItem = RProgressGLList.Items.Add("Files");
							cItem.SubItems[1].Text = cRestoreList.FileCount.ToString();
							colRestore.sFileSelected = cItem.SubItems[1].Text;
							if(bSwitchDelete) //'switch stuff
							{
								cItem.SubItems[2].Text = cRestoreList.DownloadDoneCount.ToString();
								colRestore.bFileDeleted = cItem.SubItems[2].Text;
							}
							else
							{
								cItem.SubItems[2].Text = cRestoreList.RestoreDoneCount.ToString();
							}
							cItem = RProgressGLList.Items.Add("Bytes");
							cItem.SubItems[1].Text = Manager.FileSize(cRestoreList.RestoreSize);
							colRestore.sByteSelected = cItem.SubItems[1].Text;
							if(bSwitchDelete)  //switch stuff
							{
								cItem.SubItems[2].Text = Manager.FileSize(Convert.ToInt64(colRestore.sdblCompSize));
								colRestore.bByteDeleted = cItem.SubItems[2].Text; //switch stuff
							}
							else
							{
								cItem.SubItems[2].Text = Manager.FileSize(cRestoreList.RestoredSize);
							}
					}
					// Clearing the flag lets the next call do its work again.
					bUpdateAllItemRunning = false;
				}
			}
		}

		/// <summary>
		/// Finds the row whose Tag is cRest, or adds one with the bare file name in column 0 and
		/// the folder in column 1. It then sets the stage in column 3 and details in column 4.
		/// Statuses 0, 1, 2, 5 and 7 return right after column 3, so column 4 is written only for
		/// status 3, 4 and any other value. StartRestore calls this overload.
		/// </summary>
		private void UpdateProgressItem(cRestore cRest)
		{
			Manager.WriteLog("Calling UpdateProgressItem ()");
			if (Manager.DevLog.ToUpper() == "TRUE"|| Manager.DevLog.ToUpper() == "DFS")
			{
				Manager.WriteLog("UpdateProgressItem(1) - " + cRest.Status, 4);
			}
			if (!bSilentInterface)
			{
				bool bFound = false;
				int intCompleted = 0;
				int intPercent = 0;
				GL.GLItem cItem = null;
				cRestore cTemp;

				// On a match the loop stops with cItem on that row. Without a match cItem is left
				// on the last row, or null for an empty list, and the block below replaces it.
				foreach (GL.GLItem cItem_loopVariable in ProgressGLList.Items) {
					cItem = cItem_loopVariable;
					cTemp = ((cRestore) cItem.Tag);
					if (cTemp == cRest)
					{
						bFound = true;
						break;
					}
				}
				if (!bFound)
				{
					cItem = ProgressGLList.Items.Add(FileNameOnly(cRest.FileName));
					cItem.SubItems[1].Text = FilePath(cRest.FileName);
					cItem.Tag = cRest;
				}

				// Column 2 shows the entry's original size, whatever its status.
				cItem.SubItems[2].Text = Manager.FileSize(cRest.OrigSize);
				Manager.WriteLog("Update  progress item status :" + cRest.Status.ToString());
				if (cRest.Status == 0)
				{
					if(bLoadCustom == true)
					{
						if(bSwitchDelete != false)
						{
							cItem.SubItems[3].Text = GetIniFileString(langfile,"delete","Initializing","Initializing");
						}
						else
						{
							cItem.SubItems[3].Text = GetIniFileString(langfile,"restore","Initializing","Initializing");;
						}
					}
					else
						cItem.SubItems[3].Text = "Initializing";
					return;
				}
				else if (cRest.Status == 1 || cRest.Status == 2)
				{
					if(bLoadCustom == true)
					{
						if(bSwitchDelete != false)
						{
						cItem.SubItems[3].Text = GetIniFileString(langfile,"delete","Download","Delete"); //'switch stuff
						}
						else
							cItem.SubItems[3].Text = GetIniFileString(langfile,"restore","Download","Download"); //'switch stuff
					}
					else
					{
						if(bSwitchDelete != false) //'switch stuff
						{
							cItem.SubItems[3].Text = "Delete";
							}
						else
						{
							cItem.SubItems[3].Text = "Download";
						}
					}
					return;
				}
				else if (cRest.Status == 5 || cRest.Status == 7)
				{
					// An errored entry is also added to, or refreshed in, the error list.
					cItem.SubItems[3].Text = "ERROR in process";
					UpdateErrorProgressItem(cRest);
					return;
				}

				if (cRest.Status == 0)
				{
					intCompleted = 0;
				}
				else if (cRest.Status == 1)
				{
					// Status 1 measures TotalDownload against the prepared size of the file plus
					// its base file. If that size is zero and nothing has been downloaded, it
					// counts as 100. If the size is zero and something was downloaded, it stays 0.
					if (cRest.PrepSize + cRest.bPrepSize > 0)
					{
						intCompleted = Convert.ToInt32(cRest.TotalDownload / (cRest.PrepSize + cRest.bPrepSize) * 100);
					}
					else if (cRest.TotalDownload <= 0)
					{
						intCompleted = 100;
					}
				}
				else if (cRest.Status == 3)
				{
					// Status 3 measures TotalExtract against the sum of the prepared and original
					// sizes of both the file and its base file.
					if (cRest.OrigSize + cRest.bOrigSize > 0)
					{
						intCompleted = Convert.ToInt32(cRest.TotalExtract / (cRest.PrepSize + cRest.bPrepSize + cRest.OrigSize + cRest.bOrigSize) * 100);
					}
					else if (cRest.TotalExtract <= 0)
					{
						intCompleted = 100;
					}
				}
				else if (cRest.Status == 2 || cRest.Status == 4 || cRest.Status == 5)
				{
					intCompleted = 100;
				}

				// Clamps the result to 0–100, so a computed 130 shows as 100 and -5 shows as 0.
				if (intCompleted > 100)
				{
					intPercent = 100;
				}
				else if (intCompleted < 0)
				{
					intPercent = 0;
				}
				else
				{
					intPercent = intCompleted;
				}
				// In delete mode, statuses 1 and 3 leave column 4 as it was.
				if (cRest.Status == 1 || cRest.Status == 3) //download/extract
				{
					if(bSwitchDelete != true)
						cItem.SubItems[4].Text = "(" + intPercent + "%) " + cRest.SubStatus;
				}
				else if (cRest.Status == 2 || cRest.Status == 4)
				{
					// Status 2 shows the download-finished text and status 4 the restore-finished
					// text; in delete mode both read as deleted.
					if (cRest.Status == 2) //completed - Details
					{
						if(bLoadCustom == true)
						{
							if(bSwitchDelete != false)
							{
								cItem.SubItems[4].Text = GetIniFileString(langfile,"delete","DownloadCompleted","Deleted");
							}
							else
								cItem.SubItems[4].Text = GetIniFileString(langfile,"restore","DownloadCompleted","Download Completed");
						}
						else
						{
							if(bSwitchDelete != false)
								cItem.SubItems[4].Text = "Deleted.";
							else
								cItem.SubItems[4].Text = "Download Completed.";
						}
					}
					else
					{
						if(bLoadCustom == true)
						{
							if(bSwitchDelete)
								cItem.SubItems[4].Text = GetIniFileString(langfile,"delete","DownloadCompleted","Deleted");
							else
								cItem.SubItems[4].Text = GetIniFileString(langfile,"restore","RestoreCompleted","Restore Completed");
						}
						else
						{
							if(bSwitchDelete) //'switch stuff
								cItem.SubItems[4].Text = "Deleted.";
							else
								cItem.SubItems[4].Text = "Restore Completed.";
						}
					}
				}
				else
				{
					cItem.SubItems[4].Text = cRest.SubStatus;
				}
			}
		}

		/// <summary>
		/// Used by UpdateAllItems, which passes the row it is holding. With a null row it searches
		/// and adds like the one-argument overload. It never returns early, so the stage text
		/// covers statuses 3 and 4 ("Extract") and every status reaches the details step.
		/// </summary>
		private void UpdateProgressItem(cRestore cRest, GL.GLItem currentItem)
		{
			if (Manager.DevLog.ToUpper() == "TRUE"|| Manager.DevLog.ToUpper() == "DFS")
			{
				Manager.WriteLog("UpdateProgressItem(2) - " + cRest.Status, 4);
			}
			if ((!bSilentInterface))
			{
				bool bFound = false;
				int intCompleted = 0;
				int intPercent = 0;
				int idx = 0;

				GL.GLItem cItem = null;
				if (currentItem == null)
				{
					cRestore cTemp;

					foreach (GL.GLItem cItem_loopVariable in ProgressGLList.Items) {
						cItem = cItem_loopVariable;
						cTemp = ((cRestore) cItem.Tag);
						if (cTemp == cRest)
						{
							bFound = true;
							break;
						}
					}
					if (!bFound)
					{
						cItem = ProgressGLList.Items.Add(FileNameOnly(cRest.FileName));
						cItem.SubItems[1].Text = FilePath(cRest.FileName);
						cItem.Tag = cRest;
					}
				}
				else
				{
					// Relies on currentItem still being in ProgressGLList. UpdateAllItems takes it
					// straight from that list's Items.
					idx = ProgressGLList.Items.FindItemIndex(currentItem);
					cItem = (GL.GLItem) ProgressGLList.Items[idx];
				}
				cItem.SubItems[2].Text = Manager.FileSize(cRest.OrigSize);
				if (cRest.Status == 0)
				{
					if(bLoadCustom == true)
					{
						if(bSwitchDelete)
							cItem.SubItems[3].Text = GetIniFileString(langfile,"delete","Initializing","Initializing") ;
						else
							cItem.SubItems[3].Text = GetIniFileString(langfile,"restore","Initializing","Initializing") ;
					}
					else
						cItem.SubItems[3].Text = "Initializing";
				}
				else if (cRest.Status == 1 || cRest.Status == 2)
				{
					if(bLoadCustom == true)
					{
						if(bSwitchDelete)
							cItem.SubItems[3].Text = GetIniFileString(langfile,"delete","Delete","Delete") ;
						else
							cItem.SubItems[3].Text = GetIniFileString(langfile,"restore","Download","Download") ;
					}
					else
					{
						if(bSwitchDelete)
							cItem.SubItems[3].Text = "Delete";
						else
							cItem.SubItems[3].Text = "Download";
					}
				}
				else if (cRest.Status == 3 || cRest.Status == 4)
				{
					if(bLoadCustom == true)
					{
						if(bSwitchDelete)
							cItem.SubItems[3].Text = GetIniFileString(langfile,"delete","Extract","Extract"); 
						else
							cItem.SubItems[3].Text = GetIniFileString(langfile,"restore","Extract","Extract"); 
					}
					else
						cItem.SubItems[3].Text = "Extract";
				}
				else if (cRest.Status == 5 || cRest.Status == 7)
				{
					// Also refreshes the entry's row in the error list. Execution then continues,
					// so status 5 gets 100% and statuses 5 and 7 reach the last branch below.
					cItem.SubItems[3].Text = "ERROR in process";
					UpdateErrorProgressItem(cRest);
				}

				if (cRest.Status == 0)
				{
					intCompleted = 0;
				}
				else if (cRest.Status == 1)
				{
					if (cRest.PrepSize + cRest.bPrepSize > 0)
					{
						intCompleted = Convert.ToInt32(cRest.TotalDownload / (cRest.PrepSize + cRest.bPrepSize) * 100);
					}
					else if (cRest.TotalDownload <= 0)
					{
						intCompleted = 100;
					}
				}
				else if (cRest.Status == 3)
				{
					if (cRest.OrigSize + cRest.bOrigSize > 0)
					{
						intCompleted = Convert.ToInt32(cRest.TotalExtract / (cRest.PrepSize + cRest.bPrepSize + cRest.OrigSize + cRest.bOrigSize) * 100);
					}
					else if (cRest.TotalExtract <= 0)
					{
						intCompleted = 100;
					}
				}
				else if (cRest.Status == 2 || cRest.Status == 4 || cRest.Status == 5) //success or error
				{
					intCompleted = 100;
				}

				if (intCompleted > 100)
				{
					intPercent = 100;
				}
				else if (intCompleted < 0)
				{
					intPercent = 0;
				}
				else
				{
					intPercent = intCompleted;
				}
				if (cRest.Status == 1 || cRest.Status == 3) //download/extract
				{
						cItem.SubItems[4].Text = "(" + intPercent + "%) " + cRest.SubStatus;
				}
				else if (cRest.Status == 2 || cRest.Status == 4) //completed - Details
				{
					if (cRest.Status == 2)
					{
						if(bLoadCustom == true)
						{
							if(bSwitchDelete)
								cItem.SubItems[4].Text = GetIniFileString(langfile,"delete","Deleted","Deleted"); //switch stuff
							else
								cItem.SubItems[4].Text = GetIniFileString(langfile,"restore","DownloadCompleted","Download Completed"); 
						}
						else
						{
							if(bSwitchDelete)
								cItem.SubItems[4].Text = "Deleted.";
							else
								cItem.SubItems[4].Text = "Download Completed.";
						}
					}
					else
					{
						if(bLoadCustom == true)
						{
							if(bSwitchDelete)
								cItem.SubItems[4].Text = GetIniFileString(langfile,"delete","Deleted","Deleted"); 
							else
								cItem.SubItems[4].Text = GetIniFileString(langfile,"restore","RestoreCompleted","Restore Completed"); 
						}
						else
						{
							if(bSwitchDelete)
								cItem.SubItems[4].Text = "Deleted.";
							else
								cItem.SubItems[4].Text = "Restore Completed.";
						}
					}
				}
				else
				{
					// For statuses 0, 5, 7 and any value not handled above, SubStatus is written
					// only in delete mode. Restore mode leaves column 4 unchanged.
					if(bSwitchDelete)
						cItem.SubItems[4].Text = cRest.SubStatus;
				}
			}
		}

		/// <summary>
		/// Finds or adds the entry's row in EProgressGLList, matching by Tag like the progress
		/// list. The row is created in both modes, but columns 2–4 are filled only in delete mode,
		/// so in restore mode it shows just the name and path. Text is read from the "restore"
		/// section of the language file, with delete wording as the defaults.
		/// </summary>
		private void UpdateErrorProgressItem(cRestore cRest)
		{
			if (Manager.DevLog.ToUpper() == "TRUE"|| Manager.DevLog.ToUpper() == "DFS")
			{
				Manager.WriteLog("UpdateErrorProgressItem()... " + cRest.Status.ToString(), 4);
			}
			if (!bSilentInterface)
			{
				bool bFound = false;
				GL.GLItem cItem = null;
				cRestore cTemp;

				foreach (GL.GLItem cItem_loopVariable in EProgressGLList.Items) {
					cItem = cItem_loopVariable;
					cTemp = ((cRestore) cItem.Tag);
					if (cTemp == cRest)
					{
						bFound = true;
						break;
					}
				}
				if (!bFound)
				{
					cItem = EProgressGLList.Items.Add(FileNameOnly(cRest.FileName));
					cItem.SubItems[1].Text = FilePath(cRest.FileName);
					cItem.Tag = cRest;
				}

				if(bSwitchDelete)
				{
				cItem.SubItems[2].Text = Manager.FileSize(cRest.OrigSize);
				// Status 3 and 4 set no stage text here, and statuses 5 and 7 fall to the final
				// branch and show SubStatus.
				if (cRest.Status == 0)
				{
					if(bLoadCustom == true)
					{
						cItem.SubItems[3].Text = GetIniFileString(langfile,"restore","Initializing","Initializing") ;;
					}
					else
						cItem.SubItems[3].Text = "Initializing";
				}
				else if (cRest.Status == 1 || cRest.Status == 2)
				{
					if(bLoadCustom == true)
					{
						cItem.SubItems[3].Text = GetIniFileString(langfile,"restore","Download","Delete") ;;//'switch stuff
					}
					else
					{
						cItem.SubItems[3].Text = "Delete";
					}
				}
				else if (cRest.Status == 7 || cRest.Status == 5)
				{
					cItem.SubItems[3].Text = "ERROR in process";
				}

				if (cRest.Status == 1 || cRest.Status == 3) //download/extract
				{
						cItem.SubItems[4].Text = cRest.SubStatus;
				}
				else if (cRest.Status == 2 || cRest.Status == 4) //completed - Details
				{
					if (cRest.Status == 2) //completed - Details
					{
						if(bLoadCustom == true)
						{
							cItem.SubItems[4].Text = GetIniFileString(langfile,"restore","DownloadCompleted","Deleted");//switch stuff
						}
						else
							cItem.SubItems[4].Text = "Deleted.";
					}
					else
					{
						if(bLoadCustom == true)
						{
							cItem.SubItems[4].Text = GetIniFileString(langfile,"restore","RestoreCompleted","Deleted");//switch stuff
						}
						else
							cItem.SubItems[4].Text = "Deleted.";
					}
				}
				else
				{
					cItem.SubItems[4].Text = cRest.SubStatus;
				}
			}
			}
		}

		/// <summary>
		/// Copies the full file details from cRest onto the list entry that has the same StoreName:
		/// base patch name, SQL instance and credentials, the base-file fields and the
		/// dependent-file data. If no entry has that StoreName, nothing changes.
		/// </summary>
		public void UpdateFileInformation(cRestore cRest)
		{
			cRestore cUpdate = null;
			
			cUpdate = cRestoreList.EntryByStoreName(cRest.StoreName);
			if (cUpdate != null)
			{
				cUpdate.HasFullInformation = cRest.HasFullInformation;
				cUpdate.BasePatchName = cRest.BasePatchName;
				cUpdate.SQLInstance = cRest.SQLInstance;
				cUpdate.SQLUser = cRest.SQLUser;
				cUpdate.SQLPass = cRest.SQLPass;
				cUpdate.AddBaseInfo(cRest.bRcdID, cRest.bFileName, cRest.bExt, cRest.bSubFolder, cRest.bSNID, cRest.bDateStamp, cRest.bAttrib, cRest.bFileName, cRest.bStoreMethod, cRest.bStoreName, cRest.bEncryptMethod, cRest.bOrigSize, cRest.bPrepSize, cRest.bBaseExists);
				cUpdate.HasDependentFile = cRest.HasDependentFile;
				cUpdate.DependentFolder = cRest.DependentFolder;
			}
		}

		/// <summary>
		/// Toggles the redirect target. When none is set, the folder dialog picks one. When one is
		/// set, it is cleared, which means the original location. Either way the value is written
		/// to the RestoreFolder registry value. Cancelling the dialog keeps the target empty and
		/// writes nothing.
		/// </summary>
		private void UpdateRestoreLocation()
		{
			if (strRedirect == "")
			{
				if (fldrRestore.ShowDialog() == DialogResult.OK)
				{
					strRedirect = fldrRestore.SelectedPath;

					//====== Save the subkey
					RegistryKey regRestore = Registry.LocalMachine.OpenSubKey("Software\\Quantum Tech, Inc.\\Remote Backup\\Settings", true);
					// Any failure in SetValue is swallowed. This includes a missing key, which
					// leaves regRestore null and makes SetValue throw. The chosen folder then
					// applies to this session only.
					try
					{
						regRestore.SetValue("RestoreFolder", strRedirect);
					}
					catch(System.Exception ex)
					{
					}
				}
			}
			else
			{
				strRedirect = "";

				//====== Save the subkey
				RegistryKey regRestore = Registry.LocalMachine.OpenSubKey("Software\\Quantum Tech, Inc.\\Remote Backup\\Settings", true);
				try
				{
					regRestore.SetValue("RestoreFolder", strRedirect);
				}
				catch(System.Exception ex)
				{
				}
			}

			// The labels are rebuilt only in restore mode. In delete mode both stay empty.
			lblRedirect.Text = "";
			txtRedirectLocation.Text = "";

			if(!bSwitchDelete)
			{
				// An empty strRedirect is shown as the original location.
				if (strRedirect == "" &&  !bSwitchDelete)
				{
					if(bLoadCustom == true)
					{
						lblRedirect.Text = GetIniFileString(langfile,"restore","lblRedirect","Delete to: Original Location");
						txtRedirectLocation.Text = GetIniFileString(langfile,"restore","txtRedirectLocation","Original Location"); 
					}
					else 
					{
						lblRedirect.Text = "Delete to: Original Location";
						txtRedirectLocation.Text = "Original Location";
					}
				}
				else
				{
					// Paths longer than 40 characters show only their first 19 characters in the
					// label, with the full path as its tooltip. For example, a 50-character path
					// shows characters 0–18. Shorter paths are shown whole.
					if (strRedirect.Length > 40)
					{
						if(bLoadCustom == true)
						{
							lblRedirect.Text = GetIniFileString(langfile,"restore","RestoreTo","Delete to: ") + strRedirect.Substring(0, 19);
							lblRedirect.ToolTipText = strRedirect;
							txtRedirectLocation.Text = strRedirect; 
						}
						else
						{
							lblRedirect.Text = "Delete to: " + strRedirect.Substring(0, 19);
							lblRedirect.ToolTipText = strRedirect;
							txtRedirectLocation.Text = strRedirect;
						}
					}
					else
					{
						if(bLoadCustom == true) 
						{
							lblRedirect.Text = GetIniFileString(langfile,"restore","RestoreTo","Delete to: ") + strRedirect;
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

		/// <summary>
		/// Raises RestoreFinished only when it has subscribers. The fresh EventArgs is also kept in
		/// eTemp.
		/// </summary>
		protected void OnRestoreFinished()
		{
			if (RestoreFinished != null)
			{
				eTemp = new System.EventArgs();
				RestoreFinished(this, eTemp);
			}
		}

		/// <summary>
		/// Does nothing but log when the list is empty. Login is skipped when every entry has
		/// already finished or failed downloading. For example, with Count 10, 7 downloads done and
		/// 3 failed, 7 + 3 is not below 10, so no login is needed. A failed login stops the start.
		/// Any exception is logged, not rethrown.
		/// </summary>
		public void Restore_Start()
		{
			bool fReturn = true;
			System.EventArgs e = new System.EventArgs();

			try 
			{
				if (cRestoreList.Count > 0)
				{
					this.OnRestoreStarted(e);
					// The retry count is handed to the list before any processing starts.
					cRestoreList.DownloadRetryCount = intDownloadRetryCount;
					if (cRestoreList.DownloadDoneCount + cRestoreList.DownloadErrorCount < cRestoreList.Count) //if we only have to extract skip login
					{
						fReturn = DoLogin(false);
					}
					else
					{
						fReturn = true;
					}

					if (fReturn)
					{
						hasExchangeRestoreErrors = false;
						// Restore_Tick is called once here, after the error flag is reset.
						Restore_Tick();
					}
				}
				else
				{
					Manager.WriteLog("No files marked for delete, Please mark the files in the database and try the delete again", (int)Manager.Log_Level.Log_Standard);
				}
			}
			catch (System.Exception ex) 
			{
				Manager.WriteLog("ERROR in Restore_Start, Error:" + ex.Message, (int)Manager.Log_Level.Log_Standard);
			}
		}

		/// <summary>
		/// Takes the next entry waiting for extraction, marks it as in extraction and refreshes
		/// its row. If no entry is waiting, nothing happens.
		/// </summary>
		private void StartRestore()
		{
			cRestore cRetRest;
			cRetRest = cRestoreList.getNextExtract();

			if (cRetRest != null)
			{
				// Each extracted entry gets its own Manager carrying the shared list, the entry
				// and the redirect folder.
				Manager cApMan = new Manager();

				cApMan.cRestoreList = cRestoreList;
				cApMan.CRestoreClass = cRetRest;
				cApMan.DestPath = strRedirect;
				// A deleted file has nothing to extract, so in delete mode it is done here. In
				// restore mode the Manager extracts it on a pool thread and sets its status.
				cRetRest.ExtractinProgress = true;
				if (bSwitchDelete)
				{
					// Status 4 here is what UpdateAllItems later reports through MarkFileRestored,
					// once per entry.
					cRetRest.Status = 4;
					cRestoreList.IncrementRestoreCount();
				}
				else
					System.Threading.ThreadPool.QueueUserWorkItem(new System.Threading.WaitCallback(cApMan.ProcessRestore));
				// The row is refreshed straight away. In restore mode the pool thread may not have
				// changed the status yet, so the row can still show the earlier stage.
				UpdateProgressItem(cRetRest);
			}
		}

		#region Search Methods
		/// <summary>
		/// Disables the buttons that start a search, list or run, so nothing new starts while a
		/// search is running. SearchFinished enables them again.
		/// </summary>
		public void SearchStart()
		{
			//set controls to disabled while search is running
			btnAdd.Enabled = false;
			btnList.Enabled = false;
			btnSearch.Enabled = false;
			btnRestore.Enabled = false;
			Manager.WriteLog("Applying Controls....");
		}

		public delegate void DelSearchFinished();
		/// <summary>
		/// Marshals SearchFinished onto the control's UI thread for callers on the search thread.
		/// Invoke waits until it has run.
		/// </summary>
		public void SearchFinishedDelegate()
		{
			this.Invoke(new DelSearchFinished(SearchFinished));
		}

		public void SearchFinished()
		{
			//set controls to enabled when search is finished
			btnAdd.Enabled = true;
			btnList.Enabled = true;
			btnSearch.Enabled = true;
			btnRestore.Enabled = true;
			btnRestore.Text = "Start Delete"; //switch stuff
			// A finished run is cleared from the screen once the next search completes, and the
			// flag is reset so this happens only once.
			if (bRestoreFinished)
			{
				Clear();
				bRestoreFinished = false;
			}
			// Closing the loading dialog here is what releases the modal ShowDialog in
			// SearchFiles. It is closed through its dialog result: hiding it would leave the
			// screen disabled under Mono.
			fLoading.DialogResult = DialogResult.OK;
		}

		/// <summary>
		/// Selects the first backup set whose displayed text exactly equals sSetName. With no match
		/// the current selection stays. Exceptions are only logged.
		/// </summary>
		public void setBackupSet(string sSetName)
		{
			try 
			{
				Manager.WriteLog("CALLING setBackupSet() - " + sSetName);
				for (int i = 0; i < cmbBackupset.Items.Count;i++)
				{
					string tmp = cmbBackupset.GetItemText(cmbBackupset.Items[i]);
					if (tmp == sSetName)
					{
						cmbBackupset.SelectedIndex = i;
						break;
					}
				}
			}
			catch(System.Exception ex)
			{
				Manager.WriteLog("Excp(setBackupSet) - " + ex.Message);
			}
		}

		/// <summary>
		/// The dates are formatted and parsed back with en-US rules, which keeps only the date part
		/// and does not depend on the machine's culture. When intFast is 0, the search runs
		/// asynchronously while the loading dialog blocks here. Any other value runs it on the
		/// caller's thread. Afterwards lblParentNode is set to the backup set name, replacing the
		/// date description built before the search.
		/// </summary>
		public void SearchFiles(string strMask , int intFast)
		{
			System.Globalization.CultureInfo myCIintl = new System.Globalization.CultureInfo("en-US");
			string sFromDate;
			string sToDate;

			sFromDate = dtpFrom.Value.Date.ToString(myCIintl);
			sToDate = dtpTo.Value.Date.ToString(myCIintl);
			DateTime dtFromDate = Convert.ToDateTime(sFromDate,myCIintl.DateTimeFormat);
			DateTime dtToDate = Convert.ToDateTime(sToDate,myCIintl.DateTimeFormat);

			SelectInfoEventArgs cTmpSelect = new SelectInfoEventArgs(strMask, cmbBackupset.Text, cmbDate.Text, dtFromDate, dtToDate, chkLatest.Checked, cmbBackupLocation.Text);

			if (intFast == 0)
			{
				IdleDelegate idlDel = new IdleDelegate(StartSearch);
				System.AsyncCallback idcb = new System.AsyncCallback(DoNothingCallBack);
				object[] estate = null;

				// These strings must match the items added by BindDateSearch. Any other date
				// choice leaves the label as it was.
				if (cmbBackupset.Text == "All" && cmbDate.Text == "All")
				{
					lblParentNode.Text = "All";
				}
				else if (cmbDate.Text == "On Date")
				{
					lblParentNode.Text = cmbBackupset.Text + " On " + dtpFrom.Text;
				}
				else if (cmbDate.Text == "Before Date")
				{
					lblParentNode.Text = cmbBackupset.Text + " Before " + dtpFrom.Text;
				}
				else if (cmbDate.Text == "After Date")
				{
					lblParentNode.Text = cmbBackupset.Text + " After " + dtpFrom.Text;
				}
				else if (cmbDate.Text == "Between Dates")
				{
					lblParentNode.Text = cmbBackupset.Text + " Between " + dtpFrom.Text + " and " + dtpTo.Text;
				}

				SearchStart();
				// cSelect must be set before StartSearch runs, because StartSearch reads it.
				cSelect = cTmpSelect;
				// The delegate's BeginInvoke runs StartSearch on a pool thread and calls
				// DoNothingCallBack when it ends. ShowDialog then blocks this thread, while still
				// handling messages, until SearchFinished sets the dialog result.
				idlDel.BeginInvoke(idcb, estate);
				fLoading.ShowDialog();
			}
			else
			{
				SearchStart();
				cSelect = cTmpSelect;
				StartSearch();
			}

			if (cmbBackupset.Text == "All")
			{
				lblParentNode.Text = "All";
			}
			else
			{
				lblParentNode.Text = cmbBackupset.Text;
			}
		}

		private void StartSearch()
		{
			this.onSearchStarted(cSelect); //signal the searchstart: do not do directly in order to avoid invoke when the search is started using a thread
		}

		/// <summary>
		/// Resets the backup set, location and date choices to "All" and empties the selection
		/// tree. Any exception is ignored.
		/// </summary>
		private void CleanUp() 
		{
			try {
				cmbBackupset.Text = "";
				cmbDate.Text = "";
				cmbBackupset.Text = "All";
				cmbBackupLocation.Text = "All";

				cmbDate.Text = "All";
				tvwSelection.Nodes.Clear();
			
			}
			catch (System.Exception e) {
			}
		}

		#endregion

		public delegate void FileFinishRestore(long lngFileID);
		/// <summary>
		/// Runs MarkFileRestored on the control's UI thread, passing the file ID boxed in an
		/// argument array, and waits for it to finish.
		/// </summary>
		public void DelegateFileFinishRestore(long lngFileID)
		{
			FileFinishRestore d = new FileFinishRestore(MarkFileRestored);
			object[] args = new object[1];
			args[0] = (System.Object) lngFileID;
			this.Invoke(d, args);
		}

		/// <summary>
		/// Wraps the file ID in FileIDEventArgs and raises it through OnFileRestoreFinished.
		/// UpdateAllItems also calls this directly, once per entry that reaches status 4.
		/// </summary>
		private void MarkFileRestored(long lngFileID)
		{
			FileIDEventArgs cFilerer = new FileIDEventArgs();
			cFilerer.FileID = lngFileID;
			OnFileRestoreFinished(cFilerer);
		}
		/// <summary>
		/// Reads the delete setting through GetSwitchDeleteStatus. In delete mode it hides the
		/// redirect controls and both progress tabs and empties the redirect labels. Both branches
		/// end with the same delete wording on the labels and the start button.
		/// </summary>
		private void LoadSwitchDeleteSettings()
		{
			btnRestore.Text = "Delete";
			
			bSwitchDelete = GetSwitchDeleteStatus("SwitchDelete");

			if(bSwitchDelete == true)
			{
			     label1.Visible = false;
				 txtRedirectLocation.Visible = false;
				 btnChange.Visible = false;
				 btnApply.Visible = false;
				 tabRestoreProgress.Hide();
				 tabRestoreProgress.Text = "Delete Progress";
				 tabErrorProgress.Hide();
				 lblRedirectAction.Text = "";
				 lblRedirect.Text = "";
				 txtRedirectLocation.Text = "";
				 label2.Text = "Select files to Delete";
				 lblDFilesSelected.Text = "Files selected for Delete : ";
				 lblDBytesSelected.Text = "Bytes selected for Delete : ";
				 btnRestore.Text = "Start Delete";

			}
			else
			{
				 label1.Visible = true;
				 txtRedirectLocation.Visible = true;
				 btnChange.Visible = true;
				 btnApply.Visible = false;
				 tabRestoreProgress.Show();
				 tabRestoreProgress.Text = "Delete Progress";
				 tabErrorProgress.Show();
			     label2.Text = "Select files to Delete";
				 lblDFilesSelected.Text = "Files selected for Delete : ";
				 lblDBytesSelected.Text = "Bytes selected for Delete : ";
				 btnRestore.Text = "Start Delete";
			}
		}

		/// <summary>
		/// These texts must stay identical to the strings SearchFiles compares against
		/// cmbDate.Text, or the label and date handling stop matching.
		/// </summary>
		private void BindDateSearch()
		{
			cmbDate.Items.Clear();
			cmbDate.Items.Add("All");
			cmbDate.Items.Add("On Date");
			cmbDate.Items.Add("Before Date");
			cmbDate.Items.Add("After Date");
			cmbDate.Items.Add("Between Dates");
		}
		/// <summary>
		/// The chosen text is passed unchanged as the location in SelectInfoEventArgs when a search
		/// starts.
		/// </summary>
		private void BindBackupLocation()
		{
			cmbBackupLocation.Items.Clear();
			cmbBackupLocation.Items.Add("All");
			cmbBackupLocation.Items.Add("Cloud");
			cmbBackupLocation.Items.Add("Local");
			cmbBackupLocation.Items.Add("Server");
		}

	}
}
