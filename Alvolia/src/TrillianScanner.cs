/*
 * Counts and deletes Trillian chat log files under the roaming application data folder. Analyse
 * walks every folder below the Trillian folder, counts each matching log's lines on a temporary
 * copy, adds that count to No and records the file in FoundFiles. Delete later removes those
 * files. It recounts lines first so that its return value matches what was removed. If a file is
 * locked, it ends the locking processes before a second delete attempt.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using Alvolia.Properties;
using Setup;
using Util;

namespace Alvolia
{

    public class TrillianScanner : ImScanner
    {

        public List<string> FoundFiles = new List<string>();

        private List<LocalRecords> _rezultati;

        public TrillianScanner()
        {
        }

        public override bool Analyse()
        {
            base.Analyse();
            FoundFiles.Clear();

            var result = AnalyseLocal(Environment.GetEnvironmentVariable("appdata") + Resources.TrillianLocalFolder);


            Helper.WriteLog(String.Format(Resources.TrillianScanner_Analyse_Trillian__0__records_found, Count));

            return result;
        }
        /// <summary>
        /// Returns number of lines.
        /// </summary>
        private int CountLines(string file)
        {
            // The lines are counted on a temporary copy; lines starting with "[" or with
            // "Trillian" are ignored. For a 5-line log where one line starts with "Trillian" and
            // two start with "[", the result is 2.
            int result = 0;
            string tmpFileName = PathExtensions.GetTempFileName(Path.GetTempPath(), MethodBase.GetCurrentMethod());
            try
            {
                File.Copy(file, tmpFileName, true);
                File.SetAttributes(tmpFileName, FileAttributes.Temporary);

                var lines = File.ReadAllLines(tmpFileName);
                foreach (string line in lines)
                {
                    if (!line.StartsWith("[") && !line.StartsWith("Trillian"))
                    {
                        result++;
                    }
                }
            }
            catch (IOException e)
            {
                // Counting starts only after ReadAllLines has succeeded, so a copy or read failure
                // returns 0. The locking processes are listed and logged, and Close is called on
                // each Process object.
                Logger.Write(e.Message, false);
                Logger.Write("Trying to unlock file", true);
                List<Process> processes =
                    FileOperation.GetProcessesLockingFile(file, null);

                Logger.Write(String.Format("Found {0} processes", processes.Count), true);

                foreach (Process process in processes)
                {
                    Logger.Write(String.Format("Unlocking {0} {1}", process.ProcessName, process.Id), false);
                    process.Close();
                }
            }
            catch (Exception e)
            {
                // Any other failure is logged and also yields 0.
                Logger.Write("Error", e.ToString());
            }
            finally
            {
                // The copy is removed on every path, including after a failed read.
                FileOperation.SilentDelete(tmpFileName);
            }
            return result;
        }


        /// <summary>
        /// Searches every folder below folder at any depth for log files, but not folder itself.
        /// Logs with no countable lines are neither counted nor recorded.
        /// </summary>
        private bool AnalyseLocal(string folder)
        {
            if (!Directory.Exists(folder)) return true;


            foreach (string subfolder in Directory.GetDirectories(folder))
            {
                foreach (string file in Directory.GetFiles(subfolder, Resources.TrillianLogName))
                {
                    try
                    {
                        int result = CountLines(file);
                        if (result > 0)
                        {
                            // No accumulates lines, not files: logs of 40 and 2 lines give No =
                            // 42, and OnItemCollected receives 42.
                            No += result;
                            FoundFiles.Add(file);
                            // A false reply from the progress callback stops the walk, and the
                            // false is passed up through every recursive call.
                            if (!OnItemCollected(No)) return false;
                        }
                    }
                    catch (Exception e)
                    {
                        // CountLines handles its own I/O errors, so this mainly catches failures
                        // outside it; the file is skipped and the walk continues.
                        Logger.Write("Error", e.ToString());
                    }
                }

                if (!AnalyseLocal(subfolder)) return false;
            }

            return true;
        }

        /// <summary>
        /// Deletes each recorded log that still exists and returns the total of countable lines in
        /// the files actually removed.
        /// </summary>
        public override int Delete()
        {
            int result = 0;
            foreach (string file in FoundFiles)
            {
                if (File.Exists(file))
                {
                    // Lines are counted before deletion because the file cannot be read
                    // afterwards; a file counting 0 is still deleted but adds nothing.
                    int lines = CountLines(file);
                    try
                    {
                        File.Delete(file);
                        // Reached only when the first delete succeeds, so a failed delete never
                        // adds lines.
                        result += lines;
                    }
                    catch (IOException e)
                    {
                        // On an I/O failure, each process holding the file is killed and waited
                        // for, and then a single retry is made.
                        Logger.Write(e.Message, false);
                        Logger.Write("Trying to unlock file", true);
                        List<Process> processes =
                            FileOperation.GetProcessesLockingFile(file, null);

                        Logger.Write(String.Format("Found {0} processes", processes.Count), true);

                        foreach (Process process in processes)
                        {
                            Logger.Write(String.Format("Unlocking {0} {1}", process.ProcessName, process.Id), false);
                            try
                            {
                                Logger.Write("Killing process", true);
                                process.Kill();
                                // Waiting for exit lets the killed process release its handle
                                // before the retry below.
                                process.WaitForExit();
                                process.Close();
                                Logger.Write("Killed", true);
                            }
                            catch (Exception processException)
                            {
                                Logger.Write(String.Format("Exception {0}. Unable to kill process",
                                    processException.Message), true);
                            }
                        }

                        try
                        {
                            Logger.Write("Deleting " + file, true);
                            File.Delete(file);
                            Logger.Write(String.Format("Successfully deleted {0}", file), true);
                            // A log of 12 countable lines that needs the retry adds 12 here, and
                            // only if this second delete succeeds.
                            result += lines;
                        }
                        catch (Exception ex)
                        {
                            Logger.Write("Exception received while deleting [" + file + "]:" + ex.Message, true);
                        }
                    }
                    catch (Exception e)
                    {
                        // Other failures, such as access denied, are logged and the file is left
                        // in place.
                        Logger.Write(String.Format("Error [{0}]", e), false);
                    }
                }

            }
            // Only the counter is reset; FoundFiles keeps its paths until the next Analyse clears
            // it.
            No = 0;
            return result;
        }

        public static string GetSerializeName
        {
            get { return Scanner.SerializeName(Helper.DocumentsFolder, Resources.Trillian); }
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
