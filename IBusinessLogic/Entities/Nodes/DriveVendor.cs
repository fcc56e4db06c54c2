namespace IBusinessLogic.Entities.Nodes
{
    /// <summary>
    /// The maker of a drive, where the placement rules treat that maker's drives apart. Read from
    /// the disk model, so it is only known where the disk model is (Windows).
    /// </summary>
    public enum DriveVendor
    {
        /// <summary>
        /// Any drive that is not one of the makers below, or whose disk model is not known.
        /// </summary>
        Unknown = 0,

        /// <summary>
        /// An RDX cartridge drive; the setting "RDX" can drop it into Sources or Destinations.
        /// </summary>
        RDX = 1
    }
}
