/*
 * Describes a newly seen disk or volume as a Mixpanel event, with its size, free space, mount
 * time, names, root path, visibility, protocol, volume kind and whether it is allowed. Every
 * reported name carries a "DiskAdded_" prefix.
 */
using System;
using Mixpanel;
using BrateNix.Interfaces;
using BrateNix;

namespace EventLogging.Interfaces.MixPanelMessages
{
  class DiskAdded : MessageBase
  {

    [MixpanelName("DiskAdded_allowed")]
    public bool Allowed { get; set; }

    [MixpanelName("DiskAdded_diskSize")]
    public double DiskSize { get; set; }

    [MixpanelName("DiskAdded_availableDiskSpace")]
    public double AvailableDiskSpace { get; set; }

    /// <summary>
    /// MountedAt is stored exactly as the caller sets it; nothing here converts it to local time or
    /// UTC.
    /// </summary>
    [MixpanelName("DiskAdded_mountedAt")]
    public DateTime MountedAt { get; set; }

    [MixpanelName("DiskAdded_deviceName")]
    public string DeviceName { get; set; }

    [MixpanelName("DiskAdded_title")]
    public string Title { get; set; }

    [MixpanelName("DiskAdded_rootFilePath")]
    public string RootFilePath { get; set; }

    [MixpanelName("DiskAdded_hidden")]
    public bool Hidden { get; set; }

    [MixpanelName("DiskAdded_protocolName")]
    public string ProtocolName { get; set; }

    [MixpanelName("DiskAdded_volumeKind")]
    public string VolumeKind { get; set; }

    [MixpanelName("DiskAdded_modelName")]
    public string ModelName { get; set; }
  }
}
