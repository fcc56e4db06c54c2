/*
 * Minimal work flow contract that exposes only the hash type to use.
 */
using Resources.Types;

namespace IBusinessLogic.Entities.WorkFlow
{
    public interface IWorkFlow
    {
        HashTypeEnum HashType { get; }
    }
}
