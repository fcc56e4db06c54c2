/*
 * Acts as a consumer thread: it takes a file's contents block by block from a reader thread, turns
 * them into a hex digest and checks that digest against a stored or expected hash. Execute waits
 * on the shared process synchronization object for each new item, calls HashSingleFile, writes the
 * outcome into its own slot of ThreadProcessResults and then acknowledges by raising
 * ProcessedByConsumerCount. HashSingleFile calls CopyAndHashBlock repeatedly. Each call waits on
 * the block synchronization object for the next published block, copies it out under that lock and
 * feeds it to the hash after the lock is released. Both shared objects also serve as monitors, and
 * every state change is followed by PulseAll so that waiting threads recheck their conditions.
 */
using IBusinessLogic.Entities.Process;
using Resources.Types;
using System;
using System.Threading;
using System.Security.Cryptography;
using System.Reflection;
using Resources;
using ExecutionLogic.Process;
using Utilities.Collection;

namespace ExecutionLogic.Logic
{
    public class HashProcessor : IThreadProcessor
    {
        public string Name { get; private set; }
        public int ResultIndex { get; private set; }
        protected static readonly log4net.ILog m_Logger = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        private ThreadProcessSynchronization m_ProcessSynchronization;
        private ThreadBlockSynchronization m_BlockSynchronization;
        private HashTypeEnum m_HashType;
        private CancellationToken m_CancelToken;
        /// <summary>
        /// Set on cancellation or when the producer reports a fatal failure; once it is true,
        /// Execute stops after the current item.
        /// </summary>
        private bool m_FatalExceptionOrCanceled;
        /// <summary>
        /// Private copy of each published block, the same size as the shared overlap buffer so the
        /// copy cannot overrun it; hashing from this copy lets the producer refill the overlap
        /// buffer during hashing.
        /// </summary>
        private byte[] m_HashBuffer;
        private bool m_SkipHashingOnExistingHash;
        private bool m_LegacyChecksum;

        public HashProcessor(int resultIndex, string name, ref ThreadProcessSynchronization processSynchronization,
            ref ThreadBlockSynchronization blockSynchronization, CancellationToken cancelToken, HashTypeEnum hashType, bool skipHashingOnExistingHash = false)
        {
            m_CancelToken = cancelToken;
            Name = name;
            ResultIndex = resultIndex;
            m_ProcessSynchronization = processSynchronization;
            m_BlockSynchronization = blockSynchronization;
            m_HashType = hashType;
            // For the two ADLER32 types the ProcessFile mismatch check in HashSingleFile is
            // skipped, so on that path they report success whenever the producer did not fail.
            m_LegacyChecksum = CollectionHelper.In(m_HashType, HashTypeEnum.ADLER32lr, HashTypeEnum.ADLER32l);
            m_HashBuffer = new byte[blockSynchronization.OverlapBuffer.Length];
            m_SkipHashingOnExistingHash = skipHashingOnExistingHash;
        }

        public void Execute()
        {
            // Counts the items taken so far. An item is new once the shared ProcessIndex differs
            // from this count: when ProcessIndex moves from 0 to 1 the wait ends and the count
            // becomes 1, so the same item is never handled twice.
            int processCount = 0;
            while (!m_ProcessSynchronization.FinishedProcessing && !m_BlockSynchronization.FatalExceptionOnProducer
                && !m_FatalExceptionOrCanceled)
            {
                lock (m_ProcessSynchronization)
                {
                    while (m_ProcessSynchronization.ProcessIndex == processCount)
                    {
                        Monitor.Wait(m_ProcessSynchronization);
                    }
                    processCount++;
                }

                // A wake-up that comes with FinishedProcessing set does no hashing but is still
                // acknowledged below.
                if (!m_ProcessSynchronization.FinishedProcessing)
                {
                    ProcessFile processFile = m_ProcessSynchronization.Process as ProcessFile;

                    if (processFile != null)
                    {
                        if (m_SkipHashingOnExistingHash && !string.IsNullOrEmpty(processFile.Hash) && !processFile.Modified)
                        {
                            m_ProcessSynchronization.ThreadProcessResults[ResultIndex] = null;
                        }
                        else
                        {
                            m_ProcessSynchronization.ThreadProcessResults[ResultIndex] = HashSingleFile();
                        }
                    }
                    else
                    {
                        // Other process types leave the slot as it is.
                        if (m_ProcessSynchronization.Process is ProcessVerify || m_ProcessSynchronization.Process is ProcessRepair)
                        {
                            m_ProcessSynchronization.ThreadProcessResults[ResultIndex] = HashSingleFile();
                        }
                    }
                }
                // Every wake-up is acknowledged, skipped ones included, so the coordinating side
                // can stop waiting for this thread.
                lock (m_ProcessSynchronization)
                {
                    m_ProcessSynchronization.ProcessedByConsumerCount++;
                    Monitor.PulseAll(m_ProcessSynchronization);
                }
            }
        }


        /// <summary>
        /// Pulls blocks until the one marked last has been hashed or the producer fails, then turns
        /// the digest into a success or failure result.
        /// </summary>
        private IThreadProcessResult HashSingleFile()
        {
            IThreadProcessResult processResult = null;
            long blockIndex = 0;
            bool lastBlockAck = false;
            try
            {
                using (HashAlgorithm haRead = IOLogic.GetHashAlgoritm(m_HashType))
                {
                    while (!lastBlockAck && !m_BlockSynchronization.ProducerFailed)
                    {
                        lastBlockAck = CopyAndHashBlock(haRead, ref blockIndex);
                    }

                    if (!m_BlockSynchronization.ProducerFailed)
                    {
                        byte[] hashBytes = haRead.Hash;
                        if (m_HashType == HashTypeEnum.xxHash64)
                        {
                            // xxHash64 digest bytes are reversed before hex conversion: the hash lists
                            // keep xxHash64 in that order and xxHash64BE in the algorithm's own.
                            Array.Reverse(hashBytes);
                        }
                        // Digest bytes become uppercase hex with no separators, for example {0x0A,
                        // 0xFF} gives "0AFF"; the comparisons below ignore case.
                        string hash = BitConverter.ToString(hashBytes).Replace("-", string.Empty);

                        ProcessFile processFile = m_ProcessSynchronization.Process as ProcessFile;
                        if (processFile != null)
                        {
                            // A mismatch is a failure only when a stored hash exists, the file is
                            // unmodified and the type is not legacy; a modified file, or one with
                            // a blank stored hash, reports success with the new hash.
                            if (!m_LegacyChecksum && !string.IsNullOrWhiteSpace(processFile.Hash) && !hash.Equals(processFile.Hash, StringComparison.InvariantCultureIgnoreCase)
                                && !processFile.Modified)
                            {
                                processResult = new ExecutionLogic.Process.HashProcessFailure()
                                {
                                    Hash = hash,
                                    Message = "Checkpoint hash: " + processFile.Hash + ", Source hash: " + hash
                                };
                            }
                            else
                            {
                                processResult = new ExecutionLogic.Process.HashProcessSucces()
                                { Hash = hash };
                            }
                        }
                        else if (m_ProcessSynchronization.Process is ProcessVerify && hash.Equals((m_ProcessSynchronization.Process as ProcessVerify).ExpectedHash, StringComparison.InvariantCultureIgnoreCase))
                        {
                            processResult = new ExecutionLogic.Process.HashProcessSucces()
                            { Hash = hash };
                        }
                        else
                        {
                            processResult = new ExecutionLogic.Process.HashProcessFailure()
                            {
                                Hash = hash,
                                Message = "expected hash: " + (m_ProcessSynchronization.Process as ProcessVerify).ExpectedHash + ", actual hash: " + hash
                            };
                        }
                    }
                    else
                    {
                        // The producer failed partway through the file. On a fatal failure this
                        // thread marks itself to stop; otherwise it acknowledges the aborted block
                        // so that a producer waiting for all consumers can move on.
                        lock (m_BlockSynchronization)
                        {
                            if (m_BlockSynchronization.FatalExceptionOnProducer)
                            {
                                m_FatalExceptionOrCanceled = true;
                            }
                            else
                            {
                                m_BlockSynchronization.ProcessedByConsumerCount++;
                                Monitor.PulseAll(m_BlockSynchronization);
                            }
                        }
                        processResult = new ExecutionLogic.Process.HashProcessFailure()
                        {
                            Message = "error on producer"
                        };
                    }
                }
            }
            catch (OperationCanceledException ocex)
            {
                // Cancellation raised in CopyAndHashBlock is treated as fatal, which triggers the
                // counter updates after the catch blocks.
                m_FatalExceptionOrCanceled = true;
                processResult = new ExecutionLogic.Process.HashProcessFailure()
                {
                    Exception = ocex,
                    Message = ocex.Message
                };
            }
            catch (Exception ex)
            {
                // Other errors count as a non-critical consumer failure and are pulsed so the
                // producer rechecks its state; this thread carries on with later items.
                Monitor.Enter(m_BlockSynchronization);
                m_BlockSynchronization.ExceptionOnNonCriticalConsumerCount++;
                Monitor.PulseAll(m_BlockSynchronization);
                Monitor.Exit(m_BlockSynchronization);
                m_Logger.Debug("Exception occured in HashSingleFile, Message: " + ex.Message);
                processResult = new ExecutionLogic.Process.HashProcessFailure()
                {
                    Exception = ex,
                    Message = ex.Message
                };
            }

            if (m_FatalExceptionOrCanceled)
            {
                Monitor.Enter(m_BlockSynchronization);
                m_BlockSynchronization.FatalExceptionOnNonCriticalConsumerCount++;
                Monitor.PulseAll(m_BlockSynchronization);
                Monitor.Exit(m_BlockSynchronization);

                Monitor.Enter(m_ProcessSynchronization);
                m_ProcessSynchronization.FatalExceptionOnConsumerCount++;
                Monitor.PulseAll(m_ProcessSynchronization);
                Monitor.Exit(m_ProcessSynchronization);
            }
            return processResult;
        }


        /// <summary>
        /// Takes one block from the overlap buffer and adds it to haRead, returning true once the
        /// last block has been added; blockIndex counts the blocks taken for the current file.
        /// </summary>
        private bool CopyAndHashBlock(HashAlgorithm haRead, ref long blockIndex)
        {
            int bytesRead;
            bool lastBlockAck = false;
            Monitor.Enter(m_BlockSynchronization);
            try
            {
                // Waits while nothing has been published (shared BlockIndex is 0) or while the
                // shared index still equals the local count, meaning this block was already taken.
                // For example, after taking the block published as index 3 the local count is 3,
                // and the thread waits for index 4. A producer failure or a cancellation request
                // also ends the wait.
                while ((m_BlockSynchronization.BlockIndex == 0 || blockIndex == m_BlockSynchronization.BlockIndex) &&
                    !m_BlockSynchronization.ProducerFailed && !m_CancelToken.IsCancellationRequested)
                {
                    Monitor.Wait(m_BlockSynchronization);
                }
                m_CancelToken.ThrowIfCancellationRequested();
                // After a producer failure BytesInOverlapBuffer is 0, so nothing is copied or
                // hashed and the count is not raised.
                bytesRead = m_BlockSynchronization.BytesInOverlapBuffer;
                Buffer.BlockCopy(m_BlockSynchronization.OverlapBuffer, 0, m_HashBuffer, 0,
                    bytesRead);
                if (!m_BlockSynchronization.ProducerFailed)
                {
                    m_BlockSynchronization.ProcessedByConsumerCount++;
                }
                lastBlockAck = m_BlockSynchronization.LastBlock;
                Monitor.PulseAll(m_BlockSynchronization);
                blockIndex++;
            }
            catch
            {
                throw;
            }
            finally
            {
                Monitor.Exit(m_BlockSynchronization);
            }

            // Hashing runs after the lock is released, so the producer can publish the next block
            // in the meantime.
            IOLogic.CalculateHash(haRead, m_HashBuffer, bytesRead, false);
            if (lastBlockAck)
            {
                // After the last block a zero-byte call is made with the final flag, and
                // HashSingleFile then reads haRead.Hash.
                IOLogic.CalculateHash(haRead, m_HashBuffer, 0, true);
            }
            return lastBlockAck;
        }

    }
}
