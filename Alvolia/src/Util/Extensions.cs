using System;
using System.Collections.Generic;

namespace Util
{
    public static class Extensions
    {
        /// <summary>
        /// The value as an int, or null for null, DBNull or a value that is no number.
        /// </summary>
        public static int? IntOrNull(this object value)
        {
            if (value == null || value is DBNull) return null;
            try
            {
                return Convert.ToInt32(value);
            }
            catch (Exception)
            {
                return null;
            }
        }

        public static void AddIfUnique(this List<string> list, string item)
        {
            if (!list.Contains(item)) list.Add(item);
        }
    }
}
