using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using BrateNix;
using EventLogging.Interfaces;
using log4net;
using Mixpanel;
using Messages = EventLogging.Interfaces.MixPanelMessages;

namespace EventLogging
{
  /// <summary>
  /// Turns what the program reports (disks, copies, verifications) into the MixPanel messages and hands them,
  /// with the super properties, to the Mixpanel client. The event name is the message's class name. Nothing
  /// here throws to the caller: a message that cannot be built or handed over is logged and dropped.
  /// </summary>
  public class EventLogsProvider
  {
    private static readonly ILog m_Logger = LogManager.GetLogger(typeof(EventLogsProvider));
    private static readonly object m_InstanceLock = new object();
    private static EventLogsProvider m_Instance;

    /// <summary>
    /// The names reported for the organize values, in the order FileCopyInformation takes them.
    /// </summary>
    private static readonly string[] m_OrganizeNames = { "File Filter", "Renaming", "Folder Format" };

    private readonly object m_Lock = new object();
    private MixpanelClient m_Client;
    private Messages.EventSuperProperties m_SuperProperties;

    private EventLogsProvider()
    {
    }

    public static EventLogsProvider Instance
    {
      get
      {
        lock (m_InstanceLock)
        {
          if (m_Instance == null)
          {
            m_Instance = new EventLogsProvider();
          }
          return m_Instance;
        }
      }
    }

    /// <summary>
    /// Sends DiskAdded for a disk that was mounted.
    /// </summary>
    public void DiskAdded(DiskInformation diskInformation)
    {
      Send(() => new Messages.DiskAdded
      {
        Allowed = diskInformation.Allowed,
        DiskSize = diskInformation.DiskSize,
        AvailableDiskSpace = diskInformation.AvailableDiskSpace,
        MountedAt = diskInformation.MountedAt,
        DeviceName = diskInformation.DeviceName,
        Title = diskInformation.Title,
        RootFilePath = diskInformation.RootFilePath,
        Hidden = diskInformation.Hidden,
        ProtocolName = diskInformation.ProtocolName,
        VolumeKind = diskInformation.VolumeKind,
        ModelName = diskInformation.ModelName
      });
    }

    /// <summary>
    /// Sends DiskRemoved with the title and root path of a disk that went away.
    /// </summary>
    public void DiskRemoved(DiskInformation diskInformation)
    {
      Send(() => new Messages.DiskRemoved
      {
        Title = diskInformation.Title,
        RootFilePath = diskInformation.RootFilePath
      });
    }

    /// <summary>
    /// Sends CopyOperationCompleted for a copy that ended; FileCopyInformation calls it when its final state
    /// is set.
    /// </summary>
    public void CopyOperationCompleted(FileCopyInformation fileCopyInformation)
    {
      Send(() => new Messages.CopyOperationCompleted
      {
        StartedAt = fileCopyInformation.Started,
        CompletedAt = fileCopyInformation.Completed,
        State = Messages.CopyOperationCompleted.ConvertState(fileCopyInformation.FinalState),
        BytesCopied = fileCopyInformation.BytesCopied,
        BytesSkipped = fileCopyInformation.BytesSkipped,
        FileAmount = fileCopyInformation.FileAmount,
        FilesSkipped = fileCopyInformation.FilesSkipped,
        FileExtensions = string.Join(", ", fileCopyInformation.FileExtensions),
        FailedFiles = string.Join(", ", fileCopyInformation.FailedFiles.Select(failed => $"{failed.Key} ({failed.Value})")),
        SourceModelName = fileCopyInformation.SourceModelName,
        SourceProtocolName = fileCopyInformation.SourceProtocolName,
        SourceFileSystem = fileCopyInformation.SourceFileSystem,
        DestinationModelName = fileCopyInformation.DestinationModelName,
        DestinationProtocolName = fileCopyInformation.DestinationProtocolName,
        DestinationFileSystem = fileCopyInformation.DestinationFileSystem,
        SecondsRemaining = fileCopyInformation.SecondsRemaining,
        VerifiedProgress = fileCopyInformation.VerifiedProgress,
        OrganizeValues = string.Join(", ", m_OrganizeNames.Where((name, index) => index < fileCopyInformation.OrganizeValues.Length && fileCopyInformation.OrganizeValues[index]))
      });
    }

    /// <summary>
    /// Sends DestinationVerifyAndRepair for a verification and its repairs once both are done;
    /// VerificationAndRepairInformation calls it when its final state is set.
    /// </summary>
    public void DestinationVerifyAndRepair(VerificationAndRepairInformation verificationAndRepairInformation)
    {
      Send(() =>
      {
        var failures = verificationAndRepairInformation.VerificationFailures;
        return new Messages.DestinationVerifyAndRepair
        {
          AmountOfFiles = verificationAndRepairInformation.AmountOfFiles,
          AmountOfUncheckedFiles = verificationAndRepairInformation.UncheckedFiles,
          AmountOfVerifiedFiles = verificationAndRepairInformation.VerifiedFiles,
          AmountOfMissingFiles = verificationAndRepairInformation.MissingFiles,
          AmountOfFailedVerification = failures.Count,
          AmountOfRepairedFiles = verificationAndRepairInformation.RepairedFiles,
          AmountOfNotRepairedFiles = verificationAndRepairInformation.RepairFailures,
          FailedVerificationDescription = string.Join(", ", failures
            .GroupBy(failure => failure.Item1 ?? string.Empty, StringComparer.OrdinalIgnoreCase)
            .OrderBy(group => group.Key, StringComparer.OrdinalIgnoreCase)
            .Select(group => $"{group.Key} ({group.Count()} files, {group.Sum(failure => failure.Item2)} bytes)")),
          StartedAt = verificationAndRepairInformation.Started,
          CompletedAt = verificationAndRepairInformation.Completed,
          State = Messages.DestinationVerifyAndRepair.ConvertState(verificationAndRepairInformation.FinalState)
        };
      });
    }

    /// <summary>
    /// Builds the message, gives it the super properties and hands it to the client, which is made with the
    /// MixPanel token at the first message. The super properties are read once; their screen size and region
    /// are fetched for each message.
    /// </summary>
    private void Send(Func<Messages.MessageBase> buildMessage)
    {
      try
      {
        Messages.MessageBase message = buildMessage();
        string eventName = message.GetType().Name;

        MixpanelClient client;
        Messages.EventSuperProperties superProperties;
        lock (m_Lock)
        {
          if (m_Client == null)
          {
            m_Client = new MixpanelClient(SettingProvider.Instance.GetSetting("MixPanel").GetValue<string>("Token"));
          }
          if (m_SuperProperties == null)
          {
            m_SuperProperties = new Messages.EventSuperProperties();
          }
          client = m_Client;
          superProperties = m_SuperProperties;
        }

        var properties = new Dictionary<string, object>();
        AddProperties(properties, superProperties);
        AddProperties(properties, message);

        client.TrackAsync(eventName, properties).ContinueWith(track =>
        {
          if (track.IsFaulted || track.IsCanceled || !track.Result)
          {
            m_Logger.Warn($"Mixpanel did not take the event {eventName}", track.Exception);
          }
        });
      }
      catch (Exception e)
      {
        m_Logger.Warn("Could not send an analytics event", e);
      }
    }

    /// <summary>
    /// Adds each public property under its MixPanel name, or under its own name when it has none. A property
    /// that cannot be read is left out: the screen size comes from WPF, which is not there under Mono.
    /// </summary>
    private static void AddProperties(IDictionary<string, object> properties, object source)
    {
      foreach (PropertyInfo property in source.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance))
      {
        string name = property.GetCustomAttribute<MixpanelNameAttribute>()?.Name ?? property.Name;
        try
        {
          properties[name] = property.GetValue(source);
        }
        catch (Exception e)
        {
          m_Logger.Debug($"The analytics property {name} could not be read and is left out", e);
        }
      }
    }
  }
}
