/*
 * Six filter types on one line, valued PATH 0 through REGEX 5.
 */
namespace IBusinessLogic.Types
{
    public enum FilterType
    {
        PATH, EXTENSION, SIZE, HIDDEN, SYMLINK, REGEX
    }
}
