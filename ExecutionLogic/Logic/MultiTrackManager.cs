using System;
using System.Collections.Generic;
using System.Linq;
using IBusinessLogic.Entities.FileSystemInfo;
using IBusinessLogic.Entities.Process;
using Resources.Types;
using ExecutionLogic.DataModels;
using ExecutionLogic.Process;
using Utilities.ExtendedClasses;
using System.Threading;
using System.Reflection;
using log4net;
using Utilities.Collection;
using IBusinessLogic.Entities.Progress;

namespace ExecutionLogic.Logic
{

    /// <summary>
    /// A MultiThread Transfer is initiated when a copy transfer with multiple destinations is started.
    /// This class will be initiated with a source and a list of destinations with files  on them.
    /// This class manages 3 source threads: the 1st one reads the source file and calculates the hash on it, passing a block;
    /// the 2nd thread only does copy blocks to a number of desitnation and the 3rd one only calculates the hash on the the source block.
    /// The 2nd thread calls upon multiple destination threads with each a different destination file. These threads write their destination file and
    /// do not calculate any hash.
    /// The 3rd thread calls upon multiple destination threads with each a different destination file. These threads read their destination block and
    /// calculate a hash.
    /// This class has his own process synchronization and 2 block syncrhonization classes. It returns its multiple HashProcessSuccess results tot
    /// the IOLogic class on ResultQueue.
    /// </summary>
    public class MultiTrackManager : ITransferManager
    {
        #region Private Fields

        protected static readonly ILog m_Logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private Queue<IProcess> m_ProcessQueue;
        private CancellationTokenSource m_ReadCancelTokenSource;
        private CancellationTokenSource[] m_WriteCancelTokenSources;
        private ThreadProcessSynchronization m_MultiTrackProcessSynchronization;
        private ThreadBlockSynchronization m_MultiTrackCopySynchronization;
        private ThreadBlockSynchronization m_MultiTrackVerificationSynchronization;
        private IThreadProcessResult[] m_MultiTrackResults;
        private FileIOParameters m_FileCopyParameters;
        private ManualResetEvent[] m_WaitHandles;
        private IThreadProcessor[] m_MultiTrackIThreadProcessors;
        private ThreadBlockSynchronization[] m_DestinationHashSyncs;
        private bool m_FatalException;
        private NotifyingConcurrentQueue<Tuple<IProcess, IThreadProcessResult[]>> m_ResultQueue;
        private IProgress<ByteProgress> m_SourceVerificationByteProgress;
        private long m_SourceCurrentBytesVerified;
        private IProgress<ByteProgress>[] m_VerificationByteProgress;
        private long[] m_LastReportedByteProgress;
        private long[] m_DestinationCurrentBytesVerified;
        private TransferType m_TransferType;
        private List<HashTypeEnum> m_LegacyChecksums;

        #endregion

        #region Public Methods

        public event FatalExceptionOnProcessorEventHandler FatalExceptionOnProcessor;

        /// <summary>
        /// Constructor for the MultiThread Manager class:
        ///   * Assign local variables.
        ///   * Create and fill (as much as necessary) the ProcessSynchronizaton class and the too BlockSynchronization classes.
        ///   * Divide raw buffer memory into 3 thread block synchonization raw buffers.
        ///   * Create the Source, FastLaneWrite and both MultiThread HashProcessors.
        /// </summary>
        /// <param name="sourceReadInformation"></param>
        /// <param name="destinationTransferInformationList"></param>
        /// <param name="cancelTokenSource"></param>
        /// <param name="fileCopyParameters"></param>
        /// <param name="resultQueue"></param>
        /// <param name="transferType"></param>
        /// <param name="legacyChecksums"></param>
        public MultiTrackManager(SourceReadInformation sourceReadInformation, List<DestinationTransferInformation> destinationTransferInformationList,
            CancellationTokenSource cancelTokenSource, FileIOParameters fileCopyParameters,
            ref NotifyingConcurrentQueue<Tuple<IProcess, IThreadProcessResult[]>> resultQueue, TransferType transferType, List<HashTypeEnum> legacyChecksums)
        {
            m_ProcessQueue = sourceReadInformation.ProcessQueue;
            m_ReadCancelTokenSource = cancelTokenSource;
            m_FileCopyParameters = fileCopyParameters;
            m_ResultQueue = resultQueue;
            m_TransferType = transferType;
            m_LegacyChecksums = legacyChecksums;
            m_SourceVerificationByteProgress = new Progress<ByteProgress>(byteProgress =>
            {
                HandleVerificationPogress(true, 0, byteProgress);
            });
            m_LastReportedByteProgress = new long[destinationTransferInformationList.Count];
            m_DestinationCurrentBytesVerified = new long[destinationTransferInformationList.Count];
            m_VerificationByteProgress = destinationTransferInformationList.Select(dti => dti.VerificationProgress).ToArray();
            //We override non-multithread verification with null because we don't want it to be ran twice.
            destinationTransferInformationList.ForEach(dti =>
            {
                dti.VerificationProgress = null;
                dti.VerificationProgress = new Progress<ByteProgress>(byteProgress =>
                {
                    HandleVerificationPogress(false, dti.Index, byteProgress);
                });

            });

            CreateIThreadProcessors(sourceReadInformation, destinationTransferInformationList);
        }

        private void CreateIThreadProcessors(SourceReadInformation sourceReadInformation, List<DestinationTransferInformation> destinationTransferInformationList)
        {
            //How many times will a destination block be processed?
            int resultsPerDestination = m_TransferType == TransferType.Verify ? 2 : (m_LegacyChecksums.Count + 3);

            //Create place for all processors (source + hashprocessor + destination * (fastlanewriteprocessor + hashprocessor))
            m_MultiTrackIThreadProcessors = new IThreadProcessor[3 + destinationTransferInformationList.Count * (m_TransferType == TransferType.Verify ? 2 : (2 + m_LegacyChecksums.Count))];
            m_DestinationHashSyncs = new ThreadBlockSynchronization[destinationTransferInformationList.Count];

            //First create the multithread specific synchronization
            //Each destination processor need a thread result in the array.
            m_MultiTrackProcessSynchronization = new ThreadProcessSynchronization(4 + destinationTransferInformationList.Count * resultsPerDestination,
                3 + destinationTransferInformationList.Count * resultsPerDestination);

            // One producer (the source reader) feeds every destination writer, so the consumer
            // count must equal the destination count. Otherwise the producer would wait on a
            // writer that does not exist or release a block before every writer has taken it.
            m_MultiTrackCopySynchronization = new ThreadBlockSynchronization(1, destinationTransferInformationList.Count, m_FileCopyParameters.BufferSize);
            // The verification channel has no destination consumers. Only the source verification
            // hash processor reads it.
            m_MultiTrackVerificationSynchronization = new ThreadBlockSynchronization(1, 0, m_FileCopyParameters.BufferSize);

            //Cancel tokensources for all destination processors and source write processors.
            m_WriteCancelTokenSources = new CancellationTokenSource[destinationTransferInformationList.Count];

            //Create the source/hash processors, they always exist
            m_MultiTrackIThreadProcessors[0] =
                new CheckpointSourceProcessor(0, "MultiTrack Source Processor", sourceReadInformation, m_SourceVerificationByteProgress,
                    ref m_MultiTrackProcessSynchronization, ref m_MultiTrackCopySynchronization, ref m_MultiTrackVerificationSynchronization,
                    m_ReadCancelTokenSource.Token, m_FileCopyParameters);
            // Result index 1 holds the hash of the copied source data.
            // SetFatalExceptionOnSourceVerification compares it with index 3.
            m_MultiTrackIThreadProcessors[1] =
                new HashProcessor(1, "MultiTrack Copy HashProcessor", ref m_MultiTrackProcessSynchronization, ref m_MultiTrackCopySynchronization,
                    m_ReadCancelTokenSource.Token, m_FileCopyParameters.HashType, false);
            // This processor writes its hash to result index 3, the source re-read hash compared
            // against index 1.
            m_MultiTrackIThreadProcessors[2] =
                new HashProcessor(3, "MultiTrack Source Verification HashProcessor", ref m_MultiTrackProcessSynchronization, ref m_MultiTrackVerificationSynchronization,
                    m_ReadCancelTokenSource.Token, m_FileCopyParameters.HashType, true);

            //Create all destination processors
            if (m_TransferType == TransferType.Verify)
            {
                int index = 0;
                foreach (DestinationTransferInformation destinationTransferInformation in destinationTransferInformationList)
                {
                    //Though the method is to process blocks, since verification is part of this, copy and verification each get their own synchronization
                    //destination buffers have to be limited to the buffersize for verifying. This means that when only copying data is being managed
                    //it will also use the smaller buffer size. This has a minimal performance impact because of the way the process is threaded.
                    m_DestinationHashSyncs[index] = new ThreadBlockSynchronization(1, 0, m_FileCopyParameters.BufferSize);
                    // Each destination has its own cancel source, so one destination can be
                    // stopped without halting the others or the source reader.
                    m_WriteCancelTokenSources[index] = new CancellationTokenSource();

                    //The fastlane write proccessor is responsible for writing single files as fast as possible.
                    m_MultiTrackIThreadProcessors[3 + index * resultsPerDestination] =
                        new FastLaneWriteProcessor(4 + index * resultsPerDestination, index, "FastLane WriteProcessor", destinationTransferInformation, ref m_MultiTrackProcessSynchronization,
                            ref m_MultiTrackCopySynchronization, ref m_DestinationHashSyncs[index], m_WriteCancelTokenSources[index].Token, m_FileCopyParameters);
                    (m_MultiTrackIThreadProcessors[3 + index * resultsPerDestination] as FastLaneWriteProcessor).FatalExceptionOccured += DestinationProcessor_FatalExceptionOccured;

                    //Multithread hashprocessor. One per destination. It will block until both source and destination have a block ready.
                    m_MultiTrackIThreadProcessors[4+ index * resultsPerDestination] =
                        new HashProcessor(index * resultsPerDestination + 5, "FastLane Write HashProcessor",
                            ref m_MultiTrackProcessSynchronization, ref m_DestinationHashSyncs[index],
                        m_WriteCancelTokenSources[index].Token, m_FileCopyParameters.HashType, false);
                    index++;
                }
                //4 Source and Destination base processor wait handles and one for each destination hashprocessor.
                m_WaitHandles = new ManualResetEvent[4 + destinationTransferInformationList.Count * resultsPerDestination];
            }
            else
            {
                int index = 0;
                foreach (DestinationTransferInformation destinationTransferInformation in destinationTransferInformationList)
                {
                    //Though the method is to process blocks, since verification is part of this, copy and verification each get their own synchronization
                    //destination buffers have to be limited to the buffersize for verifying. This means that when only copying data is being managed
                    //it will also use the smaller buffer size. This has a minimal performance impact because of the way the process is threaded.
                    m_DestinationHashSyncs[index] = new ThreadBlockSynchronization(1 + m_LegacyChecksums.Count, 0, m_FileCopyParameters.BufferSize);
                    m_WriteCancelTokenSources[index] = new CancellationTokenSource();

                    //The checkpoint write proccessor is responsible for writing single destination files in checkpoint order while processing mhl data.
                    m_MultiTrackIThreadProcessors[3 + index * (resultsPerDestination - 1)] =
                        new CheckpointDestinationProcessor(4 + index * resultsPerDestination, index, "Checkpoint Destination Processor", destinationTransferInformation, ref m_MultiTrackProcessSynchronization,
                            ref m_MultiTrackCopySynchronization, ref m_DestinationHashSyncs[index], m_WriteCancelTokenSources[index].Token, m_FileCopyParameters);
                    (m_MultiTrackIThreadProcessors[3 + index * (resultsPerDestination - 1)] as CheckpointDestinationProcessor).FatalExceptionOccured += DestinationProcessor_FatalExceptionOccured;

                    //Multithread hashprocessor. One per destination. It will block until both source and destination have a block ready.
                    m_MultiTrackIThreadProcessors[4 + index * (resultsPerDestination - 1)] =
                        new HashProcessor(index * resultsPerDestination + 6, "MultiTrack Destination Verification HashProcessor",
                            ref m_MultiTrackProcessSynchronization, ref m_DestinationHashSyncs[index],
                        m_WriteCancelTokenSources[index].Token, m_FileCopyParameters.HashType, false);
                    // Legacy checksum processors are created for both checkpoint types that come
                    // here, as resultsPerDestination counts them.
                    if (m_TransferType.In(TransferType.Copy, TransferType.Transfer))
                    {
                        for (int i = 0; i < m_LegacyChecksums.Count; i++)
                        {
                            //Multithread hashprocessor. One per destination per legacy hash. It will block until both source and destination have a block ready.
                            m_MultiTrackIThreadProcessors[5 + index * (resultsPerDestination - 1) + i] =
                            new HashProcessor(index * resultsPerDestination + 7 + i, "MultiTrack Destination Verification HashProcessor",
                                ref m_MultiTrackProcessSynchronization, ref m_DestinationHashSyncs[index],
                            m_WriteCancelTokenSources[index].Token, m_LegacyChecksums[i], false);
                        }
                    }
                    index++;
                }
                //4 Source and Destination base processor wait handles and one for each destination hashprocessor per destination.
                m_WaitHandles = new ManualResetEvent[4 + destinationTransferInformationList.Count * (2 + m_LegacyChecksums.Count)];
            }
        }

        private void DestinationProcessor_FatalExceptionOccured(object sender, int index, FileInformation fileInformation, FileProcessFailure failure)
        {
            // Cancelling only this destination's token lets the remaining destinations and the
            // source carry on. Cancel(int) stops the reader once every destination is cancelled.
            m_WriteCancelTokenSources[index].Cancel();
            string msg = string.Empty;
            int failurecode = -1;
            CopyFileResultFailure fileResultFailure = new CopyFileResultFailure(fileInformation, failure.Target,
                failure.BytesProcessed, IOLogic.GetFailureReasonByException(failure.Exception, false, out msg, out failurecode), false, msg, failurecode);
            // The failure is passed on as a CopyFileResultFailure carrying the bytes already
            // processed, so the caller can report a partial copy for this destination.
            FatalExceptionOnProcessor?.Invoke(this, index, fileResultFailure);
        }

        /// <summary>
        /// Execute the thread tasks in parallel
        /// </summary>
        /// <returns></returns>
        public void Execute()
        {
            // With an empty queue no thread is started and the method returns at once.
            if (m_ProcessQueue.Count > 0)
            {
                //Start a new thread for each entry in allThreads
                int wh=1;
                foreach (IThreadProcessor iThreadProcessor in m_MultiTrackIThreadProcessors)
                {
                    //Create event handle to wait on
                    ManualResetEvent mre = new ManualResetEvent(false);
                    mre.Reset();
                    //Specify the event handle for which thread finished the task.
                    m_WaitHandles[wh++] = mre;
                    //Start the thread
                    ThreadPool.QueueUserWorkItem(
                        _ =>
                        {
                            try
                            {
                                // The finally block sets the handle even when Execute throws.
                                // Without it WaitAll would block forever on a failed processor.
                                iThreadProcessor.Execute();
                            }
                            finally
                            {
                                m_Logger.Debug($"{iThreadProcessor.Name} {iThreadProcessor.ResultIndex} exited");
                                //Signalize the wait handle
                                mre.Set();
                            }
                        }
                    );
                }
                //The manager gets the first wait handle.
                ManualResetEvent mtm = new ManualResetEvent(false);
                mtm.Reset();
                m_WaitHandles[0] = mtm;
                ThreadPool.QueueUserWorkItem(
                    _ =>
                    {
                        try
                        {
                            // The manager runs on its own pool thread. It drives the per-file
                            // handshake that all processor threads wait on.
                            ProcessIndexedItems();
                        }
                        finally
                        {
                            m_Logger.Debug($"MultiTrack Manager exited");
                            mtm.Set();
                        }
                    }
                );

                //Wait for completion.
                WaitHandle.WaitAll(m_WaitHandles);
            }
        }

        public void Cancel(int index)
        {
            if (!m_WriteCancelTokenSources[index].IsCancellationRequested)
            {
                m_WriteCancelTokenSources[index].Cancel();
            }
            // The shared read is cancelled only when every destination has been cancelled. Until
            // then the source keeps feeding the surviving destinations.
            if (m_WriteCancelTokenSources.ToList().All(tpcts => tpcts.IsCancellationRequested))
            {
                m_ReadCancelTokenSource.Cancel();
            }
        }

        #endregion

        #region Private Methods

        private void HandleVerificationPogress(bool source, int index, ByteProgress byteProgress)
        {
            // Callbacks arrive from several threads. The latest byte count per track is stored and
            // the slowest one decides what is reported.
            if (source)
            {
                m_SourceCurrentBytesVerified = byteProgress.BytesProcessed;
            }
            else
            {
                m_DestinationCurrentBytesVerified[index] = byteProgress.BytesProcessed;
            }
            // Verified progress is the minimum over the source and all destinations, so it never
            // runs ahead of the slowest track. Source 800 bytes and destinations 500 and 900 give
            // 500.
            long progressToReport = Math.Min(m_SourceCurrentBytesVerified, m_DestinationCurrentBytesVerified.Min());
            for (int i = 0; i < m_LastReportedByteProgress.Length; i++)
            {
                // A destination is reported only when the combined minimum has changed since its
                // last report, which keeps repeated callbacks from flooding the UI progress.
                if (m_LastReportedByteProgress[i] != progressToReport)
                {
                    m_VerificationByteProgress[i].Report(byteProgress);
                    m_LastReportedByteProgress[i] = progressToReport;
                } 
            }
        }

        /// <summary>
        /// Dequeues each process, resets the multitrack threads for it, waits until all threads have processed it
        /// and enqueues the results on the result queue. Stops on a fatal exception and finally signals the threads to finish.
        /// </summary>
        private void ProcessIndexedItems()
        {
            // The loop stops on an empty queue, on a fatal failure, or once no critical copy
            // consumer is left, meaning every destination has stopped.
            while (m_ProcessQueue.Count > 0 && !m_FatalException && m_MultiTrackCopySynchronization.CriticalConsumersActive)
            {
                IProcess process = m_ProcessQueue.Dequeue();

                // Every processor thread is released for this file before the manager waits on the
                // results.
                ResetMultiTrackThreads(process);
                //Wait until the last file is completely double processed
                m_MultiTrackResults = GetResultsFromMultiTrackThreads();
                //Set some state for the next result processing function How else to signal?
                SetFatalExceptionOnSourceVerification();

                //Set the Process in the Process Synchronization, we do it here to reduce the workload on the reader.
                m_ResultQueue.Enqueue(new Tuple<IProcess, IThreadProcessResult[]>(m_MultiTrackProcessSynchronization.Process, m_MultiTrackResults));

                //Copy thread return after failure
                if (m_MultiTrackCopySynchronization.ProducerFailed)
                {
                    TerminateBlockSynchronization(m_MultiTrackCopySynchronization);
                }
                //Verification thread return after failure
                if (m_MultiTrackVerificationSynchronization.ProducerFailed)
                {
                    TerminateBlockSynchronization(m_MultiTrackVerificationSynchronization);
                }

                //Or source failure, IOLogic will be interupted and will finish it's queue.
                if (m_MultiTrackProcessSynchronization.FatalExceptionOnProducer)
                {
                    TerminateProcessSynchronization(m_MultiTrackProcessSynchronization);

                }
                //Or destination failure from SourceFatalException of FastLaneWrite destination - partial failure
                if(m_FatalException)
                {
                    //dito
                    TerminateProcessSynchronization(m_MultiTrackProcessSynchronization);
                    //Copy and verification threads terminate
                    TerminateBlockSynchronization(m_MultiTrackCopySynchronization);
                    TerminateBlockSynchronization(m_MultiTrackVerificationSynchronization);
                }

            }
            //Signal all threads that processing is finished
            ResetMultiTrackThreads(null);
        }

        private IThreadProcessResult[] GetResultsFromMultiTrackThreads()
        {
            // The results are copied out because the next ResetMultiTrackThreads clears the shared
            // array.
            IThreadProcessResult[] result = new IThreadProcessResult[m_MultiTrackProcessSynchronization.ThreadProcessResults.Length];
            Monitor.Enter(m_MultiTrackProcessSynchronization);
            try
            {
                // The loop guards against spurious wakeups. It returns only when every consumer
                // has filed its result for the current file.
                while (!m_MultiTrackProcessSynchronization.ProcessedByAllThreads)
                {
                    Monitor.Wait(m_MultiTrackProcessSynchronization);
                }
                // The fatal flag is read under the same lock as the results, so both describe the
                // same file.
                m_FatalException = m_MultiTrackProcessSynchronization.FatalExceptionOnProducer;
                Array.Copy(m_MultiTrackProcessSynchronization.ThreadProcessResults, result, m_MultiTrackProcessSynchronization.ThreadProcessResults.Length);

            }
            catch { }
            finally
            {
                Monitor.Exit(m_MultiTrackProcessSynchronization);
            }
            return result;
        }

        private void ResetMultiTrackThreads(IProcess process)
        {
            Monitor.Enter(m_MultiTrackProcessSynchronization);
            try
            {
                //Reset the process and results
                m_MultiTrackProcessSynchronization.Process = process;
                // Old results are cleared and the processed count reset before threads are pulsed.
                // Otherwise a thread could see stale results from the previous file as complete.
                Array.Clear(m_MultiTrackProcessSynchronization.ThreadProcessResults, 0, m_MultiTrackProcessSynchronization.ThreadProcessResults.Length);
                m_MultiTrackProcessSynchronization.ResetProcessedCount();
                //When not done, make sure the threads are resumed.
                m_MultiTrackProcessSynchronization.FinishedProcessing = process == null;
                //Lock and reset interates on all this SingleTrack sync objects (like the multiblock one).
                lock (m_MultiTrackCopySynchronization)
                {
                    m_MultiTrackCopySynchronization.ResetState();
                }
                lock(m_MultiTrackVerificationSynchronization)
                {
                    m_MultiTrackVerificationSynchronization.ResetState();
                }
                foreach (ThreadBlockSynchronization threadBlockSynchronization in m_DestinationHashSyncs)
                {
                    lock (threadBlockSynchronization)
                    {
                        threadBlockSynchronization.ResetState();
                    }
                }
                //Increment the process index. This determines which start the block monitor at zero.
                m_MultiTrackProcessSynchronization.ProcessIndex++;
                //Notify all threads to continue blocking.
                Monitor.PulseAll(m_MultiTrackProcessSynchronization);
            }
            catch { }
            finally
            {
                Monitor.Exit(m_MultiTrackProcessSynchronization);
            }
        }


        private void TerminateProcessSynchronization(ThreadProcessSynchronization processSynchronization)
        {
            Monitor.Enter(processSynchronization);
            // The results are cleared and FinishedProcessing set together, so waiting threads wake
            // up and leave rather than wait for a next file.
            Array.Clear(processSynchronization.ThreadProcessResults, 0, processSynchronization.ThreadProcessResults.Length);
            processSynchronization.FinishedProcessing = true;
            Monitor.PulseAll(processSynchronization);
            Monitor.Exit(processSynchronization);
        }

        private void TerminateBlockSynchronization(ThreadBlockSynchronization blockSynchronization)
        {
            //Synchronize modication of blockSnychronization with SignalProcessingDone
            //and fire a notification at stop.
            Monitor.Enter(blockSynchronization);
            blockSynchronization.ProducerFailed = true;
            // Dropping the overlap buffer bytes means consumers woken here have no leftover data
            // to process.
            blockSynchronization.BytesInOverlapBuffer = 0;
            //This makes the fastlane write processor quick it's loop too.
            blockSynchronization.FatalExceptionOnProducer = m_FatalException;
            // Consumers blocked on a block wait are woken so they can observe ProducerFailed and
            // stop.
            Monitor.PulseAll(blockSynchronization);
            Monitor.Exit(blockSynchronization);
        }

        /// <summary>
        /// m_MultiTrackResults[1] is the source hash result, m_MultiTrackResults[3] is the multitrack verification hashresult
        /// Multitrack verifications are done at the same time as the fastlane write verification and as such overlap this case.
        /// </summary>
        private void SetFatalExceptionOnSourceVerification()
        {
            // The source re-read check applies only to Transfer and Verify.
            if (m_TransferType.In(TransferType.Transfer, TransferType.Verify))
            {
                // A failed source hash, or a re-read hash that differs from the copy hash, means
                // the data sent to destinations cannot be trusted. All synchronizations are then
                // terminated and the loop ends after this file.
                if (m_MultiTrackResults[1] as HashProcessFailure != null || (m_MultiTrackResults[3] as HashProcessSucces != null && (m_MultiTrackResults[1] as HashProcessSucces).Hash != (m_MultiTrackResults[3] as HashProcessSucces).Hash))
                {
                    //This detains all future destination fastlanewrite/hashprocessors. 
                    //Only in progress destination fastlanewrite/hashprocessors slow the source copy/verification thread.
                    m_FatalException = true;
                    TerminateProcessSynchronization(m_MultiTrackProcessSynchronization);
                    TerminateBlockSynchronization(m_MultiTrackCopySynchronization);
                    TerminateBlockSynchronization(m_MultiTrackVerificationSynchronization);
                }
            }
        }
        #endregion
    }
}
