/*
 * Runs a verification pass over a queue of items with one reader thread, one hashing thread and a
 * coordinating loop, all started on the thread pool. The loop dequeues each ProcessVerify and
 * publishes it through ResetVerificationThreads. It then waits in
 * GetResultsFromVerificationThreads until both threads have acknowledged, and pushes the item with
 * a copy of both results onto the shared result queue. Result slot 0 belongs to the reader and
 * slot 1 to the hasher. When the loop ends, a null item published with FinishedProcessing set lets
 * both threads leave their loops, and Execute returns once all three work items have signalled.
 */
using IBusinessLogic.Entities.Process;
using IBusinessLogic.Entities.FileSystemInfo;
using Resources.Types;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using System.Threading;
using IBusinessLogic.Entities.Progress;
using Utilities.ExtendedClasses;
using Resources;
using ExecutionLogic.DataModels;
using ExecutionLogic.Process;
using LongPath;

namespace ExecutionLogic.Logic
{
    public class VerificationManager
    {
        /// <summary>
        /// Items to verify, the same queue object that the reader receives; an item whose read was
        /// cancelled is put back here.
        /// </summary>
        public Queue<IProcess> ProcessQueue;
        protected static readonly log4net.ILog m_Logger = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private CancellationTokenSource m_ReadCancelTokenSource;
        private ThreadProcessSynchronization m_ProcessSynchronization;
        private ThreadBlockSynchronization m_BlockSynchronization;
        private FileIOParameters m_FileVerificationParameters;
        /// <summary>
        /// When true, files that fail the FileExistsAndNotModified check are passed over without
        /// being read.
        /// </summary>
        private bool m_SkipOverMissingOrModifiedFiles;
        private byte[] m_ReadBuffer;
        private long m_TotalBytesRead;
        /// <summary>
        /// One event per work item: 0 for the coordinating loop, 1 for the reader, 2 for the
        /// hasher.
        /// </summary>
        private ManualResetEvent[] m_WaitHandles;
        private ReadProcessor m_ReadProcessor;
        private HashProcessor m_HashProcessor;
        private IThreadProcessResult[] m_VerificationResults;
        private bool m_FatalExceptionOrCanceled;
        private NotifyingConcurrentQueue<Tuple<IProcess, IThreadProcessResult[]>> m_ResultQueue;
        private IProgress<ByteProgress> m_Progress;

        public VerificationManager(bool skipOverMissingOrModifiedFiles,
            SourceReadInformation sourceReadInformation,
            CancellationTokenSource cancelTokenSource,
            FileIOParameters fileVerificationParameters,
            ref NotifyingConcurrentQueue<Tuple<IProcess, IThreadProcessResult[]>> resultQueue)
        {
            m_SkipOverMissingOrModifiedFiles = skipOverMissingOrModifiedFiles;
            m_ReadBuffer = new byte[fileVerificationParameters.BufferSize];
            ProcessQueue = sourceReadInformation.ProcessQueue;
            m_ReadCancelTokenSource = cancelTokenSource;
            m_FileVerificationParameters = fileVerificationParameters;
            m_ResultQueue = resultQueue;
            m_Progress = sourceReadInformation.ReadProgress;
            CreateIThreadProcessors(sourceReadInformation);
        }


        /// <summary>
        /// Create the read and hash processors that do the verify work
        /// </summary>
        private void CreateIThreadProcessors(SourceReadInformation sourceReadInformation)
        {
            // Both processors receive these two objects and one cancellation token, so the
            // coordinator's pulses, resets and cancellation reach both of them.
            m_ProcessSynchronization = new ThreadProcessSynchronization(2, 1);
            m_BlockSynchronization = new ThreadBlockSynchronization(1, 0, m_FileVerificationParameters.BufferSize);

            m_ReadProcessor = new ReadProcessor(0, "Verification ReadProcessor", sourceReadInformation, true, sourceReadInformation.ReadProgress, ref m_ProcessSynchronization, ref m_BlockSynchronization, m_ReadCancelTokenSource.Token, m_FileVerificationParameters);
            m_HashProcessor = new HashProcessor(1, "Verification HashProcessor", ref m_ProcessSynchronization, ref m_BlockSynchronization, m_ReadCancelTokenSource.Token, m_FileVerificationParameters.HashType);
            
            m_WaitHandles = new ManualResetEvent[3];
        }


        /// <summary>
        /// Pulses both monitors without changing any state, so every waiter rechecks its condition.
        /// Waits that test the cancellation token then throw: after cancelling, a reader blocked on
        /// the overlap buffer raises OperationCanceledException.
        /// </summary>
        public void KickSynchronization()
        {
            lock (m_ProcessSynchronization)
            {
                Monitor.PulseAll(m_ProcessSynchronization);
            }
            lock (m_BlockSynchronization)
            {
                Monitor.PulseAll(m_BlockSynchronization);
            }
        }

        /// <summary>
        /// Blocks the caller until all three work items finish; with an empty queue nothing is
        /// started and the call returns at once.
        /// </summary>
        public void Execute()
        {
            if (ProcessQueue.Count > 0)
            {
                m_WaitHandles[1] = new ManualResetEvent(false);
                m_WaitHandles[1].Reset();
                ThreadPool.QueueUserWorkItem((_) =>
                {
                    try
                    {
                        m_ReadProcessor.Execute();
                    }
                    finally
                    {
                        m_WaitHandles[1].Set();
                    }
                });

                m_WaitHandles[2] = new ManualResetEvent(false);
                m_WaitHandles[2].Reset();
                ThreadPool.QueueUserWorkItem((_) =>
                {
                    try
                    {
                        m_HashProcessor.Execute();
                    }
                    finally
                    {
                        m_WaitHandles[2].Set();
                    }
                });

                m_WaitHandles[0] = new ManualResetEvent(false);
                m_WaitHandles[0].Reset();
                ThreadPool.QueueUserWorkItem((_) =>
                {
                    try
                    {
                        ProcessIndexedItems();
                    }
                    finally
                    {
                        m_Logger.Debug("FastLane Manager exited");
                        m_WaitHandles[0].Set();
                    }
                });
                
                // Each finally block sets its event even when its worker throws.
                WaitHandle.WaitAll(m_WaitHandles);
            }
        }


        private void ProcessIndexedItems()
        {
            while (ProcessQueue.Count > 0 && !m_FatalExceptionOrCanceled
                && m_BlockSynchronization.ConsumersActive)
            {
                IProcess process = ProcessQueue.Dequeue();
                // Items of any other type are dequeued and dropped without a result.
                if (process is ProcessVerify)
                {
                    // Fills in the file details that ReadSingleFile later uses for the path.
                    IOLogic.AddFileInformationToProcessVerify(process as ProcessVerify);
                    if (!m_SkipOverMissingOrModifiedFiles || IOLogic.FileExistsAndNotModified(process as ProcessVerify))
                    {
                        ResetVerificationThreads(process);
                        m_VerificationResults = GetResultsFromVerificationThreads();
                        m_ResultQueue.Enqueue(new Tuple<IProcess, IThreadProcessResult[]>(m_ProcessSynchronization.Process, m_VerificationResults));
                        // A reader failure caused by cancellation puts the item back on the queue;
                        // the fatal flag taken in GetResultsFromVerificationThreads then ends the
                        // loop with the item still queued.
                        if (m_VerificationResults[0] is FileProcessFailure && (m_VerificationResults[0] as FileProcessFailure).Exception is OperationCanceledException)
                        {
                            ProcessQueue.Enqueue(process);
                        }
                    }
                }
                // Ending the block object again records this manager's fatal flag there and pulses
                // its waiters once more.
                if (m_BlockSynchronization.ProducerFailed)
                {
                    TerminateBlockSynchronization(m_BlockSynchronization);
                }
                // A fatal producer failure sets FinishedProcessing so both threads leave their
                // loops.
                if (m_ProcessSynchronization.FatalExceptionOnProducer)
                {
                    TerminateProcessSynchronization(m_ProcessSynchronization);
                }
                if (m_FatalExceptionOrCanceled)
                {
                    TerminateProcessSynchronization(m_ProcessSynchronization);
                    TerminateBlockSynchronization(m_BlockSynchronization);
                }
            }
            // Publishing a null item raises ProcessIndex, which releases any thread still waiting
            // for a new item; otherwise that thread would keep Execute's WaitAll from returning.
            ResetVerificationThreads(null);
        }

        /// <summary>
        /// Clears the results and sets FinishedProcessing. A worker already waiting for a new
        /// ProcessIndex stays there until the next publish.
        /// </summary>
        private void TerminateProcessSynchronization(ThreadProcessSynchronization processSynchronization)
        {
            Monitor.Enter(processSynchronization);
            Array.Clear(processSynchronization.ThreadProcessResults, 0, processSynchronization.ThreadProcessResults.Length);
            processSynchronization.FinishedProcessing = true;
            Monitor.PulseAll(processSynchronization);
            Monitor.Exit(processSynchronization);
        }

        /// <summary>
        /// Same steps as in ReadProcessor, but using this manager's fatal flag.
        /// </summary>
        private void TerminateBlockSynchronization(ThreadBlockSynchronization blockSynchronization)
        {
            Monitor.Enter(blockSynchronization);
            blockSynchronization.ProducerFailed = true;
            blockSynchronization.BytesInOverlapBuffer = 0;
            blockSynchronization.FatalExceptionOnProducer = m_FatalExceptionOrCanceled;
            Monitor.PulseAll(blockSynchronization);
            Monitor.Exit(blockSynchronization);
        }

        /// <summary>
        /// Publishes an item, or null to finish, to both threads: it clears the previous results,
        /// resets the counts and the block object's state, then raises ProcessIndex, which ends the
        /// threads' wait. This is the only place where both locks are held at once, with the
        /// process lock taken first.
        /// </summary>
        private void ResetVerificationThreads(IProcess process)
        {
            Monitor.Enter(m_ProcessSynchronization);
            try
            {
                m_ProcessSynchronization.Process = process;
                Array.Clear(m_ProcessSynchronization.ThreadProcessResults, 0, m_ProcessSynchronization.ThreadProcessResults.Length);
                m_ProcessSynchronization.ResetProcessedCount();
                m_ProcessSynchronization.FinishedProcessing = (process == null);
                lock (m_BlockSynchronization)
                {
                    m_BlockSynchronization.ResetState();
                }
                m_ProcessSynchronization.ProcessIndex++;
                Monitor.PulseAll(m_ProcessSynchronization);
            }
            catch
            {}
            finally
            {
                Monitor.Exit(m_ProcessSynchronization);
            }
        }

        /// <summary>
        /// Waits until ProcessedByAllThreads holds, takes the producer's fatal flag and copies the
        /// results while still holding the lock; the copy keeps the queued results intact when the
        /// next publish clears the shared array.
        /// </summary>
        private IThreadProcessResult[] GetResultsFromVerificationThreads()
        {
            var processResults = new IThreadProcessResult[m_ProcessSynchronization.ThreadProcessResults.Length];
            Monitor.Enter(m_ProcessSynchronization);
            try
            {
                while (!m_ProcessSynchronization.ProcessedByAllThreads)
                {
                    Monitor.Wait(m_ProcessSynchronization);
                }
                m_FatalExceptionOrCanceled = m_ProcessSynchronization.FatalExceptionOnProducer;
                Array.Copy(m_ProcessSynchronization.ThreadProcessResults, processResults, m_ProcessSynchronization.ThreadProcessResults.Length);
            }
            catch
            {}
            finally
            {
                Monitor.Exit(m_ProcessSynchronization);
            }
            return processResults;
        }

    }
}
