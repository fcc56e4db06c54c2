// Stands in for the NetSparkle update library (namespaces NetSparkle, NetSparkle.Enums, NetSparkle.Interfaces),
// which no registry here serves. It reads the appcast (Sparkle RSS) from the feed address over HTTP and gives
// its items and the update status against the installed version. It checks no signature, downloads nothing
// and installs nothing: the update windows are the caller's UI factory, or a trace line without one, and a
// requested download is reported as a download error.
using System;
using System.Diagnostics;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Threading.Tasks;
using System.Xml.Linq;
using NetSparkle.Enums;
using NetSparkle.Interfaces;

#pragma warning disable CS0067 // The download events: this stand-in downloads nothing.

namespace NetSparkle
{
    public delegate void UpdateDetectedEventHandler(object sender, UpdateDetectedEventArgs e);

    public delegate void DownloadEvent(string path);

    public delegate void DownloadedFileEvent(AppCastItem item, string path);

    public class Sparkle
    {
        private static readonly XNamespace SparkleNamespace = "http://www.andymatuschak.org/xml-namespaces/sparkle";

        private readonly string m_AppcastUrl;
        private readonly Icon m_Icon;
        private readonly string m_ReferenceAssembly;
        private readonly IUIFactory m_UIFactory;

        public Sparkle(string appcastUrl, Icon applicationIcon, SecurityMode securityMode, string dsaPublicKey)
            : this(appcastUrl, applicationIcon, securityMode, dsaPublicKey, null, null)
        {
        }

        public Sparkle(string appcastUrl, Icon applicationIcon, SecurityMode securityMode, string dsaPublicKey, string referenceAssembly, IUIFactory factory)
        {
            m_AppcastUrl = appcastUrl;
            m_Icon = applicationIcon;
            m_ReferenceAssembly = referenceAssembly ?? Assembly.GetEntryAssembly()?.Location;
            m_UIFactory = factory;
        }

        public SecurityProtocolType SecurityProtocolType { get; set; }

        public bool TrustEverySSLConnection { get; set; }

        public event UpdateDetectedEventHandler UpdateDetected;
        public event DownloadEvent StartedDownloading;
        public event DownloadEvent FinishedDownloading;
        public event DownloadEvent DownloadCanceled;
        public event DownloadEvent DownloadError;
        public event DownloadedFileEvent DownloadedFileIsCorrupt;
        public event DownloadedFileEvent DownloadedFileReady;

        /// <summary>
        /// Reads the appcast and gives its items newer than the installed version, leaving out the version
        /// to skip. A feed that cannot be read or parsed gives CouldNotDetermine.
        /// </summary>
        public async Task<UpdateInfo> GetUpdateStatus(Configuration configuration)
        {
            XDocument appcast;
            try
            {
                using (var client = new WebClient())
                {
                    appcast = XDocument.Parse(await client.DownloadStringTaskAsync(new Uri(m_AppcastUrl)));
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine("NetSparkle stand-in: cannot read the appcast " + m_AppcastUrl + ": " + ex.Message);
                return new UpdateInfo { Status = UpdateStatus.CouldNotDetermine };
            }

            Version installed = ParseVersion(configuration.InstalledVersion);
            AppCastItem[] updates = appcast.Descendants("item").Select(ReadItem)
                .Where(item => item.Version != configuration.SkipThisVersion && ParseVersion(item.Version) > installed)
                .ToArray();
            return new UpdateInfo { Status = updates.Length > 0 ? UpdateStatus.UpdateAvailable : UpdateStatus.UpdateNotAvailable, Updates = updates };
        }

        public Task CheckForUpdatesAtUserRequest()
        {
            return CheckForUpdates(true);
        }

        public Task CheckForUpdatesQuietly()
        {
            return CheckForUpdates(false);
        }

        /// <summary>
        /// Nothing is downloaded or installed: reported as a download error.
        /// </summary>
        public void RunUpdate(AppCastItem item)
        {
            DownloadError?.Invoke(item?.DownloadLink);
        }

        public void CancelFileDownload()
        {
            DownloadCanceled?.Invoke(string.Empty);
        }

        private async Task CheckForUpdates(bool atUserRequest)
        {
            UpdateInfo updateInfo = await GetUpdateStatus(new RegistryConfiguration(m_ReferenceAssembly));
            if (updateInfo.Status == UpdateStatus.UpdateAvailable)
            {
                UpdateDetected?.Invoke(this, new UpdateDetectedEventArgs { LatestVersion = updateInfo.Updates[0] });
                if (m_UIFactory != null)
                {
                    IUpdateAvailable window = m_UIFactory.CreateSparkleForm(this, updateInfo.Updates, m_Icon);
                    window.UserResponded += (sender, e) =>
                    {
                        if (window.Result == UpdateAvailableResult.InstallUpdate)
                        {
                            RunUpdate(updateInfo.Updates[0]);
                        }
                    };
                    window.Show();
                }
                else
                {
                    Trace.WriteLine("NetSparkle stand-in: update available: " + updateInfo.Updates[0].Version);
                }
            }
            else if (atUserRequest && m_UIFactory != null)
            {
                if (updateInfo.Status == UpdateStatus.CouldNotDetermine)
                {
                    m_UIFactory.ShowCannotDownloadAppcast(m_AppcastUrl, m_Icon);
                }
                else
                {
                    m_UIFactory.ShowVersionIsUpToDate(m_Icon);
                }
            }
            else
            {
                Trace.WriteLine("NetSparkle stand-in: update status " + updateInfo.Status);
            }
        }

        private static AppCastItem ReadItem(XElement item)
        {
            XElement enclosure = item.Element("enclosure");
            string pubDate = (string)item.Element("pubDate");
            return new AppCastItem
            {
                Version = (string)enclosure?.Attribute(SparkleNamespace + "version") ?? (string)item.Element(SparkleNamespace + "version"),
                DownloadLink = (string)enclosure?.Attribute("url"),
                PublicationDate = string.IsNullOrEmpty(pubDate) ? DateTime.MinValue : DateTime.Parse(pubDate, CultureInfo.InvariantCulture)
            };
        }

        /// <summary>
        /// The numeric part of a version such as "20.3.1.5b".
        /// </summary>
        private static Version ParseVersion(string version)
        {
            return new Version(version.TrimEnd('a', 'A', 'b', 'B', 'c', 'C', 'r', 'R'));
        }
    }

    /// <summary>
    /// What the feed is compared with: the installed version and the version the user chose to skip.
    /// </summary>
    public class Configuration
    {
        public string InstalledVersion { get; protected set; }

        public string SkipThisVersion { get; private set; }

        public void SetVersionToSkip(string version)
        {
            SkipThisVersion = version;
        }
    }

    /// <summary>
    /// The configuration of the program whose assembly is given; the installed version is the assembly's
    /// version. Kept in memory here.
    /// </summary>
    public class RegistryConfiguration : Configuration
    {
        public RegistryConfiguration(string referenceAssembly)
        {
            InstalledVersion = string.IsNullOrEmpty(referenceAssembly) ? "0.0.0.0" : AssemblyName.GetAssemblyName(referenceAssembly).Version.ToString();
        }
    }

    public class UpdateInfo
    {
        public UpdateStatus Status { get; set; }

        public AppCastItem[] Updates { get; set; }
    }

    /// <summary>
    /// One item of the appcast.
    /// </summary>
    public class AppCastItem
    {
        public string Version { get; set; }

        public string DownloadLink { get; set; }

        public DateTime PublicationDate { get; set; }
    }

    public class UpdateDetectedEventArgs : EventArgs
    {
        public AppCastItem LatestVersion { get; set; }
    }
}

namespace NetSparkle.Enums
{
    public enum SecurityMode
    {
        DSA
    }

    public enum UpdateStatus
    {
        UpdateAvailable,
        UpdateNotAvailable,
        CouldNotDetermine
    }

    public enum UpdateAvailableResult
    {
        None,
        InstallUpdate
    }
}

namespace NetSparkle.Interfaces
{
    /// <summary>
    /// Makes the update windows.
    /// </summary>
    public interface IUIFactory
    {
        IUpdateAvailable CreateSparkleForm(Sparkle sparkle, AppCastItem[] updates, Icon applicationIcon, bool isUpdateAlreadyDownloaded = false);

        void ShowCannotDownloadAppcast(string appcastUrl, Icon applicationIcon = null);

        void ShowVersionIsUpToDate(Icon applicationIcon = null);
    }

    /// <summary>
    /// The window that offers an update; its answer starts the download.
    /// </summary>
    public interface IUpdateAvailable
    {
        UpdateAvailableResult Result { get; }

        event EventHandler UserResponded;

        void Show();
    }

    /// <summary>
    /// The download window; this stand-in downloads nothing and calls none of it.
    /// </summary>
    public interface IDownloadProgress
    {
    }
}
