/*
 * Collects Skype chat history and account rows from SQLite databases under the roaming and local
 * application data folders, and can later clear them. Analyse runs the roaming scan first and
 * then, for each data* folder under local application data, a message scan followed by a profile
 * scan, each reading a temporary copy of every database. Matching rows become entries in Chats,
 * and their source paths go into FoundFiles or FoundProfiles so that Delete can run clearing
 * statements against the original files. A false return from OnItemCollected ends the scan in
 * progress, skips every later scan and makes Analyse return false.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Data.SQLite;
using System.IO;
using System.Reflection;
using Alvolia.Properties;
using Setup;
using Util;

namespace Alvolia
{

    public class SkypeScanner : ImScanner
    {

        /// <summary>
        /// Message databases that produced at least one collected row, recorded per matching row
        /// through AddIfUnique; Delete runs the message-clearing statement on each path here.
        /// </summary>
        public List<string> FoundFiles = new List<string>();
        /// <summary>
        /// Profile databases that had at least one row with a non-null picture column; Delete runs
        /// the second clearing statement on these.
        /// </summary>
        public List<string> FoundProfiles = new List<string>();

        /// <summary>
        /// One entry per collected message or account row, shared by all three scans; Count reports
        /// its size.
        /// </summary>
        public List<Chat> Chats = new List<Chat>();
        private List<LocalRecords> _rezultati;

        public SkypeScanner()
        {
        }

        /// <summary>
        /// Returns false only when a scan was stopped by OnItemCollected; exceptions inside the
        /// scans are logged and still count as success.
        /// </summary>
        public override bool Analyse()
        {
            base.Analyse();
            FoundFiles.Clear();
            
            // A single temp path is reused for every database copy in all three scans; each scan
            // deletes it in its finally block, and the next File.Copy with overwrite recreates it.
            string tempFile = PathExtensions.GetTempFileName(Path.GetTempPath(), MethodBase.GetCurrentMethod());

            var result1 = AnalyseLocal(Environment.GetEnvironmentVariable("appdata") + Resources.SkypeLocalFolder, tempFile);

            // Seeding both flags with result1 chains the scans: if the roaming scan was stopped,
            // result3 is false, so AnalyseNew and AnalyseNewProfiles are never called for any data
            // folder.
            bool result2 = result1;
            bool result3 = result1;
            string dataFolder = Path.Combine(Environment.GetEnvironmentVariable("LOCALAPPDATA"), Resources.skype_LocalFolder);
            if (Directory.Exists(dataFolder))
            {
                foreach (var dataFolderName in Directory.GetDirectories(dataFolder, "data*", SearchOption.TopDirectoryOnly))
                {
                    string folder = Path.Combine(dataFolderName, Resources.skype_ProfileFolder);
                    // Short-circuit order matters: once AnalyseNew returns false, result2 is
                    // false, the profile scan for this folder is skipped, result3 becomes false
                    // and every later data folder is skipped too.
                    result2 = result3 && AnalyseNew(folder, tempFile);
                    result3 = result2 && AnalyseNewProfiles(folder, tempFile);
                }
            }

            Helper.WriteLog(String.Format(Resources.SkypeScanner_Analyse_Skype__0__records_found, Count));
            return result1 && result2 && result3;
        }

        /// <summary>
        /// Looks for the database name inside every folder below folder at any depth, but not in
        /// folder itself, because each call searches its subfolders and then recurses into them.
        /// </summary>
        private bool AnalyseLocal(string folder, string tempFile)
        {
            // A missing folder is not an error, so Analyse carries on with the other scans.
            if (!Directory.Exists(folder)) return true;

            try
            {
                foreach (string subfolder in Directory.GetDirectories(folder))
                {
                    foreach (string file in Directory.GetFiles(subfolder, Resources.SkypeDBName))
                    {
                        // The query runs on a copy rather than on the original; overwrite lets the
                        // same temp path hold each database in turn.
                        File.Copy(file, tempFile, true);
                        File.SetAttributes(tempFile, FileAttributes.Temporary);

                        using (SQLiteConnection conn = CreateLocalConnection(tempFile))
                        {
                            using (SQLiteCommand cmd = conn.CreateCommand())
                            {
                                cmd.Connection.Open();
                                cmd.CommandText = Resources.SkypeGetHistory;
                                using (SQLiteDataReader reader = cmd.ExecuteReader())
                                {
                                    while (reader.Read())
                                    {
                                        // Rows with a null flag value or a flag of exactly 1 are
                                        // skipped; a row whose flag is 0 or 2 is collected.
                                        int? flags = reader[Resources.aFLAGS_BITMASK].IntOrNull();
                                        if (flags != null && flags.Value != 1)
                                        {
                                            string message = (string)reader[Resources.aNAME];
                                            // A DBNull author becomes an empty string, but the
                                            // message column is cast directly, so a DBNull there
                                            // throws and the catch below ends this whole call.
                                            string author = reader[Resources.aAUTHOR] is DBNull ? String.Empty : (string)reader[Resources.aAUTHOR];
                                            DateTime timestamp = Convert.ToDateTime(reader[Resources.aTIMESTAMP]);

                                            
                                                Chats.Add(new Chat(message, author, timestamp, Resources.Skype));

                                            FoundFiles.AddIfUnique(file);

                                            // Reports the running total of entries; a false reply
                                            // stops the walk at once, and the finally block still
                                            // removes the temp copy.
                                            if (!OnItemCollected(Chats.Count)) return false;
                                        }
                                    }
                                }
                            }
                        }
                    }
                    // Recursion into the subfolder; a stop requested deeper down is passed
                    // straight up so that no more folders are visited.
                    if (!AnalyseLocal(subfolder, tempFile)) return false;
                }
            }
            catch (Exception e)
            {
                // Any failure, such as a locked or malformed database, is logged and the method
                // still returns true; the remaining subfolders of this call are not visited.
                Logger.Write(Resources.DefaultCategory, e.Message);
            }
            finally
            {
                // Runs on every exit, including the early return false, so no copy is left behind.
                FileOperation.SilentDelete(tempFile);
            }

            return true;
        }

        /// <summary>
        /// Finds every main database at any depth below the profile folder and reads its messages
        /// from a temporary copy.
        /// </summary>
        private bool AnalyseNew(string folder, string tempFile)
        {
            if (!Directory.Exists(folder)) return true;

            try
            {
                foreach (string file in Directory.GetFiles(folder, Resources.SkypeMainDBName, SearchOption.AllDirectories))
                {
                    File.Copy(file, tempFile, true);
                    File.SetAttributes(tempFile, FileAttributes.Temporary);

                        using (SQLiteConnection conn = CreateLocalConnection(tempFile))
                        {
                            using (SQLiteCommand cmd = conn.CreateCommand())
                            {
                                cmd.Connection.Open();
                                cmd.CommandText = Resources.SkypeGetHistoryFirefox;
                                using (SQLiteDataReader reader = cmd.ExecuteReader())
                                {
                                    while (reader.Read())
                                    {
                                        // Keeps only rows whose truncated flag is present and not
                                        // 1; rows flagged 1 or with a null flag are skipped.
                                        int? truncated = reader[Resources.aBODY_TRUNCATED].IntOrNull();
                                        if (truncated != null && truncated.Value != 1)
                                        {
                                            string message = (string)reader[Resources.aBODY_XML];
                                            string author = reader[Resources.aAUTHOR] is DBNull ? String.Empty : (string)reader[Resources.aAUTHOR];
                                            // The timestamp column must hold a 64-bit integer for
                                            // this cast; Time.FromFirefoxTime turns it into a
                                            // DateTime.
                                            DateTime timestamp = Time.FromFirefoxTime((long) reader["timestamp"]);

                                                Chats.Add(new Chat(message, author, timestamp, Resources.Skype));

                                            FoundFiles.AddIfUnique(file);

                                            if (!OnItemCollected(Chats.Count)) return false;
                                        }
                                    }
                                }
                            }
                        }
                    
                }
            }
            catch (Exception e)
            {
                Logger.Write(Resources.DefaultCategory, e.Message);
            }
            finally
            {
                FileOperation.SilentDelete(tempFile);
            }

            return true;
        }
        
        /// <summary>
        /// Counts account rows in every profile database at any depth below the folder; no message
        /// text is read, and a placeholder chat entry stands for each account.
        /// </summary>
        private bool AnalyseNewProfiles(string folder, string tempFile)
        {
            if (!Directory.Exists(folder)) return true;

            try
            {
                foreach (string file in Directory.GetFiles(folder, Resources.SkypeProfileDBName, SearchOption.AllDirectories))
                {
                    File.Copy(file, tempFile, true);
                    File.SetAttributes(tempFile, FileAttributes.Temporary);

                    using (SQLiteConnection conn = CreateLocalConnection(tempFile))
                    {
                        using (SQLiteCommand cmd = conn.CreateCommand())
                        {
                            cmd.Connection.Open();
                            cmd.CommandText = Resources.SkypeGetAccounts2;
                            using (SQLiteDataReader reader = cmd.ExecuteReader())
                            {
                                while (reader.Read())
                                {
                                    // Only rows with a picture count; each one adds an entry
                                    // titled Account, stamped with the current time, so it shows
                                    // in Count like a message.
                                    if (!(reader["picture"] is DBNull))
                                    {
                                        Chats.Add(new Chat("Account", "", DateTime.Now, Resources.Skype));
                                        FoundProfiles.AddIfUnique(file);
                                        if (!OnItemCollected(Chats.Count)) return false;
                                    }
                                }
                            }
                        }
                    }

                }
            }
            catch (Exception e)
            {
                Logger.Write(Resources.DefaultCategory, e.Message);
            }
            finally
            {
                FileOperation.SilentDelete(tempFile);
            }

            return true;
        }
        /// <summary>
        /// Used both for temp copies during the scans and for the original files in Delete.
        /// </summary>
        private SQLiteConnection CreateLocalConnection(string fileName)
        {
            return new SQLiteConnection(string.Format("data source={0};last_insert_rowid=true;version=3", fileName));
        }

        public override int Count
        {
            // Counts messages and account placeholders together, so the logged total mixes both
            // kinds.
            get { return Chats.Count; }
        }
       
        /// <summary>
        /// Opens each recorded original database directly and runs the clearing statement, summing
        /// the row counts from ExecuteNonQuery; for example 120 rows cleared in one file and 3 in a
        /// profile file return 123. Files that no longer exist are skipped, and a failure on one
        /// file is logged without stopping the others.
        /// </summary>
        public override int Delete()
        {
            int result = 0;
            foreach (var pFile in FoundFiles)
            {
                if (File.Exists(pFile))
                {
                    try
                    {
                        using (SQLiteConnection conn = CreateLocalConnection(pFile))
                        {
                            using (SQLiteCommand cmd = conn.CreateCommand())
                            {
                                cmd.Connection.Open();
                                cmd.CommandText = Resources.SkypeClear;
                                result += cmd.ExecuteNonQuery();
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        Logger.Write(Resources.DefaultCategory, e.Message);
                    }
                }

            }
            foreach (var pFile in FoundProfiles)
            {
                if (File.Exists(pFile))
                {
                    try
                    {
                        using (SQLiteConnection conn = CreateLocalConnection(pFile))
                        {
                            using (SQLiteCommand cmd = conn.CreateCommand())
                            {
                                cmd.Connection.Open();
                                cmd.CommandText = Resources.SkypeClear2;
                                result += cmd.ExecuteNonQuery();
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        Logger.Write(Resources.DefaultCategory, e.Message);
                    }
                }

            }

            Chats.Clear();
            // The inherited counter is reset along with Chats.
            No = 0;
            return result;
        }

        /// <summary>
        /// Empties Chats after the base reset; the found-file lists are left as they are.
        /// </summary>
        public override void Clear()
        {
            base.Clear();
            Chats.Clear();
        }

        public static string GetSerializeName
        {
            // The serialized file name is derived from the documents folder and the Skype resource
            // name.
            get { return Scanner.SerializeName(Helper.DocumentsFolder, Resources.Skype); }
        }
        public override string SerializeFileName
        {
            get { return GetSerializeName; }
        }

        public override List<LocalRecords> Rezultati
        {
            get { return _rezultati; }
        }

    }
}
