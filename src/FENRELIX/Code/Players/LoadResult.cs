/*
 * Possible outcomes of a load: success, or one of four failures.
 */
namespace FENRELIX.Code.Players
{
    public enum LoadResult
    {
        SUCCESS,
        NOFILE,
        NOLOAD,
        NOSAVE,
        CORRUPT,
    }
}
