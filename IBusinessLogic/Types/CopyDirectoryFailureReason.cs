/*
 * Three directory copy failure reasons; FILTERED comes last, valued 2.
 */
namespace IBusinessLogic.Types
{
    public enum CopyDirectoryFailureReason
    {
        INDEXINGFAILED,
        OTHER,
        FILTERED
    }
}
