/*
 * Holds one appcast release: Version is parsed with release letters trimmed and serialized through
 * VersionToStringConverter, while PublicVersion keeps the feed text.
 */
using Newtonsoft.Json;
using Resources.Types;
using System;
using Utilities.Json;

namespace Sparkle
{
    public class VersionInformation
    {
        public DateTime PublishDate { get; set; }

        public string DownloadUrl { get; set; }

        [JsonConverter(typeof(VersionToStringConverter))]
        public Version Version { get; set; }

        public ReleaseTypeEnum ReleaseType { get; set; }

        public string PublicVersion { get; set; }
    }
}
