/*
 * Where a node sits: unused, among sources or among destinations.
 */
namespace IBusinessLogic.Entities.Nodes
{
    public enum NodeLocation
    {
        UNUSED,
        SOURCES,
        DESTINATIONS
    }
}
