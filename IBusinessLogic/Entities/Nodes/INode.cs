namespace IBusinessLogic.Entities.Nodes
{
    /// <summary>
    /// This interface is used to indicate what are the absolutely inportant
    /// path properties and what to do with them
    /// </summary>
    public interface INode
    {
        /// <summary>
        /// Minimum location data every node must supply.
        /// </summary>
        Drive Drive { get; }

        string[] Paths { get; }

        NodeType NodeType { get; }
    }
}
