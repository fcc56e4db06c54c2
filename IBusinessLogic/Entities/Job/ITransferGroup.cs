/*
 * Declares a group of transfers that is started, executed with a state object as a WaitCallback
 * would be, cancelled by index and identified by a Guid.
 */
using System.Collections.Generic;

namespace IBusinessLogic.Entities.Job
{
    public interface ITransferGroup
    {
        event JobExecutionEventHandler ExecutionEvent;
        List<ITransfer> Transfers { get; }
        bool Start();
        void Execute(object stateInfo);
        void Cancel(int index);
        System.Guid Identifier { get; }
        System.Collections.Generic.HashSet<string> GetAscMhlScopesOnSource();
    }
}
