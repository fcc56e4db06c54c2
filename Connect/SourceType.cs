/*
 * Source kinds, each serialized as its Description string by EnumToEnumDescriptionConverter.
 * UNKNOWN and INTERNAL share "Win_Internal", so that string reads back as UNKNOWN, which comes
 * first.
 */
using System.ComponentModel;
using Utilities.Enums;

namespace Connect
{
    public enum SourceType
    {
        [Description("Win_Internal")]     UNKNOWN,
        [Description("Win_File")]         FILE,
        [Description("Win_Folder")]       FOLDER,
        [Description("Win_Files")]        FILECOLLECTION,
        [Description("Win_Folders")]      FOLDERCOLLECTION,
        [Description("Win_Collection")]   MIXEDCOLLECTION,
        [Description("Win_Startup")]      STARTUP,
        [Description("Win_Internal")]     INTERNAL,
        [Description("Win_Removable")]    REMOVABLE,
        [Description("Win_Network")]      NETWORK,
        [Description("Win_Nas")]          NAS
    }
}
