/*
 * Loads and saves presets stored as JSON ".hedge" files. LoadPresets either reads every .hedge
 * file in a folder or deserializes one file directly; loading a folder file checks the version of
 * its first entry, converts version-0 content into current presets and writes it back, then fills
 * in defaults. A lone placeholder file named CreateFirstPreset.hedge is replaced by a starter
 * preset built from application settings. SavePresets groups presets by FileName and writes each
 * group to its own file in the Presets folder, so the FileName set while loading decides where a
 * preset is saved.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using log4net;
using LongPath;
using Newtonsoft.Json;
using Utilities.Collection;
using Utilities.FileSystem;
using IBusinessLogic.Entities.Filter;
using IBusinessLogic.Entities.Review;
using Resources.Types;
using Utilities.FileSystem.FilterPattern;

namespace IBusinessLogic.Entities.Preset
{
    public static class PresetHelper
    {
        private static readonly ILog m_Logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public static List<Preset> LoadPresets(string path)
        {
            try
            {
                if (FileFolderHelper.IsFolder(path))
                {
                    string[] fileNames;
                    string[] invalidPaths;
                    string exceptionMessage;
                    // Collects the .hedge files in the folder; the invalid paths and exception
                    // message it reports are not used here.
                    FileFolderHelper.GetFilesFromDirectory(path, out fileNames, out invalidPaths, out exceptionMessage, false,
                                                           "*.hedge");
                    // When the placeholder is the only file, a starter preset file is written and
                    // its path takes the placeholder's place, so the new preset is loaded in this
                    // same pass.
                    if (fileNames.Length == 1 && Path.GetFileName(fileNames[0]).Equals("CreateFirstPreset.hedge"))
                    {
                        fileNames[0] = CreateMyFirstTemplate();
                    }
                    List<Preset> presets = new List<Preset>();

                    foreach (string fileName in fileNames)
                    {
                        try
                        {
                            List<Preset> presetsInFile =
                                PresetHelper.GetPresetsFromFile(fileName);

                            // Within one file, presets sharing a Name collapse to the first one;
                            // same-named presets from different files are all kept.
                            presets.AddRange(presetsInFile
                                                 .GroupBy(pta => pta.Name)
                                                 .Select(group => group.First()));
                        }
                        catch (Exception e)
                        {
                            // A file that fails to read or parse is logged and skipped, and the
                            // remaining files still load.
                            m_Logger.Error("An exception occurred in Loading Preset file '" + fileName + "'. " +
                                           "Message: " + e.Message);
                        }
                    }
                    return presets.OrderBy(preset => preset.Name).ToList();
                }
                
                // A single file is deserialized as is, without the version conversion, default
                // filling and name deduplication applied to folder contents.
                if(File.Exists(path))
                {
                    return JsonConvert.DeserializeObject<List<Preset>>(File.ReadAllText(path));
                }

                m_Logger.Error("Preset file '" + path + "' does not exist.");
                return new List<Preset>();

            }
            catch (Exception e)
            {
                // Any failure, including a failed folder listing, yields an empty list instead of
                // an exception.
                m_Logger.Error("An exception occurred in LoadPresets. Message: " + e.Message);
                return new List<Preset>();
            }
        }

        private static List<Preset> GetPresetsFromFile(string fileName)
        {
            string fileContent = File.ReadAllText(fileName);

            double version = PresetHelper.GetPresetVersion(fileContent);

            List<Preset> presetsToAdd = null;
            bool updateDeprecated = false;
            // A version above 0 is read as the current format; anything else is read as the
            // deprecated layout and converted.
            if (version > 0)
            {
                presetsToAdd = JsonConvert.DeserializeObject<List<Preset>>(fileContent);
            }
            else
            {
                List<Preset_V0> deprPresets = JsonConvert.DeserializeObject<List<Preset_V0>>(fileContent);
                presetsToAdd = PresetHelper.UpdateDeprecatedPresets(deprPresets);
                updateDeprecated = true;
            }
            int number = 0;
            presetsToAdd.ForEach(pta =>
            {
                pta.FileName = Path.GetFileName(fileName);
                // Unnamed presets take the file name, plus a counter when the file holds several
                // presets; the counter advances only for unnamed ones. For "Shoot.hedge" with two
                // unnamed presets this gives "Shoot - 0" and "Shoot - 1", while a single unnamed
                // preset gets just "Shoot".
                pta.Name = pta.Name ?? Path.GetFileNameWithoutExtension(fileName) +
                           (presetsToAdd.Count <= 1 ? "" : " - " + number++);

                HandleFileFilters(pta);

                // Null becomes an empty array and null or empty patterns are dropped.
                pta.SanatizePatterns =
                    pta.SanatizePatterns == null
                        ? new string[0]
                        : pta.SanatizePatterns.Where(pattern => !string.IsNullOrEmpty(pattern)).ToArray();

                // A missing source counter defaults to "001".
                pta.SourceCounter = pta.SourceCounter ?? 1.ToString("D3");
            });
            if (updateDeprecated)
            {
                // Converted presets are written back under the same file name in the Presets
                // folder, so later loads read the current format.
                PresetHelper.SavePresets(presetsToAdd, Path.GetFileName(fileName));
            }
            return presetsToAdd;
        }

        /// <summary>
        /// Normalizes the two file filters. When both are null, or both are empty, DoNotCopyFiles
        /// becomes empty and CopyOnlyfiles null. Otherwise blank entries are removed from
        /// DoNotCopyFiles if it has entries, else from CopyOnlyfiles, so only one list is cleaned
        /// and a non-empty DoNotCopyFiles takes precedence.
        /// </summary>
        private static void HandleFileFilters(Preset preset)
        {
            if ((preset.DoNotCopyFiles==null && preset.CopyOnlyfiles==null) ||
                (preset.DoNotCopyFiles!=null &&
                 preset.DoNotCopyFiles.Length == 0 &&
                 preset.CopyOnlyfiles!=null &&
                 preset.CopyOnlyfiles.Length == 0))
            {
                preset.DoNotCopyFiles = new string[0];
                preset.CopyOnlyfiles = null;
            }
            else
            {
                if (preset.DoNotCopyFiles != null && preset.DoNotCopyFiles.Length > 0)
                {
                    preset.DoNotCopyFiles =
                        preset.DoNotCopyFiles.Where(ext => !string.IsNullOrEmpty(ext)).ToArray();
                }
                else if (preset.CopyOnlyfiles != null && preset.CopyOnlyfiles.Length > 0)
                {
                    preset.CopyOnlyfiles = preset.CopyOnlyfiles.Where(ext => !string.IsNullOrEmpty(ext)).ToArray();
                }
            }
        }

        private static double GetPresetVersion(string json)
        {
            // Only the first entry's Version is read, parsed with the invariant culture so "1.0"
            // becomes 1.0 whatever the machine locale; an empty array throws, and the caller then
            // skips the file.
            return Convert.ToDouble(
                    JsonConvert.DeserializeObject<List<PresetVersion>>(json)[0].Version, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Maps each version-0 preset field for field onto a current Preset stamped with version
        /// "1.0"; the old sidecar parameter names become IconikSidecarElements.
        /// </summary>
        private static List<Preset> UpdateDeprecatedPresets(List<Preset_V0> deprecatedPresets)
        {
            List<Preset> presets = new List<Preset>();
            foreach (Preset_V0 deprecatedPreset in deprecatedPresets)
            {
                Preset preset = new Preset()
                                    {
                                        Version = "1.0",
                                        Name = deprecatedPreset.Name,
                                        Description = deprecatedPreset.Description,
                                        DoNotCopyFiles = deprecatedPreset.DoNotCopyFiles,
                                        CopyOnlyfiles = deprecatedPreset.CopyOnlyfiles,
                                        RenamePattern = deprecatedPreset.RenamePattern,
                                        FolderPattern = deprecatedPreset.FolderPattern,
                                        LabelPattern = deprecatedPreset.LabelPattern,
                                        SourceCounter = deprecatedPreset.SourceCounter,
                                        FlattenFolders = deprecatedPreset.FlattenFolders,
                                        IgnoreEmptyFolders = deprecatedPreset.IgnoreEmptyFolders,
                                        IgnoreBundles = deprecatedPreset.IgnoreBundles,
                                        IconikSidecarElements = deprecatedPreset.IconikSidecarParameterNames,
                                        SanatizePatterns = new string[0]
                                    };
                if (deprecatedPreset.SourceReviewParameters != null && deprecatedPreset.SourceReviewParameters.Length > 0)
                {
                    // Each source review parameter becomes a review element at the same index,
                    // kept in step by the counter i.
                    preset.SourceReviewElements = new ReviewElement[deprecatedPreset.SourceReviewParameters.Length];
                    int i = 0;
                    deprecatedPreset.SourceReviewParameters.ToList().ForEach(srp =>
                    {
                        preset.SourceReviewElements[i] = new ReviewElement()
                                                             {
                                                                 Name = srp.ParameterName,
                                                                 Value = srp.Value,
                                                                 DefaultValue = srp.DefaultValue,
                                                                 AutoIncrement = srp.AutoIncrement
                                                             };

                        // The element type is chosen in priority order: AutoIncrement set to true
                        // gives AutoIncrement; a default of "true" or "false" in any case gives
                        // Boolean; a default of "{date}" gives Date; any option labels give Multi,
                        // with each label used as both name and value; otherwise Type is left
                        // unset. A default of "False" with option labels therefore becomes Boolean
                        // and its options are not copied.
                        if (srp.AutoIncrement != null && (bool) srp.AutoIncrement)
                        {
                            preset.SourceReviewElements[i].Type = ReviewElementType.AutoIncrement;
                        }
                        else if (srp.DefaultValue != null && srp.DefaultValue.ToLowerInvariant().In("true", "false"))
                        {
                            preset.SourceReviewElements[i].Type = ReviewElementType.Boolean;
                        }
                        else if (srp.DefaultValue != null && srp.DefaultValue.ToLowerInvariant() == "{date}")
                        {
                            preset.SourceReviewElements[i].Type = ReviewElementType.Date;
                        }
                        else if (srp.OptionLabels != null && srp.OptionLabels.Length > 0)
                        {
                            preset.SourceReviewElements[i].Type = ReviewElementType.Multi;
                            preset.SourceReviewElements[i].Options =
                                srp.OptionLabels.ToList().Select(option => new ReviewOption
                                                                               {
                                                                                   Name = option,
                                                                                   Value = option
                                                                               }).ToArray();
                        }

                        i++;
                    });

                }
                presets.Add(preset);
            }

            return presets;
        }

        private static string CreateMyFirstTemplate()
        {
            // Builds a starter preset from the current folder, rename, filter, counter and label
            // settings, saves it, removes the placeholder and returns the new file's path.
            string folderPattern = BrateNix.SettingProvider.Instance.GetSetting("FolderFormat")
                .GetValue<string>("Pattern");
            string renamePattern = BrateNix.SettingProvider.Instance.GetSetting("Rename")
                .GetValue<string>("Pattern");
            string filter = BrateNix.SettingProvider.Instance.GetSetting("Filter").GetValue<string>("Rules");
            string incrementer = BrateNix.SettingProvider.Instance.GetSetting("FolderFormat")
                .GetValue<string>("Incrementer");

            string labelPattern = BrateNix.SettingProvider.Instance.GetSetting("Label")
                .GetValue<string>("Pattern");

            List<Preset> presets = new List<Preset>
                                       {
                                           new Preset()
                                               {
                                                   Name = "My First Preset",
                                                   FileName = "My First Preset.hedge",
                                                   FolderPattern = folderPattern,
                                                   RenamePattern = renamePattern,
                                                   SourceCounter = incrementer,
                                                   DoNotCopyFiles =
                                                       filter.JsonToFilterRules().ToExtensionsArray(),
                                                   LabelPattern = labelPattern,
                                                   SanatizePatterns = new string[0]
                                               }
                                       };

            PresetHelper.SavePresets(presets);

            try
            {
                // A failed delete is ignored; the returned path points to the new file either way.
                File.Delete(Path.Combine(BrateNix.SettingProvider.Instance.HedgeApplicationDataFolder, "Presets",
                                         "CreateFirstPreset.hedge"));
            }
            catch{}

            return Path.Combine(BrateNix.SettingProvider.Instance.HedgeApplicationDataFolder, "Presets",
                                                    "My First Preset.hedge");
        }

        public static void SavePresets(List<Preset> presets, string fileName = null)
        {
            try
            {
                FileFolderHelper.CreateFolderIfNotExists(Path.Combine(BrateNix.SettingProvider.Instance.HedgeApplicationDataFolder, "Presets"));

                // Presets without a FileName are never saved. When fileName is given, only the
                // group whose FileName equals it exactly is written.
                presets.Where(p=> !string.IsNullOrEmpty(p.FileName)).GroupBy(p => p.FileName).ToList().ForEach(group =>
                {
                    if (string.IsNullOrEmpty(fileName) || group.First().FileName.Equals(fileName))
                    {
                        // Path.GetFileName drops any directory part, so every file is written into
                        // the Presets folder.
                        using (System.IO.FileStream fs = new System.IO.FileStream(Path.Combine(BrateNix.SettingProvider.Instance.HedgeApplicationDataFolder,
                                "Presets", Path.GetFileName(group.First().FileName)), System.IO.FileMode.OpenOrCreate))
                        using (System.IO.TextWriter tw = new System.IO.StreamWriter(fs))
                        {
                            tw.WriteLine(JsonConvert.SerializeObject(group, Formatting.Indented));
                            // OpenOrCreate keeps an existing file's length, so cutting the file at
                            // the current position removes leftover bytes from a longer earlier
                            // version.
                            fs.SetLength(fs.Position);
                        }
                    }
                });
            }
            catch (Exception e)
            {
                // Errors are only logged, so a caller cannot tell that a save failed.
                m_Logger.Error("An exception occurred in SavePresets. Message: " + e.Message);
            }
            
        }
    }
}
