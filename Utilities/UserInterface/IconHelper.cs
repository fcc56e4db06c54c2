using System;
using System.Drawing;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows.Media.Imaging;
using log4net;

namespace Utilities.UserInterface
{
    /// <summary>
    /// Loads icons for windows the program shows, and the icons Explorer shows for files, folders
    /// and drives.
    /// </summary>
    public static class IconHelper
    {
        private static readonly ILog m_Logger = LogManager.GetLogger(typeof(IconHelper));

        private const uint SHGFI_ICON = 0x100;
        private const uint SHGFI_LARGEICON = 0x0;
        private const uint SHGFI_USEFILEATTRIBUTES = 0x10;
        private const uint FILE_ATTRIBUTE_DIRECTORY = 0x10;
        private const uint FILE_ATTRIBUTE_NORMAL = 0x80;

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct SHFILEINFO
        {
            public IntPtr hIcon;
            public int iIcon;
            public uint dwAttributes;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
            public string szDisplayName;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 80)]
            public string szTypeName;
        }

        [DllImport("shell32.dll", CharSet = CharSet.Unicode)]
        private static extern IntPtr SHGetFileInfo(string pszPath, uint dwFileAttributes, ref SHFILEINFO psfi, uint cbFileInfo, uint uFlags);

        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static extern bool DestroyIcon(IntPtr hIcon);

        /// <summary>
        /// The icon in the .ico file, or null when the file is missing or cannot be read.
        /// </summary>
        public static Icon GetIcon(string path)
        {
            if (!System.IO.File.Exists(path))
            {
                return null;
            }

            try
            {
                return new Icon(path);
            }
            catch (Exception ex)
            {
                m_Logger.Error($"Could not read the icon {path}: {ex.Message}");
                return null;
            }
        }

        /// <summary>
        /// Explorer's icon of the folder; null when the shell gives none.
        /// </summary>
        public static BitmapImage GetIconForFolder(string path)
        {
            return GetShellIcon(path, FILE_ATTRIBUTE_DIRECTORY);
        }

        /// <summary>
        /// Explorer's icon of the file (or of its type); null when the shell gives none.
        /// </summary>
        public static BitmapImage GetIconForFile(string path)
        {
            return GetShellIcon(path, FILE_ATTRIBUTE_NORMAL);
        }

        /// <summary>
        /// Explorer's icon of the drive ("E:" or its root); null when the shell gives none.
        /// </summary>
        public static BitmapImage GetIconFromDisk(string driveLetter)
        {
            if (string.IsNullOrEmpty(driveLetter))
            {
                return null;
            }

            string root = driveLetter.EndsWith(Path.DirectorySeparatorChar.ToString()) ? driveLetter : driveLetter + Path.DirectorySeparatorChar;
            return GetShellIcon(root, FILE_ATTRIBUTE_DIRECTORY);
        }

        /// <summary>
        /// Asks the shell for the large icon of the path; a path that is not there gets the icon of
        /// its kind. The icon is handed over as a frozen PNG image.
        /// </summary>
        private static BitmapImage GetShellIcon(string path, uint attributes)
        {
            if (string.IsNullOrEmpty(path))
            {
                return null;
            }

            var info = new SHFILEINFO();
            try
            {
                uint flags = SHGFI_ICON | SHGFI_LARGEICON | (System.IO.File.Exists(path) || System.IO.Directory.Exists(path) ? 0 : SHGFI_USEFILEATTRIBUTES);
                if (SHGetFileInfo(path, attributes, ref info, (uint)Marshal.SizeOf(info), flags) == IntPtr.Zero || info.hIcon == IntPtr.Zero)
                {
                    return null;
                }

                using (Icon icon = Icon.FromHandle(info.hIcon))
                using (Bitmap bitmap = icon.ToBitmap())
                using (var stream = new MemoryStream())
                {
                    bitmap.Save(stream, System.Drawing.Imaging.ImageFormat.Png);
                    stream.Position = 0;

                    var image = new BitmapImage();
                    image.BeginInit();
                    image.CacheOption = BitmapCacheOption.OnLoad;
                    image.StreamSource = stream;
                    image.EndInit();
                    image.Freeze();
                    return image;
                }
            }
            catch (Exception ex)
            {
                // No shell (not Windows) or an icon that cannot be converted.
                m_Logger.Debug($"No shell icon for {path}: {ex.Message}");
                return null;
            }
            finally
            {
                if (info.hIcon != IntPtr.Zero)
                {
                    DestroyIcon(info.hIcon);
                }
            }
        }
    }
}
