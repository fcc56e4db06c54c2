/*
 * A plain record of one transfer's byte counts, status and cancel flag. The constructor takes
 * bytesToProcess before bytesProcessed, the reverse of the field order, so positional arguments
 * must follow that order.
 */
using System;

namespace Connect
{
  public class ConnectTransfer
  {
    public Guid Id;
    public bool Checkpoint;
    public long BytesPreProcessed;
    public long BytesProcessed;
    public long BytesToProcess;
    public TransferStatus Status;
    public bool CanceledByUser;

    public ConnectTransfer(Guid id, bool checkpoint, long bytesPreProcessed, long bytesToProcess, long bytesProcessed, TransferStatus status, bool canceledByUser)
    {
      Id = id;
      Checkpoint = checkpoint;
      BytesPreProcessed = bytesPreProcessed;
      BytesToProcess = bytesToProcess;
      BytesProcessed = bytesProcessed;
      Status = status;
      CanceledByUser = canceledByUser;
    }
  }
}
