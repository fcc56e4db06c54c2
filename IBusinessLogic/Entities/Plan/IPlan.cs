using System;
using System.Collections.Generic;
using System.ComponentModel;
using IBusinessLogic.Entities.Job;
using IBusinessLogic.Entities.Process;

namespace IBusinessLogic.Entities.Plan
{
    /// <summary>
    /// A plan will contain all the lanes. A plan is divided in lanes, because there are possible situation
    /// where different source nodes need to end up at their own destination. The main lane is the one
    /// which is not empty, however you should put a Lane at position 0 of Lanes, simply to be certain that
    /// the main lane is found.
    /// </summary>
    public interface IPlan : INotifyPropertyChanged
    {
        DateTime CreationDate { get; }

        /// <summary>
        /// Lane 0 should always exist so the main lane can be found even when other lanes are
        /// empty.
        /// </summary>
        IReadOnlyList<ILane> Lanes { get; }

        List<IJob> Jobs { get; }

        IVerificationJob CreateVerificationJob(ITransfer transferJob);

        /// <summary>
        /// A repair is built from a finished verification job and its result.
        /// </summary>
        IRepairJob CreateRepairJob(IVerificationJob verificationJob, IProcessResult verificationResult);
    }
}
