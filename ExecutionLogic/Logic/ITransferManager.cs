/*
 * Declares a transfer manager that runs with Execute, cancels by index and reports fatal processor
 * failures with that index.
 */
namespace ExecutionLogic.Logic
{
    public delegate void FatalExceptionOnProcessorEventHandler(object sender, int index, IBusinessLogic.Entities.Process.IProcessFailure failure);

    public interface ITransferManager
    {
        event FatalExceptionOnProcessorEventHandler FatalExceptionOnProcessor;

        void Execute();
        void Cancel(int index);
    }
}
