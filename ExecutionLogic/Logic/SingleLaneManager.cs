/*
 * Runs a transfer as a copy phase followed by a verification phase, and merges the per-file
 * results onto one result queue supplied by the caller. The constructor connects a CopyManager to
 * an internal result queue. Each successful copy result is kept with its first three thread
 * results and listed for verification, while any other outcome goes straight to the output queue.
 * Execute runs the copy and, only when it returns true, builds source and destination verification
 * queues from the kept results and runs both VerificationManagers in parallel. A file's tuple is
 * forwarded once both verification sides have filled their slots, and verification progress is
 * reported through the caller's progress object.
 */
using ExecutionLogic.DataModels;
using ExecutionLogic.Process;
using IBusinessLogic.Entities.Path;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using IBusinessLogic.Entities.Progress;
using IBusinessLogic.Messages.Eventarguments;
using Utilities.ExtendedClasses;
using IBusinessLogic.Entities.Process;
using Utilities.Constants;
using IBusinessLogic.Entities.IO;
using System.Reflection;

namespace ExecutionLogic.Logic
{
    public class SingleLaneManager : ITransferManager
    {
        protected static readonly log4net.ILog m_Logger = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public event FatalExceptionOnProcessorEventHandler FatalExceptionOnProcessor;

        /// <summary>
        /// Shared by the copy manager and both verification managers, so one cancellation stops
        /// every phase.
        /// </summary>
        private CancellationTokenSource m_CancellationTokenSource;
        private CopyManager m_CopyManager;
        private VerificationManager m_SourceVerificationManager;
        private VerificationManager m_DestinationVerificationManager;

        // Processqueues
        private Queue<IProcess> m_TransferProcessQueue;
        private Queue<IProcess> m_SourceVerificationProcessQueue;
        private Queue<IProcess> m_DestinationVerificationProcessQueue;

        /// <summary>
        /// Caller's output queue. It receives unsuccessful copy items unchanged and fully verified
        /// seven-slot tuples.
        /// </summary>
        private NotifyingConcurrentQueue<Tuple<IProcess, IThreadProcessResult[]>> m_ResultQueue;
        /// <summary>
        /// Receives the copy manager's per-file results. Its ItemEnqueued handler takes at most one
        /// item per notification.
        /// </summary>
        private NotifyingConcurrentQueue<Tuple<IProcess, IThreadProcessResult[]>> m_TransferResultQueue;
        private NotifyingConcurrentQueue<Tuple<IProcess, IThreadProcessResult[]>> m_SourceVerificationResultQueue;
        private NotifyingConcurrentQueue<Tuple<IProcess, IThreadProcessResult[]>> m_DestinationVerificationResultQueue;
        /// <summary>
        /// Per-file seven-slot result arrays: slots 0-2 hold copy results, 3-4 source verification
        /// results and 5-6 destination verification results. The verification handlers look entries
        /// up using the process's Index as the list position.
        /// </summary>
        private List<Tuple<IProcess, IThreadProcessResult[]>> m_IThreadProcessResults;
        /// <summary>
        /// Successful copy results gathered during the copy phase. Both verification queues are
        /// built from this list.
        /// </summary>
        private List<IProcessResult> m_ProcessResultsToVerify;
        /// <summary>
        /// Serialises the two verification handlers, so the side that finishes second sees the
        /// other's slots filled and forwards the tuple.
        /// </summary>
        private readonly object m_VerificationResultLock = new object();

        // Progresses
        private IProgress<ByteProgress> m_VerificationProgress;
        /// <summary>
        /// Per-side progress sinks handed to the verification managers. Both feed
        /// HandleVerificationPogress with a flag naming the side.
        /// </summary>
        private IProgress<ByteProgress> m_SourceVerificationByteProgress;
        private IProgress<ByteProgress> m_DestinationVerificationByteProgress;

        private FileIOParameters m_FileIOParameters;
        private bool m_SourceIsWriteProtected = false;

        /// <summary>
        /// Last byte count sent to m_VerificationProgress. It lets a source update that repeats
        /// that count be skipped.
        /// </summary>
        private long m_LastReportedByteProgress;
        private long m_SourceCurrentBytesVerified;
        private long m_DestinationCurrentBytesVerified;

        /// <summary>
        /// Class that manages various logic to encapsulate logic and reduce dependencies within the executionlogic namespace
        /// </summary>
        public SingleLaneManager(SourceReadInformation sourceReadInformation, DestinationTransferInformation destinationTransferInformation, CancellationTokenSource cancelTokenSource, FileIOParameters fileCopyParameters, ref NotifyingConcurrentQueue<Tuple<IProcess, IThreadProcessResult[]>> resultQueue)
        {
            m_TransferProcessQueue = sourceReadInformation.ProcessQueue;
            m_CancellationTokenSource = cancelTokenSource;
            m_FileIOParameters = fileCopyParameters;
            m_SourceIsWriteProtected = sourceReadInformation.SourceIsWriteProtected;

            m_ResultQueue = resultQueue;
            m_TransferResultQueue = new NotifyingConcurrentQueue<Tuple<IProcess, IThreadProcessResult[]>>();
            m_IThreadProcessResults = new List<Tuple<IProcess, IThreadProcessResult[]>>();
            m_TransferResultQueue.ItemEnqueued += new NotifyingConcurrentQueue<Tuple<IProcess, IThreadProcessResult[]>>.ItemEnqueuedEventHandler(TransferResultQueue_ItemEnqueued);

            // The caller's verification progress is kept here and cleared on the destination
            // information, so CopyManager receives that information without it.
            m_VerificationProgress = destinationTransferInformation.VerificationProgress;
            destinationTransferInformation.VerificationProgress = null;
            m_CopyManager = new CopyManager(sourceReadInformation, destinationTransferInformation, m_CancellationTokenSource, m_FileIOParameters, ref m_TransferResultQueue);

            m_ProcessResultsToVerify = new List<IProcessResult>();
            m_SourceVerificationByteProgress = new Progress<ByteProgress>(byteProgress => 
            {
                HandleVerificationPogress(true, byteProgress);
            });
            m_DestinationVerificationByteProgress = new Progress<ByteProgress>(byteProgress =>
            {
                HandleVerificationPogress(false, byteProgress);
            });
        }

        public void Execute()
        {
            // Verification runs only when CopyManager.Execute returns true.
            // m_ProcessResultsToVerify is read right after, so it must already hold every
            // successful copy result.
            if (m_CopyManager.Execute())
            {
                long SourceVerificationTotalByteSize;
                m_SourceVerificationProcessQueue = IOLogic.CreateSourceVerificationQueue(m_ProcessResultsToVerify, out SourceVerificationTotalByteSize);
                long DestinationVerificationTotalByteSize;
                m_DestinationVerificationProcessQueue = IOLogic.CreateDestinationVerificationQueue(true, m_ProcessResultsToVerify, out DestinationVerificationTotalByteSize);

                m_SourceVerificationResultQueue = new NotifyingConcurrentQueue<Tuple<IProcess, IThreadProcessResult[]>>();
                m_SourceVerificationResultQueue.ItemEnqueued += new NotifyingConcurrentQueue<Tuple<IProcess, IThreadProcessResult[]>>.ItemEnqueuedEventHandler(SourceVerificationResultQueue_ItemEnqueued);
                var TransferInformationSource = new SourceReadInformation(m_SourceVerificationProcessQueue, SourceVerificationTotalByteSize, m_SourceIsWriteProtected, m_SourceVerificationByteProgress);
                // Each side gets its own result queue and handler, so the two can fill separate
                // slots of the same tuple.
                m_SourceVerificationManager = new VerificationManager(false, TransferInformationSource, m_CancellationTokenSource, m_FileIOParameters, ref m_SourceVerificationResultQueue);

                m_DestinationVerificationResultQueue = new NotifyingConcurrentQueue<Tuple<IProcess, IThreadProcessResult[]>>();
                m_DestinationVerificationResultQueue.ItemEnqueued += new NotifyingConcurrentQueue<Tuple<IProcess, IThreadProcessResult[]>>.ItemEnqueuedEventHandler(DestinationVerificationResultQueue_ItemEnqueued);
                var TransferInformationDestination = new SourceReadInformation(m_DestinationVerificationProcessQueue, DestinationVerificationTotalByteSize, false, m_DestinationVerificationByteProgress);
                m_DestinationVerificationManager = new VerificationManager(false, TransferInformationDestination, m_CancellationTokenSource, m_FileIOParameters, ref m_DestinationVerificationResultQueue);
  
                // Parallel.Invoke blocks until both actions finish, so Execute returns only after
                // both sides have run.
                Parallel.Invoke(
                    () =>
                    {
                        m_SourceVerificationManager.Execute();
                    },
                    () =>
                    {
                        m_DestinationVerificationManager.Execute();
                    });
            }
        }

        /// <summary>
        /// The index argument is not used. The shared token source is cancelled, which reaches copy
        /// and verification alike.
        /// </summary>
        public void Cancel(int index)
        {
            m_CancellationTokenSource.Cancel();
        }

        private void TransferResultQueue_ItemEnqueued(object sender)
        {
            Tuple<IProcess, IThreadProcessResult[]> Item;
            if (m_TransferResultQueue.TryDequeue(out Item))
            {
                // Converts the raw thread results into a single process result using the
                // configured hash type. A null result drops the item without forwarding it.
                var Result = IOLogic.ProcessSingleLaneIThreadProcessResults(Item, m_FileIOParameters.HashType);
                if (Result != null)
                {

                    // If from the first 3 IThreadProcessResults something went wrong, just enqueue them to the output, else we need further processing.
                    if (Result is CopyFileResultSucces)
                    {
                        // Example: a successful copy with thread results [r0, r1, r2] becomes [r0,
                        // r1, r2, null, null, null, null], leaving slots 3-6 for verification.
                        var Tuple = new Tuple<IProcess, IThreadProcessResult[]>(Item.Item1, new IThreadProcessResult[7]);
                        Array.Copy(Item.Item2, 0, Tuple.Item2, 0, 3);
                        m_IThreadProcessResults.Add(Tuple);
                        m_ProcessResultsToVerify.Add(Result);
                    }
                    else
                    {
                        // Its ugly, but ref parameters does not work with events and multithreading is just better
                        m_ResultQueue.Enqueue(Item);
                    }
                }
            }
        }

        private void SourceVerificationResultQueue_ItemEnqueued(object sender)
        {
            Tuple<IProcess, IThreadProcessResult[]> Item;
            if (m_SourceVerificationResultQueue.TryDequeue(out Item))
            {
                lock (m_VerificationResultLock)
                {
                    // Source results fill slots 3 and 4. A non-null slot 5 means the destination
                    // side already reported, so the completed tuple is forwarded now.
                    Array.Copy(Item.Item2, 0, m_IThreadProcessResults[Item.Item1.Index].Item2, 3, 2);
                    if (m_IThreadProcessResults[Item.Item1.Index].Item2[5] != null)
                    {
                        m_ResultQueue.Enqueue(m_IThreadProcessResults[Item.Item1.Index]);
                    }
                }
            }
        }

        private void DestinationVerificationResultQueue_ItemEnqueued(object sender)
        {
            Tuple<IProcess, IThreadProcessResult[]> Item;
            if (m_DestinationVerificationResultQueue.TryDequeue(out Item))
            {
                lock (m_VerificationResultLock)
                {
                    // Destination results fill slots 5 and 6. A non-null slot 3 means the source
                    // side already reported, so the completed tuple is forwarded now.
                    Array.Copy(Item.Item2, 0, m_IThreadProcessResults[Item.Item1.Index].Item2, 5, 2);
                    if (m_IThreadProcessResults[Item.Item1.Index].Item2[3] != null)
                    {
                        m_ResultQueue.Enqueue(m_IThreadProcessResults[Item.Item1.Index]);
                    }
                }
            }
        }

        /// <summary>
        /// Stores the latest byte count for the calling side, then passes the update on when that
        /// side has not run ahead of the other.
        /// </summary>
        private void HandleVerificationPogress(bool source, ByteProgress byteProgress)
        {
            if (source)
            {
                m_SourceCurrentBytesVerified = byteProgress.BytesProcessed;
            }
            else
            {
                m_DestinationCurrentBytesVerified = byteProgress.BytesProcessed;
            }
            // Example: with source at 800 and destination reaching 500, the destination update
            // reports 500. If source then moves to 900, nothing is reported because 900 is above
            // 500. A source update equal to m_LastReportedByteProgress is skipped.
            if (m_LastReportedByteProgress != byteProgress.BytesProcessed && (source && m_SourceCurrentBytesVerified <= m_DestinationCurrentBytesVerified) || (!source && m_DestinationCurrentBytesVerified <= m_SourceCurrentBytesVerified))
            {
                m_VerificationProgress.Report(byteProgress);
                m_LastReportedByteProgress = byteProgress.BytesProcessed;
            }
        }
    }
}
