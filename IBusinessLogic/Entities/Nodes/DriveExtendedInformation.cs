namespace IBusinessLogic.Entities.Nodes
{
    /// <summary>
    /// What a drive tells about its volume and the disk under it, for logs and analytics. None of
    /// the values is ever null: what is not known is an empty string.
    /// </summary>
    public class DriveExtendedInformation
    {
        #region Constructors
        /// <summary>
        /// Takes the three values as read; a null becomes an empty string.
        /// </summary>
        /// <param name="fileSystem">The file system of the volume, such as "NTFS" or "exFAT".</param>
        /// <param name="diskModel">The model of the physical disk the volume is on.</param>
        /// <param name="diskInterface">The interface the physical disk is attached through, such as "USB".</param>
        public DriveExtendedInformation(string fileSystem, string diskModel, string diskInterface)
        {
            FileSystem = fileSystem ?? string.Empty;
            DiskModel = diskModel ?? string.Empty;
            DiskInterface = diskInterface ?? string.Empty;
        }
        #endregion

        #region Properties
        /// <summary>
        /// Gets the file system of the volume ("NTFS", "exFAT", "HFS+", ...), or an empty string.
        /// </summary>
        public string FileSystem { get; }

        /// <summary>
        /// Gets the model of the physical disk (Windows only), or an empty string.
        /// </summary>
        public string DiskModel { get; }

        /// <summary>
        /// Gets the interface of the physical disk ("USB", "SCSI", "IDE", "1394"; Windows only), or
        /// an empty string.
        /// </summary>
        public string DiskInterface { get; }
        #endregion
    }
}
