using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Threading;

namespace Sparkle
{
    public interface ISparkleProvider
    {
        /// <summary>
        /// Gets a listing of all versions from a Sparkle (AppCast) server.
        /// </summary>
        Task<List<VersionInformation>> GetVersions();

        /// <summary>
        /// Starts a user-requested update check through NetSparkle's own interface.
        /// </summary>
        void UpdateToLatestVersion(Dispatcher dispatcher);

        /// <summary>
        /// Returns a new updater for each call; callers dispose it.
        /// </summary>
        ISparkleUpdater GetMediaEngineUpdater(string referenceAssembly);
    }
}
