using System;

namespace Alvolia
{
    /// <summary>
    /// Base of the chat-history scanners: No counts what the scan found.
    /// </summary>
    [Serializable]
    public abstract class ImScanner : Scanner
    {
        public int No;

        public override int Count
        {
            get { return No; }
        }
    }
}
