/*
 * Screen phases: ScreenManager skips drawing Hidden screens and gives input only to TransitionOn
 * or Active ones.
 */
namespace FENRELIX
{
    public enum ScreenState
    {
        TransitionOn,
        Active,
        TransitionOff,
        Hidden,
    }
}
