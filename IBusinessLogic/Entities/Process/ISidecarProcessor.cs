/*
 * Contract for producing a sidecar from one process result.
 */
namespace IBusinessLogic.Entities.Process
{
    public interface ISidecarProcessor
    {
        void CreateSidecar(IProcessResult result);
    }
}
