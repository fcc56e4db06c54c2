/*
 * Holds one author's name, contact details and role for a manifest's creator info.
 */
namespace FenleNex.Win.SharedDependencies.MHL
{
    public class Author
    {
        public string Name { get; set; }
        public string Email { get; set; }
        public string PhoneNumber { get; set; }
        public string Role { get; set; }
    }
}
