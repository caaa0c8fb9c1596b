/*
 * Serves the delete control from an SQLite catalogue. The constructor subscribes to the control's
 * search, file-information and check events, and each handler opens its own short-lived connection
 * through Open. A search turns the control's filters into one parameterised query and collects the
 * rows as cRestore objects. The connection is closed before the rows go to the tree, and the
 * handler ends with SearchFinishedDelegate. Checking a file writes its mark straight back to the
 * catalogue, and BackupSets supplies the set names for the control's list.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Delete.UIControls;
using Mono.Data.Sqlite;

namespace DeleteHost
{
    /// <summary>
    /// The backup client's part of the delete screen: it answers the control's events from the
    /// catalogue (backup.mdb in the ClientDB folder, an SQLite file here).
    /// </summary>
    public class Host
    {
        private readonly RestoreUI ui;
        private readonly string catalogue;

        /// <summary>
        /// The connection string is built once from clientDb: for clientDb "D:\data" it is "Data
        /// Source=D:\data\backup.mdb". The handlers are attached here, so the control's events are
        /// answered only after construction.
        /// </summary>
        public Host(RestoreUI ui, string clientDb)
        {
            this.ui = ui;
            catalogue = "Data Source=" + Path.Combine(clientDb, "backup.mdb");
            ui.SearchStarted += OnSearchStarted;
            ui.FileInfoRequested += OnFileInfoRequested;
            ui.Checked += OnChecked;
        }

        /// <summary>
        /// Returns every set name sorted by Name. The names are read fully into a list, so the
        /// connection is closed before the caller enumerates them, and an empty SetNames table
        /// gives an empty list.
        /// </summary>
        public IEnumerable<string> BackupSets()
        {
            List<string> names = new List<string>();
            using (SqliteConnection cn = Open())
            using (SqliteCommand cmd = new SqliteCommand("SELECT Name FROM SetNames ORDER BY Name", cn))
            using (SqliteDataReader dr = cmd.ExecuteReader())
                while (dr.Read())
                    names.Add(dr.GetString(0));
            return names;
        }

        /// <summary>
        /// Each call opens a new connection, which the caller owns and must dispose. No connection
        /// is kept between calls.
        /// </summary>
        private SqliteConnection Open()
        {
            SqliteConnection cn = new SqliteConnection(catalogue);
            cn.Open();
            return cn;
        }

        // Runs on the control's search thread: each hit goes to the tree through DelegateAddItem.
        private void OnSearchStarted(object sender, SelectInfoEventArgs e)
        {
            // Each filter is switched off by its 'All' value inside the SQL, so one statement
            // serves every combination. The latest filter keeps a row only when its DateStamp
            // equals the newest DateStamp for the same Filename in the same set.
            string sql = "SELECT c.ID, c.Filename, c.Extension, c.SubFolder, c.SetNameID, c.DateStamp, c.Attributes, c.StoreMethod, c.StoreName, " +
                "c.EncryptMethod, c.Plugin, c.File, c.OrigSize, c.PrepSize, c.Patch, c.PatchName, c.BackupLocation, c.LPathID " +
                "FROM [Catalog] c INNER JOIN SetNames s ON s.ID = c.SetNameID WHERE c.Filename LIKE @mask " +
                "AND (@set = 'All' OR s.Name = @set) " +
                "AND (@location = 'All' OR substr(c.BackupLocation, @flag, 1) = '1') " +
                "AND (@date = 'All' OR (@date = 'On Date' AND date(c.DateStamp) = date(@from)) OR (@date = 'Before Date' AND date(c.DateStamp) < date(@from)) " +
                "OR (@date = 'After Date' AND date(c.DateStamp) > date(@from)) OR (@date = 'Between Dates' AND date(c.DateStamp) BETWEEN date(@from) AND date(@to))) " +
                "AND (@latest = 0 OR c.DateStamp = (SELECT max(l.DateStamp) FROM [Catalog] l WHERE l.Filename = c.Filename AND l.SetNameID = c.SetNameID)) " +
                "ORDER BY c.Filename";
            List<cRestore> hits = new List<cRestore>();
            using (SqliteConnection cn = Open())
            using (SqliteCommand cmd = new SqliteCommand(sql, cn))
            {
                // The search text is wrapped in % signs, so it matches anywhere in Filename. An
                // empty search string gives "%%", which matches every name.
                cmd.Parameters.AddWithValue("@mask", "%" + e.SearchString + "%");
                cmd.Parameters.AddWithValue("@set", e.BackupSet);
                cmd.Parameters.AddWithValue("@location", e.BackupLocation);
                // The location's position in this array picks which character of BackupLocation is
                // tested. For "Local" the index is 1, so @flag is 2 and the query tests the second
                // character. "All" is not in the array and gives 0, but for 'All' the query skips
                // the location test.
                cmd.Parameters.AddWithValue("@flag", Array.IndexOf(new[] { "Server", "Local", "Cloud" }, e.BackupLocation) + 1);
                cmd.Parameters.AddWithValue("@date", e.SearchDate);
                // Dates are passed as yyyy-MM-dd text, the form that SQLite's date() compares. @to
                // is read only by 'Between Dates'.
                cmd.Parameters.AddWithValue("@from", e.DateFrom.ToString("yyyy-MM-dd"));
                cmd.Parameters.AddWithValue("@to", e.DateTo.ToString("yyyy-MM-dd"));
                cmd.Parameters.AddWithValue("@latest", e.Latest ? 1 : 0);
                // Nullable text columns go through Text, so a NULL there becomes "" instead of
                // being read with GetString.
                using (SqliteDataReader dr = cmd.ExecuteReader())
                    while (dr.Read())
                        hits.Add(new cRestore(dr.GetInt64(0), dr.GetString(1), Text(dr, 2), Text(dr, 3), dr.GetInt64(4), dr.GetDateTime(5), Text(dr, 6), "",
                            dr.GetInt32(7), Text(dr, 8), dr.GetInt32(9), Text(dr, 10), Text(dr, 11), dr.GetDouble(12), dr.GetDouble(13),
                            dr.GetInt64(14), Text(dr, 15), false, "", Text(dr, 16), dr.GetInt64(17)));
            }
            // Hits are handed over only after the connection is disposed. The first argument is
            // the name up to and including its first backslash: "C:\Documents\report.doc" gives
            // "C:\". A name without a backslash makes IndexOf return -1, so that argument is an
            // empty string.
            foreach (cRestore hit in hits)
                ui.DelegateAddItem(hit.FileName.Substring(0, hit.FileName.IndexOf('\\') + 1), hit.FileName, hit);
            // This is also called when the query found nothing, so the control is told that the
            // search ended in every case.
            ui.SearchFinishedDelegate();
        }

        /// <summary>
        /// Maps a NULL column to an empty string and returns any other value as text.
        /// </summary>
        private static string Text(SqliteDataReader dr, int i)
        {
            return dr.IsDBNull(i) ? "" : dr.GetString(i);
        }

        // The catalogue already holds all the control needs of a file.
        private void OnFileInfoRequested(object sender, FileEventArgs e)
        {
            // Marks the same object as complete and passes it back without querying the catalogue.
            e.RestoreList.HasFullInformation = 1;
            ui.UpdateFileDelegate(e.RestoreList);
        }

        // A checked file is marked for deletion in the catalogue, an unchecked one unmarked.
        private void OnChecked(object sender, FileIDEventArgs e)
        {
            using (SqliteConnection cn = Open())
            using (SqliteCommand cmd = new SqliteCommand("UPDATE [Catalog] SET [Delete] = @mark WHERE ID = @id", cn))
            {
                // A checked file gets -1 in the Delete column and an unchecked one gets 0, on the
                // row matched by e.FileID. An ID with no matching row updates nothing.
                cmd.Parameters.AddWithValue("@mark", e.Checked ? -1 : 0);
                cmd.Parameters.AddWithValue("@id", e.FileID);
                cmd.ExecuteNonQuery();
            }
        }
    }
}
