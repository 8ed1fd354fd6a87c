using System;
using System.IO;
using System.Reflection;

namespace Util
{
    public static class PathExtensions
    {
        /// <summary>
        /// A new, unique file path in folder, named after the calling method. The file is not made.
        /// </summary>
        public static string GetTempFileName(string folder, MethodBase method)
        {
            return Path.Combine(folder, string.Format("{0}_{1:N}.tmp", method == null ? "tmp" : method.Name, Guid.NewGuid()));
        }
    }
}
