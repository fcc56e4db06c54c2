using System;
using System.Drawing;
using log4net;

namespace Utilities.UserInterface
{
    /// <summary>
    /// Loads icons for windows the program shows.
    /// </summary>
    public static class IconHelper
    {
        private static readonly ILog m_Logger = LogManager.GetLogger(typeof(IconHelper));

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
    }
}
