/*
 * Kinds of node: a whole disk, a single file or folder, or collections of these.
 */
namespace IBusinessLogic.Entities.Nodes
{
    public enum NodeType
    {
        DISK,
        FILE,
        FOLDER,
        FILECOLLECTION,
        FOLDERCOLLECTION,
        MIXEDCOLLECTION
    }
}
