using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;

namespace Util
{
    public static class FileOperation
    {
        /// <summary>
        /// Deletes the file if it can; a failure is ignored.
        /// </summary>
        public static void SilentDelete(string path)
        {
            try
            {
                File.Delete(path);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Deletes the files that still exist and returns how many went; a file in use is logged
        /// under source and skipped.
        /// </summary>
        public static int DeleteFiles(IEnumerable<string> paths, string source)
        {
            var num = 0;
            foreach (var path in paths)
            {
                try
                {
                    if (!File.Exists(path)) continue;
                    File.Delete(path);
                    num++;
                }
                catch (Exception ex)
                {
                    Logger.Write(source, ex.Message);
                }
            }
            return num;
        }

        /// <summary>
        /// The processes among candidates (all processes when null) that hold the file open, found
        /// through each process's open file descriptors under /proc. Where there is no /proc, none.
        /// </summary>
        public static List<Process> GetProcessesLockingFile(string path, Process[] candidates)
        {
            var result = new List<Process>();
            var fullPath = Path.GetFullPath(path);
            foreach (var process in candidates ?? Process.GetProcesses())
            {
                try
                {
                    var fdFolder = string.Format("/proc/{0}/fd", process.Id);
                    if (!Directory.Exists(fdFolder)) continue;
                    foreach (var fd in Directory.GetFiles(fdFolder))
                    {
                        if (ReadLink(fd) == fullPath)
                        {
                            result.Add(process);
                            break;
                        }
                    }
                }
                catch (Exception)
                {
                }
            }
            return result;
        }

        private static string ReadLink(string link)
        {
            var buffer = new byte[4096];
            var length = readlink(link, buffer, buffer.Length);
            return length < 0 ? null : Encoding.UTF8.GetString(buffer, 0, length);
        }

        [DllImport("libc", SetLastError = true)]
        private static extern int readlink(string path, byte[] buffer, int size);
    }
}
