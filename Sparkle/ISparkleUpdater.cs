/*
 * Declares an updater that checks a feed, downloads the latest version and installs it. Download
 * progress and install results are reported through two events, whose delegate types are declared
 * below the interface.
 */
using System;
using System.ComponentModel;
using Resources.Types;

namespace Sparkle
{
    /// <summary>
    /// Describes members available for the <see cref="Updaters.SparkleUpdater"/>.
    /// </summary>
    public interface ISparkleUpdater : IDisposable
    {
        event UpdateDownloadEventHandler UpdateDownloadStateChanged;
        event UpdateInstalledEventHandler UpdateInstalledStateChanged;

        DownloadState DownloadState { get; }
        void CheckforUpdate();

        void DownloadLatestVersion();

        void UpdateToLatestVersion();

        void CancelDownload();
    }

    public delegate void UpdateDownloadEventHandler(object sender, DownloadState downloadState, ProgressChangedEventArgs progressChangedEventArgs);

    public delegate void UpdateInstalledEventHandler(object sender, InstallationState installationState);
}
