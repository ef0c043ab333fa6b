/*
 * Edition of the running application; Normal is the default when no edition matched.
 */
namespace Common.Licensing.Enums
{
    public enum ApplicationVersionEnum
    {
        Normal,
        Express,
        Pro
    }
}
