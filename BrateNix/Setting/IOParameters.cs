/*
 * Input/output tuning parameters held only in this instance's fields, never in the registry, so
 * every new instance starts from the initializers below. GetValue maps a case-insensitive detail
 * to a field and converts it to T; SetValue type-checks the new value and overwrites the field.
 * Neither path raises PropertyChanged.
 */
using System;
using Utilities.Numbers;

namespace BrateNix.Setting
{
    internal class IOParameters : SpecificSettingBase
    {
        #region Private Members

        /// <summary>
        /// Every field below is the default used until SetValue changes it on this same instance.
        /// </summary>
        private bool m_UseAsyncIORead = true;
        private bool m_UseAsyncIOWrite = true;

        private bool m_UseReadCache = true;
        private bool m_UseWriteCache = true;

        /// <summary>
        /// Default buffer size 1048576, which is 1024 × 1024.
        /// </summary>
        private int m_BufferSize = 1048576;

        private bool m_UseAsyncMethods = false;

        private bool m_SetFileLength = false;

        private int m_ThreadConcurrency = 8;

        private bool m_FlushImmediately = false;

        #endregion Private Members

        #region ISetting Methods

        public override T GetValue<T>(string settingDetail)
        {
            if (string.IsNullOrWhiteSpace(settingDetail))
            {
                throw new ArgumentException("The provided string is empty");
            }

            // Details match in any casing, e.g. "bufferSize" and "BUFFERSIZE" both select
            // m_BufferSize.
            switch (settingDetail.ToUpperInvariant())
            {
                case "ASYNCIOREAD":
                    // Convert.ChangeType allows other return types: GetValue<int>("ReadCache")
                    // gives 1 for true, GetValue<string>("BufferSize") gives "1048576".
                    return (T)Convert.ChangeType(m_UseAsyncIORead, typeof(T));
                case "ASYNCIOWRITE":
                    return (T)Convert.ChangeType(m_UseAsyncIOWrite, typeof(T));
                case "READCACHE":
                    return (T)Convert.ChangeType(m_UseReadCache, typeof(T));
                case "WRITECACHE":
                    return (T)Convert.ChangeType(m_UseWriteCache, typeof(T));
                case "BUFFERSIZE":
                    return (T)Convert.ChangeType(m_BufferSize, typeof(T));
                case "ASYNCMETHODS":
                    return (T)Convert.ChangeType(m_UseAsyncMethods, typeof(T));
                case "FILELENGTH":
                    return (T)Convert.ChangeType(m_SetFileLength, typeof(T));
                case "THREADCONCURRENCY":
                    return (T)Convert.ChangeType(m_ThreadConcurrency, typeof(T));
                case "FLUSHIMMEDIATELY":
                    return (T)Convert.ChangeType(m_FlushImmediately, typeof(T));
                default:
                    ThrowArgumentException($"Setting Detail: {settingDetail} does not exists");
                    // Never reached, because ThrowArgumentException always throws.
                    return (T)Convert.ChangeType(string.Empty, typeof(T));
            }
        }

        /// <summary>
        /// Each case validates the type before assigning, so a rejected value leaves the field as
        /// it was.
        /// </summary>
        public override void SetValue<T>(T newValue, string settingDetail)
        {
            if (string.IsNullOrWhiteSpace(settingDetail))
            {
                throw new ArgumentException("The provided string is empty");
            }

            switch (settingDetail.ToUpperInvariant())
            {
                case "ASYNCIOREAD":
                    // Only T of exactly bool passes, so bool? is rejected too; a null bool? fails
                    // the null check first with ArgumentNullException.
                    ValidateIsBoolean(newValue);
                    m_UseAsyncIORead = Convert.ToBoolean(newValue);
                    break;
                case "ASYNCIOWRITE":
                    ValidateIsBoolean(newValue);
                    m_UseAsyncIOWrite = Convert.ToBoolean(newValue);
                    break;
                case "READCACHE":
                    ValidateIsBoolean(newValue);
                    m_UseReadCache = Convert.ToBoolean(newValue);
                    break;
                case "WRITECACHE":
                    ValidateIsBoolean(newValue);
                    m_UseWriteCache = Convert.ToBoolean(newValue);
                    break;
                case "BUFFERSIZE":
                    // Only the type is checked: zero or negative sizes are stored as given.
                    ValidateIsOfType<T>(typeof(int));
                    m_BufferSize = Convert.ToInt32(newValue);
                    break;
                case "ASYNCMETHODS":
                    // These cases check the type with ValidateIsOfType, which gives the same
                    // result as ValidateIsBoolean for a bool argument.
                    ValidateIsOfType<T>(typeof(bool));
                    m_UseAsyncMethods = Convert.ToBoolean(newValue);
                    break;
                case "FILELENGTH":
                    ValidateIsOfType<T>(typeof(bool));
                    m_SetFileLength = Convert.ToBoolean(newValue);
                    break;
                case "THREADCONCURRENCY":
                    // No range check, so any int, including 0, becomes the concurrency value.
                    ValidateIsOfType<T>(typeof(int));
                    m_ThreadConcurrency = Convert.ToInt32(newValue);
                    break;
                case "FLUSHIMMEDIATELY":
                    ValidateIsOfType<T>(typeof(bool));
                    m_FlushImmediately = Convert.ToBoolean(newValue);
                    break;
                default:
                    // Unknown details throw ArgumentException and leave all fields unchanged.
                    ThrowArgumentException($"Setting Detail: {settingDetail} does not exists");
                    break;
            }
        }

        #endregion ISetting Methods
    }
}
