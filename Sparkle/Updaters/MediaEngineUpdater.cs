/*
 * Installs media engine updates from their own appcast. The base class downloads the package, then
 * UpdateToLatestVersion runs msiexec on it on a background thread, targeting the entry assembly's
 * folder.
 */
using System;
using System.Diagnostics;
using System.Reflection;
using System.Threading;
using LongPath;
using Resources;
using Resources.Types;

namespace Sparkle.Updaters
{
    public class MediaEngineUpdater : SparkleUpdater
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="MediaEngineUpdater"/> class.
        /// </summary>
        /// <param name="referenceAssembly">The reference assembly.</param>
        public MediaEngineUpdater(string referenceAssembly = null) : base(Constants.SPARKLE_LPME_APPCAST, Constants.MEDIAENGINE_SPARKLE_PUB_KEY, referenceAssembly)
        {
        }

        /// <summary>
        /// Update to latest version.
        /// </summary>
        public override void UpdateToLatestVersion()
        {
            // m_DownloadPath is set only when the base class sees FinishedDownloading, so call
            // this once DownloadState is Ready; before that the installer path is null.
            InstallUpdate(m_DownloadPath, Path.GetDirectoryName(Assembly.GetEntryAssembly().Location));
        }

        private void InstallUpdate(string pathToInstaller, string installLocation)
        {
            // Start is raised on the caller's thread, while Progress and the final state are
            // raised from the worker thread, so handlers must marshal to the UI themselves.
            OnUpdateInstalledStateChanged(InstallationState.Start);

            Thread thread = new Thread(new ThreadStart(() =>
            {
                Process commandProcess = new Process();
                commandProcess.StartInfo.FileName = "msiexec";
                commandProcess.StartInfo.WorkingDirectory = $"{Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData)}\\Temp";
                commandProcess.StartInfo.Arguments = $"/i \"{pathToInstaller}\" INSTALLDIR=\"{installLocation}\"";
                commandProcess.Start();

                OnUpdateInstalledStateChanged(InstallationState.Progress);

                commandProcess.WaitForExit();
                // Exit code 0 maps to Installed, 1602 to Cancelled, and any other code to Error.
                OnUpdateInstalledStateChanged(commandProcess.ExitCode == 1602 ? InstallationState.Cancelled : commandProcess.ExitCode == 0 ? InstallationState.Installed : InstallationState.Error);
            }));

            thread.IsBackground = true;
            thread.Start();

        }
    }
}
