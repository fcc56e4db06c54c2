// Stands in for SHDocVw, the COM interop assembly of Explorer's shell windows (Interop.SHDocVw, made
// from shdocvw.dll), which no registry here serves. It finds no Explorer window, so no selection is read.
using System.Collections;

namespace SHDocVw
{
    /// <summary>
    /// The open shell windows: none.
    /// </summary>
    public class ShellWindows : IEnumerable
    {
        public IEnumerator GetEnumerator()
        {
            yield break;
        }
    }

    /// <summary>
    /// One shell window: the program it belongs to and the view it shows.
    /// </summary>
    public class InternetExplorer
    {
        public string FullName { get; }

        public object Document { get; }
    }
}
