/*
 * Lists the runtime platforms a device reports, with Unknown for others.
 */
namespace ObriMex.Models.Enums
{
    public enum RuntimePlatformEnum
    {
        Android,
        Ios,
        Uwp,
        Unknown
    }
}
