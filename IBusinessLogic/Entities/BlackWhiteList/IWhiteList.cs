namespace IBusinessLogic.Entities.BlackWhiteList
{
    /// <summary>
    /// An entry that lets only matching items in.
    /// </summary>
    public interface IWhiteList : IBlackWhiteList
    {
    }
}
