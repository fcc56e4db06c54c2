/*
 * Acts as the central settings hub. A single instance, created on first use, holds a fixed list of
 * named setting objects, and GetSetting finds them by name without regard to case. On top of that
 * list it builds derived values: API endpoint URLs, install and app-data paths, naming-pattern
 * tokens and capped recent-source and recent-destination lists. It also holds license and UI state
 * whose setters raise PropertyChanged for bindings. The first access to Instance builds the list
 * and then writes per-user registry entries for a URL protocol and a preset file type. The first
 * read of ApplicationVersion migrates values left by older builds, judged against the build
 * version stored earlier, and only then overwrites that stored version string.
 */
using BrateNix.Setting;
using LongPath;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Resources;
using System.Runtime.CompilerServices;
using Utilities.FileSystem;
using Utilities.Formatting;
using Utilities.OperatingSystem;
using BrateNix.Interfaces;

namespace BrateNix
{
    /// <summary>
    /// The constructor is private, so Instance is the only way to get an object, and every derived
    /// property reads settings through that same Instance.
    /// </summary>
    public class SettingProvider : ISetting, INotifyPropertyChanged
	{
		/// <summary>
		/// Backing field for Instance; it stays null until the first access creates the object.
		/// </summary>
		private static SettingProvider m_SettingProvider;

		#region Constants
		/// <summary>
		/// With spaces removed, this name becomes the registry key name and the executable name
		/// used by InstallCurrentUserRegistrySettings. Lowercased as well, it becomes the URL
		/// protocol and the preset file extension registered there.
		/// </summary>
		public const string APPLICATION_NAME = "Hedge";
        public const string APPLICATION_NAME_PRO = "Hedge Pro";
        public const string HEDGE_FOLDERNAME = "Hedge";
		public const string HEDGELOG = "Hedge.log";
		public const string INSTALLERLOG = "HedgeInstaller.log";
		public const string CALLBACKLOG = "HedgeCallback.log";
		public const string TRANSFER_LOGS_FOLDERNAME = "Transfer Logs";
		public const string WARNING_LOGS_FOLDERNAME = "Warning Logs";
		public const string INTEGRATIONS_LOGS_FOLDERNAME = "Integrations Logs";
		public const string CRASH_REPORTS_FOLDERNAME = "Crash Reports";
		public const string PRESETS_FOLDERNAME = "Presets";
		public const string ACKNOWLEDGMENTS = "content\\Acknowledgments.pdf";
		public const string XSD_FOLDERNAME = "content\\xsd";
		public const string LOGO = "content\\HedgeLogo.png";
		public const string ICON = "content\\HedgeLogo.ico";
		public const string CREATE_FIRST_PRESET = "CreateFirstPreset.hedge";
		public const string MY_FIRST_PRESET = "My First Preset";
		public const string PRESET_EXT = ".hedge";
		public const string SEPARATOR = "ALVATRO-Separator";
		public const string FOOLCAT_PREFS = "foolcat://preferences";
		/// <summary>
		/// A composite format string with four placeholders, filled in the order source,
		/// destination, name, description.
		/// </summary>
		public const string FOOLCAT_REPORT = "foolcat://create?source={0}&destination={1}&name={2}&description={3}";
		public const string FOOLCAT_REPORTS_FOLDER = "Reports";
		/// <summary>
		/// Relative to the executable folder; CompleteOnboardingPath combines it with
		/// ExecutablePath.
		/// </summary>
		public const string ONBOARDING_RELEASE = "content/Onboarding/";
        public const string HEDGE_URL = "hedge://";
        public const string ONBOARDING_DEBUG = "Onboarding/html/HFW/";
        /// <summary>
        /// Action words for GetUrlString; for example, GetUrlString(RESTART) gives HEDGE_URL
        /// followed by "restart/".
        /// </summary>
        public const string ACTIVATE = "activate";
        public const string QUIT = "quit";
        public const string RESTART = "restart";
        #endregion

        #region old Variables

        /// <summary>
        /// Returns false whatever the ExplorerExtension setting registered in the constructor
        /// holds.
        /// </summary>
        public bool Feature_ExplorerExtension
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Caches the License setting's "ApiServer" value. Because the field starts as an empty
        /// string, the setting is read again on every access until it yields a non-empty value.
        /// </summary>
        public string HEDGE_SERVER
		{
			get
			{
				if (string.IsNullOrEmpty(m_HedgeServer))
				{
                    m_HedgeServer = Instance.GetSetting("License").GetValue<string>("ApiServer"); 
                    
				}
				return m_HedgeServer;
			}
		}

        public string API_VERSION
		{
			get { return "1.0"; }
		}

		/// <summary>
		/// Builds the base URL from the server value plus "/api/" and API_VERSION; for a server
		/// value S this gives S + "/api/1.0". The trials, licenses and migrations endpoints each
		/// append a fixed path to it.
		/// </summary>
		public string API_HOME
		{
			get { return Instance.HEDGE_SERVER + "/api/" + Instance.API_VERSION; }
		}

		public string API_TRIALS
		{
			get { return Instance.API_HOME + "/trials/hedge"; }
		}

		public string API_LICENSES
		{
			get { return Instance.API_HOME + "/licenses/hedge"; }
		}

		public string API_MIGRATIONS
		{
			get { return Instance.API_HOME + "/migrations/hedge"; }
		}

        /// <summary>
        /// BUY_LICENSE and BUY_UPDATES both resolve to the same API_LICENSES URL.
        /// </summary>
        public string BUY_LICENSE
		{
			get { return Instance.API_LICENSES; }
		}

        public string BUY_UPDATES
		{
			get { return Instance.API_LICENSES; }
		}

		/// <summary>
		/// Uses the same lazy caching as HEDGE_SERVER, reading the License setting's "HedgeStore"
		/// value until it is non-empty.
		/// </summary>
		public string HEDGE_STORE
		{
			get
			{
				if (string.IsNullOrEmpty(m_HedgeStore))
				{
					m_HedgeStore = Instance.GetSetting("License").GetValue<string>("HedgeStore");
				}

				return m_HedgeStore;
			}
		}

		/// <summary>
		/// Turns a null store value into an empty string, so callers can concatenate it without a
		/// null check.
		/// </summary>
		public string STORE_HOME
		{
			get { return Instance.HEDGE_STORE ?? ""; }
		}

		/// <summary>
		/// Each token property returns a fixed literal on every call; the tokens with "File" in
		/// them are the per-file counterparts of the plain date and time tokens.
		/// </summary>
		public string VAR_SOURCENAME
		{
			get { return "{Source Name}"; }
		}
        public string VAR_SOURCECOUNTER
        {
            get { return "{Counter}"; }
        }
		public string VAR_FILENAME
		{
			get { return "{Filename}"; }
		}
        public string VAR_FILE_NAME
        {
            get { return "{File Name}"; }
        }
		public string VAR_FILECOUNTER
		{
			get { return "{File Counter}"; }
		}
		public string VAR_YEAR2
		{
			get { return "{YY}"; }
		}
		public string VAR_YEAR4
		{
			get { return "{YYYY}"; }
		}
		public string VAR_MONTH
		{
			get { return "{MM}"; }
		}
		public string VAR_DAY
		{
			get { return "{DD}"; }
		}
		public string VAR_HOUR
		{
			get { return "{hh}"; }
		}
		public string VAR_MINUTE
		{
			get { return "{mm}"; }
		}
		public string VAR_SECOND
		{
			get { return "{ss}"; }
		}
		public string VAR_FILE_YEAR2
		{
			get { return "{File YY}"; }
		}
		public string VAR_FILE_YEAR4
		{
			get { return "{File YYYY}"; }
		}
		public string VAR_FILE_MONTH
		{
			get { return "{File MM}"; }
		}
		public string VAR_FILE_DAY
		{
			get { return "{File DD}"; }
		}
		public string VAR_FILE_HOUR
		{
			get { return "{File hh}"; }
		}
		public string VAR_FILE_MINUTE
		{
			get { return "{File mm}"; }
		}
		public string VAR_FILE_SECOND
		{
			get { return "{File ss}"; }
		}
		public string VAR_FILE_EXTENSION
		{
			get { return "{File Extension}"; }
		}
		/// <summary>
		/// Unlike the other tokens, this is a single backslash rather than a braced name.
		/// </summary>
		public string VAR_FOLDER
		{
			get { return (@"\"); }
		}
		public string VAR_LABEL
		{
			get { return "{Label}"; }
		}
		public string VAR_DATE
		{
			get { return "{Date}"; }
		}

		#region deprecated1
		/// <summary>
		/// Older token spellings are kept as separate properties; DefaultVariables includes none of
		/// them.
		/// </summary>
		public string DEPRECATED_SOURCENAME
		{
			get { return "${SOURCENAME}"; }
		}
		public string DEPRECATED_SOURCECOUNTER1
		{
			get { return "${INC}"; }
		}
		public string DEPRECATED_YEAR1
		{
			get { return "%Y"; }
		}
		public string DEPRECATED_MONTH1
		{
			get { return "%M"; }
		}
		public string DEPRECATED_DAY1
		{
			get { return "%D"; }
		}
		public string DEPRECATED_HOUR1
		{
			get { return "%h"; }
		}
		public string DEPRECATED_MINUTE1
		{
			get { return "%m"; }
		}
		public string DEPRECATED_SECOND1
		{
			get { return "%s"; }
		}
		public string DEPRECATED_YEAR2
		{
			get { return "{Transfer YY}"; }
		}
		public string DEPRECATED_YEAR4
		{
			get { return "{Transfer YYYY}"; }
		}
		public string DEPRECATED_MONTH2
		{
			get { return "{Transfer MM}"; }
		}
		public string DEPRECATED_DAY2
		{
			get { return "{Transfer DD}"; }
		}
		public string DEPRECATED_HOUR2
		{
			get { return "{Transfer hh}"; }
		}
		public string DEPRECATED_MINUTE2
		{
			get { return "{Transfer mm}"; }
		}
		public string DEPRECATED_SECOND2
		{
			get { return "{Transfer ss}"; }
		}
		public string DEPRECATED_SOURCECOUNTER2
		{
			get { return "{Source Counter}"; }
		}
        #endregion

        /// <summary>
        /// Builds a new array on every call, so a caller can change its copy freely. VAR_LABEL and
        /// VAR_FOLDER are not in it.
        /// </summary>
        public string[] DefaultVariables
        {
            get
            {
                return new string[] {  
                    VAR_SOURCENAME, 
                    VAR_SOURCECOUNTER, 
                    VAR_YEAR4, 
                    VAR_YEAR2, 
                    VAR_MONTH, 
                    VAR_DAY, 
                    VAR_HOUR, 
                    VAR_MINUTE, 
                    VAR_SECOND, 
                    VAR_FILECOUNTER, 
                    VAR_FILENAME,
                    VAR_FILE_NAME,
                    VAR_FILECOUNTER,
                    VAR_FILE_EXTENSION,
                    VAR_FILE_YEAR4, 
                    VAR_FILE_YEAR2, 
                    VAR_FILE_MONTH, 
                    VAR_FILE_DAY, 
                    VAR_FILE_HOUR, 
                    VAR_FILE_MINUTE, 
                    VAR_FILE_SECOND,
                    VAR_DATE,
                };
            }
        }


        /// <summary>
        /// This setter and the license, trial, update, online and disk setters below raise
        /// PropertyChanged on every assignment, even when the value is unchanged.
        /// </summary>
        public Resources.Types.HedgeMode HedgeMode
		{ 
			get
			{
				return m_HedgeMode;
			}
			set
			{
				m_HedgeMode = value;
				NotifyPropertyChanged("HedgeMode");
			}
		}

        public Resources.Types.LicenseType LicenseType
		{
			get
			{
				return m_LicenseType;
			}
			set
			{
				m_LicenseType = value;
				NotifyPropertyChanged("LicenseType");
			}
		}

        public Resources.Types.LicenseState LicenseState
		{
			get
			{
				return m_LicenseState;
			}
			set
			{
				m_LicenseState = value;
				NotifyPropertyChanged("LicenseState");
			}
		}
        public int TrialDaysLeft
		{
			get
			{
				return m_TrialDaysLeft;
			}
			set
			{
				m_TrialDaysLeft = value;
				NotifyPropertyChanged("TrialDaysLeft");
			}
		}

        public int AvailableUpdatesCount
		{
			get
			{
				return m_AvailableUpdatesCount;
			}
			set
			{
				m_AvailableUpdatesCount = value;
				NotifyPropertyChanged("AvailableUpdatesCount");
			}
		}

		public bool Online
		{
			get
			{
				return m_Online;
			}
			set
			{
				m_Online = value;
				NotifyPropertyChanged("Online");
			}
		}
		

		public bool DiskStateVisible
		{
			get
			{
				return m_DiskStateVisible;
			}
			set
			{
				m_DiskStateVisible = value;
				NotifyPropertyChanged("DiskStateVisible");
			}
		}

        /// <summary>
        /// Filled once in the constructor. GetSetting searches it in insertion order, and BrateNix
        /// exposes it read-only.
        /// </summary>
        private List<ISpecificSetting> m_SpecificSettings = new List<ISpecificSetting>();
        /// <summary>
        /// An empty string marks "not loaded yet" for HEDGE_SERVER, and m_HedgeStore does the same
        /// for HEDGE_STORE.
        /// </summary>
        private string m_HedgeServer = string.Empty;
        private string m_HedgeStore = string.Empty;
        private Resources.Types.HedgeMode m_HedgeMode;
        private Resources.Types.LicenseType m_LicenseType;
        private Resources.Types.LicenseState m_LicenseState;
        private int m_TrialDaysLeft;
        private int m_AvailableUpdatesCount;
        private bool m_Online;
        private bool m_DiskStateVisible;
        /// <summary>
        /// Null until the first ApplicationVersion read, which also triggers the one-time
        /// migration.
        /// </summary>
        private Version m_ApplicationVersion;
        /// <summary>
        /// OSVersion queries the system again while this still equals OSVersion.UNKNOWN.
        /// </summary>
        private OSVersion m_OSVersion;
        /// <summary>
        /// -1 is the "not queried yet" marker for OSVersionBuild.
        /// </summary>
        private int m_OSVersionBuild = -1;
        /// <summary>
        /// Null means the list has not been parsed from the Recent setting yet; the clear methods
        /// reset it to null.
        /// </summary>
        private List<string> m_RecentSources;
        private List<string> m_RecentDestinations;
        /// <summary>
        /// Public flags that start as true; nothing in this class reads them.
        /// </summary>
        public bool WriteFiles = true;
        public bool WriteFileAttributes = true; 

		public bool StartedWithAutostartArguments
		{
			get;
			set;
		}

		/// <summary>
		/// Returns the internal list itself, typed as IReadOnlyList, so callers see the same
		/// registered objects.
		/// </summary>
		public IReadOnlyList<ISpecificSetting> BrateNix
		{
			get { return m_SpecificSettings; }
		}

		/// <summary>
		/// True only when the stored release type is ALPHA.
		/// </summary>
		public bool CheckForTestUpdates
		{
			get { return (AppReleaseType == Resources.Types.ReleaseTypeEnum.ALPHA); }
		}

		#endregion

		#region Variables

		/// <summary>
		/// Reads the ReleaseType setting on every call, with no caching, so a changed setting shows
		/// up at once.
		/// </summary>
		public Resources.Types.ReleaseTypeEnum AppReleaseType
		{
			get { return Instance.GetSetting("ReleaseType").GetValue<Resources.Types.ReleaseTypeEnum>(); }
		}

		/// <summary>
		/// Computes the same path as HedgeApplicationDataFolder: the roaming ApplicationData folder
		/// plus HEDGE_FOLDERNAME.
		/// </summary>
		public string AppDataPath
		{
			get { return (Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), HEDGE_FOLDERNAME)); }
		}

		/// <summary>
		/// The directory that contains the running executable. The Complete*Path properties and
		/// HedgeXsdFolder join their relative constants to it.
		/// </summary>
		public string ExecutablePath
		{
			get { return (Path.GetDirectoryName(ApplicationInfo.ApplicationLocation)); }
		}

		public string CompleteInstallerLogPath
		{
			get { return (Path.Combine(Instance.AppDataPath, INSTALLERLOG)); }
		}

		public string CompleteAcknowledgementsPath
		{
			get { return (Path.Combine(Instance.ExecutablePath, ACKNOWLEDGMENTS)); }
		}

		public string CompleteLogoPath
		{
			get { return (Path.Combine(Instance.ExecutablePath, LOGO)); }
		}

		public string CompleteIconPath
		{
			get { return (Path.Combine(Instance.ExecutablePath, ICON)); }
		}

		public string HedgeXsdFolder
		{
			get { return (Path.Combine(Instance.ExecutablePath, XSD_FOLDERNAME)); }
		}

		public string HedgeApplicationDataFolder
		{
			get { return (Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), HEDGE_FOLDERNAME)); }
		}

        /// <summary>
        /// ONBOARDING_RELEASE uses forward slashes and ends with one, and Path.Combine keeps them
        /// as given.
        /// </summary>
        public string CompleteOnboardingPath
        {
            get { return (Path.Combine(Instance.ExecutablePath, ONBOARDING_RELEASE)); }
        }

		public event PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		/// On the first read it loads the version, runs UpdateVersionDependentSettings and then
		/// writes the new BuildVersion string. The migration must run first because it parses the
		/// previously stored BuildVersion. Written the other way round, it would see the current
		/// version and skip every step.
		/// </summary>
		public Version ApplicationVersion
		{
			get
			{
				if (m_ApplicationVersion == null)
				{
					//show the version of Hedge
					m_ApplicationVersion = ApplicationInfo.ApplicationVersion;
					UpdateVersionDependentSettings();
					// The stored text is the friendly version, the revision in parentheses, then "
					// - α" for ALPHA or " - β" for BETA. For example, friendly "20.3" with
					// revision 5 on ALPHA gives "20.3 (5) - α". UpdateVersionDependentSettings
					// relies on the part before '('.
					GetSetting("BuildVersion").SetValue<string>(string.Format(
                            "{0} ({1}){2}", 
                            VersionFormatting.ToFriendlyString(m_ApplicationVersion,false),
                            m_ApplicationVersion.Revision,
                            AppReleaseType == Resources.Types.ReleaseTypeEnum.ALPHA ? " - α" :
							AppReleaseType == Resources.Types.ReleaseTypeEnum.BETA ? " - β" : string.Empty));
				}

				return m_ApplicationVersion;
			}
		}

		/// <summary>
		/// Caches the detected OS version; a result of UNKNOWN is not cached, so the next read
		/// tries again.
		/// </summary>
		public OSVersion OSVersion
		{
			get
			{
				if (m_OSVersion == OSVersion.UNKNOWN)
				{
					m_OSVersion = OSVersionInfo.GetOSVersion();
				}

				return m_OSVersion;
			}
		}

		/// <summary>
		/// Caches the OS build number after the first query, using -1 as the "unset" marker.
		/// </summary>
		public int OSVersionBuild
		{
			get
			{
				if (m_OSVersionBuild == -1)
				{
					m_OSVersionBuild = OSVersionInfo.GetOSVersionBuild();
				}

				return m_OSVersionBuild;
			}
		}

		/// <summary>
		/// Parses the stored "Sources" value once and caches the list. Later changes go through
		/// AddRecentSource, which keeps the cache and the stored value in step.
		/// </summary>
		public List<string> RecentSources
		{
			get
			{
				if(m_RecentSources == null)
				{
					// Splits on '|' and drops empty entries, so "A||B|" gives the two items A and
					// B.
					m_RecentSources = Instance.GetSetting("Recent").GetValue<string>("Sources").Split(new char[] {'|'},StringSplitOptions.RemoveEmptyEntries).ToList();
				}

				return m_RecentSources;
			}
		}

		/// <summary>
		/// Uses the same lazy parse-and-cache pattern as RecentSources, reading the "Destinations"
		/// value.
		/// </summary>
		public List<string> RecentDestinations
		{
			get
			{
				if (m_RecentDestinations != null)
				{
					return m_RecentDestinations;
				}

				m_RecentDestinations = Instance.GetSetting("Recent").GetValue<string>("Destinations").Split(new char[] { '|' }, StringSplitOptions.RemoveEmptyEntries).ToList();

				return m_RecentDestinations;
			}
		}

		/// <summary>
		/// Deletes the stored value and drops the cache, so the next RecentSources read parses the
		/// setting again.
		/// </summary>
		public void ClearRecentSources()
		{
			Instance.GetSetting("Recent").DeleteValue("Sources");
			m_RecentSources = null;
		}

		public void ClearRecentDestinations()
		{
			Instance.GetSetting("Recent").DeleteValue("Destinations");
			m_RecentDestinations = null;
		}

		/// <summary>
		/// Moves or inserts the source at the front, keeps at most 10 entries and writes the list
		/// back as a '|'-joined string.
		/// </summary>
		public void AddRecentSource(string source)
		{
			// Reading RecentSources here forces the lazy load, so m_RecentSources is not null in
			// the lines that use the field directly. Removing any earlier copy first keeps a
			// repeated path to one entry, moved to the front.
			RecentSources.Remove(source);
			m_RecentSources.Insert(0, source);

			// With 10 entries already stored, a new path makes 11, and RemoveRange(10, 1) drops
			// the oldest one at the end.
			if (RecentSources.Count > 10)
			{
				m_RecentSources.RemoveRange(10, RecentSources.Count - 10);
			}

			Instance.GetSetting("Recent").SetValue<string>(string.Join("|", m_RecentSources.ToArray()), "Sources");
		}

		/// <summary>
		/// Mirrors AddRecentSource for destinations: front insert, duplicate removal, a cap of 10
		/// and the write-back under "Destinations".
		/// </summary>
		public void AddRecentDestination(string destination)
		{
			RecentDestinations.Remove(destination);
			m_RecentDestinations.Insert(0, destination);

			if (RecentDestinations.Count > 10)
			{
				m_RecentDestinations.RemoveRange(10, RecentDestinations.Count - 10);
			}

			Instance.GetSetting("Recent").SetValue<string>(string.Join("|", m_RecentDestinations.ToArray()), "Destinations");
		}

        #endregion

        #region General

        /// <summary>
        /// Registers every setting object. GetSetting matches the first one whose SettingName fits,
        /// so list order only matters if two names compare equal.
        /// </summary>
        private SettingProvider()
        {
            m_SpecificSettings.Add(new CurrentLanguage());
            m_SpecificSettings.Add(new LogEnabled());
            m_SpecificSettings.Add(new NotificationEnabled());
            m_SpecificSettings.Add(new BetaUpdatesEnabled());
            m_SpecificSettings.Add(new AutoSource());
            m_SpecificSettings.Add(new AutoEjectEnabled());
            m_SpecificSettings.Add(new ReleaseType());
            m_SpecificSettings.Add(new IOParameters());
            m_SpecificSettings.Add(new Hashing());
            m_SpecificSettings.Add(new AutoDestinationEnabled());
            m_SpecificSettings.Add(new ProgressIndication());
            m_SpecificSettings.Add(new Setting.Connect());
            m_SpecificSettings.Add(new Setting.Onboarding());
            m_SpecificSettings.Add(new AlertOptOut());
            m_SpecificSettings.Add(new ExtraLogLocation());
            m_SpecificSettings.Add(new ForceUnderscores());
            m_SpecificSettings.Add(new Checkpoint());
            m_SpecificSettings.Add(new Queuing());
            m_SpecificSettings.Add(new Cascading());
            m_SpecificSettings.Add(new BuildVersion());
            m_SpecificSettings.Add(new FolderFormat());
            m_SpecificSettings.Add(new EventScript());
            m_SpecificSettings.Add(new Recent());
            m_SpecificSettings.Add(new Filter());
            m_SpecificSettings.Add(new Rename());
            m_SpecificSettings.Add(new Setting.License());
            m_SpecificSettings.Add(new AlternativeUpdateLocation());
            m_SpecificSettings.Add(new DebugLoggingEnabled());
            m_SpecificSettings.Add(new Sidecar());
            m_SpecificSettings.Add(new WorkFlowData());
            m_SpecificSettings.Add(new SessionVariable());
            m_SpecificSettings.Add(new IgnoreFolders());
            m_SpecificSettings.Add(new Label());
            m_SpecificSettings.Add(new Setting.MediaEngine());
            m_SpecificSettings.Add(new Date());
            m_SpecificSettings.Add(new Scratch());
            m_SpecificSettings.Add(new Foolcat());
            m_SpecificSettings.Add(new CustomOrganizeElements());
            m_SpecificSettings.Add(new MHL());
            m_SpecificSettings.Add(new Iconik());
            m_SpecificSettings.Add(new Setting.ExplorerExtension());
            m_SpecificSettings.Add(new HideDisks());
            m_SpecificSettings.Add(new RDX());
            m_SpecificSettings.Add(new MixPanel());
            m_SpecificSettings.Add(new SourceReview());
        }

        #endregion
        #region Singleton getter
        /// <summary>
        /// Creates the object on first access; later accesses return the stored one.
        /// </summary>
        public static SettingProvider Instance
        {
            get
            {
                if (m_SettingProvider == null)
                {
                    m_SettingProvider = new SettingProvider();
                    // The field is assigned before this call, so the nested Instance access
                    // returns the same object instead of constructing another one.
                    Instance.InstallCurrentUserRegistrySettings();

                    // The two values are read and discarded; only the reads themselves take place
                    // here.
                    Instance.GetSetting("ExtraLogLocation").GetValue<string>();
                    Instance.GetSetting("ForceUnderscores").GetValue<bool>();
                }
                return m_SettingProvider;
            }    
        }
        #endregion
        #region middlewares
        /// <summary>
        /// Builds a fresh snapshot of selected settings for display or logging. Values are boxed as
        /// read, so enums stay enums, except progress indication, which is turned into a string. An
        /// unknown setting name here throws through GetSetting.
        /// </summary>
        public static Dictionary<string, object> GetCurrentSettings()
        {
           return new Dictionary<string, object>
            {
                { "Build Version", Instance.GetSetting("BuildVersion").GetValue<string>() },
                { "Release Type", Instance.GetSetting("ReleaseType").GetValue<string>() },
                { "Current Language", Instance.GetSetting("CurrentLanguage").GetValue<string>() },
                
                { "Log Enabled", Instance.GetSetting("LogEnabled").GetValue<bool>() },
                { "Notification Enabled", Instance.GetSetting("NotificationEnabled").GetValue<bool>() },
                { "BetaUpdates Enabled", Instance.GetSetting("BetaUpdatesEnabled").GetValue<bool>() },

                { "AutoSource Enabled", Instance.GetSetting("AutoSource").GetValue<bool>("Enabled") },
                { "AutoSource SearchPattern", Instance.GetSetting("AutoSource").GetValue<string>("SearchPattern") },
                
                { "AutoDestination Enabled", Instance.GetSetting("AutoDestinationEnabled").GetValue<bool>() },
                { "Progress Indication", Instance.GetSetting("ProgressIndication").GetValue<Resources.Types.ProgressIndicationType>("Transfer").ToString() },
                { "Connect Enabled", Instance.GetSetting("Connect").GetValue<bool>("Enabled") },
                { "Warning OptOut HFS", Instance.GetSetting("AlertOptOut").GetValue<bool>("HFS") },
                { "Extra Log Location", Instance.GetSetting("ExtraLogLocation").GetValue<string>() },
                { "Force Underscores", Instance.GetSetting("ForceUnderscores").GetValue<bool>() },

                { "Checkpoint Enabled", Instance.GetSetting("Checkpoint").GetValue<bool>("Enabled") },
                { "Checkpoint Mode", Instance.GetSetting("Checkpoint").GetValue<Resources.Types.CheckpointMode>("Mode") },
                { "Checkpoint Auto Enabled", Instance.GetSetting("Checkpoint").GetValue<bool>("AutoEnabled") },
                { "Checkpoint Searchpattern", Instance.GetSetting("Checkpoint").GetValue<string>("AutoEnabledSearchPattern") },

                { "Queuing", Instance.GetSetting("Queuing").GetValue<Resources.Types.QueuingType>() },
                { "Cascading", Instance.GetSetting("Cascading").GetValue<Resources.Types.CascadingType>() },
                { "Filter", Instance.GetSetting("Filter").GetValue<string>("Rules") },
                { "Rename Pattern", Instance.GetSetting("Rename").GetValue<string>("Pattern") },
                { "FolderFormat Pattern", Instance.GetSetting("FolderFormat").GetValue<string>("Pattern") },
                { "FolderFormat Incrementer", Instance.GetSetting("FolderFormat").GetValue<string>("Incrementer") },
                { "Source Review", Instance.GetSetting("SourceReview").GetValue<string>() },
                
                { "EventScript DiskAdded", Instance.GetSetting("EventScript").GetValue<string>("DiskAdded") },
                { "EventScript DiskRemoved", Instance.GetSetting("EventScript").GetValue<string>("DiskRemoved") },
                { "EventScript FileCopyCompleted", Instance.GetSetting("EventScript").GetValue<string>("FileCopyCompleted") },
 
                { "Recent Sources", Instance.GetSetting("Recent").GetValue<string>("Sources") },
                { "Recent Destinations", Instance.GetSetting("Recent").GetValue<string>("Destinations") },

                { "License Progress State", Instance.GetSetting("License").GetValue<Resources.Types.LicenseProgressState>("ProgressState") },
                { "License Version", Instance.GetSetting("License").GetValue<string>("Version")},

                { "Debug Logging Enabled", Instance.GetSetting("DebugLoggingEnabled").GetValue<bool>() },

                { "MHL", Instance.GetSetting("MHL").GetValue<Resources.Types.MHLType>() },
                { "MHL Sidecars Enabled", Instance.GetSetting("Sidecar").GetValue<bool>("MHL") },

            };
        }
        /// <summary>
        /// Looks up a registered setting by name, ignoring case under the current culture. It
        /// throws ArgumentException for a null, empty or whitespace name and for a name with no
        /// match, so it never returns null.
        /// </summary>
        public ISpecificSetting GetSetting(string settingName)
		{
			if(string.IsNullOrWhiteSpace(settingName))
			{
				throw new ArgumentException("The provided setting name is null");
			}

			var Setting = BrateNix.FirstOrDefault(x => x.SettingName.Equals(settingName, StringComparison.CurrentCultureIgnoreCase));

			if(Setting == null)
			{
				throw new ArgumentException("The provided setting name '" + settingName + "' does not exist");
			}
			
			return Setting;
		}

		/// <summary>
		/// CallerMemberName fills in the name only when no argument is given. The setters above
		/// pass explicit strings, which must match their property names for bindings to update.
		/// </summary>
		private void NotifyPropertyChanged([CallerMemberName] string propertyName = "")
		{
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}

        /// <summary>
        /// Wraps the argument as HEDGE_URL + argument + "/"; the argument is inserted unescaped.
        /// </summary>
        public static string GetUrlString(string argument)
        {
            return HEDGE_URL+argument+"/";
        }
        #endregion

        #region Private methods
        
        #region registrysupport
        /*
         * scamble the registry keys in such a way, if the product needs to create new keys which are helpful for
         * the user.
         * 
         */
        private void UpdateVersionDependentSettings()
		{
			// Works out the previously stored version, then runs each migration step inside its
			// own try with an empty catch, so one failing step never stops the later ones or the
			// ApplicationVersion getter.
			Version currentVersion;

			try
			{
				string conservativeBuildVersion = GetSetting("BuildVersion").GetValue<string>();
				// Takes the text before the first '(' of the stored BuildVersion; for example,
				// "20.2.1 (7)" parses to 20.2.1.
				currentVersion = new Version(conservativeBuildVersion.Substring(0, conservativeBuildVersion.IndexOf('(')).Trim());
			}
			catch
			{
				// Reached when the stored value is missing, has no '(' (IndexOf returns -1, so
				// Substring throws) or does not parse. Falling back to 17.0 treats the install as
				// old enough that every step below runs.
				currentVersion = new Version(17, 0);
			}
            // For versions up to and including 20.2.1, deletes one cached file at a fixed path
            // under LocalApplicationData if it is there.
            if (currentVersion <= new Version(20, 2, 1))
            {
                try
                {
                    string path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Packages\\Microsoft.Windows.Search_cw5n1h2txyewy\\LocalState\\AppIconCache\\100", "hedge");

                    if (File.Exists(path))
                    {
                        File.Delete(path);
                    }
                }
                catch
                {
                }
            }
            // Versions before 20.3 get three steps: moving the folder pattern value, turning the
            // incrementer into a string and creating the first-preset marker.
            if (currentVersion < new Version(20, 3))
			{
				try
				{
					string registrySubKey = @"Software\Hedge";
					// If the old suffixed value exists, its text moves to "FolderFormatPattern"
					// and the suffixed value is deleted.
					object keyValue = Registry.GetValue("HKEY_CURRENT_USER\\" + registrySubKey, "FolderFormatPattern_V19.3", null);

					if (keyValue != null)
					{
						using (RegistryKey key = Registry.CurrentUser.OpenSubKey(registrySubKey, true))
						{
							if (key != null)
							{
								key.DeleteValue("FolderFormatPattern_V19.3");
							}
						}

						Registry.SetValue("HKEY_CURRENT_USER\\" + registrySubKey, "FolderFormatPattern", keyValue.ToString(), RegistryValueKind.String);
					}
				}
				catch
				{
				}

				try
				{
					string registrySubKey = @"Software\Hedge";
					// The cast works only while the stored value is a DWORD. Once it has been
					// rewritten as a string, the cast throws, the catch swallows it and the step
					// is skipped, so the conversion happens at most once.
					int? keyValue = (int?) Registry.GetValue("HKEY_CURRENT_USER\\" + registrySubKey, "FolderFormatIncrementer", null);

					if (keyValue != null)
					{
						using (RegistryKey key = Registry.CurrentUser.OpenSubKey(registrySubKey, true))
						{
							if (key != null)
							{
								key.DeleteValue("FolderFormatIncrementer");
							}
						}

						// Rewrites the number as a zero-padded string of at least three digits: 7
						// becomes "007", 42 becomes "042" and 1234 stays "1234".
						Registry.SetValue("HKEY_CURRENT_USER\\" + registrySubKey, "FolderFormatIncrementer", keyValue.ToString().PadLeft(3, '0'), RegistryValueKind.String);
					}
				}
				catch
				{
				}

				try
				{
					// If any folder pattern, rename pattern or filter rule is already set, this
					// creates the presets folder and an empty CREATE_FIRST_PRESET marker file
					// inside it.
					string folderFormatPattern = Instance.GetSetting("FolderFormat").GetValue<string>("Pattern");
					string renamePattern = Instance.GetSetting("Rename").GetValue<string>("Pattern");
					string filterRules = Instance.GetSetting("Filter").GetValue<string>("Rules");
					if ( !string.IsNullOrEmpty(folderFormatPattern) || !string.IsNullOrEmpty(renamePattern) || !string.IsNullOrEmpty (filterRules))
					{
						FileFolderHelper.CreateFolderIfNotExists(Path.Combine(Instance.HedgeApplicationDataFolder, PRESETS_FOLDERNAME));
						File.Create(Path.Combine(Instance.HedgeApplicationDataFolder, PRESETS_FOLDERNAME, CREATE_FIRST_PRESET));
					}
				}
				catch { }
			}
            
		}

		/// <summary>
		/// Writes per-user registry entries: a browser emulation value for the executable, a URL
		/// protocol handler and a preset file type, each pointing at the running executable. Any
		/// exception is swallowed, so a registry failure never stops Instance from being created.
		/// </summary>
		private void InstallCurrentUserRegistrySettings()
		{
			try
			{
                // emulation settings. if not set ensure browser compatibilty with IE11
			    string applicationName = SettingProvider.APPLICATION_NAME.Replace(" ", "");

                // GetValue with a null value name reads the key's default value and returns null
                // when the key is missing or that value is not set; only then does the block below
                // run.
                if (Registry.GetValue("HKEY_CURRENT_USER\\SOFTWARE\\" + applicationName, null, null) == null)
                {
                    Registry.CurrentUser.CreateSubKey("SOFTWARE\\" + applicationName);

                    // The value name is the executable file name built from APPLICATION_NAME
                    // without spaces.
                    Registry.SetValue("HKEY_CURRENT_USER\\SOFTWARE\\Microsoft\\Internet Explorer\\Main\\FeatureControl\\FEATURE_BROWSER_EMULATION", applicationName+".exe", "11001", RegistryValueKind.DWord);

                    string protocol = SettingProvider.APPLICATION_NAME.Replace(" ", "").ToLowerInvariant();

                    // An empty "URL Protocol" value under the class key, written next, is what
                    // marks this key as a URL scheme handler.
                    Registry.SetValue("HKEY_CURRENT_USER\\SOFTWARE\\Classes\\" + protocol, string.Empty, "URL:" + protocol + " Protocol", RegistryValueKind.String);
                    Registry.SetValue("HKEY_CURRENT_USER\\SOFTWARE\\Classes\\" + protocol, "URL Protocol", string.Empty, RegistryValueKind.String);
                    
                    Registry.SetValue("HKEY_CURRENT_USER\\SOFTWARE\\Classes\\" + protocol + "\\DefaultIcon", string.Empty, ApplicationInfo.ApplicationLocation + ",-32512", RegistryValueKind.String);

                    // Quoting the executable path and passing "%1" hands the full URL, or the
                    // opened file path for presets, to the program as its first command-line
                    // argument.
                    Registry.SetValue("HKEY_CURRENT_USER\\SOFTWARE\\Classes\\" + protocol + "\\shell\\open\\command", string.Empty, "\"" + ApplicationInfo.ApplicationLocation + "\" \"%1\"", RegistryValueKind.String);

                    // Maps the extension "." plus the protocol name to a "<protocol>_preset"
                    // class, which gets its own display name, its icon from CompleteIconPath and
                    // the same open command.
                    Registry.SetValue("HKEY_CURRENT_USER\\SOFTWARE\\Classes\\." + protocol, string.Empty, protocol + "_preset", RegistryValueKind.String);
                    Registry.SetValue("HKEY_CURRENT_USER\\SOFTWARE\\Classes\\" + protocol + "_preset", string.Empty, applicationName + " Preset", RegistryValueKind.String);
                    Registry.SetValue("HKEY_CURRENT_USER\\SOFTWARE\\Classes\\" + protocol + "_preset\\DefaultIcon", string.Empty, CompleteIconPath, RegistryValueKind.String);
                    Registry.SetValue("HKEY_CURRENT_USER\\SOFTWARE\\Classes\\" + protocol + "_preset\\shell\\open\\command", string.Empty, "\"" + ApplicationInfo.ApplicationLocation + "\" \"%1\"", RegistryValueKind.String);
                 }
			}
			catch
			{
				
			}
		}

        #endregion 

        #endregion
    }
}
