/*
 * Contract with a single method, Copy, taking an original of type T.
 */
namespace FENRELIX.Code.Helpers
{
    public interface ICopyable<T>
    {
        void Copy(T original);
    }
}
