/*
 * Declares a one-value enumeration whose only member is DEFAULT.
 */
namespace FENRELIX
{
    public enum RefractMode
    {
        DEFAULT
    }
}
