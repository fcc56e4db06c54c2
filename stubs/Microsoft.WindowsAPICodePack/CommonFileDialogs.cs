// Stands in for the common file dialogs of the Windows API Code Pack (namespace
// Microsoft.WindowsAPICodePack.Dialogs), which no registry here serves. The dialogs are handed to the
// Windows Forms dialogs: a folder picker shows the folder browser, which picks one folder; files are
// picked or saved with the open and save file dialogs.
using System.Collections.Generic;
using System.Windows.Forms;

namespace Microsoft.WindowsAPICodePack.Dialogs
{
    public enum CommonFileDialogResult
    {
        None = 0,
        Ok = 1,
        Cancel = 2
    }

    /// <summary>
    /// Picks existing folders or files.
    /// </summary>
    public class CommonOpenFileDialog
    {
        private readonly List<string> m_FileNames = new List<string>();

        public bool IsFolderPicker { get; set; }

        public bool Multiselect { get; set; }

        /// <summary>
        /// The Windows Forms dialogs show file system items only; the value is kept as given.
        /// </summary>
        public bool AllowNonFileSystemItems { get; set; }

        public string InitialDirectory { get; set; }

        /// <summary>
        /// The picked items; empty until the dialog is closed with OK.
        /// </summary>
        public IEnumerable<string> FileNames => m_FileNames;

        public CommonFileDialogResult ShowDialog()
        {
            m_FileNames.Clear();
            if (IsFolderPicker)
            {
                using (var dialog = new FolderBrowserDialog { SelectedPath = InitialDirectory ?? string.Empty })
                {
                    if (dialog.ShowDialog() != DialogResult.OK)
                    {
                        return CommonFileDialogResult.Cancel;
                    }

                    m_FileNames.Add(dialog.SelectedPath);
                }
            }
            else
            {
                using (var dialog = new OpenFileDialog { Multiselect = Multiselect, InitialDirectory = InitialDirectory ?? string.Empty })
                {
                    if (dialog.ShowDialog() != DialogResult.OK)
                    {
                        return CommonFileDialogResult.Cancel;
                    }

                    m_FileNames.AddRange(dialog.FileNames);
                }
            }

            return CommonFileDialogResult.Ok;
        }
    }

    /// <summary>
    /// Asks for the name of a file to save.
    /// </summary>
    public class CommonSaveFileDialog
    {
        /// <summary>
        /// The name is the title of the dialog.
        /// </summary>
        public CommonSaveFileDialog(string name)
        {
            Title = name;
        }

        public string Title { get; }

        public string DefaultFileName { get; set; }

        /// <summary>
        /// With or without the leading dot.
        /// </summary>
        public string DefaultExtension { get; set; }

        public string InitialDirectory { get; set; }

        /// <summary>
        /// The chosen path; null until the dialog is closed with OK.
        /// </summary>
        public string FileName { get; private set; }

        public CommonFileDialogResult ShowDialog()
        {
            using (var dialog = new SaveFileDialog
            {
                Title = Title ?? string.Empty,
                FileName = DefaultFileName ?? string.Empty,
                DefaultExt = DefaultExtension ?? string.Empty,
                InitialDirectory = InitialDirectory ?? string.Empty
            })
            {
                if (dialog.ShowDialog() != DialogResult.OK)
                {
                    return CommonFileDialogResult.Cancel;
                }

                FileName = dialog.FileName;
                return CommonFileDialogResult.Ok;
            }
        }
    }
}
