/*
 * Carries the tool, host, authors, location and comment that are copied into a manifest's creator
 * info.
 */
using System;
using System.Collections.Generic;

namespace FenleNex.Win.SharedDependencies.MHL
{
    public class CreatorInfo
    {
        public DateTime CreationDate { get; set; }
        public string HostName { get; set; }
        public Tool Tool { get; set; }
        public List<Author> Authors { get; set; }
        public string Location { get; set; }
        public string Comment { get; set; }

        /// <summary>
        /// Tool and Authors start non-null because the manifest builder reads Tool.Name and
        /// enumerates Authors without checks.
        /// </summary>
        public CreatorInfo()
        {
            Tool = new Tool();
            Authors = new List<Author>();
        }

        public CreatorInfo(string name, string version, string hostName, string location = null, string comment = null) : this()
        {
            // CreationDate is stamped with the current UTC time.
            CreationDate = DateTime.UtcNow;
            Tool.Name = name;
            Tool.Version = version;
            HostName = hostName;
            Location = location;
            Comment = comment;
        }
    }
}
