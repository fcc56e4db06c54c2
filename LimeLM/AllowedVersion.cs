using System;
using Newtonsoft.Json;
using Sparkle;
using Utilities.Json;

namespace LimeLM
{
    /// <summary>
    /// The versions a licence allows, worked out from the update feed at an online check and saved with
    /// the licence.
    /// </summary>
    public class AllowedVersion
    {
        /// <summary>
        /// The version the licence was last checked online with.
        /// </summary>
        [JsonConverter(typeof(VersionToStringConverter))]
        public Version LicenseVersion { get; set; }

        /// <summary>
        /// The newest published version; null when the feed gave none.
        /// </summary>
        public VersionInformation LatestVersion { get; set; }

        /// <summary>
        /// The newest release the paid updates cover; null when the feed gave none.
        /// </summary>
        public VersionInformation RollbackVersion { get; set; }
    }
}
