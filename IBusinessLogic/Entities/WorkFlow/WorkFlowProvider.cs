using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using BrateNix;
using IBusinessLogic.Entities.Filter;
using IBusinessLogic.Entities.Preset;
using IBusinessLogic.Entities.Review;
using log4net;
using Resources.Types;
using Utilities.FileSystem.FilterPattern;

namespace IBusinessLogic.Entities.WorkFlow
{
    /// <summary>
    /// Holds the workflows of the presets in the application data "Presets" folder and the one
    /// selected for new sources. Without presets the workflow comes from the organize settings
    /// (folder format, rename, filter, label, ignore folders and source review).
    /// </summary>
    public class WorkFlowProvider : INotifyPropertyChanged
    {
        private static readonly ILog m_Logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// The organize settings; a change to any of them rebuilds the organize workflow.
        /// </summary>
        private static readonly string[] m_OrganizeSettingNames = { "FolderFormat", "Rename", "Filter", "Label", "IgnoreFolders", "SourceReview" };

        private static WorkFlowProvider m_Instance;

        #region Variables

        private List<Preset.Preset> m_LoadedPresets = new List<Preset.Preset>();

        private WorkFlowCopy m_SelectedPreset;

        private WorkFlowCopy m_OrganizeWorkFlow;

        #endregion

        #region Events

        public event PropertyChangedEventHandler PropertyChanged;

        #endregion

        #region Singleton getter

        public static WorkFlowProvider Instance
        {
            get
            {
                if (m_Instance == null)
                {
                    m_Instance = new WorkFlowProvider();
                    // Assigned before loading, so handlers that read Instance during the load get
                    // this same object.
                    m_Instance.Initialize();
                }

                return m_Instance;
            }
        }

        private WorkFlowProvider()
        {
            Presets = new ObservableCollection<WorkFlowCopy>();
        }

        #endregion

        #region Properties

        /// <summary>
        /// The preset workflows, sorted by name.
        /// </summary>
        public ObservableCollection<WorkFlowCopy> Presets { get; }

        public bool PresetsUsed => Presets.Count > 0;

        /// <summary>
        /// The selected preset's workflow while presets are used, otherwise the workflow of the
        /// organize settings (without a name).
        /// </summary>
        public WorkFlowCopy SelectedPreset => PresetsUsed ? m_SelectedPreset : m_OrganizeWorkFlow;

        /// <summary>
        /// Whether the user has presets switched on (session setting, on by default).
        /// </summary>
        public bool PresetsEnabled
        {
            get => SettingProvider.Instance.GetSetting("SessionVariable").GetValue<bool>("PresetsEnabled");
            set
            {
                if (value != PresetsEnabled)
                {
                    SettingProvider.Instance.GetSetting("SessionVariable").SetValue(value, "PresetsEnabled");
                    NotifyPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Whether the source review is shown (session setting, hidden by default).
        /// </summary>
        public bool ReviewVisible
        {
            get => SettingProvider.Instance.GetSetting("SessionVariable").GetValue<bool>("ReviewVisible");
            set
            {
                if (value != ReviewVisible)
                {
                    SettingProvider.Instance.GetSetting("SessionVariable").SetValue(value, "ReviewVisible");
                    NotifyPropertyChanged();
                }
            }
        }

        /// <summary>
        /// True while the organize settings neither format, rename, filter, label, skip folders nor
        /// ask a source review. Raised on every change of those settings.
        /// </summary>
        public bool OrganizeValuesAreDefault => m_OrganizeWorkFlow == null
                                                || (!m_OrganizeWorkFlow.FolderFormatIsUsed
                                                    && !m_OrganizeWorkFlow.RenamingIsUsed
                                                    && !m_OrganizeWorkFlow.FileFilterIsUsed
                                                    && !m_OrganizeWorkFlow.LabelPatternIsUsed
                                                    && m_OrganizeWorkFlow.IgnoreFoldersType == IgnoreFoldersType.None
                                                    && m_OrganizeWorkFlow.SourceReview == null);

        #endregion

        #region Methods

        /// <summary>
        /// Selects the preset with this name (exact match); an unknown name selects the first
        /// preset. The name is kept in the session setting SelectedPreset.
        /// </summary>
        public void SelectPreset(string name)
        {
            WorkFlowCopy preset = Presets.FirstOrDefault(workFlow => workFlow.Name == name) ?? Presets.FirstOrDefault();

            if (preset?.Name != null)
            {
                SettingProvider.Instance.GetSetting("SessionVariable").SetValue(preset.Name, "SelectedPreset");
            }

            if (preset != m_SelectedPreset)
            {
                m_SelectedPreset = preset;
                NotifyPropertyChanged(nameof(SelectedPreset));
            }
        }

        /// <summary>
        /// Reloads the presets from the application data "Presets" folder and selects
        /// <paramref name="presetToSelect"/>; without a name the one kept in the session setting.
        /// </summary>
        public void LoadWorkFlows(string presetToSelect)
        {
            try
            {
                string presetFolder = LongPath.Path.Combine(SettingProvider.Instance.HedgeApplicationDataFolder, SettingProvider.PRESETS_FOLDERNAME);

                List<Preset.Preset> presets = LongPath.Directory.Exists(presetFolder) ? PresetHelper.LoadPresets(presetFolder) : new List<Preset.Preset>();
                List<WorkFlowCopy> workFlows = WorkFlowHelper.MapToWorkflows(presets, SettingProvider.Instance.LicenseType == LicenseType.Trial);

                m_LoadedPresets = presets;
                Presets.Clear();
                workFlows.Where(workFlow => workFlow != null).ToList().ForEach(workFlow => Presets.Add(workFlow));
                NotifyPropertyChanged(nameof(PresetsUsed));
            }
            catch (Exception e)
            {
                m_Logger.Error("An exception occurred in LoadWorkFlows. Message: " + e.Message);
            }

            m_SelectedPreset = null;
            SelectPreset(string.IsNullOrEmpty(presetToSelect)
                             ? SettingProvider.Instance.GetSetting("SessionVariable").GetValue<string>("SelectedPreset")
                             : presetToSelect);

            // Without presets SelectPreset changes nothing, but the selection is now the organize
            // workflow.
            if (m_SelectedPreset == null)
            {
                NotifyPropertyChanged(nameof(SelectedPreset));
            }
        }

        /// <summary>
        /// Carries the clip review values of persistent and session fields over to the workflow
        /// the node came from, so the next source starts with them; persistent values are also
        /// saved in the preset file. Returns the given workflow.
        /// </summary>
        public WorkFlowCopy SaveClipReviewValues(WorkFlowCopy workFlow)
        {
            if (workFlow?.ClipReview == null)
            {
                return workFlow;
            }

            try
            {
                WorkFlowCopy origin = workFlow.Name == null ? m_OrganizeWorkFlow : Presets.FirstOrDefault(preset => preset.Name == workFlow.Name);
                if (origin?.ClipReview == null)
                {
                    return workFlow;
                }

                bool persistentChanged = false;
                foreach (IReviewField field in workFlow.ClipReview.Fields.Where(field => field.Persistent == PersistenceType.PERSISTENT || field.Persistent == PersistenceType.SESSION))
                {
                    IReviewField originField = origin.ClipReview.Fields.FirstOrDefault(reviewField => reviewField.Variable == field.Variable);
                    if (originField != null && originField.ValueToString() != field.ValueToString())
                    {
                        originField.SetValue(field.ValueToString());
                        persistentChanged |= field.Persistent == PersistenceType.PERSISTENT;
                    }
                }

                Preset.Preset preset = m_LoadedPresets.FirstOrDefault(loadedPreset => loadedPreset.Name == origin.Name);
                if (persistentChanged && preset != null)
                {
                    WorkFlowHelper.MapToPreset(origin, preset, true);
                    PresetHelper.SavePresets(m_LoadedPresets, preset.FileName);
                }
            }
            catch (Exception e)
            {
                m_Logger.Error("An exception occurred in SaveClipReviewValues. Message: " + e.Message);
            }

            return workFlow;
        }

        private void Initialize()
        {
            m_OrganizeWorkFlow = CreateOrganizeWorkFlow();

            foreach (string settingName in m_OrganizeSettingNames)
            {
                SettingProvider.Instance.GetSetting(settingName).PropertyChanged += OrganizeSetting_PropertyChanged;
            }

            LoadWorkFlows(null);
        }

        private void OrganizeSetting_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            m_OrganizeWorkFlow = CreateOrganizeWorkFlow();
            NotifyPropertyChanged(nameof(OrganizeValuesAreDefault));
        }

        /// <summary>
        /// The workflow of the organize settings. Stored review fields get their header in braces
        /// as variable, as preset fields do; a review without fields counts as none.
        /// </summary>
        private static WorkFlowCopy CreateOrganizeWorkFlow()
        {
            try
            {
                SettingProvider settings = SettingProvider.Instance;

                ReviewCollection sourceReview = settings.GetSetting("SourceReview").GetValue<string>().JsonToReviewCollection();
                sourceReview?.Fields?.RemoveAll(field => field == null);
                sourceReview?.Fields?.Where(field => string.IsNullOrEmpty(field.Variable)).ToList().ForEach(field => field.Variable = "{" + field.Header + "}");

                return new WorkFlowCopy
                {
                    FolderPattern = WorkFlowHelper.CleanupPattern(settings.GetSetting("FolderFormat").GetValue<string>("Pattern")),
                    RenamePattern = WorkFlowHelper.CleanupPattern(settings.GetSetting("Rename").GetValue<string>("Pattern")),
                    LabelPattern = WorkFlowHelper.CleanupPattern(settings.GetSetting("Label").GetValue<string>("Pattern")),
                    Incrementer = settings.GetSetting("FolderFormat").GetValue<string>("Incrementer"),
                    IgnoreFoldersType = settings.GetSetting("IgnoreFolders").GetValue<IgnoreFoldersType>(),
                    FilterRules = settings.GetSetting("Filter").GetValue<string>("Rules").JsonToFilterRules()?.ToArray() ?? new IFilterRule[0],
                    BlackListFilter = WorkFlowHelper.CreateBlackListFilter(null),
                    SourceReview = sourceReview?.Fields?.Count > 0 ? sourceReview : null
                };
            }
            catch (Exception e)
            {
                m_Logger.Error("An exception occurred in CreateOrganizeWorkFlow. Message: " + e.Message);
                return WorkFlowHelper.WithDefaultPatterns(new WorkFlowCopy());
            }
        }

        private void NotifyPropertyChanged([CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion
    }
}
