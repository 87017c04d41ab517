// Stand-in for the Windows shell's COM types (Shell32 interop), a Windows host program that
// cannot run here: only the members SymeLio calls, so that ElraRel builds. The objects themselves
// come from the shell through COM on Windows.
namespace Shell32
{
    public interface Shell
    {
        Folder NameSpace(object directory);
    }

    public interface Folder
    {
        FolderItem ParseName(string name);
    }

    public interface FolderItem
    {
        bool IsLink { get; }
        object GetLink { get; }
    }

    public interface ShellLinkObject
    {
        string Path { get; set; }
    }
}
