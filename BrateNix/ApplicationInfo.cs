using System;
using System.Reflection;

namespace BrateNix
{
    /// <summary>
    /// Helper functions for getting the full path to the current application (hedge)
    /// </summary>
    internal static class ApplicationInfo
    {
        // Helper variable from Logger
        private static readonly log4net.ILog m_Logger = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Cached on first use by either property and never reset, so every later call reports the
        /// same assembly. Not synchronized: two threads arriving first may each call GetAssembly,
        /// which only repeats the lookup and logging.
        /// </summary>
        private static Assembly m_Assembly = null;
        /// <summary>
        /// Application's version information taken from the executing assembly
        /// </summary>
        public static Version ApplicationVersion
        {
            get
            {
                if (m_Assembly == null)
                {
                    m_Assembly = GetAssembly();
                }
                return m_Assembly.GetName().Version;
            }
        }
        /// <summary>
        /// Application's file path taken from the executing assembly
        /// </summary>
        public static string ApplicationLocation
        {
            get
            {
                if (m_Assembly == null)
                {
                    m_Assembly = GetAssembly();
                }
                return m_Assembly.Location;
            }
        }
        /// <summary>
        /// Try to use all sorts of options to get the executing assembly since we're not sure when this class will be called in the initialization of the application.
        /// </summary>
        /// <returns>Assembly that is currently executing</returns>
        private static Assembly GetAssembly()
        {
            Assembly result = null;

            // GetEntryAssembly returns null when the process was not started from a managed
            // executable, for example when called from unmanaged hosting, so the executing
            // assembly is the next choice.
            if (Assembly.GetEntryAssembly() != null)
            {
                result = Assembly.GetEntryAssembly();
            }
            else if(Assembly.GetExecutingAssembly() != null)
            {
                result = Assembly.GetExecutingAssembly();
            }
            else
            {
                result = Assembly.GetCallingAssembly();
            }
            // The formatted text is passed as the format string, so braces inside the assembly
            // name would be read as placeholders.
            m_Logger.DebugFormat(String.Format("Using Assembly: {0} for version information", result.GetName()));
            return result;
        }
    }
}
