namespace ExecutionLogic.Logic
{
    /// <summary>
    /// Shared block exchange between one producer and several consumers. All fields must be read
    /// and written under lock on the instance, with Monitor.PulseAll after each change.
    /// </summary>
    public class ThreadBlockSynchronization
    {
        /// <summary>
        /// Non-Critical Consumers can fail and processing can be continued without them (e.g. Hashing)
        /// </summary>
        public int NonCriticalConsumerCount;
        /// <summary>
        /// Critical Consumers need to continue processing and not fail (e.g. Readers, Writers)
        /// </summary>
        public int CriticalConsumerCount;

        public bool ProducerFailed;
        public bool LastBlock;
        public long BlockIndex;
        public int BytesInOverlapBuffer;

        public int ProcessedByConsumerCount;

        public int ExceptionOnCriticalConsumerCount;
        public int ExceptionOnNonCriticalConsumerCount;

        public int FatalExceptionOnCriticalConsumerCount;
        public int FatalExceptionOnNonCriticalConsumerCount;
        public bool FatalExceptionOnProducer;

        public byte[] OverlapBuffer;

        /// <summary>
        /// Checks if all Consumers have processed the current block.
        /// </summary>
        public bool ProcessedByAllConsumers => (ProcessedByConsumerCount + ExceptionOnCriticalConsumerCount + ExceptionOnNonCriticalConsumerCount + FatalExceptionOnCriticalConsumerCount + FatalExceptionOnNonCriticalConsumerCount) >= TotalConsumerCount;

        /// <summary>
        /// The amount of consumers in total (both critical and non-critical).
        /// </summary>
        public int TotalConsumerCount => NonCriticalConsumerCount + CriticalConsumerCount;

        /// <summary>
        /// Checks if there are any consumers at all (critical or non-critical).
        /// </summary>
        public bool ConsumersActive => TotalConsumerCount > 0;

        /// <summary>
        /// Checks if there are critical consumers.
        /// </summary>
        public bool CriticalConsumersActive => CriticalConsumerCount > 0;

        /// <summary>
        /// Indicates that there are critical consumers (e.g. for reading you can omit using a critical consumer in the beginning of the operation, but need one for reducing the buffer
        /// before the operation is completed).
        /// </summary>
        public bool HasCriticalConsumers { get; private set; }

        /// <summary>
        /// Indicates that there are critical consumers, but all of them failed.
        /// </summary>
        public bool ExceptionOnAllCriticalConsumers => ExceptionOnCriticalConsumerCount >= CriticalConsumerCount;

        public ThreadBlockSynchronization(int numberOfNonCriticalConsumers, int numberOfCriticalConsumers, int bufferSize)
        {
            NonCriticalConsumerCount = numberOfNonCriticalConsumers;
            CriticalConsumerCount = numberOfCriticalConsumers;

            if (CriticalConsumerCount > 0)
            {
                HasCriticalConsumers = true;
            }
            
            OverlapBuffer = new byte[bufferSize];

            ResetState();
        }

        public void ResetState()
        {
            BlockIndex = 0;
            ExceptionOnCriticalConsumerCount = 0;
            ExceptionOnNonCriticalConsumerCount = 0;
            ProducerFailed = false;
            LastBlock = false;

            ResetFatalExceptions();

            // Starts with the count at the total, so ProcessedByAllConsumers is already true and
            // the producer can publish the first block without waiting.
            ProcessedByConsumerCount = TotalConsumerCount;
        }

        public void ResetFatalExceptions()
        {
            // Consumers that failed fatally are removed from the totals for good, so later blocks
            // no longer wait for them.
            NonCriticalConsumerCount -= FatalExceptionOnNonCriticalConsumerCount;
            FatalExceptionOnNonCriticalConsumerCount = 0;

            CriticalConsumerCount -= FatalExceptionOnCriticalConsumerCount;
            FatalExceptionOnCriticalConsumerCount = 0;
        }
    }
}
