using System;

namespace EventLogging.Interfaces
{
  /// <summary>
  /// A disk as the analytics report it when it is mounted or removed. A removed disk carries only its
  /// title and root path.
  /// </summary>
  public class DiskInformation
  {
    public bool Allowed { get; set; }

    /// <summary>
    /// Free space in bytes.
    /// </summary>
    public double AvailableDiskSpace { get; set; }

    /// <summary>
    /// Capacity in bytes.
    /// </summary>
    public double DiskSize { get; set; }

    public DateTime MountedAt { get; set; }

    public string DeviceName { get; set; }

    /// <summary>
    /// The volume label.
    /// </summary>
    public string Title { get; set; }

    public string RootFilePath { get; set; }

    public bool Hidden { get; set; }

    /// <summary>
    /// The interface the disk is connected through, such as USB or SCSI.
    /// </summary>
    public string ProtocolName { get; set; }

    /// <summary>
    /// The file system.
    /// </summary>
    public string VolumeKind { get; set; }

    public string ModelName { get; set; }
  }
}
