// Stands in for NoAudioHardwareException of Valvanix.MonoGame.Audio (not available).
using System;

namespace Valvanix.MonoGame.Audio
{
    public class NoAudioHardwareException : Exception
    {
    }
}
