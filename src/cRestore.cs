using System;

namespace Delete.UIControls
{
	/// <summary>
	/// 	Summary description for cRestore.
	/// </summary>
	public class cRestore
	{
		/// <summary>
		/// Metadata for one stored item. It covers the file itself, the base file a patch depends
		/// on (b-prefixed members), transfer progress, database or mail details and a dependent
		/// full file. Most members are plain fields with no validation, so callers must keep
		/// related values consistent.
		/// </summary>
		private DateTime vDateStamp;
		private long lRcdID, lngSNID;
		private string strExt;
		private string strFN;
		private string strAttrib;
		private int intStoreMethod;
		private string strStoreName;
		private int intEncryptMethod;
		private string strSubfolder;

		private string strFile;

		//Dimensions for Compression and encryption Library
		private double dblOrigSize;
		private double dblPrepSize;
		private string strFullPFolder;
		private bool blngPathID;

		//Dimensions for Patch File
		private long bPatchType;

		//Dimensions for Base File
		private DateTime bvDateStamp;
		private long blRcdID, blngSNID;
		private string bstrExt;
		private string bstrFN;
		private string bstrAttrib;
		private int bintStoreMethod;
		private string bstrStoreName;
		private int bintEncryptMethod;
		private string bstrSubFolder;
		private bool blBaseExists;
		private bool blPatchExists;
		private long lnglongpathID;
		private string strPatchName;
		private string strBasePatchName;
		private double bdblOrigSize, bdblPrepSize;
		private string strDepFolder;
		/// <summary>
		/// These strings start as "" rather than null, on every constructor path.
		/// </summary>
		private string long256 = "";

		//Dependent File
		private cRestore cDepFullFile;
		private bool bHasDependentFile;
		private bool bDependentFileExists;
		private string sDependentFilename;
		private bool bLocalFile;
		private bool bBaseLocalFile;
		private bool bCSFile;
		private bool bBaseCSFile;

		/// <summary>
		/// Default constructor and the full file constructors set this to true. ClearVariables,
		/// cRestore(int), cRestore(string) and cRestore(string, string) leave or make it false.
		/// </summary>
		private bool bRealRestore;
		private string mstrPlugin;
		private cRestore cBRest;
		private string strModule;
		private string strbModule;
		private int intStatus;
		private int intPriority;
		private string
			sSubStatus;

		private double dblDownloadCompleted;
		private double bdblDownloadCompleted;
		private double dblExtractCompleted;
		private double bdblExtractCompleted;
		private bool bExtractinProgress;

		//SQL
		private string sSQLInstance;
		private string sSQLUser;
		private string sSQLPass;

		//Exchauser
		private string sExchItem;
		/// <summary>
		/// Stored as an int, so callers compare numbers rather than true or false.
		/// </summary>
		private int intHasFullInformation;
		//Error information
		private int intDownloadRetryCount;
		private bool bStopDownload;
		private string sRootNode;
		private string sFilePath;
		/// <summary>
		/// Not read or written by any member here.
		/// </summary>
		private string nullcast = "";
		private string newpatch = "";
		private int dstatus;
		private string dumval = "";

		/// <summary>
		/// An empty record that is still marked as a real restore. The filename is null and all
		/// base fields are at defaults until AddFileInfo or AddBaseInfo runs.
		/// </summary>
		public cRestore()
		{
			bRealRestore = true;
			strFN = null;
		}


		/// <summary>
		/// 	Initializes a new instance of the <see cref = "cRestore" /> class.
		/// </summary>
		/// <param name = "lRcdID">The l RCD ID.</param>
		/// <param name = "sFileName">Name of the s file.</param>
		/// <param name = "sExt">The s ext.</param>
		/// <param name = "sSubFolder">The s sub folder.</param>
		/// <param name = "lSNID">The l SNID.</param>
		/// <param name = "vDtStamp">The v dt stamp.</param>
		/// <param name = "sAttributes">The s attributes.</param>
		/// <param name = "sKey">The s key.</param>
		/// <param name = "iStoreMethod">The i store method.</param>
		/// <param name = "sStoreName">Name of the s store.</param>
		/// <param name = "iEncryptMethod">The i encrypt method.</param>
		/// <param name = "strPlugin">The STR plugin.</param>
		/// <param name = "sFile">The s file.</param>
		/// <param name = "dblSize">Size of the DBL.</param>
		/// <param name = "dblPSize">Size of the DBL P.</param>
		/// <param name = "nPatchType">Type of the n patch.</param>
		/// <param name = "strPatchName">Name of the STR patch.</param>
		/// <param name = "bolPatchExists">if set to <c>true</c> [bol patch exists].</param>
		/// <param name = "strBasePatchName">Name of the STR base patch.</param>
		/// <param name = "strbackupLoc">The strbackup loc.</param>
		/// <param name = "longpathID">The longpath ID.</param>
		public cRestore(long lRcdID, string sFileName, string sExt, string sSubFolder, long lSNID, DateTime vDtStamp, string sAttributes, string sKey, int iStoreMethod, string sStoreName, int iEncryptMethod, string strPlugin, string sFile, double dblSize, double dblPSize, long nPatchType, string strPatchName, bool bolPatchExists, string strBasePatchName, string strbackupLoc, long longpathID)
		{
			// Backup location and long-path ID are set only here. AddFileInfo does not touch them,
			// so a reused object keeps its earlier values.
			this.strBackupLocation = strbackupLoc;
			this.lngLongPathID = longpathID;
			this.RcdID = lRcdID;
			this.FileName = sFileName;
			this.Ext = sExt;
			this.SNID = lSNID;
			this.Attrib = sAttributes;
			this.StoreMethod = iStoreMethod;
			// Writes the field directly. This matches the DateStamp setter, which does the same
			// with no extra logic.
			this.vDateStamp = vDtStamp;
			this.StoreName = sStoreName;
			this.EncryptMethod = iEncryptMethod;
			this.SubFolder = sSubFolder;
			this.PlugIn = strPlugin;
			this.File = sFile;
			this.dblOrigSize = dblSize;
			this.dblPrepSize = dblPSize;
			this.PatchType = nPatchType;
			this.PatchName = strPatchName;
			// Fills only the item's own fields. Base members stay empty until AddBaseInfo is
			// called.
			this.bPatchExists = bolPatchExists;
			this.BasePatchName = strBasePatchName;
			bRealRestore = true;
		}


		/// <summary>
		/// 	Initializes a new instance of the <see cref = "cRestore" /> class.
		/// </summary>
		/// <param name = "rRestore">if set to <c>true</c> [r restore].</param>
		public cRestore(bool rRestore)
		{
			// Every other field is left at its default. Null strings, zero IDs and
			// DateTime.MinValue stamps are possible.
			bRealRestore = rRestore;
		}
		public cRestore(int status)
		{
			// Sets only the delete status. RealRestore stays false and all file fields are empty.
			this.delstatus = status;
		}

		/// <summary>
		/// 	Adds the file info.
		/// </summary>
		/// <param name = "lRcdID">The l RCD ID.</param>
		/// <param name = "sFileName">Name of the s file.</param>
		/// <param name = "sExt">The s ext.</param>
		/// <param name = "sSubFolder">The s sub folder.</param>
		/// <param name = "lSNID">The l SNID.</param>
		/// <param name = "vDtStamp">The v dt stamp.</param>
		/// <param name = "sAttributes">The s attributes.</param>
		/// <param name = "sKey">The s key.</param>
		/// <param name = "iStoreMethod">The i store method.</param>
		/// <param name = "sStoreName">Name of the s store.</param>
		/// <param name = "iEncryptMethod">The i encrypt method.</param>
		/// <param name = "strPlugin">The STR plugin.</param>
		/// <param name = "sFile">The s file.</param>
		/// <param name = "dblSize">Size of the DBL.</param>
		/// <param name = "dblPSize">Size of the DBL P.</param>
		/// <param name = "nPatchType">Type of the n patch.</param>
		/// <param name = "strPatchName">Name of the STR patch.</param>
		/// <param name = "bolPatchExists">if set to <c>true</c> [bol patch exists].</param>
		/// <param name = "strBasePatchName">Name of the STR base patch.</param>
		public void AddFileInfo(long lRcdID, string sFileName, string sExt, string sSubFolder, long lSNID, DateTime vDtStamp, string sAttributes, string sKey, int iStoreMethod, string sStoreName, int iEncryptMethod, string strPlugin, string sFile, double dblSize, double dblPSize, long nPatchType, string strPatchName, bool bolPatchExists, string strBasePatchName)
		{
			// Overwrites the item's own fields on an existing object, in the same order and with
			// the same values as the full constructor. Base, progress and dependent members are
			// not touched.
			this.RcdID = lRcdID;
			this.FileName = sFileName;
			this.Ext = sExt;
			this.SNID = lSNID;
			this.Attrib = sAttributes;
			this.StoreMethod = iStoreMethod;
			this.vDateStamp = vDtStamp;
			this.StoreName = sStoreName;
			this.EncryptMethod = iEncryptMethod;
			this.SubFolder = sSubFolder;
			this.PlugIn = strPlugin;
			this.File = sFile;
			this.dblOrigSize = dblSize;
			this.dblPrepSize = dblPSize;
			this.PatchType = nPatchType;
			this.PatchName = strPatchName;
			this.bPatchExists = bolPatchExists;
			this.BasePatchName = strBasePatchName;
			this.bRealRestore = true;
		}

		/// <summary>
		/// 	Adds the base info.
		/// </summary>
		/// <param name = "blRcdID">The bl RCD ID.</param>
		/// <param name = "bsFileName">Name of the bs file.</param>
		/// <param name = "bsExt">The bs ext.</param>
		/// <param name = "bsSubFolder">The bs sub folder.</param>
		/// <param name = "blSNID">The bl SNID.</param>
		/// <param name = "bvDtStamp">The bv dt stamp.</param>
		/// <param name = "bsAttributes">The bs attributes.</param>
		/// <param name = "bsKey">The bs key.</param>
		/// <param name = "biStoreMethod">The bi store method.</param>
		/// <param name = "bsStoreName">Name of the bs store.</param>
		/// <param name = "biEncryptMethod">The bi encrypt method.</param>
		/// <param name = "bdblSize">Size of the bdbl.</param>
		/// <param name = "bdblPSize">Size of the bdbl P.</param>
		/// <param name = "bBaseExists">if set to <c>true</c> [b base exists].</param>
		public void AddBaseInfo(
            long blRcdID,
            string bsFileName,
            string bsExt,
            string bsSubFolder,
            long blSNID,
            DateTime bvDtStamp,
            string bsAttributes,
            string bsKey,
            int biStoreMethod,
            string bsStoreName,
            int biEncryptMethod,
            double bdblSize,
            double bdblPSize,
            bool bBaseExists)
		{
			// Fills the base file that a patch needs. It does not change the patch fields, so base
			// and patch can be filled in either order.
			this.bRcdID = blRcdID;
			this.bFileName = bsFileName;
			this.bExt = bsExt;
			this.bSNID = blSNID;
			this.bvDateStamp = bvDtStamp;
			this.bAttrib = bsAttributes;
			this.bStoreMethod = biStoreMethod;
			this.bStoreName = bsStoreName;
			this.bEncryptMethod = biEncryptMethod;

			this.bSubFolder = bsSubFolder;
			// Assigns the stamp set a few lines above through bDateStamp, which backs onto the
			// same field.
			this.bDateStamp = bvDateStamp;
			this.bdblOrigSize = bdblSize;
			this.bdblPrepSize = bdblPSize;
			this.blBaseExists = bBaseExists;
		}

		/// <summary>
		/// Resets item and base fields for reuse. Status, priority, progress, retry count, stop
		/// flag, SQL and Exchange details, dependent-file members, backup location, long-path ID
		/// and LNG256 keep their values.
		/// </summary>
		public void ClearVariables()
		{
			this.RcdID = 0;
			this.FileName = null;
			this.Ext = null;
			this.SNID = 0;
			this.Attrib = null;
			this.StoreMethod = 0;
			// Date stamps reset to the current time, not DateTime.MinValue. A cleared record
			// therefore looks freshly dated rather than empty.
			this.vDateStamp = DateTime.Now;
			this.StoreName = null;
			this.EncryptMethod = 0;
			this.SubFolder = null;
			this.PlugIn = null;
			this.File = null;
			this.dblOrigSize = 0;
			this.dblPrepSize = 0;
			this.PatchType = 0;
			this.PatchName = null;
			this.bPatchExists = false;
			this.BasePatchName = null;
			// After clearing, the record no longer counts as a real restore until AddFileInfo sets
			// it again.
			this.bRealRestore = false;

			//Base
			this.bRcdID = 0;
			this.bFileName = null;
			this.bExt = null;
			this.bSNID = 0;
			this.bvDateStamp = DateTime.Now;
			this.bAttrib = null;
			this.bStoreMethod = 0;
			this.bStoreName = null;
			this.bEncryptMethod = 0;
			this.bSubFolder = null;
			this.bDateStamp = DateTime.Now;
			this.bdblOrigSize = 0;
			this.bdblPrepSize = 0;
			this.blBaseExists = false;
			this.bPathID = false;
			this.FullPFolder = null;
			// PatchName was already cleared above. Only the property is reset, while patchname (a
			// separate field) keeps its value.
			this.PatchName = null;
		}
		/// <summary>
		/// Gets or sets the rcd ID.
		/// </summary>
		/// <value>The rcd ID.</value>
		public long RcdID
		{
			get { return lRcdID; }
			set { lRcdID = value; }
		}

		/// <summary>
		/// 	Gets or sets the sub folder.
		/// </summary>
		/// <value>The sub folder.</value>
		public string SubFolder
		{
			get { return strSubfolder; }
			set { strSubfolder = value; }
		}

		/// <summary>
		/// 	Gets or sets the encrypt method.
		/// </summary>
		/// <value>The encrypt method.</value>
		public int EncryptMethod
		{
			get { return intEncryptMethod; }
			set { intEncryptMethod = value; }
		}

		/// <summary>
		/// 	Gets or sets the name of the store.
		/// </summary>
		/// <value>The name of the store.</value>
		public string StoreName
		{
			get { return strStoreName; }
			set { strStoreName = value; }
		}

		/// <summary>
		/// 	Gets or sets the store method.
		/// </summary>
		/// <value>The store method.</value>
		public int StoreMethod
		{
			get { return intStoreMethod; }
			set { intStoreMethod = value; }
		}

		/// <summary>
		/// 	Gets or sets the date stamp.
		/// </summary>
		/// <value>The date stamp.</value>
		public DateTime DateStamp
		{
			get { return vDateStamp; }
			set { vDateStamp = value; }
		}

		/// <summary>
		/// 	Gets or sets the SNID.
		/// </summary>
		/// <value>The SNID.</value>
		public long SNID
		{
			get { return lngSNID; }
			set { lngSNID = value; }
		}

		/// <summary>
		/// 	Gets or sets the ext.
		/// </summary>
		/// <value>The ext.</value>
		public string Ext
		{
			get { return strExt; }
			set { strExt = value; }
		}

		/// <summary>
		/// 	Gets or sets the attrib.
		/// </summary>
		/// <value>The attrib.</value>
		public string Attrib
		{
			get { return strAttrib; }
			set { strAttrib = value; }
		}

		/// <summary>
		/// 	Gets or sets the name of the file.
		/// </summary>
		/// <value>The name of the file.</value>
		public string FileName
		{
			get { return strFN; }
			set { strFN = value; }
		}

		/// <summary>
		/// 	Gets or sets the file.
		/// </summary>
		/// <value>The file.</value>
		public string File
		{
			get { return strFile; }
			set { strFile = value; }
		}

		/// <summary>
		/// 	Gets or sets the size of the orig.
		/// </summary>
		/// <value>The size of the orig.</value>
		public double OrigSize
		{
			get { return dblOrigSize; }
			set { dblOrigSize = value; }
		}

		/// <summary>
		/// 	Gets or sets the size of the prep.
		/// </summary>
		/// <value>The size of the prep.</value>
		public double PrepSize
		{
			get { return dblPrepSize; }
			set { dblPrepSize = value; }
		}

		/// <summary>
		/// 	Gets or sets the priority.
		/// </summary>
		/// <value>The priority.</value>
		public int Priority
		{
			get { return intPriority; }
			set { intPriority = value; }
		}

		#region Base. ....

		/// <summary>
		/// 	Gets or sets the rcd ID.
		/// </summary>
		/// <value>The b rcd ID.</value>
		public long bRcdID
		{
			get { return blRcdID; }
			set { blRcdID = value; }
		}

		/// <summary>
		/// 	Gets or sets the sub folder.
		/// </summary>
		/// <value>The b sub folder.</value>
		public string bSubFolder
		{
			get { return bstrSubFolder; }
			set { bstrSubFolder = value; }
		}

		/// <summary>
		/// 	Gets or sets the encrypt method.
		/// </summary>
		/// <value>The b encrypt method.</value>
		public int bEncryptMethod
		{
			get { return bintEncryptMethod; }
			set { bintEncryptMethod = value; }
		}

		/// <summary>
		/// 	Gets or sets the name of the store.
		/// </summary>
		/// <value>The name of the b store.</value>
		public string bStoreName
		{
			get { return bstrStoreName; }
			set { bstrStoreName = value; }
		}

		/// <summary>
		/// 	Gets or sets the store method.
		/// </summary>
		/// <value>The b store method.</value>
		public int bStoreMethod
		{
			get { return bintStoreMethod; }
			set { bintStoreMethod = value; }
		}

		/// <summary>
		/// 	Gets or sets the date stamp.
		/// </summary>
		/// <value>The b date stamp.</value>
		public System.DateTime bDateStamp
		{
			get { return bvDateStamp; }
			set { bvDateStamp = value; }
		}

		/// <summary>
		/// 	Gets or sets the SNID.
		/// </summary>
		/// <value>The b SNID.</value>
		public long bSNID
		{
			get { return blngSNID; }
			set { blngSNID = value; }
		}

		/// <summary>
		/// 	Gets or sets the ext.
		/// </summary>
		/// <value>The b ext.</value>
		public string bExt
		{
			get { return bstrExt; }
			set { bstrExt = value; }
		}

		/// <summary>
		/// 	Gets or sets the attrib.
		/// </summary>
		/// <value>The b attrib.</value>
		public string bAttrib
		{
			get { return bstrAttrib; }
			set { bstrAttrib = value; }
		}

		/// <summary>
		/// 	Gets or sets the name of the file.
		/// </summary>
		/// <value>The name of the b file.</value>
		public string bFileName
		{
			get { return bstrFN; }
			set { bstrFN = value; }
		}
		#endregion

		/// <summary>
		/// 	Gets or sets the type of the patch.
		/// </summary>
		/// <value>The type of the patch.</value>
		public long PatchType
		{
			get { return bPatchType; }
			set { bPatchType = value; }
		}

		/// <summary>
		/// 	Gets or sets a value indicating whether [patch exists].
		/// </summary>
		/// <value><c>true</c> if [patch exists]; otherwise, <c>false</c>.</value>
		public bool bPatchExists
		{
			get { return blPatchExists; }
			set { blPatchExists = value; }
		}

		/// <summary>
		/// 	Gets or sets a value indicating whether [b base exists].
		/// </summary>
		/// <value><c>true</c> if [b base exists]; otherwise, <c>false</c>.</value>
		public bool bBaseExists
		{
			get { return blBaseExists; }
			set { blBaseExists = value; }
		}
		#region patchname
		/// <summary>
		/// 	Gets or sets the name of the patch.
		/// </summary>
		/// <value>The name of the patch.</value>
		public string PatchName
		{
			get { return strPatchName; }
			set { strPatchName = value; }
		}

		/// <summary>
		/// A separate field from PatchName. Setting one never changes the other.
		/// </summary>
		public string patchname
		{
			get { return newpatch; }
			set { newpatch = value; }
		}
		/// <summary>
		/// Sets only patchname and ppdummy. Every other member is at its default, including
		/// RealRestore false.
		/// </summary>
		public cRestore(string bitpatch, string ppt)
		{
			this.patchname = bitpatch;
			this.ppdummy = ppt;
		}

		/// <summary>
		/// 	Gets or sets the dependent folder.
		/// </summary>
		/// <value>The dependent folder.</value>
		public string DependentFolder
		{
			get { return strDepFolder; }
			set { strDepFolder = value; }
		}

		/// <summary>
		/// 	Gets or sets the name of the base patch.
		/// </summary>
		/// <value>The name of the base patch.</value>
		public string BasePatchName
		{
			get { return strBasePatchName; }
			set { strBasePatchName = value; }
		}
		#endregion

		/// <summary>
		/// 	Gets or sets the size of the b orig.
		/// </summary>
		/// <value>The size of the b orig.</value>
		public double bOrigSize
		{
			get { return bdblOrigSize; }
			set { bdblOrigSize = value; }
		}

		/// <summary>
		/// 	Gets or sets the size of the b prep.
		/// </summary>
		/// <value>The size of the b prep.</value>
		public double bPrepSize
		{
			get { return bdblPrepSize; }
			set { bdblPrepSize = value; }
		}

		/// <summary>
		/// 	Gets or sets the plug in.
		/// </summary>
		/// <value>The plug in.</value>
		public string PlugIn
		{
			get { return mstrPlugin; }
			set { mstrPlugin = value; }
		}

		/// <summary>
		/// 	Gets or sets a value indicating whether [real restore].
		/// </summary>
		/// <value><c>true</c> if [real restore]; otherwise, <c>false</c>.</value>
		public bool RealRestore
		{
			get { return bRealRestore; }
			set { bRealRestore = value; }
		}

		/// <summary>
		/// 	Gets or sets the module.
		/// </summary>
		/// <value>The module.</value>
		public string Module
		{
			get { return strModule; }
			set { strModule = value; }
		}



		/// <summary>
		/// 	Gets or sets the status.
		/// </summary>
		/// <value>The status.</value>
		public int Status
		{
			get { return intStatus; }
			set { intStatus = value; }
		}
		public int delstatus
		{
			get { return dstatus; }
			set { dstatus = value; }
		}

		/// <summary>
		/// 	Gets or sets the sub status.
		/// </summary>
		/// <value>The sub status.</value>
		public string SubStatus
		{
			get { return sSubStatus; }
			set { sSubStatus = value; }
		}

		/// <summary>
		/// 	Gets or sets the download completed.
		/// </summary>
		/// <value>The download completed.</value>
		public double DownloadCompleted
		{
			get { return dblDownloadCompleted; }
			set { dblDownloadCompleted = value; }
		}

		/// <summary>
		/// 	Gets or sets the b download completed.
		/// </summary>
		/// <value>The b download completed.</value>
		public double bDownloadCompleted
		{
			get { return bdblDownloadCompleted; }
			set { bdblDownloadCompleted = value; }
		}

		/// <summary>
		/// 	Gets the total download.
		/// </summary>
		/// <value>The total download.</value>
		public double TotalDownload
		{
			// Sum of item and base progress, for example 40 + 60 gives 100. Each part should use
			// the same unit, or the total means nothing.
			get { return dblDownloadCompleted + bdblDownloadCompleted; }
		}

		/// <summary>
		/// 	Gets or sets the extract completed.
		/// </summary>
		/// <value>The extract completed.</value>
		public double ExtractCompleted
		{
			get { return dblExtractCompleted; }
			set { dblExtractCompleted = value; }
		}

		/// <summary>
		/// 	Gets or sets the b extract completed.
		/// </summary>
		/// <value>The b extract completed.</value>
		public double bExtractCompleted
		{
			get { return bdblExtractCompleted; }
			set { bdblExtractCompleted = value; }
		}

		/// <summary>
		/// 	Gets the total extract.
		/// </summary>
		/// <value>The total extract.</value>
		public double TotalExtract
		{
			// Same rule as TotalDownload: item plus base, for example 25 + 0 gives 25 while only
			// the item has extracted.
			get { return dblExtractCompleted + bdblExtractCompleted; }
		}

		/// <summary>
		/// 	Gets or sets a value indicating whether [extractin progress].
		/// </summary>
		/// <value><c>true</c> if [extractin progress]; otherwise, <c>false</c>.</value>
		public bool ExtractinProgress
		{
			get { return bExtractinProgress; }
			set { bExtractinProgress = value; }
		}

		//SQL Property
		/// <summary>
		/// 	Gets or sets the SQL instance.
		/// </summary>
		/// <value>The SQL instance.</value>
		public string SQLInstance
		{
			get { return sSQLInstance; }
			set { sSQLInstance = value; }
		}

		/// <summary>
		/// 	Gets or sets the SQL user.
		/// </summary>
		/// <value>The SQL user.</value>
		public string SQLUser
		{
			get { return sSQLUser; }
			set { sSQLUser = value; }
		}

		/// <summary>
		/// 	Gets or sets the SQL pass.
		/// </summary>
		/// <value>The SQL pass.</value>
		public string SQLPass
		{
			get { return sSQLPass; }
			set { sSQLPass = value; }
		}

		//ExchagneUser
		/// <summary>
		/// 	Gets or sets the exchange item.
		/// </summary>
		/// <value>The exchange item.</value>
		public string ExchangeItem
		{
			get { return sExchItem; }
			set { sExchItem = value; }
		}

		/// <summary>
		/// 	Gets or sets the full P folder.
		/// </summary>
		/// <value>The full P folder.</value>
		public string FullPFolder
		{
			get { return strFullPFolder; }
			set { strFullPFolder = value; }
		}

		/// <summary>
		/// 	Gets or sets a value indicating whether [b path ID].
		/// </summary>
		/// <value><c>true</c> if [b path ID]; otherwise, <c>false</c>.</value>
		public bool bPathID
		{
			get { return blngPathID; }
			set { blngPathID = value; }
		}

		/// <summary>
		/// 	Gets or sets a value indicating whether this instance has full information.
		/// </summary>
		/// <value>
		/// 	<c>true</c> if this instance has full information; otherwise, <c>false</c>.
		/// </value>
		public int HasFullInformation
		{
			get { return intHasFullInformation; }
			set { intHasFullInformation = value; }
		}

		/// <summary>
		/// 	Gets or sets the root node.
		/// </summary>
		/// <value>The root node.</value>
		public string RootNode
		{
			get { return sRootNode; }
			set { sRootNode = value; }
		}

		/// <summary>
		/// 	Gets or sets the file path.
		/// </summary>
		/// <value>The file path.</value>
		public string FileNode
		{
			get { return sFilePath; }
			set { sFilePath = value; }
		}

		/// <summary>
		/// 	Gets or sets the download retry count.
		/// </summary>
		/// <value>The download retry count.</value>
		public int DownloadRetryCount
		{
			get { return intDownloadRetryCount; }
			set { intDownloadRetryCount = value; }
		}

		/// <summary>
		/// 	Gets or sets a value indicating whether [stop download].
		/// </summary>
		/// <value><c>true</c> if [stop download]; otherwise, <c>false</c>.</value>
		public bool StopDownload
		{
			get { return bStopDownload; }
			set { bStopDownload = value; }
		}

		//Dependent Files
		/// <summary>
		/// 	Gets or sets the dependent full file.
		/// </summary>
		/// <value>The dependent full file.</value>
		public cRestore DependentFullFile
		{
			get { return cDepFullFile; }
			set { cDepFullFile = value; }
		}

		/// <summary>
		/// 	Gets or sets a value indicating whether [has dependent file].
		/// </summary>
		/// <value><c>true</c> if [has dependent file]; otherwise, <c>false</c>.</value>
		public bool HasDependentFile
		{
			get { return bHasDependentFile; }
			set { bHasDependentFile = value; }
		}

		/// <summary>
		/// 	Gets or sets a value indicating whether [dependent file exists].
		/// </summary>
		/// <value>
		/// 	<c>true</c> if [dependent file exists]; otherwise, <c>false</c>.
		/// </value>
		public bool DependentFileExists
		{
			get { return bDependentFileExists; }
			set { bDependentFileExists = value; }
		}

		/// <summary>
		/// 	Gets or sets the dependent filename.
		/// </summary>
		/// <value>The dependent filename.</value>
		public string DependentFilename
		{
			get { return sDependentFilename; }
			set { sDependentFilename = value; }
		}

		/// <summary>
		/// 	Gets or sets a value indicating whether [local file].
		/// </summary>
		/// <value><c>true</c> if [local file]; otherwise, <c>false</c>.</value>
		public bool LocalFile
		{
			get { return bLocalFile; }
			set { bLocalFile = value; }
		}

		/// <summary>
		/// 	Gets or sets a value indicating whether [CS file].
		/// </summary>
		/// <value><c>true</c> if [CS file]; otherwise, <c>false</c>.</value>
		public bool CSFile
		{
			get { return bCSFile; }
			set { bCSFile = value; }
		}

		/// <summary>
		/// 	Gets or sets a value indicating whether this instance is b local file.
		/// </summary>
		/// <value><c>true</c> if this instance is b local file; otherwise, <c>false</c>.</value>
		public bool BaseLocalFile
		{
			get { return bBaseLocalFile; }
			set { bBaseLocalFile = value; }
		}

		/// <summary>
		/// 	Gets or sets a value indicating whether [base CS file].
		/// </summary>
		/// <value><c>true</c> if [base CS file]; otherwise, <c>false</c>.</value>
		public bool BaseCSFile
		{
			get { return bBaseCSFile; }
			set { bBaseCSFile = value; }
		}
		public string LNG256
		{
			get { return long256; }
			set { long256 = value; }
		}

		/// <summary>
		/// Sets only LNG256. Other strings that have initializers still read "", and the rest are
		/// null or zero.
		/// </summary>
		public cRestore(string Longpth256)
		{
			this.LNG256 = Longpth256;
		}
		public string strBackupLocation
		{
			get { return strbackuplocation; }
			set { strbackuplocation = value; }
		}
		public long lngLongPathID
		{
			get { return lnglongpathID; }
			set { lnglongpathID = value; }
		}
		public string ppdummy
		{
			get { return dumval; }
			set { dumval = value; }
		}
		/// <summary>
		/// Declared last but still initialized to empty before any constructor body runs, so
		/// strBackupLocation is never null unless set to null.
		/// </summary>
		private string strbackuplocation = string.Empty;
	}


	/// <summary>
	/// 	Summary description for PluginItem.
	/// </summary>
	public class PluginItem
	{
		/// <summary>
		/// Describes one plug-in for the restore screens. Folder is not set by the constructor and
		/// stays null until assigned.
		/// </summary>
		private string sFilename, sFolder, sBackupType;
		private bool bComponentMode, bHasMoreRestore;

		/// <summary>
		/// 	Initializes a new instance of the <see cref = "PluginItem" /> class.
		/// </summary>
		/// <param name = "strFilename">The STR filename.</param>
		/// <param name = "strBackupType">Type of the STR backup.</param>
		/// <param name = "bMoreRestore">if set to <c>true</c> [b more restore].</param>
		/// <param name = "bCompMode">if set to <c>true</c> [b comp mode].</param>
		public PluginItem(string strFilename, string strBackupType, bool bMoreRestore, bool bCompMode)
		{
			sFilename = strFilename;
			sBackupType = strBackupType;
			bHasMoreRestore = bMoreRestore;
			bComponentMode = bCompMode;
		}

		/// <summary>
		/// 	Gets or sets the filename.
		/// </summary>
		/// <value>The filename.</value>
		public string Filename
		{
			get { return sFilename; }
			set { sFilename = value; }
		}

		/// <summary>
		/// 	Gets or sets the folder.
		/// </summary>
		/// <value>The folder.</value>
		public string Folder
		{
			get { return sFolder; }
			set { sFolder = value; }
		}

		/// <summary>
		/// 	Gets or sets the type of the backup.
		/// </summary>
		/// <value>The type of the backup.</value>
		public string BackupType
		{
			get { return sBackupType; }
			set { sBackupType = value; }
		}

		/// <summary>
		/// 	Gets or sets a value indicating whether [component mode].
		/// </summary>
		/// <value><c>true</c> if [component mode]; otherwise, <c>false</c>.</value>
		public bool ComponentMode
		{
			get { return bComponentMode; }
			set { bComponentMode = value; }
		}

		/// <summary>
		/// 	Gets or sets a value indicating whether [has more restore].
		/// </summary>
		/// <value><c>true</c> if [has more restore]; otherwise, <c>false</c>.</value>
		public bool HasMoreRestore
		{
			get { return bHasMoreRestore; }
			set { bHasMoreRestore = value; }
		}
	}
}
