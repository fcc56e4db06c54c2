/*
 * Common shape for list entries, each exposing a single string Value.
 */
namespace IBusinessLogic.Entities.BlackWhiteList
{
    public interface IBlackWhiteList
    {
        string Value { get; }
    }
}
