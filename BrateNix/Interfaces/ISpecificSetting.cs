/*
 * Contract for one named setting with typed get, set and delete, each optionally narrowed by a
 * detail string, plus change notification.
 */
using System.ComponentModel;

namespace BrateNix.Interfaces
{
    public interface ISpecificSetting : INotifyPropertyChanged
    {
        string SettingName { get; }

        T GetValue<T>();

        T GetValue<T>(string settingDetail);

        void SetValue<T>(T newValue);

        void SetValue<T>(T newValue, string settingDetail);

        void DeleteValue();

        void DeleteValue(string settingDetail);
    }
}
