/*
 * Gathers app, device, OS, screen, license and identity details into one object whose properties
 * carry Mixpanel names. The constructor reads hardware information, the license and release
 * settings, the Mixpanel identifier and the app version once and stores them. Screen size and
 * region are read fresh on each property get. Library name, library version, City and Country
 * return fixed values.
 */
using System;
using System.Globalization;
using System.Windows;
using Mixpanel;
using Utilities.Hardware;
using Resources.Types;
using BrateNix;

namespace EventLogging.Interfaces.MixPanelMessages
{
  class EventSuperProperties
  {
    [MixpanelName("App Version")]
    public string BuildNumber { get; private set; }

    /// <summary>
    /// The library name and version are constants and are not read from the Mixpanel assembly.
    /// </summary>
    [MixpanelName("Mixpanel Library")]
    public string MixPanelLibrary { get { return "win"; } }

    [MixpanelName("Library Version")]
    public string MixPanelVersion { get { return "4.0.1"; } }

    [MixpanelName("Release Type")]
    public string Release { get; private set; }

    [MixpanelName("OS Version")]
    public string OsVersion { get; private set; }

    [MixpanelName("Model")]
    public string Model { get; private set; }

    [MixpanelName("Device Model")]
    public string DeviceModel { get; private set; }

    [MixpanelName("Manufacturer")]
    public string Manufacturer { get; private set; }

    /// <summary>
    /// VirtualScreenHeight spans all monitors, so two stacked 1080-pixel screens report 2160. The
    /// number is turned into text with the current culture.
    /// </summary>
    [MixpanelName("Screen Height")]
    public string ScreenHeight { get { return SystemParameters.VirtualScreenHeight.ToString(); } }

    [MixpanelName("Screen Width")]
    public string ScreenWidth { get { return SystemParameters.VirtualScreenWidth.ToString(); } }

    [MixpanelName("Wifi")]
    public bool Wifi { get; private set; }

     [MixpanelName("Distinct ID")]
    public string DistinctIdentifier { get; private set; }

    [MixpanelName("Plan")]
    public string LicenseState { get; private set; }

    /// <summary>
    /// City and Country are always empty strings. Region comes from the current Windows region
    /// setting, for example "US".
    /// </summary>
    [MixpanelName("City")]
    public string City { get { return string.Empty; } }

    [MixpanelName("Region")]
    public string Region { get { return RegionInfo.CurrentRegion.Name; } }

    [MixpanelName("Country")]
    public string Country { get { return string.Empty; } }

    public EventSuperProperties()
    {
      var hardwareInfo = SystemInformation.GetHardWareInformation();
      // If no hardware information is returned, Model, DeviceModel and Manufacturer stay null and
      // Wifi stays false. When it is returned, both model properties get the same ModelName.
      if (hardwareInfo != null)
      {
        Model = hardwareInfo.ModelName;
        DeviceModel = hardwareInfo.ModelName;
        Manufacturer = hardwareInfo.Manufacturer;
        Wifi = hardwareInfo.Wifi;
      }

      var licenseState = BrateNix.SettingProvider.Instance.LicenseState;
      LicenseState = ConvertLicenseState(licenseState);

      var releaseType = BrateNix.SettingProvider.Instance.AppReleaseType;
      Release = ConvertReleaseType(releaseType);

      //cut down lenght of guid for pretty logging, watch out for lower case not matching the server!
      var distinctId = BrateNix.SettingProvider.Instance.GetSetting("MixPanel").GetValue<string>("Identifier").Replace("-", string.Empty).ToUpper();
      // Dashes are removed and letters upper-cased, so a stored value "ab-12" becomes "AB12".
      DistinctIdentifier = distinctId;

      //construct the HS version string
      var version = SettingProvider.Instance.ApplicationVersion;
      BuildNumber = version.ToString() ?? "";

      //check if the operating system is a 64 bit version
      if (Environment.Is64BitOperatingSystem)
        OsVersion = string.Format(Environment.OSVersion.VersionString + " 64 bit");
      else
        OsVersion = string.Format(Environment.OSVersion.VersionString + " 32 bit");
    }

    /// <summary>
    /// Maps the four known license states to labels; any other enum value gives "unknown plan".
    /// </summary>
    internal static string ConvertLicenseState(LicenseState LicenseState)
    {
      switch (LicenseState)
      {
        case LicenseState.Trial:
          return "Trial";

        case LicenseState.TrialExpired:
          return "Trial expired";

        case LicenseState.Licensed:
          return "Licensed";

        case LicenseState.LicenseExpired:
          return "License expired";

        default:
          return "unknown plan";
      }
    }

    /// <summary>
    /// Alpha, Beta and Release map to their own names, and any other value maps to "unknown release
    /// type".
    /// </summary>
    internal static string ConvertReleaseType(ReleaseTypeEnum releaseType)
    {
      switch (releaseType)
      {
        case ReleaseTypeEnum.Alpha:
          return "Alpha";

        case ReleaseTypeEnum.Beta:
          return "Beta";

        case ReleaseTypeEnum.Release:
          return "Release";

        default:
          return "unknown release type";
      }
    }
  }
}
