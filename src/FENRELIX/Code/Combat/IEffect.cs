/*
 * Contract for a combat effect that is applied to a Unit, updated with elapsed seconds, reapplied,
 * ended and disposed, and described by name, type and EffectData.
 */
using System;
using FENRELIX.Code.Things;

namespace FENRELIX.Code.Combat
{
    public interface IEffect : IDisposable
    {
        void affectUnit(Unit unit);
        bool update(float elapsedSeconds);
        void reapply();
        void end();
        string getName();
        EffectData.EffectType getType();
        EffectData getData();
    }
}
