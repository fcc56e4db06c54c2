// Stands in for IShellFolderViewDual of the Shell32 COM interop (made from shell32.dll), which no registry
// here serves: the base of the IShellFolderViewDual2 view that the command automation declares; none of its
// own members is called.
using System.Runtime.InteropServices;

namespace Shell32
{
    [ComImport]
    [Guid("E7A1AF80-4D96-11CF-960C-0080C7F4EE85")]
    public interface IShellFolderViewDual
    {
    }
}
