/*
 * Loads and saves a pair of settings, a flag and a path, as JSON in a hidden HedgeEnabled folder
 * under a caller-given root. GetHedgeEnabledModel reads the file, or falls back to defaults, and
 * then subscribes to the model's PropertyChanged event. Because of that subscription, every later
 * change to AutoDestinationEnabled or SelectedPath rewrites the file at once. Loaded data always
 * passes through UpdateToLatestVersion, so callers receive a model stamped with the latest format
 * version. Unreadable files are deleted and replaced by defaults, and save errors are swallowed.
 */
using System;
using System.IO;
using System.Reflection;
using System.ComponentModel;
using Newtonsoft.Json;

namespace HedgeEnabled
{
    public static class HedgeEnabledProvider
    {
        private static readonly log4net.ILog m_Logger = log4net.LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);

        private static readonly string HEDGE_ENABLED_FOLDER = "HedgeEnabled";
        private static readonly string HEDGE_ENABLED_FILENAME = "HedgeEnabled.json";

        public static JsonModel.HedgeEnabledModel GetHedgeEnabledModel(string rootPath)
        {
            JsonModel.HedgeEnabledModel result = null;
            // Paths are joined with backslashes, so rootPath should not end in one.
            var jsonFile = rootPath + $"\\{HEDGE_ENABLED_FOLDER}\\{HEDGE_ENABLED_FILENAME}";

            try
            {
                if (LongPath.File.Exists(jsonFile))
                {
                    // Deserialization throws if "Version" is missing, because it is JsonRequired,
                    // and a file containing only null throws inside UpdateToLatestVersion. Both
                    // cases reach the catch below.
                    result = UpdateToLatestVersion(Newtonsoft.Json.JsonConvert.DeserializeObject<JsonModel.HedgeEnabledModel>(LongPath.File.ReadAllText(jsonFile)));
                    // RootPath is JsonIgnore, so it is null after loading and must be restored
                    // here. Setting this field raises no PropertyChanged.
                    result.RootPath = rootPath;
                }
                else
                {
                    result = new JsonModel.HedgeEnabledModel(rootPath);
                }
            }
            catch (Exception ex)
            {
                m_Logger.Error($"An exception occurred in GetHedgeEnabledModel. Message: {ex.Message}");

                // The corrupt file is removed so that the next load starts from defaults. A
                // failure to delete is ignored.
                if (LongPath.File.Exists(jsonFile))
                {
                    try
                    {
                        LongPath.File.Delete(jsonFile);
                    }
                    catch { }
                }

                result = new JsonModel.HedgeEnabledModel(rootPath); 
            }

            // The handler is attached only after construction and upgrading, so the setter calls
            // made during loading trigger no save.
            result.PropertyChanged += HedgeEnabledModel_PropertyChanged;
            return result;
        }

        /// <summary>
        /// Creates the folder as hidden if it is missing, overwrites the JSON file and marks the
        /// file hidden. Any exception is discarded, so a failed save goes unreported.
        /// </summary>
        private static void SaveHedgeEnabledModel(JsonModel.HedgeEnabledModel modelToSave)
        {
            try
            {
                var jsonFolder = modelToSave.RootPath + $"\\{HEDGE_ENABLED_FOLDER}";
                var jsonFile = modelToSave.RootPath + $"\\{HEDGE_ENABLED_FOLDER}\\{HEDGE_ENABLED_FILENAME}";
                var modelJson = Newtonsoft.Json.JsonConvert.SerializeObject(modelToSave);

                if (!LongPath.Directory.Exists(jsonFolder))
                {
                    LongPath.Directory.CreateDirectory(jsonFolder, false);
                    LongPath.File.SetAttributes(jsonFolder, FileAttributes.Hidden);
                }

                using (var fileStream = new FileStream(jsonFile, FileMode.OpenOrCreate))
                {
                    using (TextWriter streamWriter = new StreamWriter(fileStream))
                    {
                        streamWriter.WriteLine(modelJson);
                        fileStream.SetLength(fileStream.Position);
                    }
                }

                LongPath.File.SetAttributes(jsonFile, FileAttributes.Hidden);
            }
            catch { }
        }

        // Callback called for any of HedgeEnabledModel's property changes
        private static void HedgeEnabledModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            SaveHedgeEnabledModel(sender as JsonModel.HedgeEnabledModel);
        }

        /// <summary>
        /// Copies the stored values into a fresh model that carries the latest version. A file with
        /// Version 0 keeps neither value and yields false and null.
        /// </summary>
        private static JsonModel.HedgeEnabledModel UpdateToLatestVersion(JsonModel.HedgeEnabledModel modelToUpdate)
        {
            var version = modelToUpdate.Version;

            return new JsonModel.HedgeEnabledModel(modelToUpdate.RootPath)
            {
                AutoDestinationEnabled = version >= 1 ? modelToUpdate.AutoDestinationEnabled : false,
                SelectedPath = version >= 1 ? modelToUpdate.SelectedPath : null
            };
        }
    }
}

namespace HedgeEnabled.JsonModel
{
    public class HedgeEnabledBase
    {
        /// <summary>
        /// JsonRequired makes a file without this key fail to load.
        /// </summary>
        [JsonRequired]
        [JsonProperty("Version")]
        public int Version;

        /// <summary>
        /// RootPath is not persisted and locates the file for saving.
        /// </summary>
        [JsonIgnore]
        public string RootPath;

        public HedgeEnabledBase(int version)
        {
            Version = version;
        }
    }

    [Serializable]
    public class HedgeEnabledModel : HedgeEnabledBase, INotifyPropertyChanged
    {
        private bool m_AutoDestinationEnabled;
        private string m_SelectedPath;

        /// <summary>
        /// Use this property to set the latest version of JSON file format.
        /// </summary>
        private static int GetLatestVersion => 1;

        /// <summary>
        /// Newtonsoft passes the stored "Version" value to this parameter, then sets the remaining
        /// properties through their setters.
        /// </summary>
        [JsonConstructor]
        public HedgeEnabledModel(int version) : base(version)
        {
        }

        /// <summary>
        /// Constructor exists for manual creation.
        /// </summary>
        /// <param name="rootPath"></param>
        public HedgeEnabledModel(string rootPath) : base(GetLatestVersion)
        {
            RootPath = rootPath;
            AutoDestinationEnabled = false;
            // This yields an empty string, whereas upgrading a version 0 file gives null.
            SelectedPath = string.Empty;
        }

        #region Properties

        #region AutoDestination
        [JsonProperty("AutoDestination")]
        public bool AutoDestinationEnabled
        {
            get
            {
                return this.m_AutoDestinationEnabled;
            }

            set
            {
                // An event is raised, and therefore a save is made, only on a real change.
                // Assigning the current value does nothing.
                if (this.m_AutoDestinationEnabled != value)
                {
                    this.m_AutoDestinationEnabled = value;
                    NotifyPropertyChanged();
                }
            }
        }
        #endregion

        #region SelectedPath
        [JsonProperty("SelectedPath")]
        public string SelectedPath
        {
            get
            {
                return this.m_SelectedPath;
            }

            set
            {
                if (this.m_SelectedPath != value)
                {
                    this.m_SelectedPath = value;
                    NotifyPropertyChanged();
                }
            }
        }
        #endregion
        #endregion

        #region INotifyPropertyChanged
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// CallerMemberName fills in the calling property's name, for example "SelectedPath".
        /// </summary>
        private void NotifyPropertyChanged([System.Runtime.CompilerServices.CallerMemberName]String propertyName = "")
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        #endregion
    }
}
