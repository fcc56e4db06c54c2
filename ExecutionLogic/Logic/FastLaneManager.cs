/*
 * Copies each queued process from one source to several destinations at once, with one reader
 * feeding a writer per destination, plus an optional read hasher and an optional write hasher per
 * destination. CreateIThreadProcessors sizes the shared synchronizations from the destination
 * count and hashing flags. It also builds the consumers and gives each destination a cancel token
 * that its writer and write hasher share. Execute queues the reader, every consumer and a manager
 * loop on the thread pool, then blocks until all of them exit. The manager loop publishes one
 * process at a time, waits for every consumer's result, and enqueues the process with a copy of
 * the results. Cancel stops single destinations and stops the reader once every destination is
 * cancelled.
 */
using IBusinessLogic.Entities;
using IBusinessLogic.Entities.FileSystemInfo;
using IBusinessLogic.Entities.Process;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using Utilities.ExtendedClasses;

namespace ExecutionLogic.Logic
{
	public class FastLaneManager : ITransferManager
	{
		#region Events
		public event FatalExceptionOnProcessorEventHandler FatalExceptionOnProcessor;
		#endregion

		#region Member Variables
		protected static readonly log4net.ILog m_Logger =
			log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

		/// <summary>
		/// The same Queue instance as sourceReadInformation.ProcessQueue; dequeuing here also
		/// removes items from that object.
		/// </summary>
		private Queue<IProcess> m_ProcessQueue;

		private CancellationTokenSource m_ReadCancelTokenSource;
		/// <summary>
		/// One source per destination, indexed by destination; the reader and the read hasher use
		/// m_ReadCancelTokenSource instead.
		/// </summary>
		private CancellationTokenSource[] m_WriteCancelTokenSources;
		private ThreadProcessSynchronization m_FastLaneProcessSynchronization;
		private ThreadBlockSynchronization m_FastLaneBlockSynchronization;
		private IThreadProcessResult[] m_FastLaneResults;
		private ExecutionLogic.DataModels.FileIOParameters m_FileCopyParameters;

		private bool m_SourceIsWriteProtected;

		private ReadProcessor m_FastLaneReadProcessor;
		private ManualResetEvent[] m_WaitHandles;
		/// <summary>
		/// Every worker except the reader: the read hasher first when enabled, then each
		/// destination's writer followed by its write hasher when enabled.
		/// </summary>
		private IThreadProcessor[] m_FastLaneConsumers;
		/// <summary>
		/// Filled only when write hashing is on; otherwise it is empty, and ResetFastLaneThreads
		/// resets nothing extra.
		/// </summary>
		private ThreadBlockSynchronization[] m_WriteHashSyncs;
		/// <summary>
		/// Set only from FatalExceptionOnProducer after results are collected; it ends the manager
		/// loop.
		/// </summary>
		private bool m_FatalException;

		private NotifyingConcurrentQueue<Tuple<IProcess, IThreadProcessResult[]>> m_ResultQueue;
		#endregion

		#region Public Methods


		/// <summary>
		///	Constructor for a FastLane only manager
		/// </summary>
		/// <param name="sourceReadInformation">information about the source device</param>
		/// <param name="destinationTransferInformationList">Information about the destinations</param>
		/// <param name="cancelTokenSource">cancellation token</param>
		/// <param name="fileCopyParameters">flags and parameters used during IO</param>
		/// <param name="resultQueue">thread safe queue to add results for writing</param>
		public FastLaneManager( ExecutionLogic.DataModels.SourceReadInformation sourceReadInformation,
								List<ExecutionLogic.DataModels.DestinationTransferInformation> destinationTransferInformationList,
								CancellationTokenSource cancelTokenSource, DataModels.FileIOParameters fileCopyParameters,
								ref NotifyingConcurrentQueue<Tuple<IProcess, IThreadProcessResult[]>> resultQueue)
		{
			m_ProcessQueue = sourceReadInformation.ProcessQueue;
			m_ReadCancelTokenSource = cancelTokenSource;
			m_FileCopyParameters = fileCopyParameters;
			m_SourceIsWriteProtected = sourceReadInformation.SourceIsWriteProtected;

			m_ResultQueue = resultQueue;
			CreateIThreadProcessors(sourceReadInformation, destinationTransferInformationList);
		}

		/// <summary>
		/// InitializeThreadPools was essentially moved from CopyManager -> Read+Write FastLaneManager
		///		has to be re-worked into one place instead of (3)
		/// </summary>
		/// <param name="sourceReadInformation"></param>
		/// <param name="destinationTransferInformationList"></param>
		private void CreateIThreadProcessors(DataModels.SourceReadInformation sourceReadInformation,
											List<DataModels.DestinationTransferInformation> destinationTransferInformationList)
		{
			// Example: 3 destinations with both hashings on give 3 * 2 + 1 = 7 consumers and 2 + 2
			// * 3 = 8 result slots, slot 0 being the reader's.
			int consumerCount = destinationTransferInformationList.Count;
			if (m_FileCopyParameters.UseWriteHashing)
			{
				consumerCount *= 2;
			}

			if (m_FileCopyParameters.UseReadHashing)
			{
				consumerCount++;
			}

			m_FastLaneConsumers = new IThreadProcessor[consumerCount];
			if (m_FileCopyParameters.UseWriteHashing)
			{
				m_WriteHashSyncs = new ThreadBlockSynchronization[destinationTransferInformationList.Count];
			}
			else
			{
				m_WriteHashSyncs = new ThreadBlockSynchronization[0];
			}

			// The manager waits for consumerCount results per process. The results keep the layout of both
			// hashings on (reader, read hash, then a write and a write hash per destination), the slots of
			// a hashing that is off staying empty.
			m_FastLaneProcessSynchronization = new ThreadProcessSynchronization(2 + 2 * destinationTransferInformationList.Count, consumerCount);
			// Consumers of the reader's blocks: the read hasher when enabled, plus one writer per
			// destination.
			m_FastLaneBlockSynchronization = new ThreadBlockSynchronization(m_FileCopyParameters.UseReadHashing ? 1 : 0, destinationTransferInformationList.Count,
																		m_FileCopyParameters.BufferSize);

			m_WriteCancelTokenSources = new CancellationTokenSource[destinationTransferInformationList.Count];

			int i = 0;
			int consumersPerDestination = m_FileCopyParameters.UseWriteHashing ? 2 : 1;

			if (m_FileCopyParameters.UseReadHashing)
			{
				m_FastLaneConsumers[i] = new HashProcessor(i + 1, "FastLane Read HashProcessor", ref m_FastLaneProcessSynchronization,
															ref m_FastLaneBlockSynchronization, m_ReadCancelTokenSource.Token,
															m_FileCopyParameters.HashType, false);
				i++;
			}

			// The destination index. Each writer receives it, and
			// FileWriteProcessor_FatalExceptionOccured uses its event index as this same
			// destination index.
			int writeProcessorIndex = 0;
			foreach (DataModels.DestinationTransferInformation destinationTransferInformation in destinationTransferInformationList)
			{
				// Created for every destination, with one hash consumer and no writers. When write
				// hashing is off, the writer still receives it, but no hasher reads from it and it
				// is not kept in m_WriteHashSyncs.
				ThreadBlockSynchronization writeHashSync = new ThreadBlockSynchronization(1, 0, m_FileCopyParameters.BufferSize);
				var hashCancel = new CancellationTokenSource();
				// Maps the consumer slot to a destination index. Example: with read hashing on and
				// consumersPerDestination = 2, slots 1, 3 and 5 give (1-1)/2 = 0, (3-1)/2 = 1 and (5-1)/2 = 2.
				m_WriteCancelTokenSources[(i - (m_FileCopyParameters.UseReadHashing ? 1 : 0)) / consumersPerDestination] = hashCancel;

				// Processor ids follow the full result layout (0 is the reader); the writer and its
				// write hasher share one cancel token, so cancelling a destination stops both.
				m_FastLaneConsumers[i] = new FastLaneWriteProcessor(
															2 + 2 * writeProcessorIndex,
															writeProcessorIndex++,
															"FastLane WriteProcessor", destinationTransferInformation, ref m_FastLaneProcessSynchronization,
															ref m_FastLaneBlockSynchronization, ref writeHashSync, hashCancel.Token,
															m_FileCopyParameters);

				((FastLaneWriteProcessor)m_FastLaneConsumers[i]).FatalExceptionOccured += FileWriteProcessor_FatalExceptionOccured;
				i++;

				if (m_FileCopyParameters.UseWriteHashing)
				{
					// i now points one past the writer's slot. With read hashing on, writer slots
					// 1, 3, 5 give i = 2, 4, 6 and (i - 1) / 2 = 0, 1, 2. With it off, slots 0, 2,
					// 4 give i = 1, 3, 5 and again 0, 1, 2.
					m_WriteHashSyncs[(i - 1) / 2] = writeHashSync;
					// writeProcessorIndex has already been incremented, so 1 + 2 *
					// writeProcessorIndex is the slot after the writer's: destination 0 writes at
					// 2 and hashes at 3. This hasher takes its blocks from writeHashSync, not from
					// the reader's synchronization.
					m_FastLaneConsumers[i] = new HashProcessor(1 + 2 * writeProcessorIndex, "FastLane Write HashProcessor", ref m_FastLaneProcessSynchronization, ref writeHashSync, hashCancel.Token, m_FileCopyParameters.HashType, false);
					i++;
				}
			}

			// The reader alone uses the read cancel token; it is stopped either by that token or
			// by Cancel once all destinations are cancelled.
			m_FastLaneReadProcessor = new ReadProcessor(0, "FastLane ReadProcessor", sourceReadInformation, false, null, ref m_FastLaneProcessSynchronization,
				ref m_FastLaneBlockSynchronization, m_ReadCancelTokenSource.Token, m_FileCopyParameters);

			// Slot 0 holds the manager loop, slot 1 the reader, and the remaining consumerCount
			// slots the consumers.
			m_WaitHandles = new ManualResetEvent[consumerCount + 2];
		}

		private void FileWriteProcessor_FatalExceptionOccured(object sender, int index, FileInformation fileInformation, ExecutionLogic.Process.FileProcessFailure failure)
		{
			// Cancelling first stops the failing destination's writer and write hasher. Only that
			// destination's token is cancelled here; the read token is not touched.
			m_WriteCancelTokenSources[index].Cancel();

			string message = string.Empty;
			int errorNumber = -1;

			// The out parameters always replace these initial values; the failure is then raised
			// with the same destination index.
			var copyFailure = new ExecutionLogic.Process.CopyFileResultFailure(fileInformation, failure.Target, failure.BytesProcessed, ExecutionLogic.Process.IOLogic.GetFailureReasonByException(failure.Exception, false, out message, out errorNumber), false, message, errorNumber);

			FatalExceptionOnProcessor?.Invoke(this, index, copyFailure);
		}

		/// <summary>
		///	Starts FastLane processing
		/// </summary>
		public void Execute()
		{
			// With an empty queue nothing is started and the method returns at once.
			if (m_ProcessQueue.Count > 0)
			{	
				int i = 1;

				ManualResetEvent framWaitHandle = new ManualResetEvent(false);
				framWaitHandle.Reset();
				m_WaitHandles[i++] = framWaitHandle;
				ThreadPool.QueueUserWorkItem(delegate
				{
					try
					{
						m_FastLaneReadProcessor.Execute();
					}
					finally
					{
						m_Logger.Debug(string.Format("{0} {1} exited", m_FastLaneReadProcessor.Name, m_FastLaneReadProcessor.ResultIndex));
						framWaitHandle.Set();
					}
				});

				// The foreach variable is fresh in each iteration, so each queued delegate runs
				// its own worker; the handle is likewise declared inside the loop.
				foreach (IThreadProcessor worker in m_FastLaneConsumers)
				{
					ManualResetEvent flhwrWaitHandle = new ManualResetEvent(false);
					flhwrWaitHandle.Reset();
					m_WaitHandles[i++] = flhwrWaitHandle;
					ThreadPool.QueueUserWorkItem(delegate
					{
						try
						{
							worker.Execute();
						}
						finally
						{
							m_Logger.Debug(string.Format("{0} {1} exited", worker.Name, worker.ResultIndex));
							flhwrWaitHandle.Set();
						}
					});
				}

				ManualResetEvent flmWaitHandle = new ManualResetEvent(false);
				flmWaitHandle.Reset();
				// The manager loop is queued last, after every worker, and takes slot 0.
				m_WaitHandles[0] = flmWaitHandle;
				ThreadPool.QueueUserWorkItem(delegate
				{
					try
					{
						ProcessIndexedItems();
					}
					finally
					{
						m_Logger.Debug("FastLane Manager exited");
						flmWaitHandle.Set();
					}
				});

				// Blocks the caller until the reader, every consumer and the manager loop have
				// exited.
				WaitHandle.WaitAll(m_WaitHandles);
			}
		}

		/// <summary>
		///	Used to Cancel an individual write operation,
		///		Cancels the token to an individual write processor
		///		only cancels the entire operation (both read and write)
		///		if all other workers have cancelled
		/// </summary>
		/// <param name="index">the index of the ast lane write worker</param>
		public void Cancel(int index)
		{
			// index must lie between 0 and the destination count minus one. An already cancelled
			// source is left as it is.
			if (!m_WriteCancelTokenSources[index].IsCancellationRequested)
			{
				m_WriteCancelTokenSources[index].Cancel();
			}

			// if ALL of the workers have been canceled, cancel the reader
			if (m_WriteCancelTokenSources.ToList().All(tpcts => tpcts.IsCancellationRequested))
			{
				m_ReadCancelTokenSource.Cancel();
			}
		}

		#region FastLane Thread Processor Management
		/// <summary>
		///	FastLane Manager Primary Loop
		/// </summary>
		private void ProcessIndexedItems()
		{
			// One iteration per process. The loop stops on an empty queue, after a fatal producer
			// exception, or when the reader's block synchronization reports no critical consumers
			// active.
			while (m_ProcessQueue.Count > 0 && !m_FatalException && m_FastLaneBlockSynchronization.CriticalConsumersActive)
			{
				IProcess process = m_ProcessQueue.Dequeue();
				// Publishing resets the results, the count and every block synchronization before
				// the wait below starts counting this process.
				ResetFastLaneThreads(process);

				m_FastLaneResults = GetResultsFromFastLaneThreads();

				// The process is taken from the synchronization object, where ResetFastLaneThreads
				// stored it in this iteration.
				m_ResultQueue.Enqueue(new Tuple<IProcess, IThreadProcessResult[]>(m_FastLaneProcessSynchronization.Process, m_FastLaneResults));

				if (m_FastLaneBlockSynchronization.ProducerFailed)
				{
					TerminateBlockSynchronization(m_FastLaneBlockSynchronization);
				}
				if (m_FastLaneProcessSynchronization.FatalExceptionOnProducer)
				{
					TerminateProcessSynchronization(m_FastLaneProcessSynchronization);
				}

				// m_FatalException was just copied from FatalExceptionOnProducer; both
				// synchronizations are ended and the loop does not repeat.
				if (m_FatalException)
				{
					TerminateProcessSynchronization(m_FastLaneProcessSynchronization);
					TerminateBlockSynchronization(m_FastLaneBlockSynchronization);
				}
			}

			// The null process sets FinishedProcessing and pulses, waking every waiting worker
			// with the finished flag set.
			ResetFastLaneThreads(null);
		}

		/// <summary>
		///	Synchronize FastLane Readers and Writers :: Logic Similar to SingleLane but with differences
		/// </summary>
		private IThreadProcessResult[] GetResultsFromFastLaneThreads()
		{
			IThreadProcessResult[] processResults = new IThreadProcessResult[m_FastLaneProcessSynchronization.ThreadProcessResults.Length];
			Monitor.Enter(m_FastLaneProcessSynchronization);
			try
			{
				// Any PulseAll on this object can end a Wait, so completion is checked again each
				// time.
				while (!m_FastLaneProcessSynchronization.ProcessedByAllThreads)
				{
					Monitor.Wait(m_FastLaneProcessSynchronization);
				}

				m_FatalException = m_FastLaneProcessSynchronization.FatalExceptionOnProducer;
				// The enqueued result must be a copy, because the next reset clears
				// ThreadProcessResults in place.
				Array.Copy(m_FastLaneProcessSynchronization.ThreadProcessResults, processResults,
					m_FastLaneProcessSynchronization.ThreadProcessResults.Length);
			}
			catch { }
			finally
			{
				Monitor.Exit(m_FastLaneProcessSynchronization);
			}

			return processResults;
		}

		/// <summary>
		///	Re-Initialize FastLane Read, Hash and Write Threads :: Logic Similar to SingleLane but with differences
		/// </summary>
		/// <param name="process"></param>
		private void ResetFastLaneThreads(IProcess process)
		{
			Monitor.Enter(m_FastLaneProcessSynchronization);
			try
			{
				m_FastLaneProcessSynchronization.Process = process;
				Array.Clear(m_FastLaneProcessSynchronization.ThreadProcessResults, 0, m_FastLaneProcessSynchronization.ThreadProcessResults.Length);
				m_FastLaneProcessSynchronization.ResetProcessedCount();
				m_FastLaneProcessSynchronization.FinishedProcessing = process == null;

				lock (m_FastLaneBlockSynchronization)
				{
					m_FastLaneBlockSynchronization.ResetState();
				}

				// Each write-hash synchronization is reset under its own lock while the process
				// lock is held; the array is empty when write hashing is off.
				foreach (ThreadBlockSynchronization syncState in m_WriteHashSyncs)
				{
					lock (syncState)
					{
						syncState.ResetState();
					}
				}

				// Incremented on every publication, including the final null process.
				m_FastLaneProcessSynchronization.ProcessIndex++;
				Monitor.PulseAll(m_FastLaneProcessSynchronization);
			}
			catch {}
			finally
			{
				Monitor.Exit(m_FastLaneProcessSynchronization);
			}
		}

		private void TerminateProcessSynchronization(ThreadProcessSynchronization processSynchronization)
		{
			Monitor.Enter(processSynchronization);
			// Runs after the results were copied, so the enqueued array keeps its values.
			Array.Clear(processSynchronization.ThreadProcessResults, 0, processSynchronization.ThreadProcessResults.Length);
			processSynchronization.FinishedProcessing = true;
			Monitor.PulseAll(processSynchronization);
			Monitor.Exit(processSynchronization);
		}

		/// <summary>
		/// Only the reader's block synchronization is ended this way; the per-destination
		/// write-hash synchronizations are only reset per process.
		/// </summary>
		private void TerminateBlockSynchronization(ThreadBlockSynchronization blockSynchronization)
		{
			Monitor.Enter(blockSynchronization);
			blockSynchronization.ProducerFailed = true;
			blockSynchronization.BytesInOverlapBuffer = 0;
			// Writes false when called only because the producer failed and no fatal exception was
			// recorded.
			blockSynchronization.FatalExceptionOnProducer = m_FatalException;
			Monitor.PulseAll(blockSynchronization);
			Monitor.Exit(blockSynchronization);
		}

		#endregion

		#endregion

	}
}
