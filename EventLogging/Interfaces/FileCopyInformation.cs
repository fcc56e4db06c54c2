using System;
using System.Collections.Generic;
using IBusinessLogic.Entities.Nodes;
using Resources.Types;

namespace EventLogging.Interfaces
{
  /// <summary>
  /// What one copy from a source to a destination reports to the analytics. The transfer job makes it with
  /// the two disks and the workflow's choices; the transfer adds each file's outcome and closes it by setting
  /// FinalState, which sends it.
  /// </summary>
  public class FileCopyInformation
  {
    private readonly object m_Lock = new object();
    private readonly SortedSet<string> m_FileExtensions = new SortedSet<string>(StringComparer.OrdinalIgnoreCase);
    private readonly SortedDictionary<string, int> m_FailedFiles = new SortedDictionary<string, int>(StringComparer.OrdinalIgnoreCase);
    private string m_FinalState;

    /// <summary>
    /// Takes the disk details of both drives. The volume names, the workflow name, the review and the
    /// checkpoint choices are not kept: the copy-completed message has no place for them.
    /// </summary>
    /// <param name="organizeValues">Whether the file filter, the renaming and the folder format are used, in that order.</param>
    public FileCopyInformation(string sourceVolumeName, DriveExtendedInformation sourceInformation, string destinationVolumeName, DriveExtendedInformation destinationInformation, bool[] organizeValues, string workFlowName, Dictionary<string, string> review, bool checkpointEnabled, CheckpointMode checkpointMode)
    {
      SourceModelName = sourceInformation?.DiskModel;
      SourceProtocolName = sourceInformation?.DiskInterface;
      SourceFileSystem = sourceInformation?.FileSystem;
      DestinationModelName = destinationInformation?.DiskModel;
      DestinationProtocolName = destinationInformation?.DiskInterface;
      DestinationFileSystem = destinationInformation?.FileSystem;
      OrganizeValues = organizeValues ?? new bool[0];
    }

    internal string SourceModelName { get; private set; }

    internal string SourceProtocolName { get; private set; }

    internal string SourceFileSystem { get; private set; }

    internal string DestinationModelName { get; private set; }

    internal string DestinationProtocolName { get; private set; }

    internal string DestinationFileSystem { get; private set; }

    /// <summary>
    /// Whether the file filter, the renaming and the folder format are used, in that order.
    /// </summary>
    internal bool[] OrganizeValues { get; private set; }

    public DateTime Started { get; set; }

    internal DateTime Completed { get; private set; }

    /// <summary>
    /// Every file added, whatever its outcome.
    /// </summary>
    internal int FileAmount { get; private set; }

    internal long BytesCopied { get; private set; }

    internal int FilesSkipped { get; private set; }

    internal long BytesSkipped { get; private set; }

    /// <summary>
    /// The extensions of the copied files, each once, in order.
    /// </summary>
    internal IList<string> FileExtensions
    {
      get
      {
        lock (m_Lock)
        {
          return new List<string>(m_FileExtensions);
        }
      }
    }

    /// <summary>
    /// The extensions of the files that failed, each with how many failed.
    /// </summary>
    internal IDictionary<string, int> FailedFiles
    {
      get
      {
        lock (m_Lock)
        {
          return new SortedDictionary<string, int>(m_FailedFiles, StringComparer.OrdinalIgnoreCase);
        }
      }
    }

    public double SecondsRemaining { get; set; }

    /// <summary>
    /// How far the verification of the copied files got, from 0 to 1.
    /// </summary>
    public decimal VerifiedProgress { get; set; }

    /// <summary>
    /// The job state (as JobStatus.ToString gives it) the copy ended in. The first value set closes the
    /// information and sends it; later ones only replace the value.
    /// </summary>
    public string FinalState
    {
      get
      {
        return m_FinalState;
      }
      set
      {
        bool send;
        lock (m_Lock)
        {
          send = m_FinalState == null && value != null;
          m_FinalState = value;
          if (send)
          {
            Completed = DateTime.Now;
          }
        }

        if (send)
        {
          EventLogsProvider.Instance.CopyOperationCompleted(this);
        }
      }
    }

    /// <param name="extension">The extension with its dot, or empty.</param>
    public void AddCopiedFile(string extension, long bytes)
    {
      lock (m_Lock)
      {
        FileAmount++;
        BytesCopied += bytes;
        if (!string.IsNullOrEmpty(extension))
        {
          m_FileExtensions.Add(extension);
        }
      }
    }

    public void AddSkippedFile(long bytes)
    {
      lock (m_Lock)
      {
        FileAmount++;
        FilesSkipped++;
        BytesSkipped += bytes;
      }
    }

    /// <param name="extension">The extension with its dot, or empty.</param>
    public void AddFailedFile(string extension)
    {
      lock (m_Lock)
      {
        FileAmount++;
        string key = extension ?? string.Empty;
        m_FailedFiles.TryGetValue(key, out int count);
        m_FailedFiles[key] = count + 1;
      }
    }
  }
}
