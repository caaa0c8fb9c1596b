using System;

namespace Delete.UIControls
{
	/// <summary>
	/// 	Delegate for event which has data on the Selection Changed
	/// </summary>
	/// <param name = "sender">The sender.</param>
	/// <param name = "e">The <see cref = "SelectInfoEventArgs" /> instance containing the event data.</param>
	public delegate void SearchEventHandler(object sender, SelectInfoEventArgs e);

	/// <summary>
	/// 	Delegate for event which has data on the file selection
	/// </summary>
	/// <param name = "sender">The sender.</param>
	/// <param name = "e">The <see cref = "FileEventArgs" /> instance containing the event data.</param>
	public delegate void FileInfoEventHandler(object sender, FileEventArgs e);

	/// <summary>
	/// 	Delegate for Event after FileRestoreStart
	/// </summary>
	/// <param name = "sender">The sender.</param>
	/// <param name = "e">The <see cref = "FileIDEventArgs" /> instance containing the event data.</param>
	public delegate void FileRestoreDoneEventHandler(object sender, FileIDEventArgs e);

	/// <summary>
	/// 	Delegate for Event after Restore
	/// </summary>
	/// <param name = "sender">The sender.</param>
	/// <param name = "e">The <see cref = "System.EventArgs" /> instance containing the event data.</param>
	public delegate void RestoreDoneEventHandler(object sender, EventArgs e);

	/// <summary>
	/// 	Allow to register to the Restore Event
	/// </summary>
	/// <param name = "sender">The sender.</param>
	/// <param name = "e">The <see cref = "System.EventArgs" /> instance containing the event data.</param>
	public delegate void RestoreEventHandler(object sender, EventArgs e);

	/// <summary>
	/// 	Delegate for event which has data on the Check/Unchecked Event
	/// </summary>
	/// <param name = "sender">The sender.</param>
	/// <param name = "e">The <see cref = "FileIDEventArgs" /> instance containing the event data.</param>
	public delegate void CheckEventHandler(object sender, FileIDEventArgs e);
}
