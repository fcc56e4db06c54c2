/*
 * Copies each queued process from one source to one destination using four thread-pool work items:
 * a reader, a read hasher, a writer and a manager loop. The manager loop publishes one process at
 * a time on a shared ThreadProcessSynchronization and waits until both consumers report it done.
 * It then enqueues the process with a copy of the per-thread results on the shared result queue.
 * The three processors share a ThreadBlockSynchronization that is reset before every process.
 * Fatal write failures are turned into copy failures and raised through FatalExceptionOnProcessor,
 * and Execute blocks until all four work items have exited.
 */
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
	public class CopyManager
	{
		#region Events
		public delegate void FatalExceptionOnProcessorEventHandler(object sender, int index, IProcessFailure failure);
		public event FatalExceptionOnProcessorEventHandler FatalExceptionOnProcessor;
		#endregion

		#region Member Variables

		protected static readonly log4net.ILog m_Logger =
			log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

		/// <summary>
		/// The same Queue instance as sourceReadInformation.ProcessQueue, so every Dequeue in
		/// ProcessIndexedItems also removes the item from that object.
		/// </summary>
		private Queue<IProcess> m_ProcessQueue;

		private CancellationTokenSource m_CancellationTokenSource;
		private ReadProcessor m_ReadProcessor;
		private HashProcessor m_HashProcessor;
		private FastLaneWriteProcessor m_WriteProcessor;
		private ThreadProcessSynchronization m_ProcessSynchronization;
		private ThreadBlockSynchronization m_BlockSynchronization;
		/// <summary>
		/// Replaced by a fresh array for every process, and that array is the one placed on the
		/// result queue.
		/// </summary>
		private IThreadProcessResult[] m_ProcessResults;

		/// <summary>
		/// One handle per work item: reader, hasher, writer and manager loop, in slots 0 to 3.
		/// </summary>
		private ManualResetEvent[] m_WaitHandles;
		private ExecutionLogic.DataModels.FileIOParameters m_FileCopyParameters;

		private bool m_SourceIsWriteProtected;
		/// <summary>
		/// Set only from FatalExceptionOnProducer after each process's results are collected; it
		/// ends the manager loop and makes Execute return false.
		/// </summary>
		private bool m_FatalException;

		/// <summary>
		/// Receives one tuple per dequeued process: the process and the result array covering all
		/// three worker slots.
		/// </summary>
		private NotifyingConcurrentQueue<Tuple<IProcess, IThreadProcessResult[]>> m_ResultQueue;

		#endregion

		#region Public Methods

		public CopyManager(DataModels.SourceReadInformation sourceReadInformation,
							DataModels.DestinationTransferInformation destinationTransferInformation,
							CancellationTokenSource cancelTokenSource, DataModels.FileIOParameters fileCopyParameters,
							ref NotifyingConcurrentQueue<Tuple<IProcess, IThreadProcessResult[]>> resultQueue)
		{
			m_ProcessQueue = sourceReadInformation.ProcessQueue;
			m_CancellationTokenSource = cancelTokenSource;
			m_FileCopyParameters = fileCopyParameters;
			m_SourceIsWriteProtected = sourceReadInformation.SourceIsWriteProtected;

			m_ResultQueue = resultQueue;
			CreateIThreadProcessors(sourceReadInformation, destinationTransferInformation);
		}

		/// <summary>
		/// InitializeThreadPools was essentially moved from CopyManager -> Read+Write FastLaneManager
		///		has to be re-worked into one place instead of (3)
		/// </summary>
		/// <param name="sourceReadInformation"></param>
		/// <param name="destinationTransferInformation"></param>
		private void CreateIThreadProcessors(DataModels.SourceReadInformation sourceReadInformation,
											DataModels.DestinationTransferInformation destinationTransferInformation)
		{
			// Three result slots matching the processor ids given below (reader 0, hasher 1,
			// writer 2), with two consumers, the hasher and the writer, counted per process.
			m_ProcessSynchronization = new ThreadProcessSynchronization(3, 2);
			// One read-hash consumer and one write consumer, working on blocks of BufferSize
			// bytes.
			m_BlockSynchronization = new ThreadBlockSynchronization(1, 1, m_FileCopyParameters.BufferSize);

			m_ReadProcessor = new ReadProcessor(0, "SingleLane ReadProcessor", sourceReadInformation, false, null,
				ref m_ProcessSynchronization, ref m_BlockSynchronization, m_CancellationTokenSource.Token, m_FileCopyParameters);


			m_HashProcessor = new HashProcessor(1, "SingleLane Read HashProcessor", ref m_ProcessSynchronization,
				ref m_BlockSynchronization, m_CancellationTokenSource.Token, m_FileCopyParameters.HashType, false);



			// The writer gets null where FastLaneManager passes a per-destination write-hash
			// synchronization; no write hasher is created here.
			ThreadBlockSynchronization unused = null;
			m_WriteProcessor = new FastLaneWriteProcessor(2, 0, "SingleLane WriteProcessor", destinationTransferInformation,
																ref m_ProcessSynchronization, ref m_BlockSynchronization,
																ref unused, m_CancellationTokenSource.Token,
																m_FileCopyParameters);
			// This handler is the only route by which a fatal write failure reaches callers of
			// this class.
			m_WriteProcessor.FatalExceptionOccured += WriteProcessor_FatalExceptionOccured;

		

			// Allocated here and filled by Execute; WaitAll needs all four slots set before it is
			// called.
			m_WaitHandles = new ManualResetEvent[4];
		}

		private void WriteProcessor_FatalExceptionOccured(object sender, int index, FileInformation fileInformation, ExecutionLogic.Process.FileProcessFailure failure)
		{
			// message and errorNumber are out parameters of GetFailureReasonByException, so these
			// initial values are always replaced before the failure is built; the writer's index
			// is passed on unchanged.
			string message = string.Empty;
			int errorNumber = -1;

			var copyFailure = new ExecutionLogic.Process.CopyFileResultFailure(fileInformation, failure.Target, failure.BytesProcessed, ExecutionLogic.Process.IOLogic.GetFailureReasonByException(failure.Exception, false, out message, out errorNumber), false, message, errorNumber);


			FatalExceptionOnProcessor?.Invoke(this, index, copyFailure);
		}

		/// <summary>
		///	Begins SinleLane copy process
		/// </summary>
		/// <returns>True if SingleLane started, false if Error or  Cancellation</returns>
		public bool Execute()
		{
			// With an empty queue no work item is started, and the method returns true at once
			// because m_FatalException is still false.
			if (m_ProcessQueue.Count > 0)
			{
				ManualResetEvent srlWaitHandle = new ManualResetEvent(false);
				srlWaitHandle.Reset();
				m_WaitHandles[0] = srlWaitHandle;
				ThreadPool.QueueUserWorkItem(delegate
				{
					// Each work item sets its handle in finally, so the handle is still set if the
					// processor throws, and WaitAll can return.
					try
					{
						m_ReadProcessor.Execute();
					}
					finally
					{
						m_Logger.Debug(string.Format("{0} {1} exited", m_ReadProcessor.Name, m_ReadProcessor.ResultIndex));
						srlWaitHandle.Set();
					}
				});

				ManualResetEvent srlhWaitHandle = new ManualResetEvent(false);
				srlhWaitHandle.Reset();
				m_WaitHandles[1] = srlhWaitHandle;
				ThreadPool.QueueUserWorkItem(delegate
				{
					try
					{
						m_HashProcessor.Execute();
					}
					finally
					{
						m_Logger.Debug(string.Format("{0} {1} exited", m_HashProcessor.Name, m_HashProcessor.ResultIndex));
						srlhWaitHandle.Set();
					}
				});

				ManualResetEvent srlwWaitHandle = new ManualResetEvent(false);
				srlwWaitHandle.Reset();
				m_WaitHandles[2] = srlwWaitHandle;
				ThreadPool.QueueUserWorkItem(delegate
				{
					try
					{
						m_WriteProcessor.Execute();
					}
					finally
					{
						m_Logger.Debug(string.Format("{0} {1} exited", m_WriteProcessor.Name, m_WriteProcessor.ResultIndex));
						srlwWaitHandle.Set();
					}
				});

				ManualResetEvent srlmWaitHandle = new ManualResetEvent(false);
				srlmWaitHandle.Reset();
				m_WaitHandles[3] = srlmWaitHandle;
				ThreadPool.QueueUserWorkItem(delegate
				{
					try
					{
						ProcessIndexedItems();
					}
					finally
					{
						m_Logger.Debug("SingleLane Manager exited");
						srlmWaitHandle.Set();
					}
				});

				// Blocks the caller until all four work items have exited; the return value then
				// reflects the results collected last.
				WaitHandle.WaitAll(m_WaitHandles);
			}
			return !m_FatalException;
		}

		#region SingleLane Thread Processor Management
		/// <summary>
		///	Loop for the SingleLane version of CopyManager
		///		Synchronizes SingleLane Readers, Hashers and Writers and
		///		then waits for them to finish processing and evaluates their results
		/// </summary>
		private void ProcessIndexedItems()
		{
			// One iteration per process. The loop stops on an empty queue, after a fatal producer
			// exception, or when the block synchronization reports no critical consumers active.
			while (m_ProcessQueue.Count > 0 && !m_FatalException && m_BlockSynchronization.CriticalConsumersActive)
			{
				IProcess process = m_ProcessQueue.Dequeue();
				// Publishes the process and clears the previous results and count, so the wait
				// below counts only this process's completions.
				ResetSingleLaneThreads(process);

				// Blocks until every consumer has reported this process, and updates
				// m_FatalException.
				m_ProcessResults = GetResultsFromFastLaneThreads();
				m_ResultQueue.Enqueue(new Tuple<IProcess, IThreadProcessResult[]>(process, m_ProcessResults));

				// Marks the block synchronization as failed and wakes its waiters.
				if (m_BlockSynchronization.ProducerFailed)
				{
					TerminateBlockSynchronization(m_BlockSynchronization);
				}
				if (m_ProcessSynchronization.FatalExceptionOnProducer)
				{
					TerminateProcessSynchronization(m_ProcessSynchronization);
				}
						

				// m_FatalException mirrors FatalExceptionOnProducer, so both synchronizations are
				// ended here and the loop condition prevents another iteration.
				if (m_FatalException)
				{
					TerminateProcessSynchronization(m_ProcessSynchronization);
					TerminateBlockSynchronization(m_BlockSynchronization);
				}
			}

			// A null process sets FinishedProcessing and pulses, so threads waiting on the process
			// synchronization are woken with the finished flag set.
			ResetSingleLaneThreads(null);
		}

		/// <summary>
		///	Waits for SingleLane read, hash and write threads to finish and collects results
		///		Since these threads loop until finished, we don't worry about checking
		///		for error conditions or cancellation
		/// </summary>
		/// <returns>
		///	an array of IThreadProcessResult generated by all of the Read, Hash and Write threads
		/// </returns>
		private IThreadProcessResult[] GetResultsFromFastLaneThreads()
		{
			IThreadProcessResult[] processResults = new IThreadProcessResult[m_ProcessSynchronization.ThreadProcessResults.Length];
			Monitor.Enter(m_ProcessSynchronization);
			try
			{
				// Monitor.Wait can return on any PulseAll on this object, so the condition is
				// checked again in a loop.
				while (!m_ProcessSynchronization.ProcessedByAllThreads)
				{
					Monitor.Wait(m_ProcessSynchronization);
				}

				m_FatalException = m_ProcessSynchronization.FatalExceptionOnProducer;
				// The copy is what gets enqueued; ResetSingleLaneThreads clears
				// ThreadProcessResults in place for the next process, which would otherwise empty
				// the enqueued array.
				Array.Copy(m_ProcessSynchronization.ThreadProcessResults, processResults,
					m_ProcessSynchronization.ThreadProcessResults.Length);
			}
			catch { }
			finally
			{
				Monitor.Exit(m_ProcessSynchronization);
			}

			return processResults;
		}

		/// <summary>
		///	Synchonize SingleLane Readers, Hashers and Writers with each other
		///		Responsible for synchronizing the Readers, Hashers and Writers on
		///		the ThreadProcessSynchronization object. Runs at the start of every process
		/// </summary>
		/// <param name="process"></param>
		private void ResetSingleLaneThreads(IProcess process)
		{
			Monitor.Enter(m_ProcessSynchronization);
			try
			{
				m_ProcessSynchronization.Process = process;
				Array.Clear(m_ProcessSynchronization.ThreadProcessResults, 0, m_ProcessSynchronization.ThreadProcessResults.Length);
				m_ProcessSynchronization.ResetProcessedCount();
				// A null process marks the end of the queue: the finished flag is set instead of
				// new work being published.
				m_ProcessSynchronization.FinishedProcessing = process == null;

				// The block lock is taken while the process lock is held, so both are reset before
				// any waiter is pulsed.
				lock (m_BlockSynchronization)
				{
					m_BlockSynchronization.ResetState();
				}

				// ProcessIndex grows on every call, including the final null one, so each
				// publication gets a new value.
				m_ProcessSynchronization.ProcessIndex++;
				Monitor.PulseAll(m_ProcessSynchronization);
			}
			catch { }
			finally
			{
				Monitor.Exit(m_ProcessSynchronization);
			}
		}

		private void TerminateProcessSynchronization(ThreadProcessSynchronization processSynchronization)
		{
			Monitor.Enter(processSynchronization);
			// Runs after the results were copied, so clearing them here leaves the enqueued array
			// intact.
			Array.Clear(processSynchronization.ThreadProcessResults, 0, processSynchronization.ThreadProcessResults.Length);
			processSynchronization.FinishedProcessing = true;
			Monitor.PulseAll(processSynchronization);
			Monitor.Exit(processSynchronization);
		}

		private void TerminateBlockSynchronization(ThreadBlockSynchronization blockSynchronization)
		{
			Monitor.Enter(blockSynchronization);
			blockSynchronization.ProducerFailed = true;
			blockSynchronization.BytesInOverlapBuffer = 0;
			// When this is called only because the producer failed, m_FatalException is still
			// false, and false is written here.
			blockSynchronization.FatalExceptionOnProducer = m_FatalException;
			Monitor.PulseAll(blockSynchronization);
			Monitor.Exit(blockSynchronization);
		}

		#endregion

		#endregion

	}
}
