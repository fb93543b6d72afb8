/*
 * Five named animation modes; these are values only, with no behaviour declared here.
 */
namespace FENRELIX
{
    public enum AnimationType
    {
        BOOK,
        SLIDE,
        CONSTANT,
        CONSTANT_NOUPDATE,
        RANDOM,
    }
}
