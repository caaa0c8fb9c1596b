/*
 * Declares the native entry points, the state fields and the public events behind the RestoreUI
 * control, whose layout InitializeComponent builds. Each event starts with an empty static handler
 * attached, so it can be raised even before any subscriber exists. Handlers that callers add with
 * += run after that empty one. The native imports take and return plain strings, booleans and
 * integers, and the INI helpers go through a caller-supplied buffer.
 */
using System;
using System.Windows.Forms;
using Microsoft.Win32;
using System.Data.OleDb;
using System.Data.SqlClient;



namespace Delete.UIControls
{
    public partial class RestoreUI : UserControl
    {
        /// <summary>
        /// RestoreUI implements a UI for browsing all repository opperations.
        /// </summary>
        #region Variable / Property Declaration

        #region DLL import

        [System.Runtime.InteropServices.DllImportAttribute("ADDLL.dll", EntryPoint = "hasActiveDirectory")]
        public static extern bool hasActiveDirectory(string ServerName);

       

        [System.Runtime.InteropServices.DllImportAttribute("ADDLL.dll", EntryPoint = "ADRestore")]
        public static extern bool ADRestore(string ServerName, string BackupPath);

        /// <summary>
        /// Bound by exact name to the Restore export of rdll.dll; the bool it returns is the native
        /// call's result.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("rdll.dll", EntryPoint = "Restore")]
        public static extern bool Restore(string BackupPath);

        [System.Runtime.InteropServices.DllImportAttribute("PWCE2A.DLL", EntryPoint = "PwaEnableThreadMode")]
        public static extern void PwaEnableThreadMode(long bEnable);
        [System.Runtime.InteropServices.DllImportAttribute("PWCE2A.DLL", EntryPoint = "PwaSetThreadPriority")]
        public static extern long PwaSetThreadPriority(long nPriority);
        [System.Runtime.InteropServices.DllImportAttribute("PWCE2A.DLL", EntryPoint = "PwaApplyPatch")]
        public static extern long PwaApplyPatch(string pszPatchFilePath, string pszOriginalFilePath, string pszOutputFilePath);
        [System.Runtime.InteropServices.DllImportAttribute("PWCE2A.DLL", EntryPoint = "PwaGetRunningStatus")]
        public static extern long PwaGetRunningStatus();

        /// <summary>
        /// Binds the Unicode export by exact name, so no A or W suffix lookup happens. The caller
        /// passes a StringBuilder with capacity nSize, which the call fills. The return value is
        /// the number of characters copied, and SetLastError keeps the error code for
        /// Marshal.GetLastWin32Error.
        /// </summary>
        [System.Runtime.InteropServices.DllImportAttribute("KERNEL32.DLL", EntryPoint = "GetPrivateProfileStringW", CharSet = System.Runtime.InteropServices.CharSet.Unicode, ExactSpelling = true, SetLastError = true)]
        public static extern int GetPrivateProfileString(string lpAppName, string lpKeyName, string lpDefault, System.Text.StringBuilder lpReturnString, int nSize, string lpFilename);
        /// <summary>
        /// Unicode write to an INI file; a zero return means failure, readable through
        /// Marshal.GetLastWin32Error because SetLastError is set.
        /// </summary>
        [System.Runtime.InteropServices.DllImportAttribute("KERNEL32.DLL", EntryPoint = "WritePrivateProfileStringW", CharSet = System.Runtime.InteropServices.CharSet.Unicode, ExactSpelling = true, SetLastError = true)]
        public static extern int WritePrivateProfileString(string lpAppName, string lpKeyName, string lpString, string lpFilename);

        #endregion
        /// <summary>
        /// Public, so code outside this control can read or replace it.
        /// </summary>
        public string            _DBPath;
        private string           _ConnString;
        private string           _sPatchRefPath;
        private string           _sRefPath;
        private bool             bResumeRestore;
        private bool             bSilentInterface = false;
        private bool bRestoreFinished;

        /// <summary>
        /// Database settings kept as separate fields; they are strings except the integer type
        /// selector.
        /// </summary>
        private int intDBType;
        private string sDBDatabase;
        private string sDBServer;
        private string sDBUser;
        private string sDBPass;
        private bool cancelflg = false;
        #endregion
        # region Restore event delegation implementation
        /// <summary>
        /// Each event starts with a no-op static delegate, so invoking it with no subscribers never
        /// throws NullReferenceException. Handlers added with += are chained after the no-op.
        /// </summary>
        public event CheckEventHandler       CheckEvent = new CheckEventHandler(OnNullCheckEvent);
        public event SearchEventHandler      SearchEvent = new SearchEventHandler(OnNullSearchEvent);
        public event RestoreEventHandler     RestoreEvent = new RestoreEventHandler(OnNullRestoreEvent);
        public event System.EventHandler     ECancelEvent = new System.EventHandler(OnNullCancelEvent);
        public event FileInfoEventHandler    FileInfoEvent = new FileInfoEventHandler(OnNullFileInfoEvent);
        public event FileRestoreDoneEventHandler    FileRestoreDoneEvent = new FileRestoreDoneEventHandler(OnNullFileRestoreDoneEvent);
        public event RestoreDoneEventHandler RestoreDone = new RestoreDoneEventHandler(OnNullRestoreDoneEvent);

        /// <summary>
        /// Empty bodies on purpose: these exist only to keep each event's invocation list non-null.
        /// </summary>
        private static void OnNullCheckEvent(object sender, FileIDEventArgs e) {}
        private static void OnNullSearchEvent(object sender, SelectInfoEventArgs e){}
        private static void OnNullRestoreEvent(object sender, EventArgs e){}

        private static void OnNullCancelEvent(object sender, EventArgs e) {}
        private static void OnNullFileInfoEvent(object sender, FileEventArgs e) {}
        private static void OnNullFileRestoreDoneEvent(object sender, FileIDEventArgs e) { }
        private static void OnNullRestoreDoneEvent(object sender, EventArgs e) { }
        #endregion
        /// <summary>
        /// Public flag, so the host can read or set it.
        /// </summary>
        public bool             bLoading = false;
        public bool             hasExchangeRestoreErrors;
        private string          strFTPURL, strFTPPort;
        private int             miFailsafeIX, miFailsafeCount;
        private string[]        mIPArray;
        private bool            bLoadCustom = false;
        private string          strRefpath, strPatchRefPath;
        private string          sMsg1;
        private string gCulture = string.Empty;
        private string langfile = string.Empty;

        private bool bExchRestoreinProgress;
        private SelectInfoEventArgs cSelect;
        
        bool bVM;
        bool bHV;
        public cRestore cRest = new cRestore();
        bool bUpdateAllItemRunning;

        #region Exchange 2010
        /// <summary>
        /// Created together with the control instance, so it exists even if no Exchange 2010
        /// operation is ever used.
        /// </summary>
        private RBExch2010.session rExch2010 = new RBExch2010.session();
        private bool gExch2010Connected = false;
        private bool bExch2010Redirect = false;
        private string Exch2010RedirectLocation = "";
        private bool bExchItemSelected = false;
        /// <summary>
        /// A second cRestore instance, kept apart from the public cRest.
        /// </summary>
        private cRestore cRestItem = new cRestore();

        #endregion

        private object state;
        /// <summary>
        /// A single FileEventArgs instance held for the control's lifetime, rather than a new one
        /// per use.
        /// </summary>
        private FileEventArgs fArgs = new FileEventArgs();
        private bool bOperationinProgress = false;
        /// <summary>
        /// A shared empty EventArgs instance available for raising events.
        /// </summary>
        private System.EventArgs eTemp = new System.EventArgs();
        private int intDownloadRetryCount;
        private int intPluginFiles;
    }
}
