/*
 * Describes one copied file: its size, dates, source and destination paths, and its hash strings.
 * Empty hash strings are left out of the manifest.
 */
using FenleNex.Win.SharedDependencies.MHL.Interfaces;
using System;

namespace FenleNex.Win.SharedDependencies.MHL
{
    public class FileHashInfo : IHashType
    {
        public long Size { get; set; }
        public DateTime CreationDate { get; set; }
        public DateTime LastModificationDate { get; set; }
        public string FileNameSource { get; set; }
        public string FileNameDestination { get; set; }
        /// <summary>
        /// These three hashes are compared with xxh64 to decide whether that hash is marked
        /// original, verified or failed.
        /// </summary>
        public string CopySourceHash { get; set; }
        public string VerificationSourceHash { get; set; }
        public string HistorySourceHash { get; set; }
        public DateTime HashDate { get; set; }

        // Interface IHashType properties
        public string xxh64 { get; set; }
        public string md5 { get; set; }
        public string sha1 { get; set; }
        public string xxh128 { get; set; }
    }
}
