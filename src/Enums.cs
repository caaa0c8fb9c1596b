namespace Delete.UIControls
{
	/// <summary>
	/// Catalogue patch types: a full backup is the base a differential patch is built on.
	/// </summary>
	public enum PatchType
	{
		PatchType_FullBackup = 1,
		PatchType_Differential = 2
	}

	/// <summary>
	/// cRestore.Status values: 1 fetching (the base list takes 0 and 1), 3 extracting,
	/// 4 restored, 5 failed.
	/// </summary>
	public enum Restore_Status
	{
		Restore_SubaFetching = 1,
		Restore_Extracting = 3,
		Restore_Restored = 4,
		Restore_RestoreError = 5
	}

	/// <summary>
	/// The DBType setting: 0 the Access catalogue through OLE DB, 1 SQL Server.
	/// </summary>
	public enum DBTypes
	{
		DB_Provider_OLEDB = 0,
		DB_Provider_ODBC = 1
	}

	/// <summary>
	/// Catalogue EncryptMethod values; the ones after these two are ciphers, starting at 2.
	/// </summary>
	public enum EncryptMethod
	{
		Compression_None = 0,
		Compression_Nopath = 1
	}

	/// <summary>
	/// Status given to Exchange entries: 4 finished, 5 failed.
	/// </summary>
	public enum BackupStatus
	{
		InProgress = 4,
		Failed = 5
	}

	/// <summary>
	/// Log level of status messages.
	/// </summary>
	public enum Manager_MessageType
	{
		Status_Message = (int)Manager.Log_Level.Log_Standard
	}
}
