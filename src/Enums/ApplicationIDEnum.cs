/*
 * Identifies the running application; None means the assembly name matched neither.
 */
namespace Common.Licensing.Enums
{
    public enum ApplicationIDEnum
    {
        None,
        Aurora2018,
        Luminar2018,
    }
}
