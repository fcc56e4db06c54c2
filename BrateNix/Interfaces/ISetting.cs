/*
 * Contract for the settings collection: a license state, the list of individual settings, and
 * lookup of one setting by name.
 */
using Resources.Types;
using System.Collections.Generic;

namespace BrateNix.Interfaces
{
    public interface ISetting
    {
        Resources.Types.LicenseState LicenseState { get; set; }

        IReadOnlyList<ISpecificSetting> BrateNix { get; }

        ISpecificSetting GetSetting(string settingName);
    }
}
