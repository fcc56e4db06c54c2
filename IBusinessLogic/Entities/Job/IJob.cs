using System;
using IBusinessLogic.Entities.Nodes;
using Resources.Types;

namespace IBusinessLogic.Entities.Job
{
    public delegate void JobExecutionEventHandler(object sender, JobExecutionEventArgs eventArgs);

    /// <summary>
    /// One unit of work on a single source node, with status, timing and control.
    /// </summary>
    public interface IJob
    {
        Guid Identifier { get; }

        SourceNode SourceNode { get; }

        JobStatus Status { get; }

        string CurrentFile { get; }

        TimeSpan ElapsedTime { get; }

        TimeSpan ExpectedTimeRemaining { get; }

        DateTime CreationTime { get; }

        /// <summary>
        /// This thread has to be Taken from the LANRINIA ThreadPool to account for the
        /// UI responsiveness. It allows us to execute a process in a specific thread
        /// </summary>
        /// <param name="stateInfo"></param>
        void Execute(object stateInfo);

        /// <summary>
        /// Pause request; the name is spelled this way and implementers must keep that spelling.
        /// </summary>
        void Pauze();

        /// <summary>
        /// The reason is optional and may be null.
        /// </summary>
        void Cancel(string reason = null);

        event JobExecutionEventHandler ExecutionEvent;

        bool Start();
    }
}
