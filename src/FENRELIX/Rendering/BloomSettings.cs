/*
 * Each BloomSettings is an immutable bundle of bloom parameters, since all setters are private, so
 * a blend builds a new instance rather than changing either end. Presets can be found by name.
 * save writes a version number, the name and the six floats in declaration order, and the loading
 * constructor reads them back in the same order.
 */
using System;
using Microsoft.Xna.Framework;

namespace FENRELIX.Rendering
{
    // How BloomComponent glows: pixels brighter than BloomThreshold are blurred by BlurAmount
    // (gaussian deviation, quarter-size pixels at 1080p) and added to the scene with
    // BloomIntensity; the scene itself is scaled by BaseIntensity. The saturations are 1 for
    // unchanged colours, 0 for grey.
    public class BloomSettings
    {
        /// <summary>
        /// Written first by save; the loading constructor reads it and discards it.
        /// </summary>
        const int VERSION = 1;

        public string Name { get; private set; }
        public float BloomThreshold { get; private set; }
        public float BlurAmount { get; private set; }
        public float BloomIntensity { get; private set; }
        public float BaseIntensity { get; private set; }
        public float BloomSaturation { get; private set; }
        public float BaseSaturation { get; private set; }

        // [6] is the menus' bloom, [7] the default of the fullscreen bloom, [8] the maps' layers
        public static readonly BloomSettings[] PresetSettings =
        {
            //                name           threshold blur  bloom base  bloomSat baseSat
            new BloomSettings("Default",     0.3f,     4f,   1.2f,  1f,   1f,      1f),
            new BloomSettings("Soft",        0.1f,     3f,   0.8f,  1f,   1f,      1f),
            new BloomSettings("Strong",      0.2f,     5f,   2f,    1f,   1.2f,    1f),
            new BloomSettings("Dreamy",      0f,       6f,   1f,    0.6f, 1f,      0.8f),
            new BloomSettings("Desaturated", 0.4f,     6f,   1.5f,  1f,   0f,      0.5f),
            new BloomSettings("Subtle",      0.6f,     2f,   0.8f,  1f,   1f,      1f),
            new BloomSettings("Menu",        0.35f,    4f,   0.9f,  1f,   1f,      1f),
            new BloomSettings("Game",        0.5f,     3f,   0.6f,  1f,   1f,      1f),
            new BloomSettings("Off",         1f,       0f,   0f,    1f,   1f,      1f),
        };

        public BloomSettings(string name, float bloomThreshold, float blurAmount, float bloomIntensity,
            float baseIntensity, float bloomSaturation, float baseSaturation)
        {
            Name = name;
            BloomThreshold = bloomThreshold;
            BlurAmount = blurAmount;
            BloomIntensity = bloomIntensity;
            BaseIntensity = baseIntensity;
            BloomSaturation = bloomSaturation;
            BaseSaturation = baseSaturation;
        }

        public BloomSettings(ILoadData loadData)
        {
            // The version is read only to skip past it; the fields after it are read in one fixed
            // layout.
            loadData.loadInt();
            Name = loadData.loadString();
            BloomThreshold = loadData.loadFloat();
            BlurAmount = loadData.loadFloat();
            BloomIntensity = loadData.loadFloat();
            BaseIntensity = loadData.loadFloat();
            BloomSaturation = loadData.loadFloat();
            BaseSaturation = loadData.loadFloat();
        }

        public void save(ISaveData saveData)
        {
            saveData.saveInt(VERSION);
            saveData.saveString(Name);
            saveData.saveFloat(BloomThreshold);
            saveData.saveFloat(BlurAmount);
            saveData.saveFloat(BloomIntensity);
            saveData.saveFloat(BaseIntensity);
            saveData.saveFloat(BloomSaturation);
            saveData.saveFloat(BaseSaturation);
        }

        // null when no preset has that name
        public static BloomSettings getSettings(string name)
        {
            foreach (BloomSettings settings in PresetSettings)
            {
                // The comparison ignores case, so "menu" finds the Menu preset; the first match
                // wins, and a null name matches nothing.
                if (settings.Name.Equals(name, StringComparison.OrdinalIgnoreCase))
                {
                    return settings;
                }
            }
            return null;
        }

        public static BloomSettings lerp(BloomSettings from, BloomSettings to, float amount)
        {
            // The name comes from to, and amount is not clamped here. Example: a threshold going
            // from 0.3 to 0.5 at amount 0.25 gives 0.35.
            return new BloomSettings(to.Name,
                MathHelper.Lerp(from.BloomThreshold, to.BloomThreshold, amount),
                MathHelper.Lerp(from.BlurAmount, to.BlurAmount, amount),
                MathHelper.Lerp(from.BloomIntensity, to.BloomIntensity, amount),
                MathHelper.Lerp(from.BaseIntensity, to.BaseIntensity, amount),
                MathHelper.Lerp(from.BloomSaturation, to.BloomSaturation, amount),
                MathHelper.Lerp(from.BaseSaturation, to.BaseSaturation, amount));
        }

        // true when combining would give back the scene unchanged
        public bool isOff()
        {
            // Threshold, blur and bloom saturation are not checked, because with zero bloom
            // intensity they add nothing; the Off preset passes, with intensity 0 and both base
            // values at 1.
            return BloomIntensity <= 0f && BaseIntensity == 1f && BaseSaturation == 1f;
        }
    }
}
