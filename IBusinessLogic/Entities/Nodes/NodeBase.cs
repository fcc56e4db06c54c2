/*
 * Abstract node shape whose subclasses must supply a settable drive, path list and node type.
 */
namespace IBusinessLogic.Entities.Nodes
{
    public abstract class NodeBase
    {
        public abstract Drive Drive { get; set; }
        public abstract string[] Paths { get; set; }
        public abstract NodeType NodeType { get; set; }
    }
}
