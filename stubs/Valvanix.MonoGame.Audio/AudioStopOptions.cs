// Stands in for AudioStopOptions of Valvanix.MonoGame.Audio (not available).
namespace Valvanix.MonoGame.Audio
{
    public enum AudioStopOptions
    {
        AsAuthored,
        Immediate
    }
}
