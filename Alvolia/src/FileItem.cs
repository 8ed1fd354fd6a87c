using System;

namespace Alvolia
{
    /// <summary>
    /// A file or folder found in the recycle bin, with its size in bytes.
    /// </summary>
    [Serializable]
    public class FileItem
    {
        public FileItem()
        {
        }

        public FileItem(string path, long size, bool isFolder)
        {
            Path = path;
            Size = size;
            IsFolder = isFolder;
        }

        public string Path { get; set; }
        public long Size { get; set; }
        public bool IsFolder { get; set; }
    }
}
