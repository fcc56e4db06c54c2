using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using BrateNix;
using IBusinessLogic.Entities.BlackWhiteList;
using IBusinessLogic.Entities.Filter;
using IBusinessLogic.Entities.Nodes;
using IBusinessLogic.Entities.Preset;
using IBusinessLogic.Entities.Review;
using log4net;
using Newtonsoft.Json.Linq;
using Resources.Types;
using Utilities.Formatting;

namespace IBusinessLogic.Entities.WorkFlow
{
    /// <summary>
    /// Turns presets into workflows and back, and fills the variables of a workflow's patterns.
    /// Variables are the SettingProvider VAR_* texts and the review fields' Variable texts; the
    /// file variables are left for the per-file step of the transfer.
    /// </summary>
    public static class WorkFlowHelper
    {
        private static readonly ILog m_Logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// System folders and files that are never copied.
        /// </summary>
        private static readonly string[] m_SystemFolderNames = { "$RECYCLE.BIN", "System Volume Information", ".Trashes", ".Spotlight-V100", ".fseventsd" };
        private static readonly string[] m_SystemFileNames = { ".DS_Store", "Thumbs.db" };

        #region Patterns

        /// <summary>
        /// Fills what a preset may leave empty: the folder is named after the source, files keep
        /// their names and the counter starts at "001". The given workflow is changed and
        /// returned.
        /// </summary>
        public static WorkFlowCopy WithDefaultPatterns(WorkFlowCopy workFlow)
        {
            if (workFlow == null)
            {
                return null;
            }

            if (string.IsNullOrWhiteSpace(workFlow.FolderPattern))
            {
                workFlow.FolderPattern = SettingProvider.Instance.VAR_SOURCENAME;
            }

            if (string.IsNullOrWhiteSpace(workFlow.RenamePattern))
            {
                workFlow.RenamePattern = SettingProvider.Instance.VAR_FILENAME;
            }

            if (string.IsNullOrWhiteSpace(workFlow.Incrementer))
            {
                workFlow.Incrementer = 1.ToString("D3");
            }

            workFlow.LegacyChecksums = workFlow.LegacyChecksums ?? new List<HashTypeEnum>();
            workFlow.FilterRules = workFlow.FilterRules ?? new IFilterRule[0];
            workFlow.BlackListFilter = workFlow.BlackListFilter ?? CreateBlackListFilter(null);
            workFlow.IconikParameters = workFlow.IconikParameters ?? new string[0];

            return workFlow;
        }

        /// <summary>
        /// Replaces the variables of older versions by the current ones and removes empty and
        /// surrounding blank folders, e.g. "%Y\\ ${SOURCENAME} \" gives "{YYYY}\{Source Name}".
        /// </summary>
        public static string CleanupPattern(string pattern)
        {
            if (string.IsNullOrEmpty(pattern))
            {
                return string.Empty;
            }

            SettingProvider settings = SettingProvider.Instance;
            // The replacements are case sensitive, so "%M" (month) and "%m" (minute) stay apart.
            string cleaned = pattern
                .Replace(settings.DEPRECATED_SOURCENAME, settings.VAR_SOURCENAME)
                .Replace(settings.DEPRECATED_SOURCECOUNTER1, settings.VAR_SOURCECOUNTER)
                .Replace(settings.DEPRECATED_SOURCECOUNTER2, settings.VAR_SOURCECOUNTER)
                .Replace(settings.DEPRECATED_YEAR4, settings.VAR_YEAR4)
                .Replace(settings.DEPRECATED_YEAR2, settings.VAR_YEAR2)
                .Replace(settings.DEPRECATED_MONTH2, settings.VAR_MONTH)
                .Replace(settings.DEPRECATED_DAY2, settings.VAR_DAY)
                .Replace(settings.DEPRECATED_HOUR2, settings.VAR_HOUR)
                .Replace(settings.DEPRECATED_MINUTE2, settings.VAR_MINUTE)
                .Replace(settings.DEPRECATED_SECOND2, settings.VAR_SECOND)
                .Replace(settings.DEPRECATED_YEAR1, settings.VAR_YEAR4)
                .Replace(settings.DEPRECATED_MONTH1, settings.VAR_MONTH)
                .Replace(settings.DEPRECATED_DAY1, settings.VAR_DAY)
                .Replace(settings.DEPRECATED_HOUR1, settings.VAR_HOUR)
                .Replace(settings.DEPRECATED_MINUTE1, settings.VAR_MINUTE)
                .Replace(settings.DEPRECATED_SECOND1, settings.VAR_SECOND);

            return string.Join(@"\", SplitFolders(cleaned).Select(folder => folder.Trim()).Where(folder => folder.Length > 0));
        }

        /// <summary>
        /// The destination folder of a source, relative to the destination: the folders of the
        /// workflow's folder pattern up to the first one with a file variable, with the source
        /// variables filled in and forbidden characters removed. Folders are joined with the
        /// platform's separator.
        /// </summary>
        public static string GetFolderFormat(WorkFlowCopy workFlow, string calculatedLabel, string standardLabel, CustomDateTime creationTime)
        {
            string pattern = string.IsNullOrWhiteSpace(workFlow?.FolderPattern) ? SettingProvider.Instance.VAR_SOURCENAME : workFlow.FolderPattern;

            IEnumerable<string> folders = SplitFolders(pattern)
                .TakeWhile(folder => !ContainsFileVariable(folder))
                .Select(folder => CharacterFormatting.RemoveForbiddenFolderCharacters(folder.ReplaceVariables(workFlow, calculatedLabel, standardLabel, creationTime), true))
                .Where(folder => !string.IsNullOrEmpty(folder));

            return string.Join(System.IO.Path.DirectorySeparatorChar.ToString(), folders);
        }

        /// <summary>
        /// Fills the source variables of <paramref name="pattern"/>: source name and label with the
        /// calculated label (the standard label when that is empty), the counter, the date of
        /// <paramref name="creationTime"/> and the source review values. File variables stay.
        /// </summary>
        public static string ReplaceVariables(this string pattern, WorkFlowCopy workFlow, string calculatedLabel, string standardLabel, CustomDateTime creationTime)
        {
            return ReplaceSourceVariables(pattern, workFlow, string.IsNullOrEmpty(calculatedLabel) ? standardLabel : calculatedLabel, creationTime);
        }

        /// <summary>
        /// The metadata written into each sidecar: for each element (a variable such as
        /// "{Source Name}" or a review field's variable) its name and value. Elements that are not
        /// known variables are left out. Without <paramref name="selectedElements"/> the
        /// workflow's own elements are used.
        /// </summary>
        public static Dictionary<string, string> MapToIconikParameters(WorkFlowCopy workFlow, string[] selectedElements, string label, CustomDateTime creationTime, string incrementer)
        {
            Dictionary<string, string> parameters = new Dictionary<string, string>();
            IEnumerable<string> elements = (selectedElements ?? workFlow?.IconikParameters ?? new string[0])
                .Where(element => !string.IsNullOrWhiteSpace(element))
                .Select(element => element.Trim());

            foreach (string element in elements)
            {
                // Clip review fields are answered per clip; their current value is the default
                // that the clip's own answer replaces in the sidecar.
                IReviewField clipField = workFlow?.ClipReview?.Fields.FirstOrDefault(field => field.Variable == element);
                if (clipField != null)
                {
                    parameters[clipField.Header] = clipField.ValueToString() ?? string.Empty;
                    continue;
                }

                string value = ReplaceSourceVariables(element, workFlow, label, creationTime, incrementer);
                if (value == element)
                {
                    continue;
                }

                IReviewField sourceField = workFlow?.SourceReview?.Fields.FirstOrDefault(field => field.Variable == element);
                parameters[sourceField?.Header ?? element.Trim('{', '}')] = value;
            }

            return parameters;
        }

        internal static string[] SplitFolders(string pattern)
        {
            return (pattern ?? string.Empty).Split(new[] { '\\', '/' }, StringSplitOptions.RemoveEmptyEntries);
        }

        internal static bool ContainsFileVariable(string pattern)
        {
            SettingProvider settings = SettingProvider.Instance;
            string[] fileVariables =
            {
                settings.VAR_FILENAME, settings.VAR_FILE_NAME, settings.VAR_FILECOUNTER, settings.VAR_FILE_EXTENSION,
                settings.VAR_FILE_YEAR4, settings.VAR_FILE_YEAR2, settings.VAR_FILE_MONTH, settings.VAR_FILE_DAY,
                settings.VAR_FILE_HOUR, settings.VAR_FILE_MINUTE, settings.VAR_FILE_SECOND
            };

            return fileVariables.Any(variable => pattern?.Contains(variable) ?? false);
        }

        /// <summary>
        /// Source variables first, then the review fields, so a review field named after a
        /// standard variable does not replace it. A missing date is taken as now.
        /// </summary>
        internal static string ReplaceSourceVariables(string pattern, WorkFlowCopy workFlow, string sourceName, CustomDateTime dateTime, string counter = null)
        {
            if (string.IsNullOrEmpty(pattern))
            {
                return string.Empty;
            }

            SettingProvider settings = SettingProvider.Instance;
            CustomDateTime date = dateTime ?? new CustomDateTime(DateTime.Now);

            // "{YY}" is no part of "{YYYY}" and "{YYYY}" no part of "{File YYYY}", so the order of
            // the date replacements does not matter.
            string result = pattern
                .Replace(settings.VAR_SOURCENAME, sourceName ?? string.Empty)
                .Replace(settings.VAR_LABEL, sourceName ?? string.Empty)
                .Replace(settings.VAR_SOURCECOUNTER, counter ?? workFlow?.Incrementer ?? string.Empty)
                .Replace(settings.VAR_YEAR4, date.ToString("yyyy"))
                .Replace(settings.VAR_YEAR2, date.ToString("yy"))
                .Replace(settings.VAR_MONTH, date.ToString("MM"))
                .Replace(settings.VAR_DAY, date.ToString("dd"))
                .Replace(settings.VAR_HOUR, date.ToString("hh"))
                .Replace(settings.VAR_MINUTE, date.ToString("mm"))
                .Replace(settings.VAR_SECOND, date.ToString("ss"))
                .Replace(settings.VAR_DATE, date.ToString("yyyy-MM-dd"));

            if (workFlow?.SourceReview?.Fields != null)
            {
                foreach (IReviewField field in workFlow.SourceReview.Fields.Where(field => !string.IsNullOrEmpty(field.Variable)))
                {
                    result = result.Replace(field.Variable, field.ValueToString() ?? string.Empty);
                }
            }

            return result;
        }

        #endregion

        #region Presets

        /// <summary>
        /// One workflow per preset, in the same order, so workflow i belongs to preset i. A trial
        /// licence gets the sidecar elements of the global settings rather than the preset's.
        /// </summary>
        public static List<WorkFlowCopy> MapToWorkflows(List<Preset.Preset> presets, bool isTrial)
        {
            if (presets == null)
            {
                return new List<WorkFlowCopy>();
            }

            return presets.Select(preset => MapToWorkflow(preset, isTrial)).ToList();
        }

        /// <summary>
        /// Writes the workflow's patterns, folder handling, filters and sidecar elements into the
        /// preset. What the workflow does not hold (description, bundles, review options) stays,
        /// and patterns and lists equal to the preset's keep their form (null or empty). With
        /// <paramref name="storeReviewValues"/> the values of persistent review fields become the
        /// elements' values.
        /// </summary>
        public static void MapToPreset(WorkFlowCopy workFlow, Preset.Preset preset, bool storeReviewValues)
        {
            if (workFlow == null || preset == null)
            {
                return;
            }

            preset.Name = workFlow.Name;
            preset.RenamePattern = KeepIfEqual(preset.RenamePattern, workFlow.RenamePattern);
            preset.FolderPattern = KeepIfEqual(preset.FolderPattern, workFlow.FolderPattern);
            preset.LabelPattern = KeepIfEqual(preset.LabelPattern, workFlow.LabelPattern);
            preset.SourceCounter = workFlow.Incrementer;

            if (workFlow.IgnoreFoldersType != ToIgnoreFoldersType(preset))
            {
                preset.FlattenFolders = workFlow.IgnoreFoldersType == IgnoreFoldersType.FlattenFolders;
                preset.IgnoreEmptyFolders = workFlow.IgnoreFoldersType == IgnoreFoldersType.IgnoreEmptyFolders;
            }

            FilterRuleExtension[] extensionRules = (workFlow.FilterRules ?? new IFilterRule[0]).OfType<FilterRuleExtension>().ToArray();
            string[] excluded = extensionRules.Where(rule => rule.ComparisonType == FilterRuleComparisonType.NOT_EQUALS).SelectMany(rule => rule.Extensions ?? new string[0]).ToArray();
            string[] included = extensionRules.Where(rule => rule.ComparisonType == FilterRuleComparisonType.EQUALS).SelectMany(rule => rule.Extensions ?? new string[0]).ToArray();
            preset.DoNotCopyFiles = KeepIfEqual(preset.DoNotCopyFiles, excluded);
            preset.CopyOnlyfiles = KeepIfEqual(preset.CopyOnlyfiles, included.Length > 0 ? included : null);

            preset.IconikSidecarElements = KeepIfEqual(preset.IconikSidecarElements, workFlow.IconikParameters);
            preset.IconikSidecarDestinations = KeepIfEqual(preset.IconikSidecarDestinations, workFlow.IconikSidecarDestinations);
            preset.IconikSidecarExtensions = KeepIfEqual(preset.IconikSidecarExtensions, workFlow.IconikSidecarExtensions);

            if (storeReviewValues)
            {
                StoreReviewValues(workFlow.SourceReview, preset.SourceReviewElements);
                StoreReviewValues(workFlow.ClipReview, preset.ClipReviewElements);
            }
        }

        private static WorkFlowCopy MapToWorkflow(Preset.Preset preset, bool isTrial)
        {
            if (preset == null)
            {
                return null;
            }

            return new WorkFlowCopy
            {
                Name = preset.Name,
                Pro = !isTrial,
                FolderPattern = CleanupPattern(preset.FolderPattern),
                RenamePattern = CleanupPattern(preset.RenamePattern),
                LabelPattern = CleanupPattern(preset.LabelPattern),
                Incrementer = preset.SourceCounter,
                IgnoreFoldersType = ToIgnoreFoldersType(preset),
                FilterRules = ToFilterRules(preset.DoNotCopyFiles, preset.CopyOnlyfiles),
                BlackListFilter = CreateBlackListFilter(preset.IgnoreBundles),
                IconikParameters = preset.IconikSidecarElements?.ToArray() ?? new string[0],
                IconikSidecarDestinations = preset.IconikSidecarDestinations?.ToArray(),
                IconikSidecarExtensions = preset.IconikSidecarExtensions?.ToArray(),
                SourceReview = ToReviewCollection(preset.SourceReviewElements),
                ClipReview = ToReviewCollection(preset.ClipReviewElements)
            };
        }

        /// <summary>
        /// Flattening wins when a preset asks for both.
        /// </summary>
        private static IgnoreFoldersType ToIgnoreFoldersType(Preset.Preset preset)
        {
            if (preset.FlattenFolders)
            {
                return IgnoreFoldersType.FlattenFolders;
            }

            return preset.IgnoreEmptyFolders ? IgnoreFoldersType.IgnoreEmptyFolders : IgnoreFoldersType.None;
        }

        /// <summary>
        /// One rule that leaves out the "do not copy" extensions and one that lets only the
        /// "copy only" extensions pass; a file must pass both.
        /// </summary>
        internal static IFilterRule[] ToFilterRules(string[] doNotCopyFiles, string[] copyOnlyFiles)
        {
            List<IFilterRule> rules = new List<IFilterRule>();

            string[] excluded = (doNotCopyFiles ?? new string[0]).Where(extension => !string.IsNullOrWhiteSpace(extension)).ToArray();
            if (excluded.Length > 0)
            {
                rules.Add(new FilterRuleExtension { ComparisonType = FilterRuleComparisonType.NOT_EQUALS, Extensions = excluded });
            }

            string[] included = (copyOnlyFiles ?? new string[0]).Where(extension => !string.IsNullOrWhiteSpace(extension)).ToArray();
            if (included.Length > 0)
            {
                rules.Add(new FilterRuleExtension { ComparisonType = FilterRuleComparisonType.EQUALS, Extensions = included });
            }

            return rules.ToArray();
        }

        /// <summary>
        /// The system items plus the preset's bundles: an array of names such as "*.fcpbundle",
        /// matched at the end of file and folder names. Any other form of bundles adds nothing.
        /// </summary>
        internal static IReadOnlyList<IBlackList> CreateBlackListFilter(object ignoreBundles)
        {
            List<IBlackList> blackList = new List<IBlackList>();
            blackList.AddRange(m_SystemFolderNames.Select(name => new FolderName(name)));
            blackList.AddRange(m_SystemFileNames.Select(name => new FileName(name)));

            IEnumerable<string> bundles = ignoreBundles is JArray array
                ? array.Where(token => token.Type == JTokenType.String).Select(token => (string)token)
                : ignoreBundles as IEnumerable<string>;

            if (bundles != null)
            {
                // A name of only asterisks would match every item, so it is skipped.
                blackList.AddRange(bundles.Where(bundle => !string.IsNullOrWhiteSpace(bundle?.TrimStart('*'))).Select(bundle => new WildCardEnd(bundle.Trim())));
            }

            return blackList;
        }

        /// <summary>
        /// Each element becomes a field whose variable is its name in braces, e.g. "Camera" gives
        /// "{Camera}". Without elements there is no review (null).
        /// </summary>
        private static ReviewCollection ToReviewCollection(ReviewElement[] elements)
        {
            if (elements == null || elements.Length == 0)
            {
                return null;
            }

            ReviewCollection reviewCollection = new ReviewCollection();
            foreach (ReviewElement element in elements.Where(element => !string.IsNullOrWhiteSpace(element?.Name)))
            {
                try
                {
                    reviewCollection.Fields.Add(ToReviewField(element));
                }
                catch (Exception e)
                {
                    m_Logger.Error("An exception occurred mapping review element '" + element.Name + "'. Message: " + e.Message);
                }
            }

            return reviewCollection;
        }

        /// <summary>
        /// Auto increment becomes a number starting at the default (1 without one), Boolean a
        /// yes/no, Date a date (today by default), and everything else (plain and multiple choice)
        /// a text whose default is the first option when none is given. A stored value wins over
        /// the default.
        /// </summary>
        private static IReviewField ToReviewField(ReviewElement element)
        {
            ReviewFieldBase field;
            switch (element.Type)
            {
                case ReviewElementType.AutoIncrement:
                    field = new ReviewFieldInteger { AutoIncrement = true, DefaultValue = ParseInteger(element.DefaultValue) ?? 1 };
                    break;
                case ReviewElementType.Boolean:
                    field = new ReviewFieldBoolean { DefaultValue = ParseBoolean(element.DefaultValue) ?? false };
                    break;
                case ReviewElementType.Date:
                    field = new ReviewFieldDateTime { DateEnabled = true, TimeEnabled = false };
                    break;
                default:
                    field = new ReviewFieldString { DefaultValue = element.DefaultValue ?? element.Options?.FirstOrDefault()?.Value };
                    break;
            }

            field.Header = element.Name;
            field.Variable = "{" + element.Name + "}";
            field.Persistent = element.Persistency ?? PersistenceType.NONE;

            object value;
            switch (element.Type)
            {
                case ReviewElementType.AutoIncrement:
                    value = ParseInteger(element.Value);
                    break;
                case ReviewElementType.Boolean:
                    value = ParseBoolean(element.Value);
                    break;
                case ReviewElementType.Date:
                    value = DateTime.TryParse(element.Value, CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime date) ? date : (DateTime?)null;
                    break;
                default:
                    value = element.Value;
                    break;
            }

            // A value that does not read as the field's type counts as no value.
            if (value != null)
            {
                field.SetValue(value);
            }
            else
            {
                field.ResetValue();
            }

            return field;
        }

        private static void StoreReviewValues(ReviewCollection reviewCollection, ReviewElement[] elements)
        {
            if (reviewCollection?.Fields == null || elements == null)
            {
                return;
            }

            foreach (ReviewElement element in elements.Where(element => element != null))
            {
                IReviewField field = reviewCollection.Fields.FirstOrDefault(reviewField => reviewField.Header == element.Name);
                if (field != null && field.Persistent == PersistenceType.PERSISTENT)
                {
                    element.Value = field.ValueToString();
                }
            }
        }

        /// <summary>
        /// Keeps the preset's list when it holds the same entries (null counts as empty), so a
        /// round trip does not turn null into an empty array or the other way.
        /// </summary>
        private static string[] KeepIfEqual(string[] presetValue, string[] workFlowValue)
        {
            if ((presetValue ?? new string[0]).SequenceEqual(workFlowValue ?? new string[0]))
            {
                return presetValue;
            }

            return workFlowValue?.ToArray();
        }

        /// <summary>
        /// Keeps the preset's pattern when both are empty, so null stays null.
        /// </summary>
        private static string KeepIfEqual(string presetValue, string workFlowValue)
        {
            return (presetValue ?? string.Empty) == (workFlowValue ?? string.Empty) ? presetValue : workFlowValue;
        }

        private static int? ParseInteger(string value)
        {
            return int.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out int result) ? result : (int?)null;
        }

        private static bool? ParseBoolean(string value)
        {
            return bool.TryParse(value?.Trim(), out bool result) ? result : (bool?)null;
        }

        #endregion
    }
}
