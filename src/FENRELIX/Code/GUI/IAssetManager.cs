/*
 * Declares loading and unloading of named content packages into the content manager given by a
 * CMID, immediately or over several updates, progress queries across sets of CMIDs, and lookup of
 * textures by name.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace FENRELIX.Code.GUI
{
    public interface IAssetManager
    {
        void startLoadingPackage(string packageName, CMID id, bool keepLoaded);
        void startLoadingPackage(string packageName, CMID id, bool keepLoaded, Action<string> doneLoading);
        void loadPackage(string packageName, CMID id);
        void unloadPackage(string packageName);
        void update(GameTime gameTime, List<string> loaded);
        void finishLoading();
        bool isLoadingAnyPackage();
        float getProgress(CMID[] ids);
        void resetProgress(CMID[] ids);
        void setCurrentContentManager(CMID id);
        IEnumerable<string> loadedTextures();
        TextureHandle getTexture(string name);
    }
}
