/*
 * A static front for asset lookups that forwards texture, font, effect and root-directory requests
 * to one GameAssetManager. initialize must run before any other call, because every getter
 * dereferences the stored manager. getHotTexture first tries a suffixed variant of a name when
 * GameAssetManager.UseHotTexture is set. getThingTexture turns a game-data entry into a texture
 * plus a draw offset and origin. It prefers the first frame of the animation named by the entry's
 * graphic.
 */
using System;
using FENRELIX.Code.DataStructures;
using FENRELIX.Code.GUI;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace FENRELIX
{
    public static class AssetManager
    {
        /// <summary>
        /// Appended to a texture name to form the name of its hot variant in getHotTexture.
        /// </summary>
        private const string HOT_TEXTURE_SUFFIX = "_PS4";

        private static GameAssetManager s_assetManager;

        /// <summary>
        /// Typed as the interface, so callers reach only the IAssetManager members.
        /// </summary>
        public static IAssetManager Instance
        {
            get { return s_assetManager; }
        }

        /// <summary>
        /// Replaces any manager set earlier; all later lookups go to the new one.
        /// </summary>
        public static void initialize(GameAssetManager assetManager)
        {
            s_assetManager = assetManager;
        }

        /// <summary>
        /// Converts forward slashes to backslashes, then repeats the replace until no doubled
        /// backslash remains. One pass is not enough: "a///b" becomes three backslashes, one pass
        /// leaves two, and the second pass leaves "a\b". A null path throws on IndexOf.
        /// </summary>
        public static string cleanPath(string path)
        {
            if (path.IndexOf('/') >= 0)
            {
                path = path.Replace('/', '\\');
            }
            while (path.IndexOf("\\\\", StringComparison.Ordinal) >= 0)
            {
                path = path.Replace("\\\\", "\\");
            }
            return path;
        }

        public static string getRootDirectory()
        {
            return s_assetManager.getRootDirectory();
        }

        public static TextureHandle getTexture(string name)
        {
            return s_assetManager.getTexture(name);
        }

        /// <summary>
        /// Looks the name up exactly as getTexture does.
        /// </summary>
        public static TextureHandle getAnimationTexture(string name)
        {
            return s_assetManager.getTexture(name);
        }

        public static TextureHandle getHotTexture(string name)
        {
            TextureHandle texture;
            // The short-circuit skips the suffixed lookup for a null name or when hot textures are
            // off; a null name then goes straight to getTexture.
            if (name != null && GameAssetManager.UseHotTexture && s_assetManager.tryGetTexture(name + HOT_TEXTURE_SUFFIX, out texture))
            {
                return texture;
            }
            return s_assetManager.getTexture(name);
        }

        public static TextureHandle getBlankTexture()
        {
            return s_assetManager.getBlankTexture();
        }

        public static TextureHandle getThingTexture(MapThing mapThing, out Vector2 offset, out Vector2 origin)
        {
            return getThingTexture(mapThing.DataType, mapThing.getName(), out offset, out origin);
        }

        /// <summary>
        /// offset stays zero unless an animation is found. origin comes from the animation, or else
        /// from the texture's center. Missing data, or data without a graphic name, falls back to
        /// the asset name from GameDataManager.getAssetName.
        /// </summary>
        public static TextureHandle getThingTexture(GameData.Type type, string name, out Vector2 offset, out Vector2 origin)
        {
            offset = Vector2.Zero;
            TextureHandle texture;

            GameData data = GameDataManager.getData(type, name);
            string graphicName = data != null ? data.getGraphicName() : null;
            if (graphicName != null)
            {
                AnimationData animationData = GameDataManager.getAnimationData(graphicName);
                if (animationData != null)
                {
                    // The first frame represents the whole animation; offset and origin are
                    // derived from the animation data for that frame.
                    texture = animationData.getFirstFrameTexture();
                    offset = GameAssetManager.getOffset(animationData, texture);
                    origin = GameAssetManager.getOrigin(animationData, texture);
                    return texture;
                }
                texture = getTexture(graphicName);
            }
            else
            {
                texture = getTexture(GameDataManager.getAssetName(type, name));
            }

            // Plain textures are anchored at their center.
            origin = texture.getCenter();
            return texture;
        }

        public static SpriteFont getFont(string name)
        {
            return s_assetManager.getFont(name);
        }

        public static Effect getEffect(string name)
        {
            return s_assetManager.getEffect(name);
        }
    }
}
