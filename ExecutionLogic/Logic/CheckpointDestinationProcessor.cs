/*
 * Runs as one destination worker in a block-based copy. For each process published on the shared
 * process synchronization, it either creates a folder, or takes a file's blocks from the copy
 * overlap buffer and writes them to the mapped destination path. It then re-reads that file and
 * feeds its blocks to the verification overlap buffer as their producer. Threads coordinate
 * through Monitor wait and pulse on the shared synchronization objects, with block indexes and
 * consumer counts marking each hand-off. Fatal failures or cancellation set a flag that ends the
 * loop, removes the partial file and raises FatalExceptionOccured.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using System.Threading;
using log4net;
using Resources.Types;
using Utilities.FileSystem;
using LongPath;
using IBusinessLogic.Entities;
using IBusinessLogic.Entities.FileSystemInfo;
using IBusinessLogic.Entities.Process;
using IBusinessLogic.Entities.Progress;
using IBusinessLogic.Exceptions;
using ExecutionLogic.DataModels;
using ExecutionLogic.Process;

namespace ExecutionLogic.Logic
{
    /// <summary>
    /// Buffers, byte totals and the progress remainder are used without any locking, so calls into
    /// one instance from more than one thread would race on them; only the synchronization objects
    /// are shared.
    /// </summary>
    public class CheckpointDestinationProcessor : IThreadProcessor
    {
        /// <summary>
        /// Raised with the transfer index rather than ResultIndex, together with the source file
        /// information and the failure result, when a file write ends fatally.
        /// </summary>
        public delegate void FatalExceptionEventHandler(object sender, int index, FileInformation fileInformation, FileProcessFailure failure);

        // ====================== Class variables ======================
        protected static readonly ILog m_Logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        public event FatalExceptionEventHandler FatalExceptionOccured;
        public CancellationToken m_CancelToken;
        // ====================== Members ======================
        // --------------------- settings ---------------------
        private FileIOParameters m_FileCopyParameters;

        // --------------------- synchronisation ---------------------
        private ThreadProcessSynchronization m_ProcessSynchronization;
        /// <summary>
        /// The copy synchronization is consumed here, since blocks are read from its overlap
        /// buffer, while the verification synchronization is produced here, since its overlap
        /// buffer is filled from the re-read file.
        /// </summary>
        private ThreadBlockSynchronization   m_CopySynchronization;
        private ThreadBlockSynchronization   m_VerificationSynchronization;

        // --------------------- state ---------------------
        private byte[] m_ReadBuffer;
        /// <summary>
        /// Cumulative over every file this instance handles and never reset, so progress reports
        /// carry a running total rather than a per-file count.
        /// </summary>
        private long   m_TotalBytesRead;
        private byte[] m_WriteBuffer;
        private long   m_TotalBytesWritten;
        /// <summary>
        /// m_BytesProcessedAfterUpdate is shared by the write and verification phases and is set
        /// back to zero at the end of each phase.
        /// </summary>
        private long   m_ProgressUpdateStep;
        private long   m_BytesProcessedAfterUpdate;

        /// <summary>
        /// Once set, Execute stops after acknowledging the current process; it is set on
        /// cancellation, on a transfer-limit breach, or on an exception classified as fatal.
        /// </summary>
        private bool   m_FatalExceptionOrCanceled;

        private IProgress<ByteProgress> m_WriteProgress;
        private IProgress<ByteProgress> m_VerificationProgress;
        /// <summary>
        /// Both stopwatches are stopped while Execute waits for the next process, so idle time is
        /// not counted; write time runs from the hand-off until the file's blocks are written, then
        /// verification time runs during the re-read.
        /// </summary>
        private Stopwatch m_WriteStopWatch;
        private Stopwatch m_VerificationStopWatch;

        /// <summary>
        /// Slot in ThreadProcessResults for the write or folder result; the verification result
        /// goes to the next slot, ResultIndex + 1.
        /// </summary>
        public int ResultIndex { get; private set; }
        public string Name     { get; private set; }

        /// <summary>
        /// File name part of the current target, shown in progress reports; it is emptied for
        /// skipped files.
        /// </summary>
        private string m_ShortFileName;

        /// <summary>
        /// Remaining byte budget, reduced by each block in WriteDataBuffer and carried across
        /// files.
        /// </summary>
        private long m_TransferLimit;
        private bool m_CheckTransferLimit;
        /// <summary>
        /// When set, the destination's parent folder is created before writing if it does not
        /// exist.
        /// </summary>
        private bool m_CheckForFilesPaths;

        /// <summary>
        /// Maps a process index to its destination path; an index missing from the map makes the
        /// folder or file be skipped.
        /// </summary>
        private Dictionary<long, string> m_ProcessList;

        /// <summary>
        /// Identifies this destination in FatalExceptionOccured and in verification progress
        /// reports.
        /// </summary>
        private int m_TransferIndex;
        
        public CheckpointDestinationProcessor(int resultIndex,
                                              int transferIndex,
                                              string name,
                                              DestinationTransferInformation transferInformation,
                                              ref ThreadProcessSynchronization processSynchronization,
                                              ref ThreadBlockSynchronization copySynchronization,
                                              ref ThreadBlockSynchronization verificationSynchronization,
                                              CancellationToken cancelToken,
                                              FileIOParameters fileCopyParameters)
        {
            ResultIndex      = resultIndex;
            m_TransferIndex  = transferIndex;
            Name             = name;
            m_ProcessList    = transferInformation.ProcessList;
            m_TransferLimit  = transferInformation.TransferLimit;
            // A limit of -1 or any other negative value turns transfer limiting off.
            m_CheckTransferLimit = (m_TransferLimit > -1);
            m_CheckForFilesPaths = transferInformation.CheckForFilesPaths;
            m_WriteProgress  = transferInformation.WriteProgress;
            m_VerificationProgress = transferInformation.VerificationProgress;
            m_CancelToken    = cancelToken;

            // The fields hold the same synchronization objects as the other threads, which the
            // lock and Monitor calls below rely on.
            m_ProcessSynchronization      = processSynchronization;
            m_CopySynchronization         = copySynchronization;
            m_VerificationSynchronization = verificationSynchronization;

            m_FileCopyParameters = fileCopyParameters;

            // Each overlap buffer must hold at least BufferSize bytes, because up to that many
            // bytes are block-copied into or out of it.
            m_ReadBuffer  = new byte[m_FileCopyParameters.BufferSize];
            m_WriteBuffer = new byte[m_FileCopyParameters.BufferSize];

            m_WriteStopWatch = new Stopwatch();
            m_VerificationStopWatch = new Stopwatch();

            CalculateProgressUpdateStep(transferInformation.TotalBytesToProcess);
        }

        /// <summary>
        /// loops until destination processor is finished
        /// </summary>
        public void Execute()
        {
            // Counts processes seen by this worker; a new process is available once the shared
            // ProcessIndex differs from it.
            var processIndex = 0;
            while (!m_ProcessSynchronization.FinishedProcessing && !m_FatalExceptionOrCanceled)
            {
                IProcess process;
                // *** enter critical section
                lock (m_ProcessSynchronization)
                {
                    // suspend stopwatch until new item is available
                    m_WriteStopWatch.Stop();
                    // Verification time is not restarted here; it resumes only once the write
                    // phase of a file ends.
                    m_VerificationStopWatch.Stop();

                    // spin until new process is available
                    while (m_ProcessSynchronization.ProcessIndex == processIndex)
                    {
                        // spin away
                        Monitor.Wait(m_ProcessSynchronization);
                    }
                    // Monitor.Wait above releases the lock while waiting, which lets the publisher
                    // change ProcessIndex and pulse before this thread continues.
                    processIndex++;

                    // activate stopwatch
                    m_WriteStopWatch.Start();

                } // *** end of critical section

                // Read outside the lock; a process that is neither a folder nor a file gets only
                // the acknowledgement at the end of the iteration.
                process = m_ProcessSynchronization.Process;
                if (process is ProcessFolder)
                {
                    var processFolder = process as ProcessFolder;
                    // Reports progress with the previous short name before the folder is handled;
                    // CreateDirectory reports again once the folder exists.
                    ReportWriteProgress();
                    m_ProcessSynchronization.ThreadProcessResults[ResultIndex] =
                        CreateDirectory(processFolder.DirectoryInformation, processFolder.Index);
                } 
                else if (process is ProcessFile)
                {
                    var processFile = process as ProcessFile;
                    string fileName;
                    // fileName comes back as the destination path actually used, which is the path
                    // the verification read then opens.
                    m_ProcessSynchronization.ThreadProcessResults[ResultIndex] =
                        WriteSingleFile(processFile.FileInformation, processFile.Index, m_CheckTransferLimit, m_CheckForFilesPaths, out fileName);

                    // suspend stopwatch until new item is available
                    m_WriteStopWatch.Stop();
                    m_VerificationStopWatch.Start();

                    // Runs after every file, whatever the write result was, and stores its own
                    // result in the slot after ResultIndex.
                    m_ProcessSynchronization.ThreadProcessResults[ResultIndex+1] =
                        ReadSingleFileForVerification(fileName, m_VerificationSynchronization);
                }

                // set flag that producer is complete with this process and wait until consumers are also ready
                lock (m_ProcessSynchronization)
                {
                    // Records this worker's outcome on the copy synchronization: the fatal count
                    // on fatal failure or cancellation, the other count otherwise, then wakes
                    // threads waiting on it.
                    lock (m_CopySynchronization)
                    {
                        if (m_FatalExceptionOrCanceled)
                        {
                            m_CopySynchronization.FatalExceptionOnCriticalConsumerCount++;
                        }
                        else
                        {
                            m_CopySynchronization.ExceptionOnCriticalConsumerCount++;
                        }

                        Monitor.PulseAll(m_CopySynchronization);
                    }

                    if (m_FatalExceptionOrCanceled)
                    {
                        // Two consumer slots are counted, matching the two results this worker
                        // produces per process.
                        m_ProcessSynchronization.FatalExceptionOnConsumerCount += 2;
                    }

                    // Together with adding 2 to ProcessedByConsumerCount, this tells the process
                    // publisher that both the write and the verification of the current process
                    // are done.
                    m_ProcessSynchronization.ProcessedByProducer = true;
                    m_ProcessSynchronization.ProcessedByConsumerCount += 2;
                    Monitor.PulseAll(m_ProcessSynchronization);
                }
            }
        }

        /// <summary>
        /// Producer for the verification synchronization: reads the just-written file in BufferSize
        /// blocks and hands each to the verification consumers through the overlap buffer. Example
        /// with BufferSize 4096 and a 10000-byte file: reads return 4096, 4096 and 1808; the last
        /// is shorter than the buffer, so it is flagged as the last block and the loop ends. A file
        /// of exactly 8192 bytes needs a third read returning 0, which becomes an empty last block.
        /// </summary>
        private IThreadProcessResult ReadSingleFileForVerification(string fileName, ThreadBlockSynchronization threadBlockSynchronization)
        {
            IThreadProcessResult result = null;
            System.IO.FileStream fileStream = null;
            long bytesRead = 0;
            try
            {
                // prepare progress for single file
                m_ShortFileName = Path.GetFileName(fileName);
                ReportVerificationProgress();

                // try and open input file
                var bytesInBlock = m_FileCopyParameters.BufferSize;
                // Reading stops early once the critical consumers are no longer active or have all
                // raised exceptions; without critical consumers the whole file is read.
                fileStream = StreamHelper.GetInputStream(fileName, false, true, false, false, m_FileCopyParameters.BufferSize);

                // read input file into read buffer and copy to overlap buffer
                while (bytesInBlock == m_FileCopyParameters.BufferSize
                       && (!threadBlockSynchronization.HasCriticalConsumers
                           || threadBlockSynchronization.CriticalConsumersActive
                           && !threadBlockSynchronization.ExceptionOnAllCriticalConsumers))
                {
                    bytesInBlock = fileStream.Read(m_ReadBuffer, 0, m_FileCopyParameters.BufferSize);
                    bytesRead += bytesInBlock;
                    m_TotalBytesRead += bytesInBlock;
                    m_BytesProcessedAfterUpdate += bytesInBlock;
                    // Subtracting the step rather than zeroing keeps the remainder, so reports
                    // stay spaced by one step of data.
                    if (m_BytesProcessedAfterUpdate > m_ProgressUpdateStep)
                    {
                        ReportVerificationProgress();
                        m_BytesProcessedAfterUpdate -= m_ProgressUpdateStep;
                    }

                    // Blocks until every consumer has taken the previous block, so only one block
                    // is in flight at a time.
                    CopyReadBufferToOverlapBuffer(threadBlockSynchronization, bytesInBlock, bytesInBlock < m_FileCopyParameters.BufferSize);
                }

                // flush progress for last block
                ReportVerificationProgress();
                // Zeroed so the next file's write phase starts its own count.
                m_BytesProcessedAfterUpdate = 0;

                // When reading stopped because the critical consumers went away, the consumers
                // still waiting are released by marking the producer failed with an empty buffer.
                if (threadBlockSynchronization.HasCriticalConsumers)
                {
                    if (!threadBlockSynchronization.CriticalConsumersActive || threadBlockSynchronization.ExceptionOnAllCriticalConsumers)
                    {
                        TerminateBlockSynchronization(threadBlockSynchronization);
                    }
                }
                                
                // Reports bytesRead, which is less than the file size when reading stopped early.
                result = new FileProcessSucces(fileName, bytesRead, false);
            }
            catch (OperationCanceledException exception)
            {
                // Cancellation is always fatal and ends Execute after this process.
                m_FatalExceptionOrCanceled = true;
                TerminateBlockSynchronization(threadBlockSynchronization);
                result = new FileProcessFailure(fileName, bytesRead, exception.Message, exception);
            }
            catch (Exception exception)
            {
                int win32Error;
                // With a None reason the file is opened once more; if that open fails, its
                // exception and reason replace the first, and if it succeeds the read is still
                // returned as a failure.
                var reason = IOLogic.GetFailureReasonByException(exception, true, out _, out win32Error);
                // try again to open the file
                if (reason == CopyFileFailureReason.None)
                {
                    try
                    {
                        fileStream = StreamHelper.GetInputStream(fileName, false, true, false, false, m_FileCopyParameters.BufferSize);
                    }
                    catch (Exception e)
                    {
                        reason = IOLogic.GetFailureReasonByException(e, true, out _, out win32Error);
                        exception = e;
                    }
                }

                // Only OperationAborted is fatal here, whereas the write path also treats None as
                // fatal.
                m_FatalExceptionOrCanceled = reason == CopyFileFailureReason.OperationAborted;
                TerminateBlockSynchronization(threadBlockSynchronization);
                
                m_Logger.Debug($"Exception occured in ReadSingleFileForVerification, Fatal = {m_FatalExceptionOrCanceled}");
                result = new FileProcessFailure(fileName, bytesRead, exception.Message, exception);
            }
            finally
            {
                // Close throws when the stream was never opened; the empty catch absorbs that as
                // well as any close error.
                try
                {
                    fileStream.Close();
                    fileStream.Dispose();
                }
                catch
                {
                    // ignored
                }
            }

            return result;
        }

        /// <summary>
        /// Looks up the destination path for the folder's process index; a missing entry gives a
        /// skipped success, otherwise the folder is created from the source information and that
        /// path. Failures are logged and returned, never rethrown, so folder errors do not set the
        /// fatal flag.
        /// </summary>
        private IThreadProcessResult CreateDirectory(DirectoryInformation directoryInformation, long index)
        {
            IThreadProcessResult result = null;
            var destinationPath = string.Empty;
            try
            {
                if (m_ProcessList.TryGetValue(index, out destinationPath))
                {
                    IOLogic.CreateDirectory(new DirectoryInformation(directoryInformation, destinationPath));
                    m_ShortFileName = Path.GetFileName(destinationPath);
                    ReportWriteProgress();
                    
                    result = new FolderProcessSucces { Target = destinationPath };
                }
                else
                {
                    // destinationPath is null here, because TryGetValue failed.
                    result = new FolderProcessSucces { Skipped = true, Target = destinationPath };
                }
            }
            catch (Exception exception)
            {
                m_Logger.ErrorFormat("Exception on creating directory '" + destinationPath + "'. Message: " + exception.Message);
                result = new FolderProcessFailure { Target = destinationPath, Exception = exception, Message = exception.Message };
            }

            return result;
        }

        /// <summary>
        /// Consumes one file's source blocks from the copy synchronization and writes them to the
        /// destination path mapped to index; with WriteFiles off the blocks are consumed without
        /// writing. Every path must release the other threads: a skip or a producer failure adjusts
        /// the copy counts and, with write hashing, marks the verification producer failed.
        /// fileName ends as the path used, or null when the index is not mapped.
        /// </summary>
        private IThreadProcessResult WriteSingleFile(FileInformation fileInformation, long index, bool checkTransferLimit, bool checkForFilesPaths, out string fileName)
        {
            IThreadProcessResult result = null;
            System.IO.FileStream fileStreamWrite = null;

            long totalWrite = 0;
            long filePosition = 0;
            var skipped = false;

            fileName = string.Empty;
            skipped = !m_ProcessList.TryGetValue(index, out fileName);
                        
            try
            {
                if (!skipped)
                {
                    // prepare progress for single file
                    fileName = IOLogic.GetUniqueFileName(fileName);
                    m_ShortFileName = Path.GetFileName(fileName);
                    ReportWriteProgress();

                    if (m_FileCopyParameters.WriteFiles)
                    {
                        if (checkForFilesPaths)
                        {
                            var filePath = Path.GetDirectoryName(fileName);
                            if (!Directory.Exists(filePath))
                            {
                                Directory.CreateDirectory(filePath, true);
                            }
                        }

                        // The file is first opened with a small fixed buffer and extended to the
                        // source size, then closed before the real output stream is opened.
                        if (m_FileCopyParameters.SetFileSizeBeforeCopy)
                        {
                            fileStreamWrite = StreamHelper.GetOutputStream(fileName, false, true, true, 8, false, false);
                            fileStreamWrite.SetLength(fileInformation.Size);
                            fileStreamWrite.Close();
                            fileStreamWrite.Dispose();
                        }

                        fileStreamWrite = StreamHelper.GetOutputStream(fileName, m_FileCopyParameters.UseAsyncIOWrite,
                            m_FileCopyParameters.UseWriteCache,
                            m_FileCopyParameters.FlushImmediately, 
                            m_FileCopyParameters.BufferSize,
                            m_FileCopyParameters.UseWriteHashing,
                            m_FileCopyParameters.SetFileSizeBeforeCopy);
                    }

                    // consume first n-1 blocks with writes
                    var bufferSize = m_FileCopyParameters.BufferSize;
                    // Takes every block except the last. With BufferSize 4096 and a 10000-byte
                    // file the bound is 5904: totals 0 and 4096 pass, 8192 does not, so two blocks
                    // are taken here and the last 1808 bytes below. An 8192-byte file takes one
                    // block here; an empty file takes none, so only the last-block call runs.
                    while (totalWrite < fileInformation.Size - bufferSize && !m_CopySynchronization.ProducerFailed)
                    {
                        totalWrite = WriteDataBuffer(fileStreamWrite, totalWrite, false, ref filePosition, checkTransferLimit);
                    }

                    // consume last block with writes && flush writes
                    if (!m_CopySynchronization.ProducerFailed)
                    {
                        if (m_FileCopyParameters.WriteFiles)
                        {
                            if (m_FileCopyParameters.UseWriteCache)
                            {
                                totalWrite = WriteDataBuffer(fileStreamWrite, totalWrite, true, ref filePosition, checkTransferLimit);
                                fileStreamWrite.Close();
                                fileStreamWrite.Dispose();
                            }
                            else
                            {
                                // Without the write cache, the stream is closed and reopened with
                                // caching enabled and positioned after the data already written.
                                // The last block is then written directly after that data.
                                fileStreamWrite.Close();
                                fileStreamWrite.Dispose();
                                fileStreamWrite = StreamHelper.GetOutputStream(fileName, m_FileCopyParameters.UseAsyncIOWrite,
                                    true,
                                    m_FileCopyParameters.FlushImmediately, 
                                    m_FileCopyParameters.BufferSize,
                                    m_FileCopyParameters.UseWriteHashing, true);
                                fileStreamWrite.Seek(totalWrite, System.IO.SeekOrigin.Begin);
                                totalWrite = WriteDataBuffer(fileStreamWrite, totalWrite, true, ref filePosition, checkTransferLimit);
                                fileStreamWrite.Close();
                                fileStreamWrite.Dispose();
                            }
                        }
                        else
                        {
                            // With WriteFiles off fileStreamWrite is null, so WriteDataBuffer only
                            // takes and counts the last block.
                            totalWrite = WriteDataBuffer(fileStreamWrite, totalWrite, true, ref filePosition, checkTransferLimit);
                        }
                        

                        // Set file attributes when writing is completed
                        if (m_FileCopyParameters.WriteFileAttributes && !IOLogic.SetFileAttributes(fileName, fileInformation, out var exception))
                        {
                            result = new FileProcessFailure(fileName, fileInformation.Size, exception.Message, exception);
                        }
                        else
                        {
                            result = new FileProcessSucces(fileName, fileInformation.Size, false);
                        }
                    }
                    else
                    {
                        // set the number of received processed blocks to 1 to terminate synchronization loops
                        lock (m_CopySynchronization)
                        {
                            m_CopySynchronization.ProcessedByConsumerCount++;
                            Monitor.PulseAll(m_CopySynchronization);
                        }

                        // Verification consumers are only told to stop when write hashing is on.
                        if (m_FileCopyParameters.UseWriteHashing)
                        {
                            lock (m_VerificationSynchronization)
                            {
                                m_VerificationSynchronization.ProducerFailed = true;
                                Monitor.PulseAll(m_VerificationSynchronization);
                            }
                        }

                        result = new FileProcessFailure(fileName, fileInformation.Size, "error on producer", null);
                    }
                }
                else
                {
                    // A skipped file still adds a critical-consumer exception on the copy
                    // synchronization and, with write hashing, marks the verification producer
                    // failed, so threads waiting on either are woken.
                    m_ShortFileName = string.Empty;
                    result = new FileProcessSucces(fileName, fileInformation.Size, true);

                    lock (m_CopySynchronization)
                    {
                        m_CopySynchronization.ExceptionOnCriticalConsumerCount++;
                        Monitor.PulseAll(m_CopySynchronization);
                    }

                    if (m_FileCopyParameters.UseWriteHashing)
                    {
                        lock (m_VerificationSynchronization)
                        {
                            m_VerificationSynchronization.ProducerFailed = true;
                            Monitor.PulseAll(m_VerificationSynchronization);
                        }
                    }
                }

                // Resets the shared progress remainder, which can be negative after the forced
                // last-block report.
                m_BytesProcessedAfterUpdate = 0;
            }
            catch (TransferLimitException exception)
            {
                // A transfer-limit breach is fatal; the verification threads are only woken here,
                // without marking the producer failed.
                m_FatalExceptionOrCanceled = true;
                if (m_FileCopyParameters.UseWriteHashing)
                {
                    lock (m_VerificationSynchronization)
                    {
                        Monitor.PulseAll(m_VerificationSynchronization);
                    }
                }
                result = new FileProcessFailure(fileName, totalWrite, exception.Message, exception);
            }
            catch (OperationCanceledException exception)
            {
                m_FatalExceptionOrCanceled = true;
                if (m_FileCopyParameters.UseWriteHashing)
                {
                    lock (m_VerificationSynchronization)
                    {
                        Monitor.PulseAll(m_VerificationSynchronization);
                    }
                }
                result = new FileProcessFailure(fileName, totalWrite, exception.Message, exception);
            }
            catch (Exception exception)
            {
                int win32Error;
                var reason = IOLogic.GetFailureReasonByException(exception, false, out var message, out win32Error);
                // Both OperationAborted and None count as fatal on the write path.
                m_FatalExceptionOrCanceled = reason == CopyFileFailureReason.OperationAborted || reason == CopyFileFailureReason.None;

                m_Logger.Debug($"Exception occured in WriteSingleFile, it was {(m_FatalExceptionOrCanceled ? "" : "not ")} " +
                               $"fatal: Message: {message}");

                if (m_FileCopyParameters.UseWriteHashing)
                {
                    lock (m_VerificationSynchronization)
                    {
                        // Releases the verification consumers with an empty buffer and tells them
                        // whether the failure was fatal.
                        m_VerificationSynchronization.ProducerFailed = true;
                        m_VerificationSynchronization.BytesInOverlapBuffer = 0;
                        m_VerificationSynchronization.FatalExceptionOnProducer = m_FatalExceptionOrCanceled;
                        Monitor.PulseAll(m_VerificationSynchronization);
                    }
                }

                result = new FileProcessFailure(fileName, totalWrite, exception.Message, exception);
            }
            finally
            {
                try
                {
                    fileStreamWrite.Close();
                    fileStreamWrite.Dispose();
                }
                catch
                {
                    // ignored
                }
            }

            
            // Fatal outcomes remove the destination file, which may be partly written, and notify
            // listeners; the flag then ends Execute's loop once the current process is
            // acknowledged.
            if (m_FatalExceptionOrCanceled)
            {
                if (!string.IsNullOrWhiteSpace(fileName))
                {
                    try
                    {
                        File.Delete(fileName);
                    }
                    catch
                    {
                        // ignored
                    }
                }
                // Each path that sets the flag inside this method also assigns a
                // FileProcessFailure, so the cast yields that failure.
                FatalExceptionOccured?.Invoke(this, m_TransferIndex, fileInformation, result as FileProcessFailure);
            }

            return result;
        }
        
        private void ReportWriteProgress()
        {
            m_WriteProgress?.Report(new ByteProgress(m_ShortFileName, m_TotalBytesWritten,
                m_WriteStopWatch.ElapsedMilliseconds, 0));
        }

        private void ReportVerificationProgress()
        {
            // Verification progress carries m_TransferIndex, whereas write progress carries 0.
            m_VerificationProgress?.Report(new ByteProgress(m_ShortFileName, m_TotalBytesRead,
                m_VerificationStopWatch.ElapsedMilliseconds, m_TransferIndex));
        }

        /// <summary>
        /// Producer side of a block hand-off: waits until every consumer has taken the current
        /// block or cancellation is requested, then publishes the new block by copying it, clearing
        /// the consumer count and failure flags and incrementing BlockIndex, which consumers wait
        /// on.
        /// </summary>
        private void CopyReadBufferToOverlapBuffer(ThreadBlockSynchronization blockSynchronization, int bytesRead, bool lastBlock)
        {
            Monitor.Enter(blockSynchronization);
            try
            {
                // wait until buffer is processed by all consumers
                while (!blockSynchronization.ProcessedByAllConsumers && !m_CancelToken.IsCancellationRequested)
                {
                    Monitor.Wait(blockSynchronization);
                }

                // Cancellation during the wait throws OperationCanceledException, which
                // ReadSingleFileForVerification treats as fatal.
                m_CancelToken.ThrowIfCancellationRequested();

                // copy read buffer content to overlap buffer, adjust buffer info and free buffer
                Buffer.BlockCopy(m_ReadBuffer, 0, blockSynchronization.OverlapBuffer, 0, bytesRead);
                blockSynchronization.BytesInOverlapBuffer = bytesRead;
                blockSynchronization.ProcessedByConsumerCount = 0;
                blockSynchronization.ProducerFailed = false;
                blockSynchronization.LastBlock = lastBlock;
                blockSynchronization.ResetFatalExceptions();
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
        /// Consumer side of a block hand-off: blockIndex counts blocks this file has taken, and the
        /// wait ends once the shared BlockIndex is nonzero and differs from it, or on producer
        /// failure or cancellation. The block is copied out under the lock, and the consumer count
        /// is raised so the producer can tell when all consumers are done.
        /// </summary>
        private long WriteDataBuffer(System.IO.FileStream fileStreamWrite, long totalWrite, bool lastBlock, ref long blockIndex, bool checkTransferLimit)
        {
            var bytesRead = 0;
            
            // wait and get buffer from write pool
            Monitor.Enter(m_CopySynchronization);
            try
            {
                while ((m_CopySynchronization.BlockIndex == 0 || blockIndex == m_CopySynchronization.BlockIndex)
                       && !m_CopySynchronization.ProducerFailed && !m_CancelToken.IsCancellationRequested)
                {
                    Monitor.Wait(m_CopySynchronization);
                }

                m_CancelToken.ThrowIfCancellationRequested();
                
                bytesRead = m_CopySynchronization.BytesInOverlapBuffer;
                Buffer.BlockCopy(m_CopySynchronization.OverlapBuffer, 0, m_WriteBuffer, 0, bytesRead);
                // When the producer failed the block is still copied, but it is not acknowledged.
                if (!m_CopySynchronization.ProducerFailed)
                {
                    m_CopySynchronization.ProcessedByConsumerCount++;
                }
                Monitor.PulseAll(m_CopySynchronization);
                blockIndex++;
            }
            catch
            {
                throw;
            }
            finally
            {
                Monitor.Exit(m_CopySynchronization);
            }

            if (checkTransferLimit)
            {
                // The budget spans all files: with 10000 bytes left and 4096-byte blocks it goes
                // 5904, 1808, then -2288, so the third block throws before it is written.
                m_TransferLimit -= bytesRead;
                if (m_TransferLimit < 0)
                {
                    throw new TransferLimitException();
                }
            }

            // write to output file or correlate output file
            fileStreamWrite?.Write(m_WriteBuffer, 0, bytesRead);
            totalWrite += bytesRead;
            m_TotalBytesWritten += bytesRead;

            // adapt progress
            m_BytesProcessedAfterUpdate += bytesRead;
            if ((m_BytesProcessedAfterUpdate > m_ProgressUpdateStep) || lastBlock)
            {
                ReportWriteProgress();
                // On the last block the report is forced, and the subtraction can drive the
                // counter negative; WriteSingleFile resets it to zero afterwards.
                m_BytesProcessedAfterUpdate -= m_ProgressUpdateStep;
            }

            return totalWrite;
        }

        /// <summary>
        /// Marks the producer failed with an empty buffer and records whether the failure was
        /// fatal, then wakes all waiters, which ends consumer wait loops such as the one in
        /// WriteDataBuffer.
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
        /// Use up to around one percent of total progress for single progress bar updates, capped at 50 MB
        /// </summary>
        private void CalculateProgressUpdateStep(long totalBytesToProcess)
        {
            // Example: 1 GiB gives 10,737,418 bytes per report; 10 GiB would give 107,374,182,
            // which is capped at 52,428,800. Totals under 100 bytes give a step of 0, so every
            // nonzero block triggers a report.
            m_ProgressUpdateStep = totalBytesToProcess / 100;
            if (m_ProgressUpdateStep > 50 * 1024 * 1024)
            {
                m_ProgressUpdateStep = 50 * 1024 * 1024;
            }

            m_BytesProcessedAfterUpdate = 0;
        }
    }
}
