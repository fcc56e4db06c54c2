/*
 * Runs one consumer thread that takes work items one at a time from a shared
 * ThreadProcessSynchronization and acts on each: it creates a directory, writes a file, or repairs
 * a file. For file data it takes blocks from a reader through the read ThreadBlockSynchronization,
 * copies each into its own buffer and writes it to the target stream. When write hashing is on, it
 * reads each written block back and publishes it to hash consumers through a second
 * ThreadBlockSynchronization, acting as their producer. Execute waits until the producer raises
 * ProcessIndex, stores the outcome in its own ResultIndex slot, then counts itself done and
 * pulses. A transfer-limit breach, a cancel, or a failure classed as Canceled or Parameter is
 * fatal: the worker adds to the fatal counters, deletes its output, raises FatalExceptionOccured
 * and leaves the loop.
 */
using IBusinessLogic.Entities.FileSystemInfo;
using IBusinessLogic.Entities.Process;
using IBusinessLogic.Entities.Progress;
using IBusinessLogic.Exceptions;
using LongPath;
using Resources.Types;
using Sentry;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Threading;
using Utilities.FileSystem;
using ExecutionLogic.DataModels;
using ExecutionLogic.Process;
using File = LongPath.File;
using Directory = LongPath.Directory;
using Path = LongPath.Path;

namespace ExecutionLogic.Logic
{
    public class FastLaneWriteProcessor : IThreadProcessor
    {
        protected static readonly log4net.ILog m_Logger = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        #region Private Fields

        /// <summary>
        /// Maps a process index to its target path; an index with no entry makes WriteSingleFile
        /// and CreateDirectory report a skipped success.
        /// </summary>
        private Dictionary<long, string> m_ProcessList;

        private ThreadProcessSynchronization m_ProcessSynchronization;
        /// <summary>
        /// This worker is a consumer on the read synchronization and the producer on the hash
        /// synchronization, which is null when there are no hash consumers.
        /// </summary>
        private ThreadBlockSynchronization m_ReadBlockSynchronization;
        private ThreadBlockSynchronization m_HashBlockSynchronization;
        private FileIOParameters m_FileCopyParameters;

        /// <summary>
        /// Checked inside both block wait loops, so a cancel also ends waits that no pulse would
        /// end.
        /// </summary>
        public CancellationToken m_CancelToken;

        /// <summary>
        /// Private copy of the reader's overlap buffer, so the read lock is released before the
        /// disk write.
        /// </summary>
        private byte[] m_WriteBuffer;
        /// <summary>
        /// Running total across every file this worker handles and the source of progress reports;
        /// the per-file count is the local totalWritten in WriteSingleFile.
        /// </summary>
        private long m_TotalBytesWritten;
        private byte[] m_ReadBuffer;
        /// <summary>
        /// Once set, Execute stops after the current item.
        /// </summary>
        private bool m_FatalExceptionOrCanceled = false;
        private IProgress<ByteProgress> m_WriteProgress;
        private IProgress<ByteProgress> m_VerificationProgress;
        private long m_ProgressUpdateStep;
        private long m_BytesProcessedAfterUpdate;
        /// <summary>
        /// File name shown in progress reports; cleared for a skipped file.
        /// </summary>
        private string m_ShortFileName;
        /// <summary>
        /// Started when an item is taken and stopped after it is handled, so elapsed time adds up
        /// across items.
        /// </summary>
        private Stopwatch m_StopWatchWrite;
        /// <summary>
        /// Remaining byte budget for this worker across all its files; -1 disables the check.
        /// </summary>
        private long m_TransferLimit;
        private bool m_CheckTransferLimit;
        private bool m_CheckForFilesPaths;
        private int m_TransferIndex;

        #endregion

        #region Events

        /// <summary>
        /// Raised only on a fatal failure, with the transfer index and the failure result.
        /// </summary>
        public delegate void FatalExceptionEventHandler(object sender, int index, FileInformation fileInformation, FileProcessFailure failure);

        public event FatalExceptionEventHandler FatalExceptionOccured;

        #endregion

        #region Public Properties

        /// <summary>
        /// Slot in ThreadProcessResults that receives this worker's result for every item.
        /// </summary>
        public int ResultIndex { get; private set; }
        public string Name { get; private set; }

        #endregion

        #region Constructor

        /// <summary>
        /// The synchronization objects are classes, so the stored fields point at the same
        /// instances the other threads use.
        /// </summary>
        public FastLaneWriteProcessor(int resultIndex, int transferIndex, string name, DestinationTransferInformation transferInformation, ref ThreadProcessSynchronization processSynchronization, ref ThreadBlockSynchronization readSynchronization, ref ThreadBlockSynchronization hashSynchronization, CancellationToken cancelToken, FileIOParameters fileCopyParameters)
        {
            ResultIndex = resultIndex;
            m_TransferIndex = transferIndex;
            Name = name;
            m_ProcessList = transferInformation.ProcessList;
            m_TransferLimit = transferInformation.TransferLimit;
            // Any value from 0 up enables the check; with 0, the first block that has any bytes
            // throws TransferLimitException.
            m_CheckTransferLimit = m_TransferLimit > -1;
            m_CheckForFilesPaths = transferInformation.CheckForFilesPaths;
            m_WriteProgress = transferInformation.WriteProgress;
            m_VerificationProgress = transferInformation.VerificationProgress;

            m_CancelToken = cancelToken;

            m_ProcessSynchronization = processSynchronization;
            m_ReadBlockSynchronization = readSynchronization;
            m_HashBlockSynchronization = hashSynchronization;
            m_FileCopyParameters = fileCopyParameters;

            // Sized to the read overlap buffer, so copying BytesInOverlapBuffer bytes always fits.
            m_WriteBuffer = new byte[m_ReadBlockSynchronization.OverlapBuffer.Length];

            if (m_HashBlockSynchronization != null)
            {
                m_ReadBuffer = new byte[m_HashBlockSynchronization.OverlapBuffer.Length];
            }
            else
            {
                // Without a hash synchronization, write hashing is turned off on the passed
                // parameters object, so no later branch locks the null m_HashBlockSynchronization.
                m_FileCopyParameters.UseWriteHashing = false;
            }

            m_StopWatchWrite = new Stopwatch();

            CalculateProgressUpdateStep(transferInformation.TotalBytesToProcess);
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Main loop of the worker thread; each pass handles exactly one item and always ends by
        /// adding one to ProcessedByConsumerCount, even when the item was skipped or failed.
        /// </summary>
        public void Execute()
        {
            // Counts the items this worker has taken; a new item is present once the producer's
            // ProcessIndex differs from it.
            int index = 0;

            while (!m_ProcessSynchronization.FinishedProcessing && !m_FatalExceptionOrCanceled)
            {
                lock (m_ProcessSynchronization)
                {
                    // Example: at the start index is 0, and the wait ends when the producer sets
                    // ProcessIndex to 1; index becomes 1 and the next pass waits until
                    // ProcessIndex reaches 2.
                    while (m_ProcessSynchronization.ProcessIndex == index)
                    {
                        Monitor.Wait(m_ProcessSynchronization);
                    }

                    index++;

                    m_StopWatchWrite.Start();
                }

                if (m_FileCopyParameters.UseWriteHashing)
                {
                    lock (m_HashBlockSynchronization)
                    {
                        // Clears the hash block index, failure flags and counters from the
                        // previous file. It also drops consumers that failed fatally and marks the
                        // hash buffer free, so the first block of the new file is published
                        // without waiting.
                        m_HashBlockSynchronization.ResetState();
                    }
                }
                
                IProcess process = m_ProcessSynchronization.Process;

                if (process is ProcessFolder)
                {
                    ProcessFolder pFolder = process as ProcessFolder;

                    // Reported before the directory is created, so the shown name is still the one
                    // from the previous item.
                    ReportProgress();

                    m_ProcessSynchronization.ThreadProcessResults[ResultIndex] = CreateDirectory(pFolder.DirectoryInformation, pFolder.Index);
                }
                else if (process is ProcessRepair)
                {
                    string oldFileName = String.Empty;
                    ProcessRepair processRepair = process as ProcessRepair;

                    // A missing entry leaves oldFileName null.
                    m_ProcessList.TryGetValue(processRepair.Index, out oldFileName);

                    if (processRepair.UseTempFile)
                    {
                        // Write the data to a temp file next to the target, then move it over the target.
                        // The temp file may have got a unique name, which the result holds.
                        IThreadProcessResult writeResult = WriteSingleFile(processRepair.FileInformation, processRepair.Index, false, false, true);
                        // If the write result is not a FileProcessResult, the move source falls
                        // back to the temp name built before uniquing.
                        m_ProcessSynchronization.ThreadProcessResults[ResultIndex] = RenameFile(writeResult,
                                                                                                (writeResult as FileProcessResult)?.Target ?? oldFileName + ".tmp", oldFileName, processRepair.FileInformation);
                    }
                    else
                    {
                        // If deleting the damaged file fails, the blocks are still consumed by
                        // WriteSingleFile, but the copy written under another name is removed
                        // and the repair is reported as failed.
                        Exception deleteError = null;

                        try
                        {
                            // Delete the damaged file and write it again
                            File.Delete(oldFileName);
                        }
                        catch (Exception deleteException)
                        {
                            deleteError = deleteException;
                        }

                        // Repairs bypass the transfer limit and parent directory creation.
                        IThreadProcessResult repairResult = WriteSingleFile(processRepair.FileInformation, processRepair.Index, false, false, false);

                        // A Target that differs from oldFileName means the data did not land on
                        // the damaged file's path.
                        if (deleteError != null && repairResult is FileProcessSucces writtenCopy && !string.IsNullOrEmpty(writtenCopy.Target) && writtenCopy.Target != oldFileName)
                        {
                            try
                            {
                                // Errors while removing the stray copy are ignored; the delete
                                // error is what gets reported.
                                File.Delete(writtenCopy.Target);
                            }
                            catch
                            {
                            }

                            repairResult = new FileProcessFailure(oldFileName, processRepair.FileInformation.Size, deleteError.Message, deleteError);
                        }

                        m_ProcessSynchronization.ThreadProcessResults[ResultIndex] = repairResult;
                    }
                }
                else if (process is ProcessFile)
                {
                    ProcessFile processFile = process as ProcessFile;

                    // Only ordinary files apply the transfer limit and the parent directory check.
                    m_ProcessSynchronization.ThreadProcessResults[ResultIndex] = WriteSingleFile(processFile.FileInformation, processFile.Index, m_CheckTransferLimit, m_CheckForFilesPaths, false);
                }

                lock (m_ProcessSynchronization)
                {
                    // ProcessedByAllConsumers turns true once this count reaches ConsumerCount.
                    m_ProcessSynchronization.ProcessedByConsumerCount++;
                    Monitor.PulseAll(m_ProcessSynchronization);
                }

                // Stopped after signalling, so the elapsed time covers only this worker's handling
                // of items.
                m_StopWatchWrite.Stop();
            }
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Takes every block of one file from the reader, writes it to the target and returns a
        /// FileProcessSucces or FileProcessFailure. When the file is skipped or fails, it still
        /// adjusts the read and hash counters, so the other threads do not go on waiting for this
        /// worker. With writeToTempFile set, the data goes to a hidden name ending in .tmp, which
        /// the returned Target holds.
        /// </summary>
        private IThreadProcessResult WriteSingleFile(FileInformation fileInformation, long index, bool checkTransferLimit, bool checkForFilesPaths, bool writeToTempFile)
        {
            IThreadProcessResult result = null;
            FileStream fileStreamWrite = null;

            long totalWritten = 0;
            long blockIndex = 0;

            bool skipped = false;

            string outputFileName = string.Empty;
            // Skipped exactly when the process list has no target path for this index.
            skipped = !m_ProcessList.TryGetValue(index, out outputFileName);

            try
            {
                if (!skipped)
                {
                    if (writeToTempFile)
                    {
                        // The suffix is added before uniquing, so a leftover temp file gets a new
                        // unique name rather than being reused.
                        outputFileName += ".tmp";
                    }

                    outputFileName = IOLogic.GetUniqueFileName(outputFileName);

                    m_ShortFileName = Path.GetFileName(outputFileName);

                    ReportProgress();

                    // With WriteFiles off, blocks are still consumed through WriteDataBuffer but
                    // nothing is opened or written, and fileStreamWrite stays null.
                    if (m_FileCopyParameters.WriteFiles)
                    {
                        if (checkForFilesPaths)
                        {
                            string directoryToCreate = Path.GetDirectoryName(outputFileName);

                            if (!Directory.Exists(directoryToCreate))
                            {
                                Directory.CreateDirectory(directoryToCreate, true);
                            }
                        }

                        if (m_FileCopyParameters.SetFileSizeBeforeCopy)
                        {
                            // Preallocates the full length through a short-lived stream with fixed
                            // options, which is closed before the real write stream opens.
                            fileStreamWrite = StreamHelper.GetOutputStream(outputFileName, false, true, true, 8, false, false);
                            fileStreamWrite.SetLength(fileInformation.Size);
                            fileStreamWrite.Close();
                            fileStreamWrite.Dispose();
                        }

                        fileStreamWrite = StreamHelper.GetOutputStream(outputFileName, m_FileCopyParameters.UseAsyncIOWrite, m_FileCopyParameters.UseWriteCache, m_FileCopyParameters.FlushImmediately, m_FileCopyParameters.BufferSize, m_FileCopyParameters.UseWriteHashing, m_FileCopyParameters.SetFileSizeBeforeCopy);

                        if (writeToTempFile)
                        {
                            try
                            {
                                // Failing to hide the temp file does not stop the write.
                                File.SetAttributes(outputFileName, FileAttributes.Hidden);
                            }
                            catch
                            {
                            }
                        }
                    }

                    // Write all blocks except the last buffer
                    while (totalWritten < fileInformation.Size - m_FileCopyParameters.BufferSize)
                    {
                        // Stops early when the reader fails; the code below then records the
                        // failure instead of writing the last block.
                        if (m_ReadBlockSynchronization.ProducerFailed)
                        {
                            break;
                        }

                        // If each block holds BufferSize bytes, with Size 10 MiB and BufferSize 4
                        // MiB: 0 < 6 writes up to 4, 4 < 6 writes up to 8, and 8 < 6 stops,
                        // leaving 2 MiB for the final call. When Size is at most BufferSize, the
                        // loop does not run.
                        totalWritten = WriteDataBuffer(fileStreamWrite, totalWritten, false, ref blockIndex, checkTransferLimit);
                    }

                    // If the read processor has not failed
                    if (!m_ReadBlockSynchronization.ProducerFailed)
                    {
                        // When writing files and using write cache
                        if (m_FileCopyParameters.WriteFiles && m_FileCopyParameters.UseWriteCache)
                        {
                            // Write the rest of the blocks
                            totalWritten = WriteDataBuffer(fileStreamWrite, totalWritten, true, ref blockIndex, checkTransferLimit);

                            // Also sets the throttled byte count back to zero.
                            ReportVerificationProgress();

                            fileStreamWrite.Close();
                            fileStreamWrite.Dispose();
                        }
                        // Same as above, just without cache
                        else if (m_FileCopyParameters.WriteFiles)
                        {
                            // Without write cache, the final block, which may be shorter than a
                            // full buffer, is written through a stream reopened with write cache
                            // on. That stream is positioned at the end of the data already
                            // written.
                            ReportVerificationProgress();

                            fileStreamWrite.Close();
                            fileStreamWrite.Dispose();

                            fileStreamWrite = StreamHelper.GetOutputStream(outputFileName, m_FileCopyParameters.UseAsyncIOWrite, true, m_FileCopyParameters.FlushImmediately, m_FileCopyParameters.BufferSize, m_FileCopyParameters.UseWriteHashing, true);
                            fileStreamWrite.Seek(totalWritten, SeekOrigin.Begin);

                            totalWritten = WriteDataBuffer(fileStreamWrite, totalWritten, true, ref blockIndex, checkTransferLimit);

                            fileStreamWrite.Close();
                            fileStreamWrite.Dispose();
                        }

                        // Write the file attributes
                        if (m_FileCopyParameters.WriteFileAttributes && !IOLogic.SetFileAttributes(outputFileName, fileInformation, out Exception exception))
                        {
                            // The data stays written, but a failure to set attributes turns the
                            // result into a failure.
                            result = new FileProcessFailure(outputFileName, fileInformation.Size, exception.Message, exception);
                        }
                        else
                        {
                            result = new FileProcessSucces(outputFileName, fileInformation.Size, false);
                        }
                    }
                    else
                    {
                        lock (m_ReadBlockSynchronization)
                        {
                            // Counts this worker as done with the current block and wakes the
                            // threads waiting on the read synchronization.
                            m_ReadBlockSynchronization.ProcessedByConsumerCount++;
                            Monitor.PulseAll(m_ReadBlockSynchronization);
                        }

                        if (m_FileCopyParameters.UseWriteHashing)
                        {
                            lock (m_HashBlockSynchronization)
                            {
                                // Tells the hash consumers that no more blocks come for this file.
                                m_HashBlockSynchronization.ProducerFailed = true;
                                Monitor.PulseAll(m_HashBlockSynchronization);
                            }
                        }

                        // This failure carries a fixed message and no exception.
                        result = new FileProcessFailure(outputFileName, fileInformation.Size, "error on producer", null);
                    }
                }
                else
                {
                    m_ShortFileName = string.Empty;
                    result = new FileProcessSucces(outputFileName, fileInformation.Size, true);

                    lock (m_ReadBlockSynchronization)
                    {
                        // A skipped file counts as a failed critical consumer, so
                        // ProcessedByAllConsumers holds without this worker taking any block.
                        // Example: with one critical consumer and no others, this sets the sum to
                        // 1 and keeps it true until the next ResetState.
                        m_ReadBlockSynchronization.ExceptionOnCriticalConsumerCount++;
                        Monitor.PulseAll(m_ReadBlockSynchronization);
                    }

                    if (m_FileCopyParameters.UseWriteHashing)
                    {
                        lock (m_HashBlockSynchronization)
                        {
                            m_HashBlockSynchronization.ProducerFailed = true;
                            Monitor.PulseAll(m_HashBlockSynchronization);
                        }
                    }
                }
            }
            catch (TransferLimitException transferExceeded)
            {
                // Limit breaches are fatal, so this worker takes no further items.
                m_FatalExceptionOrCanceled = true;

                lock (m_ReadBlockSynchronization)
                {
                    // ResetFatalExceptions later subtracts this count from CriticalConsumerCount,
                    // which removes this worker from the read consumers for good.
                    m_ReadBlockSynchronization.FatalExceptionOnCriticalConsumerCount += 1;
                    Monitor.PulseAll(m_ReadBlockSynchronization);
                }

                if (m_FileCopyParameters.UseWriteHashing)
                {
                    lock (m_HashBlockSynchronization)
                    {
                        // The write hasher stops with this worker instead of waiting for a block that never comes.
                        m_HashBlockSynchronization.ProducerFailed = true;
                        m_HashBlockSynchronization.FatalExceptionOnProducer = true;
                        Monitor.PulseAll(m_HashBlockSynchronization);
                    }
                }

                // The size field holds the bytes written before the limit was hit, not the file
                // size.
                result = new FileProcessFailure(outputFileName, totalWritten, transferExceeded.Message, transferExceeded);
            }
            catch (OperationCanceledException opCanceled)
            {
                // Cancellation is handled the same way as a limit breach.
                m_FatalExceptionOrCanceled = true;

                lock (m_ReadBlockSynchronization)
                {
                    m_ReadBlockSynchronization.FatalExceptionOnCriticalConsumerCount += 1;
                    Monitor.PulseAll(m_ReadBlockSynchronization);
                }

                if (m_FileCopyParameters.UseWriteHashing)
                {
                    lock (m_HashBlockSynchronization)
                    {
                        // The write hasher stops with this worker instead of waiting for a block that never comes.
                        m_HashBlockSynchronization.ProducerFailed = true;
                        m_HashBlockSynchronization.FatalExceptionOnProducer = true;
                        Monitor.PulseAll(m_HashBlockSynchronization);
                    }
                }

                result = new FileProcessFailure(outputFileName, totalWritten, opCanceled.Message, opCanceled);
            }
            catch (Exception exception)
            {
                CopyFileFailureReason failureReason = IOLogic.GetFailureReasonByException(exception, false, out string failureMessage, out int _);

                // Only the Canceled and Parameter reasons end the worker; any other failure is
                // recorded and the loop goes on to the next item.
                m_FatalExceptionOrCanceled = failureReason == CopyFileFailureReason.Canceled || failureReason == CopyFileFailureReason.Parameter;
                
                m_Logger.Debug($"Exception occured in WriteSingleFile, it was {(m_FatalExceptionOrCanceled ? "" : "not ")} fatal: Message: {failureMessage}");

                lock (m_ReadBlockSynchronization)
                {
                    if (m_FatalExceptionOrCanceled)
                    {
                        m_ReadBlockSynchronization.FatalExceptionOnCriticalConsumerCount++;
                    }
                    else
                    {
                        m_ReadBlockSynchronization.ExceptionOnCriticalConsumerCount++;
                    }
                    Monitor.PulseAll(m_ReadBlockSynchronization);
                }

                if (m_FileCopyParameters.UseWriteHashing)
                {
                    lock (m_HashBlockSynchronization)
                    {
                        m_HashBlockSynchronization.ProducerFailed = true;
                        // Leaves the hash consumers an empty block.
                        m_HashBlockSynchronization.BytesInOverlapBuffer = 0;
                        // The hash side is marked fatal only when this worker itself stops.
                        m_HashBlockSynchronization.FatalExceptionOnProducer = m_FatalExceptionOrCanceled;
                        Monitor.PulseAll(m_HashBlockSynchronization);
                    }
                }

                result = new FileProcessFailure(outputFileName, totalWritten, exception.Message, exception);
            }
            finally
            {
                try
                {
                    // The stream may be null or already closed; any error here is ignored, so the
                    // result set above is still returned.
                    fileStreamWrite.Close();
                    fileStreamWrite.Dispose();
                }
                catch
                {
                }
            }

            if (m_FatalExceptionOrCanceled)
            {
                lock (m_ProcessSynchronization)
                {
                    // ResetProcessedCount subtracts this count from ConsumerCount, so later items
                    // do not wait for this worker.
                    m_ProcessSynchronization.FatalExceptionOnConsumerCount++;
                    Monitor.PulseAll(m_ProcessSynchronization);
                }

                if (!string.IsNullOrWhiteSpace(outputFileName))
                {
                    try
                    {
                        // Removes the partial output under its final name, with the .tmp suffix
                        // when writing to a temp file; delete errors are ignored.
                        File.Delete(outputFileName);
                    }
                    catch
                    {
                    }
                }

                // The handler receives null when the result is not a FileProcessFailure.
                FatalExceptionOccured?.Invoke(this, m_TransferIndex, fileInformation, result as FileProcessFailure);
            }

            return result;
        }

        private void ReportVerificationProgress()
        {
            m_VerificationProgress?.Report(new ByteProgress(m_ShortFileName, m_TotalBytesWritten, m_StopWatchWrite.ElapsedMilliseconds, 0));

            // The next throttled progress report starts counting from zero.
            m_BytesProcessedAfterUpdate = 0;
        }

        private void ReportProgress()
        {
            m_WriteProgress?.Report(new ByteProgress(m_ShortFileName, m_TotalBytesWritten, m_StopWatchWrite.ElapsedMilliseconds, 0));
        }

        /// <summary>
        /// Waits for the next block from the reader, copies it, writes it and, when hashing, hands
        /// the written bytes to the hash consumers. Returns totalWrite plus the block length;
        /// blockIndex counts the blocks this worker has taken for the current file.
        /// </summary>
        private long WriteDataBuffer(FileStream fileStreamWrite, long totalWrite, bool lastBlock, ref long blockIndex, bool checkTransferLimit)
        {
            int bytesRead = 0;

            lock (m_ReadBlockSynchronization)
            {
                // Waits until the reader has published a block this worker has not yet taken.
                // Example: blockIndex 0 waits while BlockIndex is 0; at BlockIndex 1 it proceeds
                // and blockIndex becomes 1; the next call waits until BlockIndex is 2.
                while ((m_ReadBlockSynchronization.BlockIndex == 0 || blockIndex == m_ReadBlockSynchronization.BlockIndex) && (!m_ReadBlockSynchronization.ProducerFailed && !m_CancelToken.IsCancellationRequested))
                {
                    Monitor.Wait(m_ReadBlockSynchronization);
                }

                // Leaves through the lock statement, which releases the lock; WriteSingleFile
                // catches the OperationCanceledException.
                m_CancelToken.ThrowIfCancellationRequested();

                bytesRead = m_ReadBlockSynchronization.BytesInOverlapBuffer;

                // Copies under the lock, so the reader can refill the overlap buffer once every
                // consumer has counted in.
                Buffer.BlockCopy(m_ReadBlockSynchronization.OverlapBuffer, 0, m_WriteBuffer, 0, bytesRead);

                if (!m_ReadBlockSynchronization.ProducerFailed)
                {
                    // After a producer failure the block is not counted, and bytesRead is whatever
                    // BytesInOverlapBuffer last held.
                    m_ReadBlockSynchronization.ProcessedByConsumerCount++;
                }

                Monitor.PulseAll(m_ReadBlockSynchronization);
            }

            blockIndex++;

            if (m_FileCopyParameters.WriteFiles)
            {
                if (checkTransferLimit)
                {
                    // The budget is charged before the write, so the block that crosses the limit
                    // is never written. Example: with a limit of 5 MiB and 4 MiB blocks, the first
                    // block leaves 1 and is written; the second leaves -3 and throws.
                    m_TransferLimit -= bytesRead;

                    if (m_TransferLimit < 0)
                    {
                        throw new TransferLimitException();
                    }
                }

                fileStreamWrite.Write(m_WriteBuffer, 0, bytesRead);

                if (m_FileCopyParameters.UseWriteHashing)
                {
                    // Read the written block back and hand it to the hashing consumers
                    fileStreamWrite.Seek(-bytesRead, SeekOrigin.Current);
                    // The read ends at the same position the write reached, so the next write
                    // continues in sequence.
                    fileStreamWrite.Read(m_ReadBuffer, 0, bytesRead);

                    lock (m_HashBlockSynchronization)
                    {
                        // Waits until every hash consumer has finished the previous block;
                        // ResetState sets the count to the total, so the first block of a file
                        // does not wait.
                        while (!m_HashBlockSynchronization.ProcessedByAllConsumers && !m_CancelToken.IsCancellationRequested)
                        {
                            Monitor.Wait(m_HashBlockSynchronization);
                        }

                        m_CancelToken.ThrowIfCancellationRequested();

                        Buffer.BlockCopy(m_ReadBuffer, 0, m_HashBlockSynchronization.OverlapBuffer, 0, bytesRead);

                        m_HashBlockSynchronization.BytesInOverlapBuffer = bytesRead;
                        // Zeroing the count marks the new block as unprocessed, and the BlockIndex
                        // increment below tells the hash consumers that it is new.
                        m_HashBlockSynchronization.ProcessedByConsumerCount = 0;
                        m_HashBlockSynchronization.ProducerFailed = false;
                        m_HashBlockSynchronization.LastBlock = lastBlock;
                        m_HashBlockSynchronization.BlockIndex++;

                        Monitor.PulseAll(m_HashBlockSynchronization);
                    }
                }
            }
            
            totalWrite += bytesRead;
            m_TotalBytesWritten += bytesRead;

            m_BytesProcessedAfterUpdate += bytesRead;

            // Throttles reports. Example: with a 10 MiB step and 12 MiB gathered, it reports and
            // keeps 2 MiB. On a last block with only 3 MiB gathered it reports and leaves -7 MiB,
            // so the next report needs 17 MiB more.
            if (m_BytesProcessedAfterUpdate > m_ProgressUpdateStep || lastBlock)
            {
                ReportProgress();

                m_BytesProcessedAfterUpdate -= m_ProgressUpdateStep;
            }

            return totalWrite;
        }

        /// <summary>
        /// Creates the target directory mapped to index. Returns a Skipped success when there is no
        /// mapping and a FolderProcessFailure on any exception; directory failures never set the
        /// fatal flag.
        /// </summary>
        private IThreadProcessResult CreateDirectory(DirectoryInformation directoryInformation, long index)
        {
            IThreadProcessResult result = null;

            string directory = string.Empty;

            try
            {
                if (m_ProcessList.TryGetValue(index, out directory))
                {
                    // Combines the source directory information with the target path.
                    IOLogic.CreateDirectory(new DirectoryInformation(directoryInformation, directory));

                    m_ShortFileName = Path.GetFileName(directory);

                    ReportProgress();

                    result = new FolderProcessSucces
                    {
                        Target = directory
                    };
                }
                else
                {
                    result = new FolderProcessSucces
                    {
                        Skipped = true,
                        Target = directory
                    };
                }
            }
            catch (Exception exception)
            {
                m_Logger.ErrorFormat($"Exception on creating directory '{directory}'. Message: " + exception.Message);

                result = new FolderProcessFailure
                {
                    Target = directory,
                    Exception = exception,
                    Message = exception.Message
                };
            }

            return result;
        }

        /// <summary>
        /// Moves the temp file oldFileName over newFileName on success and deletes the temp file on
        /// failure. Any exception becomes a FileProcessFailure with size 0.
        /// </summary>
        private IThreadProcessResult RenameFile(IThreadProcessResult fileProcessResult, string oldFileName, string newFileName, FileInformation fileInformation)
        {
            try
            {
                if (fileProcessResult is FileProcessSucces)
                {
                    bool readOnlyExists = false;

                    if (File.Exists(newFileName))
                    {
                        // Tests the source's ReadOnly flag, not the existing target's attributes.
                        if ((fileInformation.Attributes & FileAttributes.ReadOnly) == FileAttributes.ReadOnly)
                        {
                            readOnlyExists = true;

                            // Subtraction clears the flag, since it is known to be set; applying
                            // these attributes to the existing target lets the delete below
                            // succeed.
                            fileInformation.Attributes -= FileAttributes.ReadOnly;

                            IOLogic.SetFileAttributes(newFileName, fileInformation, out _);
                        }

                        File.Delete(newFileName);
                    }

                    File.Move(oldFileName, newFileName);

                    if (readOnlyExists)
                    {
                        fileInformation.Attributes |= FileAttributes.ReadOnly;
                    }

                    // The result of applying the attributes to the moved file is ignored.
                    IOLogic.SetFileAttributes(newFileName, fileInformation, out _);

                    (fileProcessResult as FileProcessSucces).Target = newFileName;
                }

                if (fileProcessResult is FileProcessFailure)
                {   
                    if (File.Exists(oldFileName))
                    {
                        File.Delete(oldFileName);
                    }

                    (fileProcessResult as FileProcessSucces).Target = newFileName;
                }
            }
            catch (Exception exception)
            {
                fileProcessResult = new FileProcessFailure(newFileName, 0, exception.Message, exception);
            }

            return fileProcessResult;
        }

        /// <summary>
        /// Sets the progress step to 1% of the total, capped at 50 MiB. Example: 1 GiB gives about
        /// 10.7 MB; 10 GiB would give about 107 MB and is capped at 52,428,800. A total under 100
        /// bytes gives 0, so every block reports.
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

        #endregion
    }
}
