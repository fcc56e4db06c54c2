namespace RalvaRel.OrganizeTags
{
    /// <summary>
    /// A pattern variable offered in the organize settings, such as "{YYYY}".
    /// </summary>
    public interface IOrganizeTag
    {
        /// <summary>
        /// The variable as it is written in a pattern, with its braces.
        /// </summary>
        string Variable { get; }
    }

    /// <summary>
    /// One of the program's own variables (SettingProvider.DefaultVariables); it cannot be deleted.
    /// </summary>
    public class DefaultOrganizeTag : IOrganizeTag
    {
        public DefaultOrganizeTag(string variable)
        {
            Variable = variable;
        }

        public string Variable { get; }
    }

    /// <summary>
    /// A variable the user made (setting CustomOrganizeElements); it can be deleted.
    /// </summary>
    public class CustomOrganizeTag : IOrganizeTag
    {
        public CustomOrganizeTag(string variable)
        {
            Variable = variable;
        }

        public string Variable { get; }
    }
}
