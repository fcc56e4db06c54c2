using log4net;
using System;
using System.Linq;
using System.Reflection;
using Localization;
using Microsoft.Win32;

namespace ExplorerExtension
{
    public static class RegistryManager
    {
        static private readonly ILog m_Logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        static private readonly string[] paths =
        {
            @"SOFTWARE\Classes\*\shell\",
            @"SOFTWARE\Classes\Directory\Background\shell\",
            @"SOFTWARE\Classes\Directory\shell\"
        };

        static private readonly string[] commands =
        {
            Hedge.ContextCopyToClipboard,
            Hedge.ContextPasteFromClipboard,
            Hedge.ContextSetAsSource,
            Hedge.ContextSetAsDestination
        };

        public static void Install()
        {
            try
            {
                string[] arguments = { @" ""hedge://copyToClipboard?path=""%v""""&showHedge=False", @" ""hedge://pasteFromClipboard?path=""%v""""", @" ""hedge://setContextSource?path=""%v""""", @" ""hedge://setDestination?path=""%v""""" };
                string filePath = @"""" + (string)Registry.CurrentUser.OpenSubKey(@"SOFTWARE\Hedge").GetValue("InstallationPath") + @"Hedge.exe""";

                for (int i = 0; i < paths.Length; i++)
                {
                    var rootKey = Registry.CurrentUser.OpenSubKey(paths[i], true);
                    if (rootKey == null)
                        rootKey = Registry.CurrentUser.CreateSubKey(paths[i]);
                    using (rootKey)
                    {
                        RegistryKey subkey = null;
                        if (paths[i].Contains('*'))
                        {
                            var key = @"Copy ";
                            rootKey.CreateSubKey(key);
                            subkey = rootKey.OpenSubKey(key, true);
                            subkey.SetValue("MultiSelectmodel", @"Player");
                            subkey.SetValue("Icon", filePath + ",0");
                            subkey.SetValue("SeparatorBefore", "");
                            subkey.SetValue("Position", "Bottom");
                            subkey.CreateSubKey("command").SetValue("", filePath + @" ""hedge://copyToClipboard?path=""%v""""&showHedge=False");

                            key = Hedge.ContextSetAsSource;
                            rootKey.CreateSubKey(key);
                            subkey = rootKey.OpenSubKey(key, true);
                            subkey.SetValue("MultiSelectmodel", @"Player");
                            subkey.SetValue("Icon", filePath + ",0");
                            subkey.SetValue("SeparatorAfter", "");
                            subkey.SetValue("Position", "Bottom");
                            subkey.CreateSubKey("command").SetValue("", filePath + @" ""hedge://setContextSource?path=""%v""");
                        }
                        else
                        {
                            for (int j = 0; j < commands.Length; j++)
                            {
                                var key = commands[j];
                                rootKey.CreateSubKey(key);
                                subkey = rootKey.OpenSubKey(key, true);
                                subkey.SetValue("Icon", filePath + ",0");

                                if (commands[j] == Hedge.ContextSetAsSource || commands[j] == Hedge.ContextCopyToClipboard)
                                {
                                    subkey.SetValue("MultiSelectmodel", @"Player");
                                }
                                if (commands[j] == Hedge.ContextCopyToClipboard)
                                    subkey.SetValue("SeparatorBefore", "");
                                if (commands[j] == Hedge.ContextSetAsSource)
                                {
                                    subkey.SetValue("SeparatorAfter", "");
                                }
                                else if (!paths[i].Contains("Background"))
                                {
                                    if (commands[j] == Hedge.ContextCopyToClipboard)
                                        subkey.SetValue("MultiSelectmodel", @"Player");
                                    else
                                        subkey.SetValue("MultiSelectModel", @"Single");
                                }

                                subkey.SetValue("Position", "Bottom");
                                subkey.CreateSubKey("command").SetValue("", filePath + arguments[j]);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                m_Logger.Error("Exception occured while enabling the Explorer Extension. Error: " + ex.Message);
            }
        }

        public static void Uninstall()
        {
            try
            {
                for (int i = 0; i < paths.Length; i++)
                {
                    using (var rootKey = Registry.CurrentUser.OpenSubKey(paths[i], true))
                    {
                        if (paths[i].Contains('*'))
                        {
                            rootKey.DeleteSubKeyTree("Set As Source");
                            rootKey.DeleteSubKeyTree("Copy ");
                        }
                        else
                        {
                            for (int j = 0; j < commands.Length; j++)
                                rootKey.DeleteSubKeyTree(commands[j]);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                m_Logger.Error("Exception occured while disbaling the Explorer Extension. Error: " + ex.Message);
            }
        }
    }
}
