using System;

namespace Alvolia
{
    /// <summary>
    /// One item a scanner found: the scanner's name and what was found.
    /// </summary>
    [Serializable]
    public class LocalRecords
    {
        public LocalRecords()
        {
        }

        public LocalRecords(string title, string value)
        {
            Title = title;
            Value = value;
        }

        public string Title { get; set; }
        public string Value { get; set; }
    }
}
