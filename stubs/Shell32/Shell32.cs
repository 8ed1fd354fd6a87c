/*
 * Declarations of the Windows shell's interop types (Shell32.dll's Folder, FolderItems,
 * FolderItem, FolderItem2) with only the members that Alvolia.RecycleScanner uses, so that it
 * builds where Windows is missing. Nothing here implements them: only the Windows shell does.
 */
using System.Collections;

namespace Shell32
{
    public interface Folder
    {
        FolderItems Items();
    }

    public interface FolderItems : IEnumerable
    {
    }

    public interface FolderItem
    {
        string Path { get; }
        string Type { get; }
        int Size { get; }
        bool IsFolder { get; }
        bool IsLink { get; }
        object GetFolder { get; }
    }

    public interface FolderItem2 : FolderItem
    {
    }
}
