/*
 * Hash types; UNKNOWN is 0, so it is the enum's default value.
 */
namespace IBusinessLogic.Types
{
    public enum HashTypeEnum
    {
        UNKNOWN, MD5, SHA1, XXH64, XXH64BE
    }
}
