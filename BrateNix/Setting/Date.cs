/*
 * Keeps two date-related values: Current, a day stored as dd-MM-yyyy text, and Offset, a whole
 * number of hours. The getter turns them back into a DateTime and a TimeSpan, and the setter
 * flattens them into text and an integer. DeleteValue removes either one by detail name.
 */
#region

using System;
using System.Globalization;

#endregion

namespace BrateNix.Setting {
    internal class Date : SpecificSettingBase {
        public override T GetValue<T>(string settingDetail) {
            if (string.IsNullOrWhiteSpace(settingDetail))
                throw new ArgumentException("The provided string is empty");
            switch (settingDetail.ToUpper()) {
                case "CURRENT":
                    // Current starts as the present moment, and its time of day is kept so that a
                    // stored day can be combined with it.
                    var actualDate = DateTime.Now;
                    var time = actualDate.TimeOfDay;
                    // Any failure while reading or parsing, such as text not in dd-MM-yyyy form,
                    // is swallowed, and the present moment is returned instead.
                    try {
                        var currentHedgeDate = GetRegistryValueSpecialization(string.Empty, "Current");
                        if (!string.IsNullOrEmpty(currentHedgeDate)) {
                            // The parsed day starts at midnight and has the present time of day
                            // added, so a stored day read at 14:30 comes back as that day at
                            // 14:30.
                            actualDate = DateTime.ParseExact(currentHedgeDate, "dd-MM-yyyy",
                                    CultureInfo.InvariantCulture)
                                .Add(time);
                        }
                    }
                    catch {
                        // ignored
                    }

                    return (T)Convert.ChangeType(actualDate, typeof(T));
                case "OFFSET":
                    // A stored 5 becomes a TimeSpan of five hours; 0 is passed as the default.
                    var offsetHours = GetRegistryValueSpecialization(0, "Offset");
                    return (T)Convert.ChangeType(new TimeSpan(offsetHours, 0, 0), typeof(T));
                default:
                    ThrowArgumentException("Setting Detail: " + settingDetail + " does not exists");
                    return (T)Convert.ChangeType(string.Empty, typeof(T));
            }
        }

        public override void SetValue<T>(T newValue, string settingDetail) {
            if (string.IsNullOrWhiteSpace(settingDetail))
                throw new ArgumentException("The provided string is empty");

            switch (settingDetail.ToUpper()) {
                case "CURRENT":
                    ValidateIsOfType<T>(typeof (DateTime));
                    // Only the day is written; the time of day is dropped and is taken from the
                    // clock again on the next read.
                    SetRegistryKeyValue(((DateTime)(object)newValue).ToString("dd-MM-yyyy"), "Current");
                    break;
                case "OFFSET":
                    ValidateIsOfType<T>(typeof (TimeSpan));
                    // Only the Hours component is stored, so 05:30:00 stores 5 and the minutes are
                    // lost, and whole days are not counted.
                    var timeStamp = TimeSpan.Parse(newValue.ToString());
                    SetRegistryKeyValue(timeStamp.Hours, "Offset");
                    break;
                default:
                    ThrowArgumentException("Setting Detail: " + settingDetail + " does not exists");
                    break;
            }
        }

        public override void DeleteValue(string settingDetail) {
            if (string.IsNullOrWhiteSpace(settingDetail))
                throw new ArgumentException("The provided string is empty");

            switch (settingDetail.ToUpper()) {
                case "CURRENT":
                    DeleteRegistryKeyValue("Current");
                    break;
                case "OFFSET":
                    DeleteRegistryKeyValue("Offset");
                    break;
                default:
                    ThrowArgumentException("Setting Detail: " + settingDetail + " does not exists");
                    break;
            }
        }
    }
}
