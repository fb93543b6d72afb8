/*
 * Holds an EQ effect whose fraction, fades and duration come from init, with no setting or sound.
 */
using System;

namespace FENRELIX
{
  public struct ScriptEqEffectData : IGlobalEffectData
  {
    public GlobalEffectData.GlobalEffectType EffectType { get { return GlobalEffectData.GlobalEffectType.EQ; } }
    public float Fraction { get; private set; }
    public float FadeIn { get; private set; }
    public float FadeOut { get; private set; }
    public float Duration { get; private set; }
    public String Setting { get { return ""; } }
    public String Sound { get { return ""; } }

    public void init(float frac, float fadeIn, float fadeOut, float duration)
    {
      Fraction = frac;
      // Clamped to the range 0 to 1, e.g. 1.5 becomes 1 and -0.2 becomes 0.
      Fraction = Microsoft.Xna.Framework.MathHelper.Clamp(Fraction, 0, 1);
      FadeIn = fadeIn;
      FadeOut = fadeOut;
      Duration = duration;
    }
  }
}
