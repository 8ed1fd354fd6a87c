namespace Util.Browser
{
    /// <summary>
    /// An address of the user's URL list and whether it is ticked.
    /// </summary>
    public class URL
    {
        public string Url { get; set; }
        public bool Checked { get; set; }
    }
}
