using System;
using System.Collections.Generic;
using System.Linq;

namespace EventLogging.Interfaces
{
  /// <summary>
  /// The counts of one verification of a destination and of the repairs that follow it. The verification
  /// job and its repair jobs share one instance; setting FinalState closes it and sends it to the analytics.
  /// </summary>
  public class VerificationAndRepairInformation
  {
    private readonly object m_Lock = new object();
    private readonly List<Tuple<string, long>> m_VerificationFailures = new List<Tuple<string, long>>();
    private string m_FinalState;

    public DateTime Started { get; set; }

    internal DateTime Completed { get; private set; }

    public bool VerificationFinished { get; set; }

    internal int VerifiedFiles { get; private set; }

    internal int MissingFiles { get; private set; }

    internal int UncheckedFiles { get; private set; }

    internal int RepairedFiles { get; private set; }

    internal int RepairFailures { get; private set; }

    /// <summary>
    /// One entry (extension, bytes) for each file whose checksum did not match; each asks for one repair.
    /// </summary>
    internal IList<Tuple<string, long>> VerificationFailures
    {
      get
      {
        lock (m_Lock)
        {
          return m_VerificationFailures.ToList();
        }
      }
    }

    /// <summary>
    /// Every file the verification counted, whatever its outcome.
    /// </summary>
    internal int AmountOfFiles
    {
      get
      {
        lock (m_Lock)
        {
          return VerifiedFiles + m_VerificationFailures.Count + MissingFiles + UncheckedFiles;
        }
      }
    }

    public bool RepairNeeded
    {
      get
      {
        lock (m_Lock)
        {
          return m_VerificationFailures.Count > 0;
        }
      }
    }

    /// <summary>
    /// True once every failed verification has a repair outcome, repaired or not.
    /// </summary>
    public bool RepairFinished
    {
      get
      {
        lock (m_Lock)
        {
          return RepairedFiles + RepairFailures >= m_VerificationFailures.Count;
        }
      }
    }

    /// <summary>
    /// The job state (as JobStatus.ToString gives it) the verification and repair ended in. The callers set
    /// it once both are done; the first value set is sent, later ones only replace the value.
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
          EventLogsProvider.Instance.DestinationVerifyAndRepair(this);
        }
      }
    }

    public void AddVerificationSucces()
    {
      lock (m_Lock)
      {
        VerifiedFiles++;
      }
    }

    /// <summary>
    /// A checksum mismatch, with the file's extension and the bytes read.
    /// </summary>
    public void AddVerificationFailure(Tuple<string, long> extensionAndBytes)
    {
      lock (m_Lock)
      {
        m_VerificationFailures.Add(extensionAndBytes);
      }
    }

    public void AddMissingFile()
    {
      lock (m_Lock)
      {
        MissingFiles++;
      }
    }

    public void AddUncheckedFile(int amount)
    {
      lock (m_Lock)
      {
        UncheckedFiles += amount;
      }
    }

    public void AddRepairedFile()
    {
      lock (m_Lock)
      {
        RepairedFiles++;
      }
    }

    public void AddRepairFailure()
    {
      lock (m_Lock)
      {
        RepairFailures++;
      }
    }
  }
}
