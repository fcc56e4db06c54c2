#region Using Directives

using IBusinessLogic;
using IBusinessLogic.Engine;

#endregion

namespace BusinessLogic.Implementation
{
    /// <summary>
    /// Singleton class that manages the LANRINIAEngine
    /// </summary>
    public class LANRINIAEngineProvider
    {
        /// <summary>
        /// Stays null until Instance is first read.
        /// </summary>
        private static LANRINIAEngineProvider m_LANRINIAEngineProvider;

        /// <summary>
        /// Interface to the LANRINIA engine
        /// </summary>
        public ISFIEngine LANRINIAEngineInterface { get; private set; }

        /// <summary>
        /// Singleton instance
        /// </summary>
        public static LANRINIAEngineProvider Instance
        {
            get
            {
                // The first read creates the provider and its engine, and every later read returns
                // that same object.
                if (m_LANRINIAEngineProvider == null)
                {
                    m_LANRINIAEngineProvider = new LANRINIAEngineProvider();
                }
                
                return m_LANRINIAEngineProvider;
            }
        }

        /// <summary>
        /// Private to have this class be a singleton class, thus require
        /// developers to get the instance through the Instance property
        /// </summary>
        private LANRINIAEngineProvider()
        {
            // The engine is built once with the provider, and the private setter keeps outside
            // code from replacing it, so all callers share one engine.
            LANRINIAEngineInterface = new LANRINIAEngine();
        }
    }
}
