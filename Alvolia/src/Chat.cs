using System;

namespace Alvolia
{
    /// <summary>
    /// One message of a chat history, and the program it came from.
    /// </summary>
    [Serializable]
    public class Chat
    {
        public Chat()
        {
        }

        public Chat(string message, string author, DateTime timestamp, string source)
        {
            Message = message;
            Author = author;
            Timestamp = timestamp;
            Source = source;
        }

        public string Message { get; set; }
        public string Author { get; set; }
        public DateTime Timestamp { get; set; }
        public string Source { get; set; }
    }
}
