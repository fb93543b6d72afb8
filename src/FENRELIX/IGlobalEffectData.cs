/*
 * Read-only description of a global effect: its type, a fraction, fade-in, fade-out and duration
 * values, and setting and sound names.
 */
namespace FENRELIX
{
    public interface IGlobalEffectData
    {
        GlobalEffectData.GlobalEffectType EffectType { get; }
        float Fraction { get; }
        float FadeIn { get; }
        float FadeOut { get; }
        float Duration { get; }
        string Setting { get; }
        string Sound { get; }
    }
}
