/*
 * Acts as the single producer: it reads each queued file in fixed-size chunks and hands every
 * chunk to consumer threads through a shared overlap buffer. Execute waits on the process
 * synchronization object for the next published item. It records a folder result directly or calls
 * ReadSingleFile, then sets ProcessedByProducer and pulses. ReadSingleFile reads into a private
 * buffer, and CopyReadBufferToOverlapBuffer waits until all consumers have taken the previous
 * block before overwriting the shared one, so reading the next chunk overlaps with hashing the
 * current one. Failures are signalled on both shared objects. Progress reports carry the total
 * bytes read and the stopwatch time spent on work.
 */
using IBusinessLogic.Entities;
using IBusinessLogic.Entities.FileSystemInfo;
using IBusinessLogic.Entities.Process;
using IBusinessLogic.Entities.Progress;
using Resources.Types;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Threading;
using Resources;
using ExecutionLogic.DataModels;
using ExecutionLogic.Process;
using LongPath;
using Utilities.FileSystem;

namespace ExecutionLogic.Logic
{
    public class ReadProcessor : IThreadProcessor
    {
        public int ResultIndex { get; private set; }
        public string Name { get; private set; }
        public CancellationToken m_CancelToken;
        protected static readonly log4net.ILog m_Logger = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Runs only while an item is being handled and is stopped while Execute waits for the next
        /// one, so the reported elapsed time leaves out idle waits.
        /// </summary>
        private Stopwatch m_StopWatch;
        private Queue<IProcess> m_ProcessQueue;
        private IProgress<ByteProgress> m_Progress;
        private FileIOParameters m_FileCopyParameters;
        private byte[] m_ReadBuffer;
        /// <summary>
        /// Bytes read across all files, plus any added through ForwardByteProgressAndReport;
        /// reported as a running total.
        /// </summary>
        private long m_TotalBytesRead;
        private long m_ProgressUpdateStep;
        private long m_BytesProcessedAfterUpdate;
        private bool m_FatalExceptionOrCanceled;
        private bool m_SourceIsWriteProtected;
        private bool m_VerificationOrCheckpoint;
        private ThreadProcessSynchronization m_ProcessSynchronization;
        private ThreadBlockSynchronization m_BlockSynchronization;
        private string m_ShortFileName;

        public ReadProcessor(int resultIndex, string name, SourceReadInformation readInformation, bool verificationOrCheckpoint, IProgress<ByteProgress> progress, ref ThreadProcessSynchronization processSynchronization, ref ThreadBlockSynchronization blockSynchronization, CancellationToken cancelToken, FileIOParameters fileCopyParameters)
        {
            ResultIndex = resultIndex;
            Name = name;
            m_ProcessQueue = readInformation.ProcessQueue;
            m_Progress = progress;
            m_VerificationOrCheckpoint = verificationOrCheckpoint;
            m_SourceIsWriteProtected = readInformation.SourceIsWriteProtected;
            m_CancelToken = cancelToken;
            m_ProcessSynchronization = processSynchronization;
            m_BlockSynchronization = blockSynchronization;
            m_FileCopyParameters = fileCopyParameters;

            // Sized to BufferSize; a read that fills it tells ReadSingleFile that more data may
            // follow.
            m_ReadBuffer = new byte[m_FileCopyParameters.BufferSize];
            m_StopWatch = new Stopwatch();
            CalculateProgressUpdateStep(readInformation.TotalBytesToProcess);
        }

        public void Execute()
        {
            int processCount = 0;
            while (!m_ProcessSynchronization.FinishedProcessing && !m_FatalExceptionOrCanceled)
            {
                lock (m_ProcessSynchronization)
                {
                    m_StopWatch.Stop();
                    // Same handshake as in the consumer: waits until the coordinator raises
                    // ProcessIndex past the number of items already taken.
                    while (m_ProcessSynchronization.ProcessIndex == processCount)
                    {
                        Monitor.Wait(m_ProcessSynchronization);
                    }
                    processCount++;
                    m_StopWatch.Start();
                }
                // A null process, published together with FinishedProcessing, matches no branch,
                // so the loop only acknowledges and then exits at its next check.
                IProcess process = m_ProcessSynchronization.Process;
                if (process is ProcessFolder)
                {
                    m_ProcessSynchronization.ThreadProcessResults[ResultIndex] = new ExecutionLogic.Process.FolderProcessSucces()
                    {
                        Target = (process as ProcessFolder).DirectoryInformation.Path
                    };
                }
                else if (process is ProcessFile || process is ProcessRepair)
                {
                    m_ProcessSynchronization.ThreadProcessResults[ResultIndex] = ReadSingleFile(process, m_BlockSynchronization);
                }
                else if (process is ProcessVerify)
                {
                    m_ProcessSynchronization.ThreadProcessResults[ResultIndex] = ReadSingleFile(process, m_BlockSynchronization);
                }
                lock (m_ProcessSynchronization)
                {
                    // Acknowledges the item so the coordinator's wait for all threads can end.
                    m_ProcessSynchronization.ProcessedByProducer = true;
                    Monitor.PulseAll(m_ProcessSynchronization);
                }
            }
        }

        /// <summary>
        /// Adds bytes handled outside this reader to the running total and reports at once under
        /// the given file's name.
        /// </summary>
        public void ForwardByteProgressAndReport(string fileName, long bytes)
        {
            m_ShortFileName = LongPath.Path.GetFileName(fileName);
            m_TotalBytesRead += bytes;
            ReportProgress();
        }


        /// <summary>
        /// Streams one file to the consumers and returns a file success or failure that carries the
        /// bytes read.
        /// </summary>
        private IThreadProcessResult ReadSingleFile(IProcess process, ThreadBlockSynchronization threadBlockSynchronization)
        {
            IThreadProcessResult processResult = null;
            FileStream inputStream = null;
            long bytesRead = 0;

            FileInformation fileInformation = null;
            if (process is ProcessFile || process is ProcessRepair)
            {
                fileInformation = (process as ProcessFile).FileInformation;
            }
            else if (process is ProcessVerify)
            {
                fileInformation = (process as ProcessVerify).FileInformation;
            }
            try
            {
                try
                {
                    m_ShortFileName = LongPath.Path.GetFileName(fileInformation.FullName);
                    ReportProgress();

                    // Starting at a full-buffer value lets the loop make its first read.
                    int bytesThisKick = m_FileCopyParameters.BufferSize;

                    inputStream = StreamHelper.GetInputStream(fileInformation.FullName,
                        m_SourceIsWriteProtected, m_VerificationOrCheckpoint,
                        m_FileCopyParameters.UseAsyncIORead, m_FileCopyParameters.UseReadCache, m_FileCopyParameters.BufferSize);

                    // Keeps reading while each read fills the buffer and, when critical consumers
                    // exist, CriticalConsumersActive holds and ExceptionOnAllCriticalConsumers
                    // does not. A shorter read is published as the last block. With a 1 MiB
                    // buffer, a 2.5 MiB file is read as 1, 1 and 0.5 MiB; an exact 2 MiB file
                    // needs a third, empty read; an empty file publishes one empty last block.
                    while (bytesThisKick == m_FileCopyParameters.BufferSize && (!threadBlockSynchronization.HasCriticalConsumers ||
                        threadBlockSynchronization.CriticalConsumersActive && !threadBlockSynchronization.ExceptionOnAllCriticalConsumers))
                    {
                        bytesThisKick = inputStream.Read(m_ReadBuffer, 0, m_FileCopyParameters.BufferSize);
                        bytesRead += bytesThisKick;
                        m_TotalBytesRead += bytesThisKick;
                        m_BytesProcessedAfterUpdate += bytesThisKick;
                        // Reports once the bytes since the last report exceed the step, and keeps
                        // the remainder: with a 10 MB step, 12 MB accumulated leaves 2 MB toward
                        // the next report. A step of 0 reports after every non-empty read.
                        if (m_BytesProcessedAfterUpdate > m_ProgressUpdateStep)
                        {
                            ReportProgress();
                            m_BytesProcessedAfterUpdate -= m_ProgressUpdateStep;
                        }
                        CopyReadBufferToOverlapBuffer(threadBlockSynchronization, bytesThisKick, (bytesThisKick < m_FileCopyParameters.BufferSize));
                    }
                    ReportProgress();
                    m_BytesProcessedAfterUpdate = 0;
                    // If reading stopped for the critical consumers, the block stream is ended so
                    // that waiting consumers are released instead of waiting for a last block.
                    if (threadBlockSynchronization.HasCriticalConsumers)
                    {
                        if (!threadBlockSynchronization.CriticalConsumersActive ||
                            threadBlockSynchronization.ExceptionOnAllCriticalConsumers)
                        {
                            TerminateBlockSynchronization(threadBlockSynchronization);
                        }
                    }
                    // Also reached when reading stopped early for critical consumers; bytesRead
                    // then holds only what was read.
                    processResult = new ExecutionLogic.Process.FileProcessSucces(fileInformation.FullName, bytesRead, false);
                }
                catch (OperationCanceledException ocex)
                {
                    // Cancellation is fatal. The flags on the process object let the coordinator
                    // stop, and ending the block stream wakes any consumer blocked in its wait.
                    m_FatalExceptionOrCanceled = true;
                    lock (m_ProcessSynchronization)
                    {
                        m_ProcessSynchronization.ProducerFailed = true;
                        m_ProcessSynchronization.FatalExceptionOnProducer = m_FatalExceptionOrCanceled;
                    }
                    TerminateBlockSynchronization(threadBlockSynchronization);
                    processResult = new ExecutionLogic.Process.FileProcessFailure(fileInformation.FullName, bytesRead, ocex.Message, ocex);
                }
                catch (Exception ex)
                {
                    string message; int errorNumber;
                    // The exception is classified first. A NoError classification leads to one
                    // attempt to reopen the file; if that attempt throws, its reason and exception
                    // replace the first ones. The item is reported as failed either way.
                    CopyFileFailureReason reason = IOLogic.GetFailureReasonByException(ex, true, out message, out errorNumber);
                    if (reason == CopyFileFailureReason.NoError)
                    {
                        try
                        {
                            inputStream = StreamHelper.GetInputStream(fileInformation.FullName,
                                m_SourceIsWriteProtected, m_VerificationOrCheckpoint,
                                m_FileCopyParameters.UseAsyncIORead, m_FileCopyParameters.UseReadCache, m_FileCopyParameters.BufferSize);

                        }
                        catch (Exception exx)
                        {
                            reason = IOLogic.GetFailureReasonByException(exx, true, out message, out errorNumber);
                            ex = exx;
                        }
                    }
                    // Only an OperationCancelled classification makes a general error fatal; any
                    // other error fails this file, and Execute goes on to later items.
                    m_FatalExceptionOrCanceled = reason == CopyFileFailureReason.OperationCancelled;
                    TerminateBlockSynchronization(threadBlockSynchronization);
                    lock (m_ProcessSynchronization)
                    {
                        m_ProcessSynchronization.ProducerFailed = true;
                        m_ProcessSynchronization.FatalExceptionOnProducer = m_FatalExceptionOrCanceled;
                    }
                    m_Logger.Debug($"Exception occured in ReadSinglefile, Checkpoint/Verification = {m_VerificationOrCheckpoint}, Fatal = {m_FatalExceptionOrCanceled}");
                    processResult = new ExecutionLogic.Process.FileProcessFailure(fileInformation.FullName, bytesRead, ex.Message, ex);
                }
            }
            finally
            {
                // The empty catch also absorbs the null stream that is left when opening failed.
                try
                {
                    inputStream.Close();
                    inputStream.Dispose();
                }
                catch { }
            }
            return processResult;
        }

        /// <summary>
        /// Reports the short file name, the running byte total and the worked milliseconds, with 0
        /// as the last argument; nothing is sent when no progress sink was given.
        /// </summary>
        private void ReportProgress()
        {
            var byteProgress = new ByteProgress(m_ShortFileName, m_TotalBytesRead, m_StopWatch.ElapsedMilliseconds, 0);
            m_Progress?.Report(byteProgress);
        }


        /// <summary>
        /// Publishes one chunk: waits until every consumer has taken the previous block or
        /// cancellation is requested, then fills the shared buffer and resets the per-block state.
        /// </summary>
        private void CopyReadBufferToOverlapBuffer(ThreadBlockSynchronization blockSynchronization, int bytesRead, bool lastBlock)
        {
            Monitor.Enter(blockSynchronization);
            try
            {
                while (!blockSynchronization.ProcessedByAllConsumers && !m_CancelToken.IsCancellationRequested)
                {
                    Monitor.Wait(blockSynchronization);
                }
                m_CancelToken.ThrowIfCancellationRequested();

                Buffer.BlockCopy(m_ReadBuffer, 0, blockSynchronization.OverlapBuffer, 0, bytesRead);
                blockSynchronization.BytesInOverlapBuffer = bytesRead;
                // Zeroing the count makes the next publish wait again until each consumer
                // acknowledges this block; failure and fatal flags left over from an earlier item
                // are cleared here too.
                blockSynchronization.ProcessedByConsumerCount = 0;
                blockSynchronization.ProducerFailed = false;
                blockSynchronization.LastBlock = lastBlock;
                blockSynchronization.ResetFatalExceptions();
                // Consumers wait for BlockIndex to rise; it rises inside the same lock as the
                // copy, so they never see the new index with a half-written buffer.
                blockSynchronization.BlockIndex++;
                Monitor.PulseAll(blockSynchronization);
            }
            catch
            {
                throw;
            }
            finally
            {
                Monitor.Exit(blockSynchronization);
            }
        }

        /// <summary>
        /// Marks the stream as failed with no data, records whether the failure is fatal and wakes
        /// all waiters; consumers then copy zero bytes and stop.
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
        /// Sets one report per 1% of the total, capped at 50 MiB (52,428,800 bytes). For example, 1
        /// GiB gives 10,737,418; 10 GiB would give 107,374,182 and is capped; totals under 100
        /// bytes give 0.
        /// </summary>
        private void CalculateProgressUpdateStep(long totalBytesToProcess)
        {
            m_ProgressUpdateStep = totalBytesToProcess / 100;
            if (m_ProgressUpdateStep > 50 * 1024 * 1024)
            {
                m_ProgressUpdateStep = 50 * 1024 * 1024;
            }
            m_BytesProcessedAfterUpdate = 0;
        }
    }
}
