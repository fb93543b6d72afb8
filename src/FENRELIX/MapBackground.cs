/*
 * Manages what sits behind and beneath a map's play area: backdrop tiles with color and saturation
 * transitions, terrain, decals and visual effects. Effects start in an update list until their
 * update reports DEAD; dead immortal ones then move to a parallax list or to a static list
 * registered with GridManager, and the rest are disposed. Decals passed to removeDecal stay drawn
 * until a later update sees their Scale at or below zero. load calls reset, which disposes every
 * tracked decal and effect, clears the tiles and then reloads tiles from the MapData. Each frame,
 * update runs before gatherThingsToDraw sorts visible items into per-layer draw lists.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using FENRELIX.Code.DataStructures;
using FENRELIX.Code.Things;
using FENRELIX.Code.GUI;
using FENRELIX.Code.Helpers;
using System;
using System.Collections.Generic;

namespace FENRELIX
{
    public class MapBackground
    {
        /// <summary>
        /// Static, so it is shared by every instance; each constructor call sets it back to true,
        /// and drawBackdrop draws nothing while it is false.
        /// </summary>
        public static bool DrawBackdrop { get; set; }

        /// <summary>
        /// Runs between 0 and 1 over DAY_LENGTH seconds and sets the opacity of the overlay tiles;
        /// update reverses its direction each time it finishes.
        /// </summary>
        private TransitionHelper TimeOfDay { get; set; }
        /// <summary>
        /// Red, green and blue hold channel fractions from 0 to 1 that drawBackdrop writes into
        /// MapData.BackdropColor outside the editor.
        /// </summary>
        private TransitionHelper RedTransition { get; set; }
        private TransitionHelper GreenTransition { get; set; }
        private TransitionHelper BlueTransition { get; set; }
        /// <summary>
        /// Used as the backdrop saturation unless ConfigOptions.UseBackdropSaturationTweaks
        /// replaces it.
        /// </summary>
        private TransitionHelper SaturationTransition { get; set; }

        /// <summary>
        /// Laid out row by row, BackdropColumns tiles per row; the first tile's size is used as the
        /// size of every tile.
        /// </summary>
        private readonly List<TextureHandle> m_backdropTiles;
        /// <summary>
        /// When non-empty, these are drawn over the main tiles at TimeOfDay opacity and looked up
        /// by a running tile counter.
        /// </summary>
        private readonly List<TextureHandle> m_backdropTilesTransition;

        /// <summary>
        /// Decals drawn each frame; m_decalsToUpdate get updateScale each frame until it returns
        /// true, m_decalsToRemove wait for Scale to reach zero, and m_decalsToDelete is scratch
        /// space for disposal.
        /// </summary>
        private List<Decal> m_decals;
        private List<Decal> m_decalsToUpdate;
        private List<Decal> m_decalsToDelete;
        private List<Decal> m_decalsToRemove;

        private Effect m_terrainEffect;

        /// <summary>
        /// Static effects are drawn through a GridManager query, parallax ones when isOnCamera is
        /// true, and m_fxToUpdate ones are updated every frame; m_fxToDelete collects effects to
        /// dispose.
        /// </summary>
        private List<AbstractVisualFx> m_fxStatic;
        private List<AbstractVisualFx> m_fxParallax;
        private List<AbstractVisualFx> m_fxToUpdate;
        private List<AbstractVisualFx> m_fxToDelete;

        public Map Owner { get; set; }

        private MapData MapData { get; set; }

        /// <summary>
        /// The tile list is copied, so later changes to the caller's list do not affect the
        /// backdrop; null gives no tiles, and the transitions hold zeros until reset sets them.
        /// </summary>
        public MapBackground(Effect terrainEffect, IList<TextureHandle> backdropTiles)
        {
            DrawBackdrop = true;

            m_terrainEffect = terrainEffect;

            m_decals = new List<Decal>();
            m_decalsToUpdate = new List<Decal>();
            m_decalsToDelete = new List<Decal>();
            m_decalsToRemove = new List<Decal>();
            m_fxToUpdate = new List<AbstractVisualFx>();
            m_fxToDelete = new List<AbstractVisualFx>();
            m_fxStatic = new List<AbstractVisualFx>();
            m_fxParallax = new List<AbstractVisualFx>();

            if (backdropTiles != null)
            {
                m_backdropTiles = new List<TextureHandle>(backdropTiles);
            }
            else
            {
                m_backdropTiles = new List<TextureHandle>();
            }

            m_backdropTilesTransition = new List<TextureHandle>();

            BlueTransition = new TransitionHelper(0, 0, 0);
            RedTransition = new TransitionHelper(0, 0, 0);
            GreenTransition = new TransitionHelper(0, 0, 0);
            SaturationTransition = new TransitionHelper(0, 0, 0);
            TimeOfDay = new TransitionHelper(0, 0, 0);
        }

        /// <summary>
        /// reset runs first and clears the tiles given to the constructor, then uses the new
        /// MapData to seed the transitions. A tile whose texture fails to load is skipped silently,
        /// which moves every later tile one slot back in the grid.
        /// </summary>
        public void load(MapData mapData)
        {
            this.MapData = mapData;

            reset();

            if (this.MapData.BackdropTiles.Count > 0)
            {
                foreach (string name in this.MapData.BackdropTiles)
                {
                    try
                    {
                        TextureHandle backdropTile = AssetManager.getTexture("BackdropTiles\\" + name);
                        m_backdropTiles.Add(backdropTile);
                    }
                    catch (Exception) { }
                }
            }
        }

        /// <summary>
        /// Decals are queued for deletion before cleanupDecals so each is disposed and also dropped
        /// from the pending-removal list.
        /// </summary>
        public void reset()
        {
            m_decalsToDelete.AddList(m_decals);
            cleanupDecals();
            m_decals.Clear();
            m_decalsToUpdate.Clear();

            // All three effect lists are queued so cleanupVisualFx disposes every effect before
            // the lists are cleared.
            m_fxToDelete.AddList(m_fxToUpdate);
            m_fxToDelete.AddList(m_fxStatic);
            m_fxToDelete.AddList(m_fxParallax);
            cleanupVisualFx();
            m_fxToUpdate.Clear();
            m_fxStatic.Clear();
            m_fxParallax.Clear();

            m_backdropTiles.Clear();
            m_backdropTilesTransition.Clear();

            stopBackdropScrolling();

            if (MapData != null)
            {
                // Byte channels become fractions with equal start and goal, so nothing animates;
                // for example R = 204 gives 0.8. With no MapData only saturation resets, to 0.5,
                // and the colors keep their previous values.
                SaturationTransition.reset(MapData.BackdropSaturation, MapData.BackdropSaturation, 0.0f);
                RedTransition.reset(MapData.BackdropColor.R / 255.0f, MapData.BackdropColor.R / 255.0f, 0.0f);
                GreenTransition.reset(MapData.BackdropColor.G / 255.0f, MapData.BackdropColor.G / 255.0f, 0.0f);
                BlueTransition.reset(MapData.BackdropColor.B / 255.0f, MapData.BackdropColor.B / 255.0f, 0.0f);
            }
            else
            {
                SaturationTransition.reset(0.5f, 0.5f, 0.0f);
            }
            TimeOfDay.reset(0.0f, 1.0f, DAY_LENGTH);
        }
        
        /// <summary>
        /// Updates effects and decals, flips the day cycle when it ends, then advances the shared
        /// Terrain.
        /// </summary>
        public void update(float elapsedSec)
        {
            updateVisualFx(elapsedSec);
            updateDecals();

            if (TimeOfDay.isDone())
            {
                float currentTimeOfDay = TimeOfDay.getCurrentValue();
                // Swaps direction: a cycle that ended at 1.0 restarts from 1.0 toward 0.0, and the
                // next one goes back to 1.0.
                TimeOfDay = new TransitionHelper(currentTimeOfDay, 1.0f - currentTimeOfDay, DAY_LENGTH);
            }

            Terrain.Update(elapsedSec);
        }

        /// <summary>
        /// Finished decals are collected first and removed afterwards, because removing from a list
        /// inside its own foreach would throw.
        /// </summary>
        private void updateDecals()
        {
            m_decalsToDelete.Clear();
            foreach (Decal decal in m_decalsToUpdate)
            {
                if (decal.updateScale())
                {
                    m_decalsToDelete.Add(decal);
                }
            }

            foreach (Decal decal in m_decalsToDelete)
            {
                m_decalsToUpdate.Remove(decal);
            }
            // Cleared so decals that only finished scaling are not disposed by the cleanupDecals
            // call below.
            m_decalsToDelete.Clear();

            // Pending removals with Scale above zero stay in m_decalsToRemove and are checked
            // again next frame; the rest are taken out of the drawn list and disposed.
            foreach (Decal decal in m_decalsToRemove)
            {
                if (decal.Scale <= 0)
                {
                    m_decals.Remove(decal);
                    m_decalsToDelete.Add(decal);
                }
            }

            cleanupDecals();
        }

        /// <summary>
        /// Disposes each queued decal and drops it from the pending-removal list, then empties the
        /// queue.
        /// </summary>
        private void cleanupDecals()
        {
            foreach (Decal decal in m_decalsToDelete)
            {
                decal.Dispose();
                m_decalsToRemove.Remove(decal);
            }
            m_decalsToDelete.Clear();
        }

        /// <summary>
        /// The list counts are taken before the loop, so the two loops after it only see effects
        /// promoted during this call and take just those out of the update list.
        /// </summary>
        private void updateVisualFx(float ticksPerSecond)
        {
            m_fxToDelete.Clear();

            int staticCnt = m_fxStatic.Count;
            int parallaxCnt = m_fxParallax.Count;

            // update things that are currently known as not static
            // they may become static when they're done updating
            for (int i = 0; i < m_fxToUpdate.Count; i++)
            {
                AbstractVisualFx fx = m_fxToUpdate[i];

                if (fx.update(ticksPerSecond) == LifeStatus.DEAD)
                {
                    if (!fx.Immortal)
                    {
                        m_fxToDelete.Add(fx);
                    }
                    else
                    {
                        if (fx.isParallax())
                        {
                            m_fxParallax.Add(fx);
                        }
                        else
                        {
                            m_fxStatic.Add(fx);
                            // Promoted effects are registered with an inflation of 1.0, whatever
                            // value addVisualFx received.
                            GridManager.registerVisualFx(fx, 1.0f);
                        }
                    }
                }
            }

            for (int i = staticCnt; i < m_fxStatic.Count; i++ )
            {
                AbstractVisualFx fx = m_fxStatic[i];
                m_fxToUpdate.Remove(fx);
            }
            for (int i = parallaxCnt; i < m_fxParallax.Count; i++)
            {
                AbstractVisualFx fx = m_fxParallax[i];
                m_fxToUpdate.Remove(fx);
            }

            cleanupVisualFx();
        }

        /// <summary>
        /// Removes each queued effect from the update list, disposes it, then empties the queue.
        /// </summary>
        private void cleanupVisualFx()
        {
            foreach (AbstractVisualFx fx in m_fxToDelete)
            {
                m_fxToUpdate.Remove(fx);
                fx.Dispose();
            }
            m_fxToDelete.Clear();
        }
        
        /// <summary>
        /// drawLists is indexed by each item's DrawLayer cast to int, so it needs one list per
        /// layer. Static effects are not scanned one by one; the grid query returns candidates near
        /// the camera, which are tested again before being added.
        /// </summary>
        public void gatherThingsToDraw(List<Thing>[] drawLists)
        {
            Rectangle cameraArea = Camera.getArea();

            //add decals and still updating fx
            foreach (Decal decal in m_decals)
            {
                if (decal.shouldDraw(cameraArea))
                {
                    drawLists[(int)decal.DrawLayer].Add(decal);
                }
            }

            foreach (AbstractVisualFx fx in m_fxToUpdate)
            {
                if (cameraArea.Intersects(fx.getArea()) || fx.isOnCamera())
                {
                    drawLists[(int)fx.DrawLayer].Add(fx);
                }
            }

            foreach (AbstractVisualFx fx in m_fxParallax)
            {
                if (fx.isOnCamera())
                {
                    drawLists[(int)fx.DrawLayer].Add(fx);
                }
            }

            // The query result is disposed by the using block once the loop finishes.
            using (var nearbyFx = GridManager.getVisualFx(cameraArea))
            {
                foreach (AbstractVisualFx fx in nearbyFx)
                {
                    if (cameraArea.Intersects(fx.getArea()) || fx.isOnCamera())
                    {
                        drawLists[(int)fx.DrawLayer].Add(fx);
                    }
                }
            }
        }

        public void scrollBackdrop(double angle, float speed)
        {
        }

        public void stopBackdropScrolling()
        {
        }

        /// <summary>
        /// Screen position of the first backdrop tile for the current frame, set by drawBackdrop.
        /// </summary>
        public static Vector2 BackdropStartLocation { get; private set; }
        /// <summary>
        /// Never below 1, even when the resolution scale is smaller.
        /// </summary>
        public static float BackdropScale { get; private set; }

        /// <summary>
        /// The goal is a fraction from 0 to 1 reached over duration; it affects the backdrop only
        /// outside the editor.
        /// </summary>
        public void adjustRed(float fraction, float duration)
        {
            RedTransition.setNewGoal(fraction, duration);
        }
        public void adjustGreen(float fraction, float duration)
        {
            GreenTransition.setNewGoal(fraction, duration);
        }
        public void adjustBlue(float fraction, float duration)
        {
            BlueTransition.setNewGoal(fraction, duration);
        }
        /// <summary>
        /// Has no visible effect while ConfigOptions.UseBackdropSaturationTweaks is true.
        /// </summary>
        public void adjustSaturation(float fraction, float duration)
        {
            SaturationTransition.setNewGoal(fraction, duration);
        }

        public void drawBackdrop(SpriteBatch spriteBatch)
        {
            if (!DrawBackdrop || MapData == null)
            {
                return;
            }

            // With no tiles the whole screen is filled with black.
            if (m_backdropTiles.Count == 0)
            {
                Rectangle screenArea = new Rectangle(0, 0, GUIConstants.SCREEN_WIDTH, GUIConstants.SCREEN_HEIGHT);
                DrawManager.drawRectangle(spriteBatch, screenArea, Color.Black);
                return;
            }

            BackdropScale = Math.Max(1.0f, GUIConstants.getResolutionScale());

            //find out how much of the background we need to draw this frame
            Point cameraSize = Camera.getScreenSize();
            int backdropWidth = (int)(MapData.BackdropColumns * m_backdropTiles[0].Width * BackdropScale);
            int backdropHeight = (int)(MapData.BackdropRows * m_backdropTiles[0].Height * BackdropScale);
            // xDelta and yDelta are how far the backdrop extends past the camera. The camera's
            // fraction of the map's scrollable range picks the same fraction of that overhang.
            // Example: a 4000-wide map, 1000-wide camera at X 1500 gives 0.5; two 1024-wide
            // columns at scale 1 give a 1048 overhang, so tiles start at x = -524.
            int xDelta = backdropWidth - cameraSize.X;
            int yDelta = backdropHeight - cameraSize.Y;
            Rectangle mapArea = this.Owner.getArea();
            Vector2 cameraLocation = Camera.getLocation();
            float xFraction = cameraLocation.X / (mapArea.Width - cameraSize.X);
            xFraction = Functions.clamp(xFraction, 0.0f, 1.0f);
            float yFraction = cameraLocation.Y / (mapArea.Height - cameraSize.Y);
            yFraction = Functions.clamp(yFraction, 0.0f, 1.0f);
            float xStart = MathHelper.Lerp(0.0f, xDelta, xFraction);
            float yStart = MathHelper.Lerp(0.0f, yDelta, yFraction);
            Vector2 location = new Vector2(-xStart, -yStart);
            
            BackdropStartLocation = location;

            int row = 0;
            int col = 0;

            // Overwrites the stored MapData color every frame, so the transition values replace
            // the map's own color.
            if (!World.IN_EDITOR)
            {
                //while playing game, consider the filters from map
                MapData.BackdropColor = Functions.setRed(MapData.BackdropColor, RedTransition.getCurrentValue());
                MapData.BackdropColor = Functions.setGreen(MapData.BackdropColor, GreenTransition.getCurrentValue());
                MapData.BackdropColor = Functions.setBlue(MapData.BackdropColor, BlueTransition.getCurrentValue());
            }

            foreach (TextureHandle handle in m_backdropTiles)
            {
                DrawManager.Drawable d;
                DrawManager.getDrawable(out d);
                d.Texture = handle;
                d.Location = location;
                d.Color = MapData.BackdropColor;
                d.Scale = BackdropScale;
                d.Shader = DrawManager.Shader.SATURATE;
                if (ConfigOptions.UseBackdropSaturationTweaks)
                {
                    d.Saturation = ConfigOptions.BackdropSaturation;
                }
                else
                {
                    d.Saturation = SaturationTransition.getCurrentValue();
                }
                DrawManager.Draw(spriteBatch, ref d);

                if (m_backdropTilesTransition.Count > 0)
                {
                    // col counts every tile drawn this call, so the overlay list needs at least as
                    // many entries as there are tiles.
                    d.Texture = m_backdropTilesTransition[col];
                    d.Color = Functions.setOpacity(MapData.BackdropColor, TimeOfDay.getCurrentValue());
                    DrawManager.Draw(spriteBatch, ref d);
                }

                location.X += (handle.Width * BackdropScale);

                // With 3 columns, counters 0 and 1 move right and counter 2 returns to the start X
                // and moves down a row; after BackdropRows rows, Y returns to the start.
                if (col % MapData.BackdropColumns == MapData.BackdropColumns - 1)
                {
                    location.X = BackdropStartLocation.X;

                    if (row % MapData.BackdropRows == MapData.BackdropRows - 1)
                    {
                        location.Y = BackdropStartLocation.Y;
                    }
                    else
                    {
                        location.Y += (handle.Height * BackdropScale);
                    }

                    row++;
                }

                col++;
            }
        }

        /// <summary>
        /// Both branches make the same call.
        /// </summary>
        public void drawTerrain(SpriteBatch spriteBatch, Vector2 mapSize, RenderTarget2D renderTarget)
        {
            if (World.IN_EDITOR)
            {
                drawFullTerrain(spriteBatch, m_terrainEffect, renderTarget);
            }
            else
            {
                drawFullTerrain(spriteBatch, m_terrainEffect, renderTarget);
            }
        }

        /// <summary>
        /// Delegates to the shared Terrain, which draws into the given render target.
        /// </summary>
        public void drawFullTerrain(SpriteBatch spriteBatch, Effect effect, RenderTarget2D renderTarget)
        {
            Terrain.Draw(spriteBatch, renderTarget);
        }

        /// <summary>
        /// Only makes the decal drawable; scale updates need a separate addDecalUpdate call.
        /// </summary>
        public void addDecal(Decal decal)
        {
            m_decals.Add(decal);
        }

        /// <summary>
        /// Removal is deferred: the decal is still drawn until an update finds its Scale at or
        /// below zero, and then it is disposed.
        /// </summary>
        public void removeDecal(Decal decal)
        {
            m_decalsToRemove.Add(decal);
        }

        /// <summary>
        /// The Contains check keeps a decal from being updated twice in one frame.
        /// </summary>
        public void addDecalUpdate(Decal decal)
        {
            if (!m_decalsToUpdate.Contains(decal))
            {
                m_decalsToUpdate.Add(decal);
            }
        }

        /// <summary>
        /// gridAreaInflation is only used for effects that go straight to the static list.
        /// </summary>
        public void addVisualFx(AbstractVisualFx fx, float gridAreaInflation)
        {
            if (fx.NeedsUpdate)
            {
                m_fxToUpdate.Add(fx);
            }
            else
            {
                if (fx.isParallax())
                {
                    m_fxParallax.Add(fx);
                }
                else
                {
                    m_fxStatic.Add(fx);
                    GridManager.registerVisualFx(fx, gridAreaInflation);
                }
            }
        }

        /// <summary>
        /// Only effects in the update list are moved. Each one whose MapThing has a matching group
        /// name gets a transform that moves it to the point at distance from repulsionPoint, along
        /// the line from repulsionPoint through the effect, with speed passed for both rates.
        /// </summary>
        public void repulseFx(
            List<string> groupNames,
            Vector2 repulsionPoint,
            float speed,
            float distance)
        {
            foreach (AbstractVisualFx fx in m_fxToUpdate)
            {
                MapThing mt = fx.getMapThing();
                if (mt != null && mt.hasGroupName(groupNames))
                {
                    double angle = Functions.getAngle(repulsionPoint, fx.getLocation());
                    Vector2 targetLocation = Functions.shift(repulsionPoint, angle, distance);
                    TranslateTransform translate = TranslateTransform.create(fx, targetLocation, speed, speed);
                    fx.addTransform(translate);
                }
            }
        }
        
        /// <summary>
        /// Unscaled size taken from the first tile, positioned at the origin; with no tiles the
        /// result is Rectangle.Empty.
        /// </summary>
        public Rectangle getBackdropArea()
        {
            Rectangle backdropArea = Rectangle.Empty;
            if (m_backdropTiles.Count > 0)
            {
                backdropArea.Width = MapData.BackdropColumns * m_backdropTiles[0].Width;
                backdropArea.Height = MapData.BackdropRows * m_backdropTiles[0].Height;
            }
            return backdropArea;
        }

        /// <summary>
        /// Length in seconds of one pass of TimeOfDay from one end to the other.
        /// </summary>
        const float DAY_LENGTH = 30; //30 second day
    }
}
