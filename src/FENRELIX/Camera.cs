/*
 * Holds the one game camera as static state: its world location, zoom, shake offset, and the
 * full-screen overlays drawn over the scene (colour filter, fade, impact texture, vignette).
 * update is the per-frame driver and works in a fixed order. It first removes last frame's shake
 * offset, then places the camera from a timed move or tether, or else from the players' average
 * location with a height-based zoom request. It then advances shake and zoom, ages the fade and
 * filter, adds the new shake offset back and recomputes the visible area. Zoom aims at DefaultZoom
 * times the current value of the keyed requests in ZoomRequests, and setZoom locks out further
 * requests until resetZoom. Draw and drawVignetteFrame paint the overlays across the screen area.
 */
using System;
using FENRELIX.Code.GUI;
using FENRELIX.Code.Players;
using FENRELIX.Code.Things;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using FENRELIX.Rendering;

namespace FENRELIX
{
    public static class Camera
    {
        /// <summary>
        /// Baseline camera distance: updateCameraPos divides it by Zoom, so zoom 2 gives Distance
        /// 500, and player tracking adds player height to it to derive a zoom factor.
        /// </summary>
        public const float DEFAULT_CAMERA_Z = 1000f;

        /// <summary>
        /// Screen size in pixels; getSize divides it by Zoom for the world-space view, and setSize
        /// replaces both values.
        /// </summary>
        public static int WIDTH = FENRELIX.Code.GUI.GUIConstants.SCREEN_WIDTH;
        public static int HEIGHT = FENRELIX.Code.GUI.GUIConstants.SCREEN_HEIGHT;

        /// <summary>
        /// Non-null only while fadeIn or fadeOut runs; update feeds its current value into the
        /// filter opacity each frame and drops it once it reports done.
        /// </summary>
        static TransitionHelper m_fadeTransition;

        /// <summary>
        /// Camera centre in world space, including whatever shake offset update last added.
        /// </summary>
        private static Vector2 m_location = Vector2.Zero;
        /// <summary>
        /// Cached by updateArea as the centre minus half the unexpanded view size.
        /// </summary>
        private static Vector2 m_topLeft = Vector2.Zero;

        /// <summary>
        /// Start and goal of a timed move; the goal is ignored while m_tetheredTo is set.
        /// </summary>
        private static Vector2 m_moveStartLocation = Vector2.Zero;
        private static Vector2 m_moveGoalLocation = Vector2.Zero;

        /// <summary>
        /// A duration of 0 means no timed move is running; getMoveFraction then reports 1.
        /// </summary>
        private static float m_moveDuration = 0;
        private static float m_moveStartTime = 0;

        private const float DEFAULT_ZOOM_SPEED = 0.5f;
        /// <summary>
        /// Rate used by updateZoom's constant-speed mode, in zoom units per unit of ticksPerSecond.
        /// </summary>
        private static float m_zoomSpeed = DEFAULT_ZOOM_SPEED;
        /// <summary>
        /// Total lerp time added up by requestZoom calls; while m_zoomElapsed is below it,
        /// updateZoom eases from m_zoomStart instead of moving at constant speed.
        /// </summary>
        private static float m_zoomLerpTime = 0;
        private static float m_zoomElapsed = 0;
        private static float m_zoomStart = 0;

        /// <summary>
        /// When set, moves head for this thing's current location rather than m_moveGoalLocation.
        /// </summary>
        private static Thing m_tetheredTo = null;

        /// <summary>
        /// m_shakeOffset is the current shake displacement; m_appliedShakeOffset is the part
        /// already folded into m_location, subtracted at the start of the next update so shake
        /// never builds up in the position.
        /// </summary>
        private static Vector2 m_shakeOffset = Vector2.Zero;
        private static Vector2 m_appliedShakeOffset = Vector2.Zero;
        private static bool m_shaking = false;
        private static float m_shakeSpeed = 0f;
        private static float m_shakeDistance = 0f;
        private static double m_shakeAngle = 0;
        private static float m_lastShakeDirectionChange = 0;
        private static Rectangle m_area;
        private static Rectangle m_expandedArea;

        /// <summary>
        /// Negative means the shake has no timed end and runs until stopShaking.
        /// </summary>
        private static float m_stopShakingTime = -1f;

        /// <summary>
        /// The filter is drawn only while m_useFilter is set; update clears it once
        /// m_filterClearDelay has passed since m_lastFilterSetTime.
        /// </summary>
        private static bool m_useFilter = false;
        private static Color m_filter = Color.Transparent;
        private static float m_lastFilterSetTime = -1f;

        private static TextureHandle m_impactTexture;
        private static Color m_impactTextureColor = Color.Transparent;
        /// <summary>
        /// Above 0 the impact texture is drawn and its alpha drops each update; it returns to 0
        /// when the alpha reaches 0.
        /// </summary>
        private static float m_impactTextureFadeSpeed = 0f;
        private static SpriteEffects m_impactTextureSpriteEffects = SpriteEffects.None;
        private const float DEFAULT_FILTER_CLEAR_DELAY = 0.1f;
        /// <summary>
        /// fadeOut raises this to float.MaxValue so a faded-out filter is not auto-cleared; update
        /// restores the default after any clear.
        /// </summary>
        private static float m_filterClearDelay = DEFAULT_FILTER_CLEAR_DELAY;

        /// <summary>
        /// The vignette colour and radius are interpolated between start and end by this
        /// transition's value, 0 at the start and 1 at the end.
        /// </summary>
        private static TransitionHelper m_vignetteTransition;
        private static Color m_vignetteColorStart = Color.Transparent; 
        private static Color m_vignetteColorEnd = Color.Transparent;
        private static float m_radiusStart = 0f;
        private static float m_radiusEnd = 0f;


        public static float DefaultZoom { get; private set; }
        public static float Zoom { get; private set; }
        /// <summary>
        /// Keyed zoom factors with durations; getGoalZoom multiplies DefaultZoom by their current
        /// value.
        /// </summary>
        private static ProductHelper ZoomRequests { get; set; }

        /// <summary>
        /// Set by setZoom; while true, requestZoom and requestInstantZoom return without effect.
        /// </summary>
        private static bool LockZoom { get; set; }

        public static bool TrackPlayers { get; set; }
        /// <summary>
        /// When true, both moveToOverDuration overloads return early.
        /// </summary>
        public static bool IgnoreTargetRequests { get; set; }

        /// <summary>
        /// Derived from Zoom in updateCameraPos: the viewing distance split into height and ground
        /// projection at a fixed angle.
        /// </summary>
        public static float Distance { get; private set; }
        public static float Height { get; private set; }
        public static float Projection { get; private set; }

        /// <summary>
        /// The vignette transition starts at (1, 1, 0), already at its end state, whose colour is
        /// transparent and radius 0, so nothing shows until showVignetteFrame.
        /// </summary>
        static Camera()
        {
            DefaultZoom = 1f;
            Zoom = 1f;
            ZoomRequests = new ProductHelper();

            TrackPlayers = true;

            m_vignetteTransition = new TransitionHelper(1f, 1f, 0f);
            m_vignetteTransition.useWorldTime();


            if (!FENRELIX.World.IN_EDITOR)
            {
                // Loaded only outside the editor, so in the editor m_impactTexture stays
                // unassigned.
                m_impactTexture = AssetManager.getTexture("GUI\\combat_shroud");
            }
        }

        /// <summary>
        /// resetZoom runs before the final updateArea so the area matches the default zoom;
        /// resetLocation's own updateArea still used the old zoom.
        /// </summary>
        public static void reset()
        {
            resetLocation();
            m_tetheredTo = null;
            TrackPlayers = true;
            IgnoreTargetRequests = false;
            resetZoom();
            stopShaking();

            m_fadeTransition = null;
            m_filterClearDelay = DEFAULT_FILTER_CLEAR_DELAY;
            m_filter = Color.Transparent;

            resetVignette();

            m_impactTextureFadeSpeed = 0f;
            m_impactTextureColor = Color.Transparent;

            updateArea();
        }

        public static void resetVignette()
        {
            // Puts the transition at its end value, so drawVignetteFrame draws the transparent end
            // colour.
            m_vignetteTransition.reset(1f, 1f, 0f);
            m_vignetteColorStart = Color.Transparent;
            m_vignetteColorEnd = Color.Transparent;
            m_radiusStart = 0f;
            m_radiusEnd = 0f;
        }

        /// <summary>
        /// Also drops any timed move, but leaves m_tetheredTo alone.
        /// </summary>
        public static void resetLocation()
        {
            m_location = Vector2.Zero;
            m_appliedShakeOffset = Vector2.Zero;
            m_moveStartLocation = Vector2.Zero;
            m_moveGoalLocation = Vector2.Zero;
            m_moveDuration = 0;
            m_moveStartTime = 0;
            updateArea();
        }

        /// <summary>
        /// Shifts the centre directly; a running move, tether or player tracking overwrites it on
        /// the next update.
        /// </summary>
        public static void move(Vector2 distance)
        {
            m_location += distance;
            updateArea();
        }

        /// <summary>
        /// Clears the applied shake so the next update does not subtract an offset that is no
        /// longer part of m_location.
        /// </summary>
        public static void moveTo(Vector2 location)
        {
            m_location = location;
            m_appliedShakeOffset = Vector2.Zero;
            updateArea();
        }

        /// <summary>
        /// A repeated call with the same goal returns, so calling it every frame does not restart
        /// the easing. Clearing the tether makes getMoveGoalLocation return goalLocation, and
        /// update eases from the current location with SmoothStep.
        /// </summary>
        public static void moveToOverDuration(Vector2 goalLocation, float duration)
        {
            if (IgnoreTargetRequests)
            {
                return;
            }
            if (goalLocation == m_moveGoalLocation)
            {
                return;
            }

            m_moveStartLocation = m_location;
            m_moveGoalLocation = goalLocation;
            m_moveStartTime = World.getElapsedTime();
            m_moveDuration = duration;
            m_tetheredTo = null;
        }

        /// <summary>
        /// Tethers instead of storing a goal point, so the move follows the thing while it moves.
        /// After the move finishes the tether stays and the camera keeps snapping to the thing,
        /// unless it is the first player's unit.
        /// </summary>
        public static void moveToOverDuration(Thing goalThing, float duration)
        {
            if (IgnoreTargetRequests)
            {
                return;
            }
            if (goalThing == null || goalThing == m_tetheredTo)
            {
                return;
            }

            m_moveStartLocation = m_location;
            m_tetheredTo = goalThing;
            m_moveStartTime = World.getElapsedTime();
            m_moveDuration = duration;
        }

        public static Vector2 getMoveGoalLocation()
        {
            if (m_tetheredTo != null)
            {
                return m_tetheredTo.getLocation();
            }
            return m_moveGoalLocation;
        }

        /// <summary>
        /// Not clamped: start 10, duration 2, elapsed time 11 gives 0.5, and after 12 it exceeds 1,
        /// which is how update detects the end.
        /// </summary>
        public static float getMoveFraction()
        {
            if (m_moveDuration == 0)
            {
                return 1;
            }
            return (World.getElapsedTime() - m_moveStartTime) / m_moveDuration;
        }

        /// <summary>
        /// Leaves m_moveDuration as it is; at 0, getMoveFraction returns 1, which is not above 1,
        /// so update puts the camera exactly on the thing every frame.
        /// </summary>
        public static void tetherTo(Thing thing)
        {
            m_tetheredTo = thing;
        }

        /// <summary>
        /// ticksPerSecond scales every per-frame change below: move fraction aside, shake, zoom
        /// speed and impact fade all advance by it. When the world is not running, only shaking
        /// stops and location and zoom stay frozen.
        /// </summary>
        public static void update(float ticksPerSecond)
        {
            if (!World.isRunning())
            {
                Camera.stopShaking();
                return;
            }

            float zoomMod = 1f;

            // Take out last frame's shake so moves and tracking start from the unshaken centre.
            m_location -= m_appliedShakeOffset;
            m_appliedShakeOffset = Vector2.Zero;

            if (m_moveDuration > 0 || m_tetheredTo != null)
            {
                float moveFraction = getMoveFraction();
                if (moveFraction > 1)
                {
                    // Once past the end the move is cleared; a tether other than the first
                    // player's unit survives and makes the next frame snap to the thing.
                    m_moveDuration = 0;
                    m_moveGoalLocation = Vector2.Zero;

                    if (m_tetheredTo != null && m_tetheredTo == PlayerManager.getFirstPlayerUnit())
                    {
                        m_tetheredTo = null;
                        // Handing the camera back to the first player unit switches it back to
                        // ordinary player tracking.
                        TrackPlayers = true;
                    }
                }
                else
                {
                    Vector2 goal = getMoveGoalLocation();
                    m_location.X = MathHelper.SmoothStep(m_moveStartLocation.X, goal.X, moveFraction);
                    m_location.Y = MathHelper.SmoothStep(m_moveStartLocation.Y, goal.Y, moveFraction);
                }
            }
            else if (TrackPlayers)
            {
                m_location = PlayerManager.getAverageUnitLocation();
                // Highest Z among active units with CameraTrackZ set; it starts at 0, so units at
                // negative Z never lower it.
                float greatestZ = 0;
                foreach (var i in PlayerManager.getActivePlayers())
                {
                    PlayerUnit pu = i.getUnit();
                    if (pu != null && pu.CameraTrackZ == true)
                    {
                        float playerDist = Functions.distance(m_location, pu.getLocation());
                        if (pu.getZLocation() > greatestZ)
                        {
                            greatestZ = pu.getZLocation();
                        }
                    }
                }

                m_location.Y -= Functions.calcZShift(greatestZ);

                float newDist = greatestZ + DEFAULT_CAMERA_Z;
                // Zoom factor (1000 / (1000 + z))^1.7: z = 0 gives 1, z = 1000 gives 0.5^1.7,
                // about 0.31, so higher units zoom the camera out.
                zoomMod *= (float)Math.Pow(DEFAULT_CAMERA_Z / newDist, 1.7f);

                // Re-requested every frame under the same key, so the factor follows the height
                // continuously; the 3-argument overload adds no lerp time.
                requestZoom("PLAYER_TRACK_ZOOM", zoomMod, .5f);
            }

            // Shake runs before zoom; updateZoom ends by recomputing Distance, Height and
            // Projection.
            updateShake(ticksPerSecond);
            updateZoom(ticksPerSecond);

            if (m_fadeTransition != null)
            {
                // Going through setFilter also refreshes m_lastFilterSetTime, so the filter is not
                // auto-cleared while a fade runs.
                FENRELIX.Camera.setFilter(m_filter.setOpacity(m_fadeTransition.getCurrentValue()));
                if (m_fadeTransition.isDone())
                {
                    m_fadeTransition = null;
                }
            }

            // A filter lasts only m_filterClearDelay past its last setFilter, so callers must keep
            // setting it to hold it.
            if (m_useFilter)
            {
                if(World.isTimePast(m_lastFilterSetTime + m_filterClearDelay))
                {
                    clearFilter();
                    m_filterClearDelay = DEFAULT_FILTER_CLEAR_DELAY;
                }
            }
            
            // Add this frame's shake back and record it for removal at the start of the next
            // update.
            m_location = m_location + m_shakeOffset;
            m_appliedShakeOffset = m_shakeOffset;
            updateArea();

            // Alpha drops by fadeSpeed × ticksPerSecond per update; showImpactTexture sets
            // fadeSpeed to 1/duration, so duration 0.5 gives speed 2 and a drop of 0.032 per
            // update with ticksPerSecond 0.016.
            if (m_impactTextureFadeSpeed > 0f)
            {
                float alphaShift = m_impactTextureFadeSpeed * ticksPerSecond;
                float newAlpha = (float)m_impactTextureColor.A / 255f - alphaShift;
                if (newAlpha <= 0)
                {
                    newAlpha = 0;
                    m_impactTextureFadeSpeed = 0f;
                }

                m_impactTextureColor = m_impactTextureColor.setOpacity(newAlpha);
            }
        }

        /// <summary>
        /// Two modes. While requested lerp time remains, Zoom is SmoothStep from m_zoomStart to the
        /// goal by elapsed/lerp time. Otherwise it steps toward the goal at m_zoomSpeed and snaps
        /// when within one step: with ticksPerSecond 0.016 the step is 0.008, so going from 1 to
        /// 0.31 takes about 86 updates.
        /// </summary>
        private static void updateZoom(float ticksPerSecond)
        {
            float goalZoom = getGoalZoom();

            if (m_zoomLerpTime - m_zoomElapsed > 0)
            {
                m_zoomElapsed += ticksPerSecond;

                float zoomFraction = MathHelper.Clamp(m_zoomElapsed / m_zoomLerpTime, 0, 1);
                Zoom = MathHelper.SmoothStep(m_zoomStart, goalZoom, zoomFraction);
            }
            else
            {
                // Clearing both lets the next requestZoom capture a fresh m_zoomStart.
                m_zoomLerpTime = 0;
                m_zoomElapsed = 0;
                float shift = ticksPerSecond * m_zoomSpeed;
                float distance = goalZoom - Zoom;
                if (Math.Abs(distance) > shift)
                {
                    if (distance > 0)
                    {
                        Zoom += shift;
                    }
                    else
                    {
                        Zoom -= shift;
                    }
                }
                else
                {
                    Zoom = goalZoom;
                }
            }

            // Housekeeping on the requests runs after the goal is read, so this frame's zoom used
            // the requests as they were.
            ZoomRequests.cleanup();
            updateCameraPos();
        }

        #region Shaking Logic

        public static bool isShaking()
        {
            return m_shaking;
        }

        /// <summary>
        /// Duration -1 gives an open-ended shake that stops only on stopShaking or when the world
        /// stops running.
        /// </summary>
        public static void shake(float speed, float distance)
        {
            shake(speed, distance, -1, RandomMath.RandomDouble(0, 2 * Math.PI));
        }

        public static void shake(float speed, float distance, float duration)
        {
            shake(speed, distance, duration, RandomMath.RandomDouble(0, 2 * Math.PI));
        }

        /// <summary>
        /// speed ≤ 0 is ignored. An ongoing shake keeps its current angle so its direction
        /// continues smoothly; only speed and distance change, and a duration ≤ 0 leaves any
        /// earlier stop time in place.
        /// </summary>
        public static void shake(float speed, float distance, float duration, double angle)
        {
            if (speed <= 0)
            {
                return;
            }

            if (m_shaking == false)
            {
                m_shakeAngle = angle;
            }

            m_shaking = true;
            m_shakeSpeed = speed;
            m_shakeDistance = distance;

            if (duration > 0)
            {
                m_stopShakingTime = World.getElapsedTime() + duration;
            }
        }

        public static void stopShaking()
        {
            m_shaking = false;
            m_shakeOffset = Vector2.Zero;
            m_shakeAngle = RandomMath.RandomDouble(0, 2 * Math.PI);
            m_lastShakeDirectionChange = 0;
            m_stopShakingTime = -1f;
        }

        /// <summary>
        /// The offset moves along m_shakeAngle by speed × ticksPerSecond. Once its length exceeds
        /// m_shakeDistance (compared squared, avoiding a square root), the angle is turned toward
        /// the camera centre, so the offset swings back through zero and out the other side.
        /// </summary>
        private static void updateShake(float ticksPerSecond)
        {
            if (m_stopShakingTime > 0)
            {
                if (World.isTimePast(m_stopShakingTime))
                {
                    stopShaking();
                }
            }

            if (!m_shaking)
            {
                return;
            }

            float shift = m_shakeSpeed * ticksPerSecond;
            m_shakeOffset = Functions.shift(m_shakeOffset, m_shakeAngle, shift);

            float shakeDistanceSquared = m_shakeOffset.LengthSquared();
            if (World.isTimePast(m_lastShakeDirectionChange - 1f) && shakeDistanceSquared > Functions.sqr(m_shakeDistance))
            {
                // Angle from the shaken point back to the centre.
                double angleToCamera = Functions.getAngle(m_location + m_shakeOffset, m_location);
                double angleDiff = 0;
                m_shakeAngle = Functions.clampAngle(angleToCamera + angleDiff);
                m_lastShakeDirectionChange = World.getElapsedTime();
            }
        }

        #endregion

        #region Impact Texture Logic

        /// <summary>
        /// Restarts the overlay only when it is invisible or its RGB differs; a visible overlay of
        /// the same colour keeps fading instead of being reset.
        /// </summary>
        public static void showImpactTextureLowPriority(Color color, float duration)
        {
            if (m_impactTextureColor.A <= 0 || m_impactTextureColor.R != color.R || m_impactTextureColor.G != color.G || m_impactTextureColor.B != color.B)
            {
                Camera.showImpactTexture(color, duration);
            }
        }

        public static void showImpactTexture(Color color, float duration)
        {
            m_impactTextureColor = color;
            // duration 0 makes the speed infinite, so the next update drops the alpha to 0 at
            // once.
            m_impactTextureFadeSpeed = 1f / duration;
            m_impactTextureSpriteEffects = SpriteEffects.None;
            // Random horizontal and vertical flips make repeated impacts look different.
            if (RandomMath.coinFlip())
            {
                m_impactTextureSpriteEffects |= SpriteEffects.FlipHorizontally;
            }
            if (RandomMath.coinFlip())
            {
                m_impactTextureSpriteEffects |= SpriteEffects.FlipVertically;
            }
        }

        #endregion

        #region kinda rendering shit

        /// <summary>
        /// Starts or refreshes the filter; update clears it once the clear delay passes without
        /// another call.
        /// </summary>
        public static void setFilter(Color color)
        {
            m_useFilter = true;
            m_filter = color;
            m_lastFilterSetTime = World.getElapsedTime();
        }

        /// <summary>
        /// The custom delay holds only until the filter next clears, when update puts back the
        /// default.
        /// </summary>
        public static void setFilter(Color color, float duration)
        {
            setFilter(color);
            m_filterClearDelay = duration;
        }

        public static void fadeIn()
        {
            fadeIn(DEFAULT_FILTER_CLEAR_DELAY);
        }

        /// <summary>
        /// Fades the current filter colour from its present alpha down to 0; by default this takes
        /// as long as the default clear delay.
        /// </summary>
        public static void fadeIn(float duration)
        {
            m_fadeTransition = new TransitionHelper(m_filter.A / 255f, 0, duration);
        }

        public static void fadeOut(float duration)
        {
            fadeOut(duration, Color.Black);
        }

        /// <summary>
        /// Starts from the current filter's alpha but fades toward full opacity in the new colour.
        /// m_useFilter is set on the next update through setFilter, and the float.MaxValue delay
        /// keeps the filter from auto-clearing afterwards.
        /// </summary>
        public static void fadeOut(float duration, Color color)
        {
            m_fadeTransition = new TransitionHelper(m_filter.A / 255f, 1, duration);
            m_filter = color;
            m_filterClearDelay = float.MaxValue;
        }

        private static void clearFilter()
        {
            m_useFilter = false;
            m_filter = Color.Transparent;
        }

        /// <summary>
        /// Starts the new transition from the currently shown colour and radius rather than the old
        /// start, so changing the vignette mid-transition continues without a jump.
        /// </summary>
        public static void showVignetteFrame(float radius, float duration, Color color)
        {
            float value = m_vignetteTransition.getCurrentValue();
            m_vignetteColorStart = Color.Lerp(m_vignetteColorStart, m_vignetteColorEnd, value);
            m_vignetteColorEnd = color;
            m_radiusStart = MathHelper.Lerp(m_radiusStart, m_radiusEnd, value);
            m_radiusEnd = radius;
            m_vignetteTransition.reset(0, 1, duration);
        }

        public static void showVignetteFrameImmediate(float radius, float duration, Color color)
        {
            showVignetteFrame(radius, duration, color);
            // Puts the transition at its end at once, so the new colour and radius show
            // immediately.
            m_vignetteTransition.reset(1, 1, duration);
        }

        /// <summary>
        /// Opens and closes its own SpriteBatch pass with the effect, so it has to be called while
        /// no other Begin is open on this batch. The shader receives 1 minus the interpolated
        /// radius.
        /// </summary>
        public static void drawVignetteFrame(SpriteBatch spriteBatch, Effect frameEffect)
        {
            float value = m_vignetteTransition.getCurrentValue();

            float radiusActual = 1f - MathHelper.Lerp(m_radiusStart, m_radiusEnd, value);

            Rectangle area = App.getScreenArea();

            frameEffect.Parameters["Radius"].SetValue(radiusActual);
            Color color = Color.Lerp(m_vignetteColorStart, m_vignetteColorEnd, value);

            TextureHandle tex = AssetManager.getBlankTexture();

            spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied, null, null, null, frameEffect);
            spriteBatch.Draw(tex, area, color);
            spriteBatch.End();
        }

        /// <summary>
        /// Draws into a batch the caller has already begun: the filter first, then the impact
        /// texture over it.
        /// </summary>
        public static void Draw(SpriteBatch spriteBatch, GameTime gameTime)
        {
            Rectangle area = App.getScreenArea();

            if (m_useFilter)
            {
                spriteBatch.Draw(AssetManager.getBlankTexture(), area, m_filter);
            }

            if (m_impactTextureFadeSpeed > 0f)
            {
                spriteBatch.Draw(m_impactTexture, area, null, m_impactTextureColor, 0f, Vector2.Zero, m_impactTextureSpriteEffects, 1f);
            }
        }

        #endregion

        /// <summary>
        /// Both tests use the expanded area, which is larger than the visible view.
        /// </summary>
        public static bool intersects(Rectangle area)
        {
            return getArea().Intersects(area);
        }

        public static bool contains(Vector2 location)
        {
            return getArea().Contains((int)location.X, (int)location.Y);
        }

        /// <summary>
        /// Works in screen space and ignores the camera position: the screen grows by a quarter of
        /// its size on each side, so 1280×720 becomes x from -320 to 1600 and y from -180 to 900.
        /// </summary>
        public static bool intersectsDrawArea(Rectangle drawArea)
        {
            Rectangle cameraArea = new Rectangle(0, 0, WIDTH, HEIGHT);
            cameraArea.Inflate(WIDTH >> 2, HEIGHT >> 2);
            return drawArea.Intersects(cameraArea);
        }

        /// <summary>
        /// The view shrinks as zoom grows: zoom 2 on 1280×720 gives 640×360, placed around
        /// m_location. The expanded area adds an eighth of the size on each side, giving 800×450.
        /// </summary>
        private static void updateArea()
        {
            Point cameraSize = getSize();

            m_area = Rectangle.Empty;
            m_area.Width = cameraSize.X;
            m_area.Height = cameraSize.Y;
            m_area = Functions.center(m_area, m_location);
            m_expandedArea = m_area;
            int inflateX = m_area.Width >> 3;
            int inflateY = m_area.Height >> 3;
            m_expandedArea.Inflate(inflateX, inflateY);

            m_topLeft = Vector2.Zero;
            m_topLeft.X = m_location.X - (m_area.Width >> 1);
            m_topLeft.Y = m_location.Y - (m_area.Height >> 1);
        }

        public static Rectangle getArea()
        {
            return m_expandedArea;
        }

        public static Vector2 getTopLeftLocation()
        {
            return m_topLeft;
        }

        public static Vector2 getLocation()
        {
            return m_location;
        }

        /// <summary>
        /// Same value as getLocation, including the current shake offset.
        /// </summary>
        public static Vector2 getCenter()
        {
            return m_location;
        }

        #region Zoom

        public static float getGoalZoom()
        {
            return DefaultZoom * ZoomRequests.getCurrentValue();
        }

        public static void zoom(float amount)
        {
            setZoom(Zoom * amount);
            updateCameraPos();
        }

        /// <summary>
        /// Replaces all requests with one FORCE_ZOOM factor, sized so DefaultZoom times it equals
        /// the zoom just set. LockZoom then blocks new requests until resetZoom.
        /// </summary>
        public static void setZoom(float zoom)
        {
            Zoom = zoom;
            ZoomRequests.clear();
            ZoomRequests.addVariable("FORCE_ZOOM", Zoom / DefaultZoom, 999999f);
            LockZoom = true;
            updateArea();
            updateCameraPos();
        }

        /// <summary>
        /// Distance is inversely proportional to zoom; Height and Projection are its components
        /// along the named 30° constants.
        /// </summary>
        public static void updateCameraPos()
        {
            Distance = DEFAULT_CAMERA_Z / Zoom;
            Height = Distance * Constants.SIN_DEGREE_30;
            Projection = Distance * Constants.COS_DEGREE_30;
        }

        public static void resetZoom()
        {
            Zoom = DefaultZoom;
            ZoomRequests.clear();
            LockZoom = false;
            updateCameraPos();
            updateArea();
        }

        /// <summary>
        /// Drops requests but leaves Zoom and LockZoom as they are, so updateZoom moves Zoom toward
        /// the new goal over later frames.
        /// </summary>
        public static void autoResetZoom()
        {
            ZoomRequests.clear();
        }

        /// <summary>
        /// Exact comparison; it works because the constant-speed mode sets Zoom to the goal exactly
        /// once it is within one step.
        /// </summary>
        public static bool isZoomAtGoal()
        {
            return Zoom == getGoalZoom();
        }

        /// <summary>
        /// Ignored while locked. m_zoomStart is captured only when no lerp is pending, and lerp
        /// times add up, so two 0.5 requests before the ease ends make a 1.0 ease from the first
        /// start.
        /// </summary>
        public static void requestZoom(string key, float zoom, float lerpTime, float duration)
        {
            if (LockZoom)
            {
                return;
            }
            if (m_zoomLerpTime == 0)
            {
                m_zoomStart = Zoom;
            }
            m_zoomLerpTime += lerpTime;
            ZoomRequests.addVariable(key, zoom, duration);
        }

        public static void requestZoom(string key, float zoom, float duration)
        {
            Camera.requestZoom(key, zoom, 0, duration);
        }

        /// <summary>
        /// Skips easing: Zoom jumps to the new goal. The area is recomputed on the next update.
        /// </summary>
        public static void requestInstantZoom(string key, float zoom, float duration)
        {
            if (LockZoom)
            {
                return;
            }
            ZoomRequests.addVariable(key, zoom, duration);
            Zoom = getGoalZoom();
            updateCameraPos();
        }

        public static float getZoomRequestValue(string key)
        {
            return ZoomRequests.getVariableValue(key);
        }

        #endregion

        #region Sizing

        /// <summary>
        /// World-space size of the view, truncated to whole pixels.
        /// </summary>
        public static Point getSize()
        {
            Point size = Point.Zero;
            size.X = (int)(WIDTH * (1f / Zoom));
            size.Y = (int)(HEIGHT * (1f / Zoom));
            return size;
        }

        public static void setSize(int width, int height)
        {
            WIDTH = width;
            HEIGHT = height;
            // Square root of the ratio of screen area to native area: a screen with a quarter of
            // the native pixels gives 0.5. The clamp keeps it within 0.5 to 1, so screens larger
            // than native stay at 1.
            DefaultZoom = (float)Math.Sqrt((width * height) / ((float)GUIConstants.NATIVE_SCREEN_WIDTH * GUIConstants.NATIVE_SCREEN_HEIGHT));
            DefaultZoom = MathHelper.Clamp(DefaultZoom, 0.5f, 1);
            resetZoom();
            updateArea();
        }

        public static Point getScreenSize()
        {
            return new Point(WIDTH, HEIGHT);
        }

        #endregion

        public static void toggleTrackPlayers()
        {
            TrackPlayers = !TrackPlayers;
        }
    }
}
