/*
 * Pool contract with one setup method and one clearing method.
 */
namespace FENRELIX
{
    public interface IPool
    {
        void Init();
        void Clear();
    }
}
