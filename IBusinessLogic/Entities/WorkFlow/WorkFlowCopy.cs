using System.Collections.Generic;
using System.Linq;
using BrateNix;
using IBusinessLogic.Entities.BlackWhiteList;
using IBusinessLogic.Entities.Filter;
using IBusinessLogic.Entities.Nodes;
using IBusinessLogic.Entities.Review;
using Resources.Types;

namespace IBusinessLogic.Entities.WorkFlow
{
    /// <summary>
    /// How one source is copied: the patterns, filters and review inputs of a preset (or of the
    /// organize settings when no preset is used), plus the transfer options a plan stamps on it.
    /// Every node gets its own deep copy, so changing it leaves the preset untouched.
    /// </summary>
    public class WorkFlowCopy : IWorkFlow
    {
        #region Properties

        /// <summary>
        /// The preset name; null for the workflow built from the organize settings.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// True for preset workflows of a licence with presets; such workflows write metadata
        /// sidecars from their own elements instead of the global sidecar settings.
        /// </summary>
        public bool Pro { get; set; }

        /// <summary>
        /// Hash algorithm used by the workflow's copies; the plan sets it from the settings.
        /// </summary>
        public HashTypeEnum HashType { get; set; }

        /// <summary>
        /// Extra checksums written next to the main hash. Never null, because the transfer reads
        /// its Count.
        /// </summary>
        public List<HashTypeEnum> LegacyChecksums { get; set; }

        public bool CreateMHLSidecars { get; set; }

        public bool CheckpointEnabled { get; set; }

        public CheckpointMode CheckpointMode { get; set; }

        /// <summary>
        /// Folder pattern; a backslash separates folders. Empty means one folder named after the
        /// source.
        /// </summary>
        public string FolderPattern { get; set; }

        /// <summary>
        /// File name pattern without the extension. Empty means the original file name.
        /// </summary>
        public string RenamePattern { get; set; }

        /// <summary>
        /// Pattern of the automatic source label. Empty means no automatic label.
        /// </summary>
        public string LabelPattern { get; set; }

        /// <summary>
        /// The source counter, as text with its leading zeros (e.g. "001").
        /// </summary>
        public string Incrementer { get; set; }

        public IgnoreFoldersType IgnoreFoldersType { get; set; }

        /// <summary>
        /// Never null: an empty array lets everything pass.
        /// </summary>
        public IFilterRule[] FilterRules { get; set; }

        /// <summary>
        /// System files and folders that are never copied. Never null.
        /// </summary>
        public IReadOnlyList<IBlackList> BlackListFilter { get; set; }

        /// <summary>
        /// Variables written into the metadata sidecars. Never null.
        /// </summary>
        public string[] IconikParameters { get; set; }

        public string[] IconikSidecarDestinations { get; set; }

        public string[] IconikSidecarExtensions { get; set; }

        /// <summary>
        /// Inputs asked once per source; null when the workflow has none.
        /// </summary>
        public ReviewCollection SourceReview { get; set; }

        /// <summary>
        /// Inputs asked once per clip; null when the workflow has none.
        /// </summary>
        public ReviewCollection ClipReview { get; set; }

        /// <summary>
        /// The clip review answers: file name to field header to value.
        /// </summary>
        public Dictionary<string, Dictionary<string, string>> ClipReviewValues { get; set; }

        #endregion

        #region Pattern information

        public bool LabelPatternIsUsed => !string.IsNullOrWhiteSpace(LabelPattern);

        public bool RenamingIsUsed => !string.IsNullOrWhiteSpace(RenamePattern) && RenamePattern != SettingProvider.Instance.VAR_FILENAME;

        /// <summary>
        /// True when the renamed file still holds the original name, so an existing file of the
        /// same name can be the same file.
        /// </summary>
        public bool OriginalFileNameInRenamePattern => string.IsNullOrWhiteSpace(RenamePattern)
                                                       || RenamePattern.Contains(SettingProvider.Instance.VAR_FILENAME)
                                                       || RenamePattern.Contains(SettingProvider.Instance.VAR_FILE_NAME);

        /// <summary>
        /// A pattern that only names the folder after the source is the default, not a format.
        /// </summary>
        public bool FolderFormatIsUsed => !string.IsNullOrWhiteSpace(FolderPattern) && FolderPattern != SettingProvider.Instance.VAR_SOURCENAME;

        /// <summary>
        /// True when the folder pattern holds file variables, so each file is sorted into folders
        /// of its own.
        /// </summary>
        public bool SortIntoFoldersIsUsed => !string.IsNullOrEmpty(SortIntoFoldersPattern);

        /// <summary>
        /// The folders of the folder pattern from the first one that holds a file variable on,
        /// separated by backslashes; empty when there is none.
        /// </summary>
        public string SortIntoFoldersPattern => string.Join(@"\", WorkFlowHelper.SplitFolders(FolderPattern).SkipWhile(folder => !WorkFlowHelper.ContainsFileVariable(folder)));

        public bool FileFilterIsUsed => FilterRules != null && FilterRules.Any(rule => !(rule is FilterRuleExtension) || ((FilterRuleExtension)rule).Extensions?.Length > 0);

        public bool FileCounterIsUsed => (RenamePattern?.Contains(SettingProvider.Instance.VAR_FILECOUNTER) ?? false)
                                         || (FolderPattern?.Contains(SettingProvider.Instance.VAR_FILECOUNTER) ?? false);

        #endregion

        #region Constructor

        public WorkFlowCopy()
        {
            // New workflows hash with MD5 unless a plan sets another HashType.
            HashType = HashTypeEnum.MD5;
            CheckpointMode = CheckpointMode.Write;
            LegacyChecksums = new List<HashTypeEnum>();
            FilterRules = new IFilterRule[0];
            BlackListFilter = new List<IBlackList>();
            IconikParameters = new string[0];
            FolderPattern = string.Empty;
            RenamePattern = string.Empty;
            LabelPattern = string.Empty;
        }

        #endregion

        #region Methods

        public bool SourceNameUsedInLabelPattern()
        {
            return LabelPattern?.Contains(SettingProvider.Instance.VAR_SOURCENAME) ?? false;
        }

        /// <summary>
        /// The label pattern with the source name, the counter, the date of
        /// <paramref name="locationSet"/> and the source review values filled in.
        /// </summary>
        public string GetLabelPattern(CustomDateTime locationSet, string sourceName)
        {
            return WorkFlowHelper.ReplaceSourceVariables(LabelPattern, this, sourceName, locationSet).Trim();
        }

        /// <summary>
        /// Reviews, filter rules and lists are copied, so the copy can be changed without touching
        /// this workflow. Block list entries cannot change and are shared.
        /// </summary>
        public WorkFlowCopy DeepCopy()
        {
            WorkFlowCopy copy = (WorkFlowCopy)MemberwiseClone();
            copy.LegacyChecksums = LegacyChecksums?.ToList();
            copy.FilterRules = FilterRules?.Select(rule => rule.DeepCopy()).ToArray();
            copy.BlackListFilter = BlackListFilter?.ToList();
            copy.IconikParameters = IconikParameters?.ToArray();
            copy.IconikSidecarDestinations = IconikSidecarDestinations?.ToArray();
            copy.IconikSidecarExtensions = IconikSidecarExtensions?.ToArray();
            copy.SourceReview = SourceReview?.DeepCopy();
            copy.ClipReview = ClipReview?.DeepCopy();
            copy.ClipReviewValues = ClipReviewValues?.ToDictionary(clip => clip.Key, clip => clip.Value?.ToDictionary(value => value.Key, value => value.Value));
            return copy;
        }

        #endregion
    }
}
