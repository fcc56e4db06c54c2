using System;
using System.Diagnostics;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Threading;
using Utilities.FileSystem;
using IBusinessLogic.Entities;
using IBusinessLogic.Entities.FileSystemInfo;
using IBusinessLogic.Entities.Progress;
using ExecutionLogic.DataModels;
using ExecutionLogic.Process;
using IBusinessLogic.Entities.Process;
using Resources.Types;

namespace ExecutionLogic.Logic
{
    /// <summary>
    /// Producer side of an offload: reads each queued file once for the copy workers and, when no
    /// checksum is known or the file changed, a second time for the verification workers, then
    /// joins the per-file barrier on the shared process synchronizer.
    /// </summary>
    public class CheckpointSourceProcessor : IThreadProcessor
    {
        #region Private Members

        protected static readonly log4net.ILog m_Logger = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private Stopwatch                       m_StopWatch;

        private Queue<IProcess>                 m_ProcessQueue;
        private IProgress<ByteProgress>         m_VerificationProgress;
        private FileIOParameters                m_FileCopyParameters;
        private ThreadProcessSynchronization    m_ProcessSynchronization;
        private ThreadBlockSynchronization      m_CopySynchronization;
        private ThreadBlockSynchronization      m_VerificationSynchronization;

        private byte[] m_ReadBuffer;
        private long   m_TotalBytesRead;
        private long   m_ProgressUpdateStep;            // A progress report is done after a predefined amount of bytes have been verified
        private long   m_BytesProcessedAfterUpdate;     // Update progress on big verifications to show some progress
        private bool   m_FatalExceptionOrCanceled = false;
        private bool   m_SourceIsWriteProtected = false;
        private string m_ShortFileName;
        #endregion

        #region Public Members

        public CancellationToken m_CancelToken;

        #endregion

        #region IProcessor Properties

        public int      ResultIndex { get; private set; }
        public string   Name        { get; private set; }
        #endregion

        #region Constructor

        public CheckpointSourceProcessor(int resultIndex, string name, SourceReadInformation readInformation, IProgress<ByteProgress> verificationProgress, ref ThreadProcessSynchronization processSynchronization,
                                         ref ThreadBlockSynchronization copySynchronization, ref ThreadBlockSynchronization verificationSynchronization, CancellationToken cancelToken, FileIOParameters fileCopyParameters)
        {
            ResultIndex         = resultIndex;
            Name                = name;
            // Process Queue with one file per list item, but first an empty Checksum and Hash list that will be used for all files in the folder
            m_ProcessQueue                      = readInformation.ProcessQueue;
            m_VerificationProgress              = verificationProgress;
            m_SourceIsWriteProtected            = readInformation.SourceIsWriteProtected;
            m_CancelToken                       = cancelToken;
            // Synchonization pointers shared between producers/consumers threads
            // Thread copyblock synchronized between one source and one destination to transfer a readbuffer without disk/network latency
            m_ProcessSynchronization            = processSynchronization;
            m_CopySynchronization               = copySynchronization;
            m_VerificationSynchronization       = verificationSynchronization;
            // Read/Write buffer size and settings
            m_FileCopyParameters                = fileCopyParameters;

            m_ReadBuffer      = new Byte[m_FileCopyParameters.BufferSize];
            m_StopWatch       = new Stopwatch();
            CalculateProgressUpdateStep(readInformation.TotalBytesToProcess);
        }
        #endregion

        #region Public Methods

        public void Execute()
        {
            int localProcessIndex = 0;
            while (!m_ProcessSynchronization.FinishedProcessing && !m_FatalExceptionOrCanceled) // Loop that embraces each file in the list
            {
                // Wait for all other threads to be ready with the current file (causing a "barrier"), or am I the first one finished with the file
                // Lock the synchronizer and lock the current thread until all source, consumer and verification threads are able to process the next file
                lock (m_ProcessSynchronization)
                {
                    // Pause the read timer while processing to prevent timeout on the destination processor
                    // It will inherently slow down because of this but it's better than timing out
                    m_StopWatch.Stop();
                    // Barrier: this thread stays parked until another thread advances ProcessIndex
                    // past the value it last handled, so it never reads the same item twice or
                    // runs ahead of the slower workers.
                    while (m_ProcessSynchronization.ProcessIndex == localProcessIndex)
                    {
                        Monitor.Wait(m_ProcessSynchronization);        // Wait for any thread to finish (or for the last thread to Pulse all)
                    }
                    // The local index tracks the shared one step by step, so it must be
                    // incremented exactly once per loop pass or the wait above would never release
                    // or would release too early.
                    localProcessIndex++;
                }
                // At this stage the source processor is allowed to read the next file in the list
                // Look at the file or folder and act on proper information in the list and update the message result
                // ReadFile will check if the Source is faulty and update process message accordingly
                IProcess process = m_ProcessSynchronization.Process;
                // Folders produce a success result without any read, and the thread still goes
                // through the end-of-item barrier below.
                if (process is ProcessFolder)
                {
                    // For auditing purpose there is no need to create folders
                    m_ProcessSynchronization.ThreadProcessResults[ResultIndex] = new FolderProcessSucces { Target = (process as ProcessFolder).DirectoryInformation.Path };
                }
                else if (process is ProcessFile)
                {
                    // Generate a read thread that will check for CRC sum on source after the copy stage, this will compensate for read timeout on the destination disk
                    // (the first thread although sleeping will cause disk/network rescan, checking for CRC/Validation instead does not ...)
                    m_ProcessSynchronization.ThreadProcessResults[ResultIndex] = ReadSingleFile(process, m_CopySynchronization, false);
                    //=> Restart the queue timing after the copy is finished
                    m_StopWatch.Start();
                    // In case it is specified to read the source file to generate CRC sum (by setting the type to CopyVerified)
                    ProcessFile currentProcess = process as ProcessFile;
                    // A missing hash or a modified flag forces a second full read, so the file is
                    // read twice in those cases and only once otherwise.
                    if (  string.IsNullOrEmpty(currentProcess.Hash)
                       || currentProcess.Modified )       // The file is altered and must be verified!
                    {
                        // Slot ResultIndex + 2 holds the verification read result, while
                        // ResultIndex holds the copy read result; the results array must be large
                        // enough for both offsets.
                        m_ProcessSynchronization.ThreadProcessResults[ResultIndex + 2] = ReadSingleFile(process, m_VerificationSynchronization, true);
                    }
                    else   // Source verification skipped => count and show as read
                    {
                        //=> Count the skipped part, can be eg. checksum of all data and not the file size itself
                        m_TotalBytesRead += (process as ProcessFile).FileInformation.Size;
                        // Skipped files still advance the byte total by their full size, so the
                        // progress total reaches the same final value whether or not verification
                        // ran.
                        ReportProgress();
                    }
                }
                // Wait for all threads to finish their current job and get ready for the next
                // Lock both producer and consumer before moving on in the loop
                lock (m_ProcessSynchronization)
                {
                    // Finished reading/checking current element in the list => ready for the next loop
                    // Here both the current producer and consumer(s) are ready
                    m_ProcessSynchronization.ProcessedByProducer = true;
                    // Count and fire next loop when all consumers are done
                    m_ProcessSynchronization.ProcessedByConsumerCount++;
                    //Finished with current file. Wake up the any thread that is waiting for this.
                    Monitor.PulseAll(m_ProcessSynchronization);
                } // Including unlock for the next loop
            }
        }

        #endregion

        #region Private Methods
        /// <summary>
        /// Read a single file from a process write it to out to an existing copyblock.
        /// Write to fixed size (bufferSize) blocks that are levelled out between source and destinations depending on:
        ///     * Multiple targets
        ///     * Target thread speed (individual targets)
        ///     * The find size for every block depends on the target disk in order to call FlushFileBuffers in that rate
        /// Unless out of band a producer vs. consumers or verification, from source disk:
        ///     if incorrectness in source => It would terminate all consumers using that source - no other errors on copy path that does not origin from the source ...
        /// </summary>
        /// <param name="process"></param>
        /// <param name="threadBlockSynchronization"></param>
        /// <param name="verification">Make sure the file can be opened for LongPath.FileShare.Read even though it is writeprotected</param>
        /// <returns></returns>
        private IThreadProcessResult ReadSingleFile(IProcess process, ThreadBlockSynchronization threadBlockSynchronization, bool verification)
        {
            IThreadProcessResult result = null;
            FileStream           inFile               = null;
            long                 bytesReadFile        = 0;

            // ProcessFolders are dealt with earlier
            FileInformation fileInfo = null;
            // A ProcessRepair is cast as ProcessFile, so this relies on ProcessRepair deriving
            // from ProcessFile; if the cast gives null, FullName below throws inside the try.
            if (process is ProcessFile || process is ProcessRepair) fileInfo = (process as ProcessFile).FileInformation;
            else if (process is ProcessVerify)                      fileInfo = (process as ProcessVerify).FileInformation;

            try
            {
                int    bytesInBuffer;

                // Update Currentfile
                m_ShortFileName = LongPath.Path.GetFileName(fileInfo.FullName);
                // First ReadProgress is special - shows the file you are starting to read ...
                if (verification) ReportProgress();  // Copy progress is updated from the write thread...

                // All streams uses buffered=false
                bytesInBuffer   = m_FileCopyParameters.BufferSize;

                // An unbuffered will overread if confronted with a short buffer at EOF - eg. when buffer was 65536 and only 1024 bytes left to read
                if (verification) inFile = StreamHelper.GetInputStream(fileInfo.FullName, 
                                                                       false, 
                                                                       true, 
                                                                       false, 
                                                                       false, 
                                                                       m_FileCopyParameters.BufferSize);
                else              inFile = StreamHelper.GetInputStream(fileInfo.FullName,
                                                                       m_SourceIsWriteProtected,
                                                                       true,
                                                                       m_FileCopyParameters.UseAsyncIORead,
                                                                       m_FileCopyParameters.UseReadCache,
                                                                       m_FileCopyParameters.BufferSize);

                // Keeps reading while every read fills the buffer; the first short read, including
                // 0 bytes at EOF, is passed on as the last block and ends the loop. A file whose
                // size is an exact multiple of BufferSize therefore ends with an extra empty block
                // flagged as last.
                while (bytesInBuffer == m_FileCopyParameters.BufferSize && (!threadBlockSynchronization.HasCriticalConsumers ||
                       (threadBlockSynchronization.CriticalConsumersActive && !threadBlockSynchronization.ExceptionOnAllCriticalConsumers)))
                {
                    // With critical consumers present, reading also stops as soon as they are all
                    // inactive or have all failed, so no blocks are produced for nobody.
                    bytesInBuffer = inFile.Read(m_ReadBuffer, 0, m_FileCopyParameters.BufferSize);
                    
                    // For progress
                    bytesReadFile       += bytesInBuffer;
                    // Report progress if in the verification process (initial progress of source handled by copyprocessor) 
                    if (verification)
                    {
                        m_TotalBytesRead            += bytesInBuffer;
                        m_BytesProcessedAfterUpdate += bytesInBuffer;
                        // Example: with a step of 10 MB and 4 MB blocks, the report fires after
                        // the third block at 12 MB, and the 2 MB remainder carries over so the
                        // reporting rate does not drift.
                        if (m_BytesProcessedAfterUpdate > m_ProgressUpdateStep)
                        {
                            ReportProgress();
                            // Reset Progress ...
                            m_BytesProcessedAfterUpdate -= m_ProgressUpdateStep; // Keep track of remainder bytes ...
                        }
                    }
                    // Keep track on streamed bytes
                    CopyReadBufferToOverlapBuffer(threadBlockSynchronization, bytesInBuffer, (bytesInBuffer < m_FileCopyParameters.BufferSize) );
                }
                
                if (verification) ReportProgress();
                    
                // The remainder is cleared per file, so the first report of the next file waits a
                // full step again.
                m_BytesProcessedAfterUpdate = 0;

                // Read or Filestream error terminated the read block without writing/verifying
                if (threadBlockSynchronization.HasCriticalConsumers)
                {
                    // Reading stopped because the consumers gave up, so the consumers are sent the
                    // zero-byte termination signal instead of being left waiting for a last block.
                    if (!threadBlockSynchronization.CriticalConsumersActive || threadBlockSynchronization.ExceptionOnAllCriticalConsumers ) TerminateBlockSynchronization(threadBlockSynchronization);
                }
                result = new FileProcessSucces(fileInfo.FullName, bytesReadFile, false);
            }
            catch (OperationCanceledException cancelex)
            {
                // Cancellation is fatal: it ends the Execute loop after this item and marks the
                // producer as failed for the other threads.
                m_FatalExceptionOrCanceled  = true;
                lock (m_ProcessSynchronization)
                {
                    m_ProcessSynchronization.ProducerFailed = true;
                    m_ProcessSynchronization.FatalExceptionOnProducer = m_FatalExceptionOrCanceled;
                }
                TerminateBlockSynchronization(threadBlockSynchronization);
                result = new FileProcessFailure(fileInfo.FullName, bytesReadFile, cancelex.Message, cancelex);
            }
            catch (Exception ex)
            {
                string            message;
                int               exitcode;
                // Errors that map to NoFailure get one reopen attempt; only a failure of that
                // reopen replaces the exception that is reported.
                CopyFileFailureReason failureReason = IOLogic.GetFailureReasonByException(ex, true, out message, out exitcode);
                // Try to reopen if exception upon reading
                if (failureReason == CopyFileFailureReason.NoFailure)
                {
                    try
                    {
                        if (verification)
                        {
                            inFile = StreamHelper.GetInputStream(fileInfo.FullName, 
                                                                 false,
                                                                 true,
                                                                 false,
                                                                 false,
                                                                 m_FileCopyParameters.BufferSize); 
                        }
                        else
                        {
                            inFile = StreamHelper.GetInputStream(fileInfo.FullName,
                                                                 m_SourceIsWriteProtected,
                                                                 true,
                                                                 m_FileCopyParameters.UseAsyncIORead,
                                                                 m_FileCopyParameters.UseReadCache,
                                                                 m_FileCopyParameters.BufferSize); 
                        }
                    }
                    catch (Exception exInner)
                    {
                        failureReason = IOLogic.GetFailureReasonByException(exInner, true, out message, out exitcode);
                        ex = exInner;
                    }
                }
                // Only an out-of-disk-space failure stops the whole loop; any other read error
                // fails this file alone and the loop moves on to the next item.
                m_FatalExceptionOrCanceled = failureReason == CopyFileFailureReason.OutOfDiskSpace;

                // Consumers are released before the shared failure flags are set, so no consumer
                // stays blocked waiting for a block that will never come.
                TerminateBlockSynchronization(threadBlockSynchronization);
                lock (m_ProcessSynchronization)
                {
                    m_ProcessSynchronization.ProducerFailed           = true;
                    m_ProcessSynchronization.FatalExceptionOnProducer = m_FatalExceptionOrCanceled;
                }
                m_Logger.Debug($"Exception occured in ReadSinglefile, Fatal = {m_FatalExceptionOrCanceled}");
                result = new FileProcessFailure(fileInfo.FullName, bytesReadFile, ex.Message, ex);
            }
            finally
            {
                try
                {
                    // inFile is null if opening failed; the resulting exception is swallowed by
                    // the empty catch.
                    inFile.Close();
                    inFile.Dispose();
                }
                catch { } // Try to close the filestream on error - if open already ignore...
            }
            return result;
        }
        /// <summary>
        /// Report progress to external thread
        /// </summary>
        private void ReportProgress()
        {
            // The elapsed time only counts periods when the stopwatch runs, which excludes the
            // barrier waits.
            m_VerificationProgress?.Report(new ByteProgress(m_ShortFileName, m_TotalBytesRead, m_StopWatch.ElapsedMilliseconds, 0));
        }
        /// <summary>
        /// Copy readbuffer to each consumer level by level (maximum of two consumers for now)
        /// Level 1 & 2 of either verification or write buffer:
        /// Wait for all consumers to empty their writebuffer ...
        /// </summary>
        /// <param name="blockSynchronization"></param>
        /// <param name="bytesRead"></param>
        /// <param name="lastBlock"></param>
        private void CopyReadBufferToOverlapBuffer(ThreadBlockSynchronization blockSynchronization, int bytesRead, bool lastBlock)
        {
            Monitor.Enter(blockSynchronization);
            try
            {
                // Single-slot handoff: the overlap buffer is overwritten only after every consumer
                // has taken the previous block, or when cancellation is requested.
                while (!blockSynchronization.ProcessedByAllConsumers && !m_CancelToken.IsCancellationRequested)
                {
                    Monitor.Wait(blockSynchronization);
                }

                // Throws while the monitor is still held; the finally releases it, and
                // ReadSingleFile turns the exception into a fatal cancel.
                m_CancelToken.ThrowIfCancellationRequested();

                Buffer.BlockCopy(m_ReadBuffer, 0, blockSynchronization.OverlapBuffer, 0, bytesRead);

                blockSynchronization.BytesInOverlapBuffer   = bytesRead;
                // Clearing the consumer count and bumping BlockIndex marks a new block that
                // consumers can tell apart from the one they already handled.
                blockSynchronization.ProcessedByConsumerCount = 0;
                blockSynchronization.ProducerFailed         = false;
                blockSynchronization.LastBlock              = lastBlock;
                blockSynchronization.ResetFatalExceptions();
                blockSynchronization.BlockIndex++;
                // Explicitly called in the end of each buffer ...
                // Say ok that buffer of read data is ready, and wait for acknowledgement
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
        private void TerminateBlockSynchronization(ThreadBlockSynchronization blockSynchronization)
        {
            // Signal end of all blocks of data and CRC ...
            Monitor.Enter(blockSynchronization);
            blockSynchronization.ProducerFailed         = true;
            // A zero-byte buffer is the signal that tells consumers to stop.
            blockSynchronization.BytesInOverlapBuffer   = 0;    // An empty buffer with terminate a consumer ...
            blockSynchronization.FatalExceptionOnProducer = m_FatalExceptionOrCanceled;
            Monitor.PulseAll(blockSynchronization);
            Monitor.Exit(blockSynchronization);
        }
        private void CalculateProgressUpdateStep(long totalBytesToProcess)
        {
            // Set progress update intervals - usually size of block * 32 - max 50 Megabytes before update ...
            m_ProgressUpdateStep = totalBytesToProcess / 100;
            // Example: 20 GB total gives 200 MB per 1% and is capped to 50 MB; 1 GB total gives
            // about 10 MB. A total under 100 bytes gives a step of 0, so a report then follows
            // every non-empty block.
            if (m_ProgressUpdateStep > 50 * 1024 * 1024) m_ProgressUpdateStep = 50 * 1024 * 1024;
            m_BytesProcessedAfterUpdate = 0;
        }
        #endregion
    }
}
