/*
 * Holds editable project details as plain strings, carried by a report as its ProjectInformation.
 */
namespace MediaEngine.Interfaces
{
    public interface IProjectInformation
    {
        string ProjectName { get; set; }
        string ProjectLogo { get; set; }
        string Director { get; set; }
        string DOP { get; set; }
        string DIT { get; set; }
        string Notes { get; set; }
    }
}
