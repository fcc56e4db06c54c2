/*
 * Wraps the Windows API Code Pack common dialogs: one picks existing files or folders, the other
 * picks a save path. Each method configures the dialog on the calling thread and shows it through
 * dispatcher.Invoke. The lambda writes into captured locals, and those are read only after the
 * synchronous Invoke returns. A root path is used as the starting folder only if it exists.
 */
using LongPath;
using Microsoft.WindowsAPICodePack.Dialogs;
using System.Collections.Generic;
using System.Windows.Threading;
using Utilities.FileSystem;

namespace RalvaRel.Dialogs
{
    public class WpfDialogs
    {
        /// <summary>
        /// Returns only picked items that exist as the requested kind: folders in folder mode,
        /// files otherwise. Cancelling gives an empty array, never null.
        /// </summary>
        public static string[] SelectItemsDialog(bool folderBrowser, string rootPath, bool multiSelect, Dispatcher dispatcher)
        {
            var existingItems = new List<string>();
            var dialog = new CommonOpenFileDialog();
            dialog.IsFolderPicker = folderBrowser;
            dialog.Multiselect = multiSelect;
            dialog.AllowNonFileSystemItems = false;
            if (FileFolderHelper.FileOrFolderExists(rootPath))
            {
                dialog.InitialDirectory = rootPath;
            }
            dispatcher.Invoke(DispatcherPriority.Normal, new System.Action(
                    () =>
                    {
                        if (dialog.ShowDialog() == CommonFileDialogResult.Ok)
                        {
                            foreach (var item in dialog.FileNames)
                            {
                                if (folderBrowser && Directory.Exists(item))
                                {
                                    existingItems.Add(item);
                                }

                                if (!folderBrowser && File.Exists(item))
                                {
                                    existingItems.Add(item);
                                }
                            }
                        }
                    }));
            return existingItems.ToArray();
        }

        public static string SaveFileDialog(string title, string rootPath, Dispatcher dispatcher, string defaultFileName = null)
        {
            var dialog = new CommonSaveFileDialog(title);
            dialog.DefaultFileName = defaultFileName;
            try
            {
                // Any exception from reading the extension is swallowed, and the default extension
                // is left unset.
                dialog.DefaultExtension = Path.GetExtension(defaultFileName);
            }
            catch { }
            if (FileFolderHelper.FileOrFolderExists(rootPath))
            {
                dialog.InitialDirectory = rootPath;
            }

            dispatcher.Invoke(DispatcherPriority.Normal, new System.Action(
                    () =>
                    {
                        if (dialog.ShowDialog() == CommonFileDialogResult.Ok)
                        {
                            // defaultFileName is reused as the result: the chosen path on OK, null
                            // on cancel.
                            defaultFileName = dialog.FileName;
                        }
                        else
                        {
                            defaultFileName = null;
                        }
                    }));
            try
            {
                // The path is returned only when its directory exists. A null path, a missing
                // directory or any exception gives null.
                return Directory.Exists(Path.GetDirectoryName(defaultFileName)) ? defaultFileName : null;
            }
            catch { return null; }
        }
    }
}
