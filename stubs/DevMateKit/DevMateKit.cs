// Stands in for DevMateKit, the kit of the program's older licence system, which no registry here serves. It
// finds no older licence: no activation delegate is registered, so there is nothing to migrate.
namespace DevMateKit.DMFramework
{
    public static class DMFrameworkSettings
    {
        public static string CompanyName { get; set; }
        public static string ApplicationName { get; set; }
        public static string ApplicationBundleId { get; set; }
        public static string ApplicationVersion { get; set; }
    }
}

namespace DevMateKit.DMActivation.API
{
    public class ActivationFramework
    {
        public static ActivationFramework Current { get; } = new ActivationFramework();

        /// <summary>
        /// The activation delegate with the id; none is registered here.
        /// </summary>
        public object FindDelegate(int id)
        {
            return null;
        }
    }
}
