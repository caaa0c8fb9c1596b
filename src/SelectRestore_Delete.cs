using System;
namespace Delete.UIControls
{
	/// <summary>
	/// 	Summary description for SelectInfoEventArgs.
	/// </summary>
	public class SelectInfoEventArgs : System.EventArgs
	{
		/// <summary>
		/// Search criteria that a search screen hands to its listeners: text, backup set, date
		/// mode, date range, latest-only flag and backup location.
		/// </summary>
		private string sSearch, sBackupset, sDate;
		private DateTime dtFrom, dtTo;
		private bool bLatest, bAllDate;
		private string sBackupLocation;

		/// <summary>
		/// 	Initializes a new instance of the <see cref = "SelectInfoEventArgs" /> class.
		/// </summary>
		/// <param name = "search">The search.</param>
		/// <param name = "backupset">The backupset.</param>
		/// <param name = "dtSearch">The dt search.</param>
		/// <param name = "from">From.</param>
		/// <param name = "to">To.</param>
		/// <param name = "bLatOnly">if set to <c>true</c> [b lat only].</param>
		/// <param name = "bLocation">The b location.</param>
		public SelectInfoEventArgs(string search, string backupset, string dtSearch, DateTime from, DateTime to, bool bLatOnly, string bLocation)
		{
			// Every argument is kept as given, with no null check or trimming, so listeners get
			// exactly what the screen passed.
			sSearch = search;
			sBackupset = backupset;
			sDate = dtSearch;
			dtFrom = from;
			dtTo = to;
			bLatest = bLatOnly;
			sBackupLocation = bLocation;
			// Building this object also writes the location into two static Manager members. Each
			// new search therefore changes a process-wide setting before any handler runs.
			Manager.gBackupLocation = bLocation;
			Manager.BackupLocation = bLocation;

			// The == on strings is an exact, case-sensitive match, so only "All" sets AllDate.
			// "all", null or a real date string leave it false.
			if (sDate == "All")
			{
				// AllDate has no setter and is worked out only here. Changing SearchDate later
				// could not update it, which is why the arguments are read-only.
				bAllDate = true;
			}
		}

		/// <summary>
		/// 	Gets the search string.
		/// </summary>
		/// <value>The search string.</value>
		public string SearchString
		{
			get { return sSearch; }
		}

		/// <summary>
		/// 	Gets the backup set.
		/// </summary>
		/// <value>The backup set.</value>
		public string BackupSet
		{
			get { return sBackupset; }
		}

		/// <summary>
		/// 	Gets the backup location.
		/// </summary>
		/// <value>The backup location.</value>
		public string BackupLocation
		{
			get { return sBackupLocation; }
		}

		/// <summary>
		/// 	Gets the search date.
		/// </summary>
		/// <value>The search date.</value>
		public string SearchDate
		{
			get { return sDate; }
		}


		/// <summary>
		/// 	Gets from.
		/// </summary>
		/// <value>From.</value>
		public DateTime DateFrom
		{
			get { return dtFrom; }
		}

		/// <summary>
		/// 	Gets to.
		/// </summary>
		/// <value>To.</value>
		public DateTime DateTo
		{
			get { return dtTo; }
		}

		/// <summary>
		/// 	Gets a value indicating whether latest.
		/// </summary>
		/// <value><c>true</c> if latest; otherwise, <c>false</c>.</value>
		public bool Latest
		{
			get { return bLatest; }
		}

		/// <summary>
		/// 	Gets a value indicating whether [all date].
		/// </summary>
		/// <value><c>true</c> if [all date]; otherwise, <c>false</c>.</value>
		public bool AllDate
		{
			// True only when the date text was exactly "All". In that case DateFrom and DateTo
			// still hold whatever the caller passed.
			get { return bAllDate; }
		}
	}

	/// <summary>
	/// 	Summary description for FileEventArgs.
	/// </summary>
	public class FileEventArgs : System.EventArgs
	{
		/// <summary>
		/// The selected item plus its check state, for file selection events.
		/// </summary>
		private cRestore cRestList;
		private bool bChecked;

		/// <summary>
		/// 	Initializes a new instance of the <see cref = "FileEventArgs" /> class.
		/// </summary>
		public FileEventArgs()
		{
		}

		/// <summary>
		/// 	Initializes a new instance of the <see cref = "FileEventArgs" /> class.
		/// </summary>
		/// <param name = "cRest">The c rest.</param>
		public FileEventArgs(cRestore cRest)
		{
			// This constructor leaves Checked false. Use SetSelection when the state matters.
			cRestList = cRest;
		}

		/// <summary>
		/// 	Gets or sets the restore list.
		/// </summary>
		/// <value>The restore list.</value>
		public cRestore RestoreList
		{
			get { return cRestList; }
			set { cRestList = value; }
		}

		/// <summary>
		/// 	Gets or sets a value indicating whether this <see cref = "FileEventArgs" /> is checked.
		/// </summary>
		/// <value><c>true</c> if checked; otherwise, <c>false</c>.</value>
		public bool Checked
		{
			get { return bChecked; }
			set { bChecked = value; }
		}

		/// <summary>
		/// 	Sets the selection.
		/// </summary>
		/// <param name = "cRest">The c rest.</param>
		/// <param name = "bCheck">if set to <c>true</c> [b check].</param>
		public void SetSelection(cRestore cRest, bool bCheck)
		{
			// Sets both values together so a handler never sees a new item paired with the old
			// check state.
			bChecked = bCheck;
			cRestList = cRest;
		}
	}

	#region FileIDEventArgs

	/// <summary>
	/// 	Summary description for FileIDEventArgs.
	/// </summary>
	public class FileIDEventArgs : System.EventArgs
	{
		/// <summary>
		/// Identifies a file by its numeric ID alone. A new instance reports ID 0 and unchecked
		/// until SetSelection or the setters run.
		/// </summary>
		private long lngFileID;
		private bool bChecked;


		/// <summary>
		/// 	Initializes a new instance of the <see cref = "FileIDEventArgs" /> class.
		/// </summary>
		public FileIDEventArgs()
		{
		}

		/// <summary>
		/// 	Gets or sets the file ID.
		/// </summary>
		/// <value>The file ID.</value>
		public long FileID
		{
			get { return lngFileID; }
			set { lngFileID = value; }
		}

		/// <summary>
		/// 	Gets or sets a value indicating whether this <see cref = "FileIDEventArgs" /> is checked.
		/// </summary>
		/// <value><c>true</c> if checked; otherwise, <c>false</c>.</value>
		public bool Checked
		{
			get { return bChecked; }
			set { bChecked = value; }
		}

		/// <summary>
		/// 	Sets the selection.
		/// </summary>
		/// <param name = "lngID">The LNG ID.</param>
		/// <param name = "bCheck">if set to <c>true</c> [b check].</param>
		public void SetSelection(long lngID, bool bCheck)
		{
			lngFileID = lngID;
			bChecked = bCheck;
		}
	}

#endregion
}
