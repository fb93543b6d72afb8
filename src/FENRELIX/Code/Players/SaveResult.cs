/*
 * Possible outcomes of a save: success, or one of two failures.
 */
namespace FENRELIX.Code.Players
{
    public enum SaveResult
    {
        SUCCESS,
        NOSAVE,
        ERROR,
    }
}
