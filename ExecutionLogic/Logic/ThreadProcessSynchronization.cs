/*
 * Holds the state for handing work items, one at a time, from a producer to several consumer
 * threads. Process holds the current item, ProcessIndex numbers the items, and each consumer
 * stores its outcome in its own slot of ThreadProcessResults. ProcessedByAllConsumers compares the
 * consumers' done count with ConsumerCount. ResetProcessedCount drops consumers that failed
 * fatally and clears the counts for the next item.
 */
using IBusinessLogic.Entities.Process;

namespace ExecutionLogic.Logic
{
    public class ThreadProcessSynchronization
    {
        public int ConsumerCount;
        /// <summary>
        /// The flag is set when all file processes are processed (e.g. Files written to the target)
        /// </summary>
        public bool FinishedProcessing;

        public int ProcessIndex;
        public int ProcessedByConsumerCount;
        public int FatalExceptionOnConsumerCount;
        public bool ProducerFailed;
        public bool FatalExceptionOnProducer;

        public IThreadProcessResult[] ThreadProcessResults;

        public IProcess Process;

        public bool ProcessedByProducer;

        public bool ProcessedByAllConsumers => ProcessedByConsumerCount >= ConsumerCount;

        public bool ProcessedByAllThreads => ProcessedByAllConsumers && ProcessedByProducer;

        public ThreadProcessSynchronization(int resultCount, int numberOfConsumers)
        {
            ThreadProcessResults = new IThreadProcessResult[resultCount];
            ConsumerCount = numberOfConsumers;

            // Starting the count at ConsumerCount makes ProcessedByAllConsumers true before the
            // first item exists.
            ProcessedByConsumerCount = ConsumerCount;
        }

        public void ResetProcessedCount()
        {
            ConsumerCount -= FatalExceptionOnConsumerCount;
            FatalExceptionOnConsumerCount = 0;

            ProcessedByConsumerCount = 0;
            ProcessedByProducer = false;
            
        }
    }
}
