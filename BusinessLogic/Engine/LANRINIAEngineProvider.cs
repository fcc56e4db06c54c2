#region Using Directives

using BusinessLogic.Implementation;
using IBusinessLogic.Engine;

#endregion

namespace BusinessLogic.Engine
{
    /// <summary>
    /// Singleton class that manages the LANRINIAEngine
    /// </summary>
    public class LANRINIAEngineProvider
    {
        /// <summary>
        /// Stays null until Instance is first read.
        /// </summary>
        private static ISFIEngine m_LANRINIAEngine;

        private static readonly object m_Lock = new object();

        /// <summary>
        /// The engine, shared by all callers
        /// </summary>
        public static ISFIEngine Instance
        {
            get
            {
                // The first read creates the engine, and every later read returns that same
                // object.
                lock (m_Lock)
                {
                    if (m_LANRINIAEngine == null)
                    {
                        m_LANRINIAEngine = new LANRINIAEngine();
                    }
                }
                
                return m_LANRINIAEngine;
            }
        }

        /// <summary>
        /// Private to have this class be a singleton class, thus require
        /// developers to get the instance through the Instance property
        /// </summary>
        private LANRINIAEngineProvider()
        {
        }
    }
}
