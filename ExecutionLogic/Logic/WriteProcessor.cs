/*
 * Runs a consumer thread that turns a sequence of process items into folders and files on the
 * target. Execute waits on the process handshake for each new item from the main thread. It sends
 * folders to CreateDirectory, repair items to a direct or temp-file write followed by RenameFile,
 * and plain files to WriteSingleFile, then stores the result in its own slot and signals
 * completion. WriteSingleFile pulls file data block by block from the reader's overlap buffer
 * through WriteDataBuffer. When write hashing is on, it reads each block back and passes it on to
 * hash consumers through a second overlap buffer.
 */
using ExecutionLogic.DataModels;
using ExecutionLogic.Process;
using IBusinessLogic.Entities;
using IBusinessLogic.Entities.FileSystemInfo;
using IBusinessLogic.Entities.Process;
using IBusinessLogic.Entities.Progress;
using IBusinessLogic.Exceptions;
using IBusinessLogic.Types;
using log4net;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Reflection;
using System.Threading;
using Utilities.FileSystem;
using LongPath;
using System.Diagnostics;
using IBusinessLogic.Entities.Concurrency;

namespace ExecutionLogic.Logic
{
    /// <summary>
    /// One writer thread. Its Index selects the slot in ThreadProcessResults that it fills for
    /// every item, and it is a consumer on the process and read handshakes and the producer on the
    /// hash handshake.
    /// </summary>
    public class WriteProcessor : IThreadProcessor
    {
        protected static readonly ILog m_Logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Maps an item index to its full target path. An index that is absent means the item is
        /// skipped rather than written.
        /// </summary>
        private Dictionary<int, string> m_ProcessList;
        /// <summary>
        /// Shared with the main thread: ProcessIndex announces a new item, and
        /// ProcessedByConsumerCount and FatalExceptionOnConsumerCount report back how it went.
        /// </summary>
        private ThreadProcessSynchronization m_ProcessSynchronization;
        /// <summary>
        /// Handshake with the reading thread, which places each block in OverlapBuffer and advances
        /// BlockIndex.
        /// </summary>
        private ThreadBlockSynchronization m_ReadBlockSynchronization;
        /// <summary>
        /// Handshake with hash consumers, for which this class acts as producer. It is null when no
        /// hashing thread exists.
        /// </summary>
        private ThreadBlockSynchronization m_HashBlockSynchronization;

        public int Index { get; private set; }
        public string Name { get; private set; }

        private FileIOParameters m_FileCopyParameters;
        public CancellationToken m_CancelToken;

        private byte[] m_WriteBuffer;
        /// <summary>
        /// Bytes handled over the lifetime of this instance, across all files. It is never reset,
        /// so progress reports are cumulative.
        /// </summary>
        private long m_TotalBytesWritten;
        private byte[] m_ReadBuffer;

        /// <summary>
        /// Sticky once set. It ends the Execute loop after the current item and is never cleared.
        /// </summary>
        private bool m_FatalExceptionOrCanceled;

        private IProgress<ByteProgress> m_WriteProgress;
        private IProgress<ByteProgress> m_VerificationProgress;

        private long m_ProgressUpdateStep;
        /// <summary>
        /// Bytes counted since the last progress report. It is compared against
        /// m_ProgressUpdateStep and reset to 0 after each file that finishes without an exception.
        /// </summary>
        private long m_BytesProcessedAfterUpdate;

        private string m_ShortFileName;


        /// <summary>
        /// Started for each item and stopped after it. Because it is never reset,
        /// ElapsedMilliseconds is the total write time across all items.
        /// </summary>
        private Stopwatch m_StopWatchWrite;

        /// <summary>
        /// Remaining byte budget, shared across all files. WriteDataBuffer lowers it block by
        /// block.
        /// </summary>
        private long m_TransferLimit;
        private bool m_CheckTransferLimit;

        /// <summary>
        /// The ref parameters are only copied into fields, so the synchronization objects are
        /// shared with the caller and the other threads.
        /// </summary>
        public WriteProcessor(int index, string name, DestinationTransferInformation transferInformation, ref ThreadProcessSynchronization processSynchronization, ref ThreadBlockSynchronization readSynchronization, ref ThreadBlockSynchronization hashSynchronization, CancellationToken cancelToken, FileIOParameters fileCopyParameters)
        {
            Index = index;
            Name = name;

            m_ProcessList = transferInformation.ProcessList;

            m_TransferLimit = transferInformation.TransferLimit;
            // Any negative limit such as -1 turns checking off. A limit of 0 turns it on, so the
            // first non-empty block throws TransferLimitException.
            m_CheckTransferLimit = (m_TransferLimit > -1);

            m_WriteProgress = transferInformation.WriteProgress;
            m_VerificationProgress = transferInformation.VerificationProgress;
            m_CancelToken = cancelToken;

            m_ProcessSynchronization = processSynchronization;
            m_ReadBlockSynchronization = readSynchronization;
            m_HashBlockSynchronization = hashSynchronization;

            m_FileCopyParameters = fileCopyParameters;

            // Sized to the reader's overlap buffer so a whole block can be copied out in one
            // BlockCopy.
            m_WriteBuffer = new byte[m_ReadBlockSynchronization.OverlapBuffer.Length];

            if (m_HashBlockSynchronization != null)
            {
                m_ReadBuffer = new byte[m_HashBlockSynchronization.OverlapBuffer.Length];
            }
            else
            {
                // Without a hash handshake there is nobody to hand verified blocks to. Turning the
                // flag off makes every hashing branch below skip m_HashBlockSynchronization, which
                // is null here.
                m_FileCopyParameters.UseWriteHashing = false;
            }

            m_StopWatchWrite = new Stopwatch();

            // Must run after the fields are set, because it also zeroes
            // m_BytesProcessedAfterUpdate.
            CalculateProgressUpdateStep(transferInformation.TotalBytesToProcess);


        }


        #region(----- public events - helper object FileProcessFailure -----)

        public delegate void FatalExceptionEventHandler(object sender, int index, FileInformation fileInformation, FileProcessFailure failure);
        /// <summary>
        /// On every Process where some Thread Generates a fatal Exception.
        /// The Exception is within the Result object
        /// </summary>
        public event FatalExceptionEventHandler FatalExceptionOccured;

        #endregion


        /// <summary>
        /// Consumer loop run on this thread. It handles one item per round until the main thread
        /// sets FinishedProcessing or a fatal error or cancellation occurs.
        /// </summary>
        public void Execute()
        {
            // Counts items consumed so far. A new item exists when ProcessIndex differs from it,
            // for example ProcessIndex 3 with localIndex 2.
            int localIndex = 0;

            while (!m_ProcessSynchronization.FinishedProcessing && !m_FatalExceptionOrCanceled)
            {
                #region(----- wait for producer -----)
                lock (m_ProcessSynchronization)
                {
                    // A while loop rather than an if guards against wakeups from PulseAll calls
                    // meant for other state changes.
                    while (m_ProcessSynchronization.ProcessIndex == localIndex)
                    {
                        Monitor.Wait(m_ProcessSynchronization);
                    }

                    localIndex++;

                    m_StopWatchWrite.Start();
                }
                #endregion


                #region(----- reset for next file only if we use Write Hashing -----)

                // Clears the hash handshake before each item so the hash consumers start the new
                // file from a clean state.
                if (m_FileCopyParameters.UseWriteHashing)
                {
                    lock (m_HashBlockSynchronization)
                    {
                        m_HashBlockSynchronization.ResetState();
                    }
                }

                #endregion


                #region(----- perform process tasks -----)

                // Read outside the lock. The main thread only publishes the next item after this
                // thread has bumped ProcessedByConsumerCount.
                var processItem = m_ProcessSynchronization.Process;

                if (processItem is ProcessFolder)
                {
                    ProcessFolder processFolder = processItem as ProcessFolder;

                    ReportProgress();

                    // Folder errors come back as FolderProcessFailure and never set
                    // m_FatalExceptionOrCanceled, so processing goes on.
                    m_ProcessSynchronization.ThreadProcessResults[Index] = CreateDirectory(processFolder.DirectoryInformation, processFolder.Index);

                }
                else if (processItem is ProcessRepair)
                {
                    string fullTargetFileName = string.Empty;

                    ProcessRepair processRepairItem = processItem as ProcessRepair;
                    // On a missing key TryGetValue leaves fullTargetFileName null.
                    m_ProcessList.TryGetValue(processRepairItem.Index, out fullTargetFileName);

                    if (processRepairItem.UseTempFile)
                    {
                        IThreadProcessResult writeResult = WriteSingleFile(processRepairItem.FileInformation, processRepairItem.Index, true);
                        // The written name is taken from the result's Target because
                        // GetUniqueFileName may have changed it. The name plus ".tmp" is only a
                        // fallback when Target is null.
                        string tempFileName = (writeResult as FileProcessSucces)?.Target ?? (writeResult as FileProcessFailure)?.Target ?? fullTargetFileName + ".tmp";
                        m_ProcessSynchronization.ThreadProcessResults[Index] = RenameFile(writeResult, tempFileName, fullTargetFileName);
                    }
                    else
                    {
                        try
                        {
                            // Removes the existing target before rewriting it in place. A missing
                            // file or other delete error is ignored, and the write that follows
                            // reports any real problem.
                            LongPath.File.Delete(fullTargetFileName);
                        }
                        catch
                        {
                            //do nothing
                        }

                        m_ProcessSynchronization.ThreadProcessResults[Index] = WriteSingleFile(processRepairItem.FileInformation, processRepairItem.Index);
                    }

                }
                else if (processItem is ProcessFile)
                {
                    ProcessFile processFile = processItem as ProcessFile;
                    // Only plain file items pass the transfer limit flag. Folder and repair items
                    // are not counted against the limit.
                    m_ProcessSynchronization.ThreadProcessResults[Index] = WriteSingleFile(processFile.FileInformation, processFile.Index, false, m_CheckTransferLimit);

                }

                #endregion


                #region(----- announce finish process to Main -----)

                lock (m_ProcessSynchronization)
                {
                    // Together with PulseAll, this tells the main thread that this consumer's
                    // result slot is filled for the current item.
                    m_ProcessSynchronization.ProcessedByConsumerCount++;

                    Monitor.PulseAll(m_ProcessSynchronization);
                }

                #endregion

                m_StopWatchWrite.Stop();

            }
        }


        /// <summary>
        /// performs all IO-Work for a file
        /// </summary>
        /// <param name="fileInformation">the file read Information</param>
        /// <param name="index">index of the File</param>
        /// <param name="writeToTempFile">wheter or not we write to a file with a .tmp extension</param>
        /// <returns>process Result for the file</returns>
        private IThreadProcessResult WriteSingleFile(FileInformation fileInformation, int index, bool writeToTempFile = false, bool checkTransferLimit = false)
        {
            // Writes one file from the reader's blocks and returns its result. Every exit path
            // also updates the read and hash handshakes so that neither the reader nor the hash
            // consumers keep waiting for this thread.
            IThreadProcessResult processResult = null;
            FileStream fileStreamWrite = null;
            long totalWrite = 0;
            long blockIndex = 0;

            bool skipped = false;
            string fullTargetFileName = string.Empty;

            // A missing entry means this item is not written, but it is still answered below so
            // the handshakes stay in step.
            skipped = !m_ProcessList.TryGetValue(index, out fullTargetFileName);

            try
            {
                if (!skipped)
                {
                    if (writeToTempFile)
                    {
                        //we are using a temp file so add another Extension
                        fullTargetFileName = fullTargetFileName + ".tmp";
                    }


                    // May return a different name when the path is taken. From here on only this
                    // name is written, reported and deleted.
                    fullTargetFileName = IOLogic.GetUniqueFileName(fullTargetFileName);

                    //report new file
                    m_ShortFileName = LongPath.Path.GetFileName(fullTargetFileName);
                    ReportProgress();

                    if (m_FileCopyParameters.WriteFiles)
                    {
                        #region(-- if we have to expand the file first --)

                        if (m_FileCopyParameters.SetFileSizeBeforeCopy)
                        {
                            // Opens with fixed arguments just to reserve the final size with
                            // SetLength, then closes, before the real stream is opened.
                            fileStreamWrite = StreamHelper.GetOutputStream(fullTargetFileName, false, true, true, 8, false, false);
                            fileStreamWrite.SetLength(fileInformation.Size);
                            fileStreamWrite.Close();
                            fileStreamWrite.Dispose();
                        }
                        #endregion

                        // When WriteFiles is off, no stream is opened. WriteDataBuffer then still
                        // takes every block from the reader and counts progress, but it writes
                        // nothing.
                        fileStreamWrite = StreamHelper.GetOutputStream(fullTargetFileName, m_FileCopyParameters.UseAsyncIOWrite, m_FileCopyParameters.UseWriteCache, m_FileCopyParameters.FlushImmediately, m_FileCopyParameters.BufferSize, m_FileCopyParameters.UseWriteHashing, m_FileCopyParameters.SetFileSizeBeforeCopy);

                        if (writeToTempFile)
                        {
                            try
                            {
                                // Hides the temp file until RenameFile moves it to the final name.
                                // A failure to set the attribute does not stop the copy.
                                LongPath.File.SetAttributes(fullTargetFileName, FileAttributes.Hidden);
                            }
                            catch { /* ignore */ }
                        }
                    }

                    int bufferSize = m_FileCopyParameters.BufferSize;

                    // Leaves at least one block for the final call with lastBlock true. For
                    // example, with Size 10 MB and bufferSize 4 MB, if each block fills the
                    // buffer, the loop writes at 0 and 4 MB, stops at 8 MB because 8 < 6 is false,
                    // and the last 2 MB follow. A size of 0 skips the loop entirely.
                    while ((totalWrite < fileInformation.Size - bufferSize && !m_ReadBlockSynchronization.ProducerFailed))
                    {
                        totalWrite = WriteDataBuffer(fileStreamWrite, totalWrite, false, ref blockIndex, checkTransferLimit);

                    }

                    if (!m_ReadBlockSynchronization.ProducerFailed)
                    {
                        // With the write cache the same stream takes the final block. Otherwise
                        // the stream is reopened first, as the next branch explains.
                        if (m_FileCopyParameters.WriteFiles && m_FileCopyParameters.UseWriteCache)
                        {
                            totalWrite = WriteDataBuffer(fileStreamWrite, totalWrite, true, ref blockIndex, checkTransferLimit);

                            fileStreamWrite.Close();
                            fileStreamWrite.Dispose();
                        }
                        else if (m_FileCopyParameters.WriteFiles)
                        {
                            fileStreamWrite.Close();
                            fileStreamWrite.Dispose();

                            // Without the write cache the stream is reopened with both trailing
                            // flags set and positioned after the bytes already written, so the
                            // final block follows what the loop wrote.
                            fileStreamWrite = StreamHelper.GetOutputStream(fullTargetFileName, m_FileCopyParameters.UseAsyncIOWrite, true, m_FileCopyParameters.FlushImmediately, m_FileCopyParameters.BufferSize, m_FileCopyParameters.UseWriteHashing, true);

                            fileStreamWrite.Seek(totalWrite, SeekOrigin.Begin);

                            totalWrite = WriteDataBuffer(fileStreamWrite, totalWrite, true, ref blockIndex, checkTransferLimit);

                            fileStreamWrite.Close();
                            fileStreamWrite.Dispose();
                        }
                        else
                        {
                            // WriteFiles is off here, so this call only consumes the last block
                            // and updates progress.
                            totalWrite = WriteDataBuffer(fileStreamWrite, totalWrite, true, ref blockIndex, checkTransferLimit);
                        }

                        //set all datetime attributes for the file
                        if (m_FileCopyParameters.WriteFileAttributes)
                        {
                            Exception exSetFileAttributes = null;
                            // Setting the timestamps and attributes can fail after all data has
                            // been written. The file then stays on disk but is reported as a
                            // FileProcessFailure.
                            if (!IOLogic.SetFileAttributes(fullTargetFileName, fileInformation, out exSetFileAttributes))
                            {
                                processResult = new FileProcessFailure(fullTargetFileName, fileInformation.Size, exSetFileAttributes.Message, exSetFileAttributes);
                            }
                            else
                            {
                                processResult = new FileProcessSucces(fullTargetFileName, fileInformation.Size, false);
                            }


                        }
                        else
                        {
                            processResult = new FileProcessSucces(fullTargetFileName, fileInformation.Size, false);
                        }
                    }
                    else
                    {
                        // The producer has failed. Counting this consumer as done, and passing
                        // ProducerFailed on to the hash consumers, releases everyone still waiting
                        // on this file.
                        lock (m_ReadBlockSynchronization)
                        {
                            m_ReadBlockSynchronization.ProcessedByConsumerCount++;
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

                        processResult = new FileProcessFailure(fullTargetFileName, fileInformation.Size, "error on producer", null);
                    }
                }
                else
                {
                    // Clears the name shown in progress because nothing is written for a skipped
                    // item.
                    m_ShortFileName = string.Empty;
                    // The true argument marks this success as skipped. The written paths pass
                    // false.
                    processResult = new FileProcessSucces(fullTargetFileName, fileInformation.Size, true);

                    lock (m_ReadBlockSynchronization)
                    {
                        // A skipped item is answered through ExceptionOnCriticalConsumerCount
                        // rather than ProcessedByConsumerCount, and no blocks are read from the
                        // reader for it.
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

                

                // Runs only when no exception was thrown. It reports the cumulative byte count
                // once per file, and the step counter then starts again from 0 for the next file.
                m_VerificationProgress?.Report(new ByteProgress(m_ShortFileName, m_TotalBytesWritten, m_StopWatchWrite.ElapsedMilliseconds));
                m_BytesProcessedAfterUpdate = 0;
            }
            catch (TransferLimitException ex)
            {
                // The transfer limit is fatal. Execute stops after this item, and the partial file
                // is deleted below.
                m_FatalExceptionOrCanceled = true;

                lock (m_ReadBlockSynchronization)
                {
                    m_ReadBlockSynchronization.FatalExceptionOnCriticalConsumerCount++;
                    Monitor.PulseAll(m_ReadBlockSynchronization);
                }

                if (m_FileCopyParameters.UseWriteHashing)
                {
                    lock (m_HashBlockSynchronization)
                    {
                        // Only wakes the hash consumers. ProducerFailed is not set on this path.
                        Monitor.PulseAll(m_HashBlockSynchronization);
                    }
                }

                // The reported size is totalWrite, the bytes written before the failure, rather
                // than the file size.
                processResult = new FileProcessFailure(fullTargetFileName, totalWrite, ex.Message, ex);

            }
            catch (OperationCanceledException ex)
            {
                m_FatalExceptionOrCanceled = true;

                lock (m_ReadBlockSynchronization)
                {
                    m_ReadBlockSynchronization.FatalExceptionOnCriticalConsumerCount++;
                    Monitor.PulseAll(m_ReadBlockSynchronization);
                }

                if (m_FileCopyParameters.UseWriteHashing)
                {
                    lock (m_HashBlockSynchronization)
                    {
                        Monitor.PulseAll(m_HashBlockSynchronization);
                    }
                }

                processResult = new FileProcessFailure(fullTargetFileName, totalWrite, ex.Message, ex);

            }
            catch (Exception ex)
            {

                string errorMessage = string.Empty;
                int errorCode = 0;

                // Maps the exception to a failure reason and an error code. Only the two reasons
                // checked below stop the whole run, and any other error fails just this file.
                CopyFileFailureReason failureReason = IOLogic.GetFailureReasonByException(ex, false, out errorMessage, out errorCode);


                m_FatalExceptionOrCanceled = (failureReason == CopyFileFailureReason.NoWritePermissionToTargetDrive ||
                                              failureReason == CopyFileFailureReason.IOException);

                m_Logger.Debug("Exception occured in WriteSingleFile, it was " + (m_FatalExceptionOrCanceled ? "" : "not ") + " fatal: Message: " + errorMessage);

                lock (m_ReadBlockSynchronization)
                {
                    // The reader learns whether this consumer will continue with later files
                    // (ExceptionOnCriticalConsumerCount) or has stopped
                    // (FatalExceptionOnCriticalConsumerCount).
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
                        // Marks the hash buffer empty and carries the fatal flag over to the hash
                        // consumers, so they can end this file or the whole run as well.
                        m_HashBlockSynchronization.BytesInOverlapBuffer = 0;
                        m_HashBlockSynchronization.FatalExceptionOnProducer = m_FatalExceptionOrCanceled;
                        Monitor.PulseAll(m_HashBlockSynchronization);
                    }
                }

                processResult = new FileProcessFailure(fullTargetFileName, totalWrite, ex.Message, ex);

            }
            finally
            {
                try
                {
                    // This also runs when no stream was opened, for a skipped item or when
                    // WriteFiles is off. The empty catch absorbs the resulting errors, as well as
                    // those from closing a stream that is already closed.
                    fileStreamWrite.Close();
                    fileStreamWrite.Dispose();
                }
                catch { }
            }

            // This check also covers earlier fatal outcomes, because the flag is a field that
            // stays set.
            if (m_FatalExceptionOrCanceled)
            {
                //signal to main that something happened
                lock (m_ProcessSynchronization)
                {
                    // Reported in addition to the per-item ProcessedByConsumerCount that Execute
                    // adds after this method returns.
                    m_ProcessSynchronization.FatalExceptionOnConsumerCount++;
                    Monitor.PulseAll(m_ProcessSynchronization);
                }


                //remove the file, because it was not complete
                if (!string.IsNullOrWhiteSpace(fullTargetFileName))
                {
                    try
                    {
                        // Only the name from this call is deleted. After a temp-file write this is
                        // the unique ".tmp" name, not the final target.
                        LongPath.File.Delete(fullTargetFileName);
                    }
                    catch { }
                }

                //call delegate with information about the event
                FatalExceptionOccured?.Invoke(this, Index, fileInformation, processResult as FileProcessFailure);

            }

            return processResult;
        }

        /// <summary>
        /// Uses the cumulative m_TotalBytesWritten and the stopwatch total, so every report shows
        /// progress across all files written so far.
        /// </summary>
        private void ReportProgress()
        {
            m_WriteProgress?.Report(new ByteProgress(m_ShortFileName, m_TotalBytesWritten, m_StopWatchWrite.ElapsedMilliseconds));
        }

        /// <summary>
        /// writes the Data to the output
        /// </summary>
        /// <param name="fileStreamWrite">Stream to write to</param>
        /// <param name="totalWrite">already written data</param>
        /// <param name="lastBlock">indecates if no more data is to be expected</param>
        /// <param name="blockIndex">index of the last block taken from the reader</param>
        /// <returns>newsize of Totalwrite</returns>
        private long WriteDataBuffer(FileStream fileStreamWrite, long totalWrite, bool lastBlock, ref long blockIndex, bool checkTransferLimit)
        {
            // Moves one block from the reader to the target and, when write hashing is on, on to
            // the hash consumers. It returns totalWrite plus the block length.
            int bytesInBuffer = 0;

            #region(----- wait for reading thread to produce Filedata -----)

            lock (m_ReadBlockSynchronization)
            {
                // Waits while the reader has produced nothing yet (BlockIndex 0) or has not moved
                // past the last block taken here. For example, with blockIndex 4 it waits until
                // the reader's BlockIndex is no longer 4, unless the producer failed or
                // cancellation was requested.
                while ((m_ReadBlockSynchronization.BlockIndex == 0 || blockIndex == m_ReadBlockSynchronization.BlockIndex) &&
                        !m_ReadBlockSynchronization.ProducerFailed && !m_CancelToken.IsCancellationRequested)
                {
                    Monitor.Wait(m_ReadBlockSynchronization);
                }

                // Cancellation raises OperationCanceledException here, which WriteSingleFile
                // catches as a fatal outcome.
                m_CancelToken.ThrowIfCancellationRequested();

                bytesInBuffer = m_ReadBlockSynchronization.BytesInOverlapBuffer;
                // The block is copied while the lock is held, so the reader can refill
                // OverlapBuffer as soon as the lock is released.
                Buffer.BlockCopy(m_ReadBlockSynchronization.OverlapBuffer, 0, m_WriteBuffer, 0, bytesInBuffer);

                if (!m_ReadBlockSynchronization.ProducerFailed)
                {
                    // When the producer failed, the consumer is counted once in WriteSingleFile's
                    // failure branch instead.
                    m_ReadBlockSynchronization.ProcessedByConsumerCount++;
                }

                Monitor.PulseAll(m_ReadBlockSynchronization);

                blockIndex++;

            }
            #endregion

            if (m_FileCopyParameters.WriteFiles)
            {
                if (checkTransferLimit)
                {
                    // The budget is checked before the block is written. For example, with 100
                    // bytes left and two 60-byte blocks, the second block leaves -20 and throws,
                    // so its bytes are never written.
                    m_TransferLimit -= bytesInBuffer;
                    if (m_TransferLimit < 0)
                    {
                        throw new TransferLimitException();
                    }
                }

                fileStreamWrite.Write(m_WriteBuffer, 0, bytesInBuffer);
                if (m_FileCopyParameters.UseWriteHashing)
                {
                    // Reads back the bytes just written through the same stream, so the hash
                    // consumers get what was written rather than the reader's copy.
                    fileStreamWrite.Seek(-bytesInBuffer, SeekOrigin.Current);
                    fileStreamWrite.Read(m_ReadBuffer, 0, bytesInBuffer);

                    #region(----- wait until all interested parties are done with the buffered data -----)

                    lock (m_HashBlockSynchronization)
                    {
                        // The hash buffer is only overwritten once every hash consumer has
                        // finished with the previous block.
                        while (!m_HashBlockSynchronization.ProcessedByAllConsumers && !m_CancelToken.IsCancellationRequested)
                            Monitor.Wait(m_HashBlockSynchronization);

                        m_CancelToken.ThrowIfCancellationRequested();

                        Buffer.BlockCopy(m_ReadBuffer, 0, m_HashBlockSynchronization.OverlapBuffer, 0, bytesInBuffer);

                        //booleans are false by Default, we need an explicit reset in the next iteration

                        m_HashBlockSynchronization.BytesInOverlapBuffer = bytesInBuffer;
                        // Arms the handshake for the new block. Consumers wait for BlockIndex to
                        // change, and ProcessedByConsumerCount starts at zero so
                        // ProcessedByAllConsumers can become true again.
                        m_HashBlockSynchronization.ProcessedByConsumerCount = 0;
                        m_HashBlockSynchronization.ProducerFailed = false;
                        m_HashBlockSynchronization.LastBlock = lastBlock;
                        m_HashBlockSynchronization.BlockIndex++;

                        Monitor.PulseAll(m_HashBlockSynchronization);
                    }

                    #endregion
                }
            }


            totalWrite += bytesInBuffer;
            m_TotalBytesWritten += bytesInBuffer;
            m_BytesProcessedAfterUpdate += bytesInBuffer;

            #region(----- progress calculation -----)

            // The remainder carries over to the next block. For example, with a 10 MB step, 12 MB
            // triggers a report and leaves 2 MB. A final block can push the counter below zero,
            // and the per-file reset in WriteSingleFile brings it back to 0.
            if (m_BytesProcessedAfterUpdate > m_ProgressUpdateStep || lastBlock)
            {
                ReportProgress();
                m_BytesProcessedAfterUpdate -= m_ProgressUpdateStep;

            }

            #endregion

            return totalWrite;
        }

        /// <summary>
        /// Creates one target folder for the item index. It never touches the read or hash
        /// handshakes, and errors stay local to the folder.
        /// </summary>
        private IThreadProcessResult CreateDirectory(DirectoryInformation directoryInformation, int index)
        {
            IThreadProcessResult result = null;
            
            var fullTargetDirectory = string.Empty;

            try
            {
                if (m_ProcessList.TryGetValue(index, out fullTargetDirectory))
                {
                    // Builds a copy of the source folder information pointing at the target path,
                    // which is what IOLogic.CreateDirectory creates.
                    directoryInformation = new DirectoryInformation(directoryInformation, fullTargetDirectory);

                    IOLogic.CreateDirectory(directoryInformation);
                    m_ShortFileName = LongPath.Path.GetFileName(fullTargetDirectory);
                    ReportProgress();

                    result = new FolderProcessSucces { Target = fullTargetDirectory };
                }
                else
                {
                    // A missing index leaves fullTargetDirectory null, so the skipped result has a
                    // null Target.
                    result = new FolderProcessSucces { Skipped = true, Target = fullTargetDirectory };
                }

            }
            catch (Exception ex)
            {
                m_Logger.ErrorFormat("Exception on creating directory '" + fullTargetDirectory + "'. Message: " + ex.Message);

                result = new FolderProcessFailure { Target = fullTargetDirectory, Exception = ex, Message = ex.Message };
            }

            return result;
        }

        /// <summary>
        /// Completes a temp-file repair. A success replaces the target with the temp file, and a
        /// failure removes the temp file. In both cases Target is set to the final name.
        /// </summary>
        private IThreadProcessResult RenameFile(IThreadProcessResult fileProcessResult, string oldFileName, string newFileName)
        {
            try
            {
                if (fileProcessResult is FileProcessSucces)
                {
                    // Deletes any existing target first, so the Move can take over the final name.
                    if (LongPath.File.Exists(newFileName))
                    {
                        LongPath.File.Delete(newFileName);
                    }

                    LongPath.File.Move(oldFileName, newFileName);
                    (fileProcessResult as FileProcessSucces).Target = newFileName;
                }

                if (fileProcessResult is FileProcessFailure)
                {
                    if (LongPath.File.Exists(oldFileName))
                    {
                        LongPath.File.Delete(oldFileName);
                    }

                    (fileProcessResult as FileProcessFailure).Target = newFileName;
                }


            }
            catch (Exception ex)
            {
                // A failed delete or move replaces the original result with a failure of size 0.
                fileProcessResult = new FileProcessFailure(newFileName, 0, ex.Message, ex);
            }

            return fileProcessResult;
        }



        /// <summary>
        /// Sets the report step to 1% of all bytes, capped at 50 MiB. For example, 20 GB gives 200
        /// MB, which is capped to 52,428,800 bytes. Below 100 bytes the step is 0, so every
        /// non-empty block triggers a report.
        /// </summary>
        private void CalculateProgressUpdateStep(long totalBytesToProcess)
        {
            m_ProgressUpdateStep = totalBytesToProcess / 100;

            //we want to have progress reporting at well defined intervalls
            if (m_ProgressUpdateStep > 50 * (1024 * 1024))
            {
                m_ProgressUpdateStep = 50 * (1024 * 1024);
            }

            m_BytesProcessedAfterUpdate = 0;
        }

    }
}
