// Stands in for the message level of the outside drop-down game console (not available).
namespace FENRELIX
{
    public enum ConsoleMessageLevel
    {
        DEBUG
    }
}
