/*
 * Read-only setting that reports a release type fixed in code; it never touches the registry.
 */
using Microsoft.Win32;
using Resources.Types;
using System;

namespace BrateNix.Setting
{
    internal class ReleaseType : SpecificSettingBase
    {
        /// <summary>
        /// Always Official: readonly, and no code path assigns it.
        /// </summary>
        private readonly ReleaseTypeEnum m_ReleaseType = ReleaseTypeEnum.Official;

        private void ThrowNotSupportedException()
        {
            throw new NotSupportedException(string.Format("This setting does not support ReleaseTypeEnum: {0}", m_ReleaseType));
        }

        /// <summary>
        /// The fixed release type, or its name when a string is asked.
        /// </summary>
        public override T GetValue<T>()
        {
            // Example: GetValue<string>() returns "Official".
            if (typeof(T) == typeof(string))
            {
                return (T)(object)m_ReleaseType.ToString();
            }

            // Any T other than string or ReleaseTypeEnum ends in NotSupportedException.
            if (typeof(T) != typeof(ReleaseTypeEnum))
            {
                ThrowNotSupportedException();
            }

            return (T)(object)m_ReleaseType;
        }

        public override void SetValue<T>(T beta)
        {
            throw new NotImplementedException("This type can only be set hard coded");
        }
    }
}
