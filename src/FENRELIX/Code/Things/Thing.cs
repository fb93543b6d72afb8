/*
 * Base object for things placed in a map: it holds position, height (z), angle, scale, collision
 * geometry, texture or animation, tint and draw effects, plus simple physics, interaction, script
 * reactions and disposal. The full constructor runs firstInit, then init, which resets every field
 * through defaults, applies ThingData and then MapThing values, and creates the Interaction.
 * Subclasses call the parameterless init() once their texture or animation is set, to build the
 * geometry and place it. Each frame update() runs updateSelf while the thing is ALIVE; subclasses
 * drive updatePhysics, updateAnimation and ghosting from there. setLocation, setAngle and the flip
 * methods keep geometry, bounding rectangle and the height and scale scores in step.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using FENRELIX.Code;
using FENRELIX.Code.DataStructures;
using FENRELIX.Code.Helpers;
using FENRELIX.Code.Players;
using FENRELIX.Rendering;

namespace FENRELIX.Code.Things {
  public class Thing : IDisposable, IScalable, ITransformable, ITranslatable, IFadeable, IRotatable, IFloatable {
    
    /// <summary>
    /// Setting this goes through setShakeOffset, which disposes the previous helper; assigning null
    /// is how a finished shake is released.
    /// </summary>
    protected OffsetHelper ShakeOffset {
      get { return m_shakeOffset; }
      set { setShakeOffset(value); }
    }

    protected string      m_name = null;
    protected MapThing    m_mapThing = null;
    /// <summary>
    /// Returned by getID when there is no MapThing; defaults resets it to -1.
    /// </summary>
    protected int         m_dynamicId = -1;
    protected Vector2     m_location = Vector2.Zero;
    public ThingData      m_thingData { get; protected set; }
    /// <summary>
    /// Reads go through getLocation, so an attached thing reports its parent's position plus
    /// m_attachOffset. Writes call the virtual setLocation, which also moves the geometry and
    /// rectangle.
    /// </summary>
    public Vector2        Location {
      get { return getLocation(); }
      set { setLocation(value); }
    }
    public Vector2        SpawnLocation { get; protected set; }
    public float          SpawnTime { get; protected set; }
    public LifeStatus     LifeStatus { get; protected set; }
    public bool           InBottomlessPit { get; protected set; }
    public Vector2        LastFallLocation { get; protected set; }
    /// <summary>
    /// Height above the ground. Physics only integrates it while it is above the ThingData OffsetZ,
    /// and it goes negative only while falling into a bottomless pit.
    /// </summary>
    protected float       m_zLocation = 0;
    /// <summary>
    /// Axis-aligned bounds used by getArea and the height score; setLocation recenters it or
    /// replaces it with the polygon bounds.
    /// </summary>
    protected Rectangle   m_rectangle = Rectangle.Empty;
    protected double      m_angle = 0;
    /// <summary>
    /// Unit vector for m_angle, built in setAngle with Y negated, so angle 0 points along +X and
    /// PI/2 along -Y.
    /// </summary>
    protected Vector2     m_direction = Vector2.Zero;
    public double         Angle {
      get { return getAngle(); }
      set { setAngle(value); }
    }
    protected float       m_scale = 1f;
    /// <summary>
    /// Per-axis scale that DrawSelf multiplies by the camera-distance draw scale.
    /// </summary>
    protected Vector2     ScaleVector = Vector2.One;
    public float          Scale {
      get { return m_scale; }
      set { m_scale = value; }
    }
    public Point          Size = Point.Zero;
    protected Thing       m_attachedTo = null;
    public Vector2        m_attachOffset = Vector2.Zero;
    public float          AttachOffsetZ { get; set; }
    /// <summary>
    /// Added to m_angle only when computing the sprite rotation in getDrawAngle; the geometry does
    /// not see it.
    /// </summary>
    protected float       m_rotation = 0;
    protected bool        m_flippedHorizontally = false;
    protected SpriteEffects m_spriteEffects = SpriteEffects.None;
    protected Area        m_geometry;
    protected Vector2     m_velocity = Vector2.Zero;
    protected Vector2     m_acceleration = Vector2.Zero;
    /// <summary>
    /// Resistance: applyUpwardForce divides by it (when positive) and updatePhysics slows
    /// horizontal velocity by a factor of (1 + grip).
    /// </summary>
    protected float       m_grip = 0f;
    protected float       m_fallSpeedMultiplier = 1f;
    protected float       m_previousUpwardVeloctiy = 0f;
    /// <summary>
    /// Vertical speed in units per second; gravity lowers it, and updatePhysics adds it to
    /// m_zLocation each step.
    /// </summary>
    protected float       m_upwardVelocity = 0f;
    public float          BounceMultiplier { get; protected set; }
    public bool           IgnoreGravity { get; set; }
    protected float       m_simpleAceleration = 0f;
    protected AnimationData   m_animationData = null;
    protected Animation       m_animation = null;
    protected TextureHandle   m_texture = TextureHandle.NULL;
    protected Vector2         m_origin = Vector2.Zero;
    protected Color           m_color = Color.White;
    /// <summary>
    /// One drawable obtained from DrawManager in defaults and refilled on every draw and shadow
    /// call, rather than allocated per frame.
    /// </summary>
    protected DrawManager.Drawable m_drawable = null;
    protected Flasher         m_flasher = null;
    protected Refracter       m_refracter = null;
    protected Dissolver       m_dissolver = null;
    /// <summary>
    /// Opacity is stored in the alpha byte of m_color, so it is quantized: setting 0.5 stores
    /// (byte)127.5 = 127, which reads back as about 0.498.
    /// </summary>
    public float          Opacity {
      get {
        return m_color.A / 255f;
      }
      set {
        m_color.A = (byte) (value * 255f);
        // NOTE: Transitions are handled in this class.
      }
    }
    public bool           Visible { get; set; }
    public DrawLayer      DrawLayer = DrawLayer.GROUND;
    public Interact       Interaction { get; protected set; }
    public bool           IsDisposed { get; private set; }
    /// <summary>
    /// Shared by every Thing; loaded by the first full constructor that finds it null.
    /// </summary>
    protected static Effect        s_lightSourceEffect = null;
    protected Map             m_map = null;
    protected bool            m_useScreenLocation = false;
    protected Point           m_offset = Point.Zero;
    protected float           m_thingScale = 1f;
    /// <summary>
    /// Ghost settings from ghostForDuration; m_ghostUntilTime of -1 means the time is already past,
    /// so ghost() does nothing.
    /// </summary>
    private float             m_ghostInterval = 0;
    private float             m_ghostFadeDuration = 0f;
    private float             m_ghostUntilTime = -1f;
    private float             m_lastGhostTime = 0f;
    /// <summary>
    /// Grid cells appended by addGridSquare; the list starts with capacity 8 and this class never
    /// clears it.
    /// </summary>
    protected List<Point>     m_gridSquares = new List<Point>(8);
    protected float           m_lastFlyTime = -1f;
    private OffsetHelper m_shakeOffset = null;
    private TransitionHelper  m_redTransition = null;
    private TransitionHelper  m_greenTransition = null;
    private TransitionHelper  m_blueTransition = null;
    private TransitionHelper  m_opacityTransition = null;
    private TransitionHelper  m_adjustZ = null;
    /// <summary>
    /// Delegates created once in firstInit so the persistent color events are always handed the
    /// same instances.
    /// </summary>
    private Action            updateRedTransition = null;
    private Action            updateGreenTransition = null;
    private Action            updateBlueTransition = null;
    private Rendering.Light   m_light = null;
    /// <summary>
    /// Taken from object.GetHashCode once in firstInit and returned by the sealed GetHashCode, so
    /// defaults and re-init never change it.
    /// </summary>
    private int               m_hashCode;
    /// <summary>
    /// Packed sort key built by updateHeightScore: bounding X in the upper 32 bits and a bottom Y
    /// value in the lower bits.
    /// </summary>
    private long              m_heightScore = 0;
    private int               m_scaleScore = 0;
    private bool              m_zToHeight = false;
    /// <summary>
    /// Set to (-1,-1) by defaults, a cell value no grid lookup produces.
    /// </summary>
    protected Point           m_prevGridStart = new Point(-1, -1);
    protected Point           m_prevGridEnd   = new Point(-1, -1);
    /// <summary>
    /// Consecutive failures of attemptForceToValidLocation; each one widens the next random search
    /// radius.
    /// </summary>
    private int               m_forceToValidLocationAttempts = 0;

    public enum Type {
      UNKNOWN,
      OBSTACLE,
      UNIT,
      PROJECTILE,
      GENERATOR,
      SPAWN_POINT,
      DAMAGE_FIELD,
      LOOT,
      ANIMATION,
      DECAL,
    }

    /// <summary>
    /// Only intended for use by HashSet.Search.
    /// This will cause problems if there are two Things
    /// in a HashSet with the same HashCode. So don't do that.
    /// </summary>
    public Thing() {
      firstInit();
      defaults();
      // Marked disposed up front so Dispose returns at once; otherwise Dispose(bool) would reach
      // m_geometry.Dispose on a null geometry.
      IsDisposed = true;
    }


    public Thing(Map map) : this(Vector2.Zero, null, null, map) {
    }

    public Thing(Vector2 location, Map map) : this(location, null, null, map) {
    }

    /// <summary>
    /// Builds only data-driven state; collision geometry is created later by the parameterless
    /// init(), after a texture or animation has been set.
    /// </summary>
    public Thing(Vector2 location, ThingData thingData, MapThing mapThing, Map map) {
      firstInit();
      init(location, thingData, mapThing, map);

      if (s_lightSourceEffect == null) {
        s_lightSourceEffect = AssetManager.getEffect("LightSource");
      }
    }


    /// <summary>
    /// This initializer should only be called once per Thing, because it
    /// should only be called when the Thing is first instantiated,
    /// eg. by Thing() or Thing( location, map ).
    /// </summary>
    protected virtual void firstInit() {
      updateRedTransition = new Action(updateRedTransitionInternal);
      updateGreenTransition = new Action(updateGreenTransitionInternal);
      updateBlueTransition = new Action(updateBlueTransitionInternal);
      
      m_hashCode = base.GetHashCode();
    }


    /// <summary>
    /// Restores every field to its fresh value so init can re-initialize an existing instance; the
    /// hash code and the cached delegates from firstInit are left alone.
    /// </summary>
    protected virtual void defaults() {
      m_thingData = null;
      m_name = null;
      m_mapThing = null;
      m_dynamicId = -1;
      m_location = Vector2.Zero;
      SpawnLocation = Vector2.Zero;
      // Spawn time is the current world time; onWorldStart later sets it to 0, which onTouchdown
      // uses to silence touchdown sounds for things present at world start.
      SpawnTime = World.getElapsedTime();
      LifeStatus = LifeStatus.ALIVE;
      m_zLocation = 0;
      InBottomlessPit = false;
      LastFallLocation = Vector2.Zero;
      m_rectangle = Rectangle.Empty;
      m_angle = 0;
      m_direction = Vector2.Zero;
      m_scale = 1f;
      ScaleVector = Vector2.One;
      Size = Point.Zero;
      m_attachedTo = null;
      m_attachOffset = Vector2.Zero;
      AttachOffsetZ = 0f;
      m_rotation = 0f;
      m_flippedHorizontally = false;
      m_spriteEffects = SpriteEffects.None;
      m_velocity = Vector2.Zero;
      m_acceleration = Vector2.Zero;
      m_grip = 0f;
      m_fallSpeedMultiplier = 1f;
      m_previousUpwardVeloctiy = 0f;
      m_upwardVelocity = 0f;
      BounceMultiplier = 0f;
      IgnoreGravity = false;
      m_simpleAceleration = 0f;
      m_animationData = null;
      m_animation = null;
      m_texture = TextureHandle.NULL;
      m_origin = Vector2.Zero;
      m_color = Color.White;
      DrawManager.getDrawable( out m_drawable );

      m_flasher = null;
      m_refracter = null;
      m_dissolver = null;

      Visible = true;

      m_map = null;
      m_useScreenLocation = false;
      DrawLayer = DrawLayer.GROUND;
      m_offset = Point.Zero;
      m_thingScale = 1f;

      Interaction = null;
      // Goes through the property setter, which disposes any shake helper left from earlier use.
      ShakeOffset = null;

      m_ghostInterval = 0;
      m_ghostFadeDuration = 0f;
      m_ghostUntilTime = -1f;
      m_lastGhostTime = 0f;

      IsDisposed = false;

      m_redTransition = null;
      m_greenTransition = null;
      m_blueTransition = null;      
      // The opacity transition object is reset to a finished 1 to 1 transition rather than
      // discarded, so it is reused on the next SetOpacity script action.
      if (m_opacityTransition != null) {
        m_opacityTransition.reset(1f, 1f, 0);
      }
      m_adjustZ = null;

      m_heightScore = 0;
      m_scaleScore = 0;
      m_zToHeight = false;

      // Each new Point resets the previous grid bounds to the (-1,-1) marker.
      m_prevGridStart     = new Point(-1, -1);
      m_prevGridEnd       = new Point(-1, -1);

    }


    /// <summary>
    /// Order matters: defaults first wipes old state; location is set before SpawnLocation copies
    /// it; ThingData is applied before MapThing, so map scale, color and angle multiply or add onto
    /// the data values. With data Scale 2 and map Scale 1.5 the final Scale is 1 x 2 x 1.5 = 3.
    /// checkNextConversation runs last because initThing creates the Interaction it uses.
    /// </summary>
    protected void init(Vector2 location, ThingData thingData, MapThing mapThing, Map map) {
      defaults();

      m_map       = map;
      m_location  = location;
      SpawnLocation = m_location;

      initThing( thingData );
      initMapThing( mapThing );

      checkNextConversation();
    }


    /// <summary>
    /// Second stage of setup for subclasses: builds the geometry from the current texture, size and
    /// data, then places it at m_location.
    /// </summary>
    protected virtual void init() {
      setupGeometry();
      setLocation( m_location );
    }

    /// <summary>
    /// Builds the collision Area. A ThingData with polygon points gets a polygon area scaled by the
    /// per-thing scale times the map scale; otherwise a rectangle area from setupArea is used. Map
    /// flips and optional rotation are then applied, and the height score is refreshed last because
    /// it reads the finished geometry.
    /// </summary>
    protected void setupGeometry() {
      // setupArea also fills Size from the texture when Size is zero, so the texture must already
      // be set.
      m_rectangle = setupArea( m_location );

      if (m_thingData != null && m_thingData.m_points.Count > 0) {
        m_offset = m_thingData.Offset;

        // UpperLeftOffset is measured from the texture's top-left corner and converted to an
        // offset from its center: a 64x32 texture with UpperLeftOffset (10,4) gives m_offset
        // (-22,-12).
        if (m_thingData.UpperLeftOffset != Point.Zero) {
          m_offset.X = m_thingData.UpperLeftOffset.X - m_texture.Width / 2;
          m_offset.Y = m_thingData.UpperLeftOffset.Y - m_texture.Height / 2;
        } else
        if (m_thingData.UseAnimationOffset && m_animationData != null) {
          m_offset.X = (int) m_animationData.Offset.X;
          m_offset.Y = (int) m_animationData.Offset.Y;
        }

        // Area.create already applies the ThingData and MapThing scaling, per the note below.
        m_geometry = Area.create( m_location, m_thingData, this );

        // ThingData and MapThing scaling are handled in Area.create.
        // thingScale is an individual object scaling, which we need to
        // handle ourselves.
        float realScale = m_thingScale;
        if (m_mapThing != null) {
          realScale *= m_mapThing.Scale;
        }

        if (realScale != 1f) {
          m_geometry.scale( realScale );
        }

        // When no fixed size is configured, or the animation offset is used, Size and the
        // rectangle come from the scaled polygon's bounds.
        if (m_thingData.UseAnimationOffset || m_thingData.Size == Point.Zero) {
          m_rectangle = m_geometry.getPolygonBoundBox();
          Size.X = m_rectangle.Width;
          Size.Y = m_rectangle.Height;
        }
      } else {
        m_rectangle = setupArea( m_location );
        m_geometry = Area.create( m_rectangle, this );
      }

      // Geometry is rotated by the negated angle; setAngle later rotates by (old minus new) with
      // the same sign convention.
      double angle = m_angle * -1d;
      if (m_mapThing != null) {
        if (m_mapThing.m_flipHorizontal) {
          m_geometry.flipHorizontal();
        }
        if (m_mapThing.m_flipVertical) {
          m_geometry.flipVertical();
        }
      }

      if (shouldRotateGeometry()) {
        m_geometry.rotate( angle );
      }

      // Recomputed after flips and rotation so the rectangle matches the final polygon.
      if (m_thingData != null && m_thingData.Size == Point.Zero) {
        m_rectangle = m_geometry.getPolygonBoundBox();
      }

      updateHeightScore();
    }

    // Specially desinged to be overridden.
    public virtual bool shouldRotateGeometry() {
      if (m_thingData == null) { return false; }
      return m_thingData.RotateGeometry;
    }


    /// <summary>
    /// Rescales relative to the per-thing scale: with fraction 0.5 and data Size 40x20, Size
    /// becomes 20x10 and Scale becomes half of m_thingScale. setupGeometry rebuilds the area, then
    /// the extra scale shrinks it by the same fraction.
    /// </summary>
    public void setSize( float fraction ) {
      Scale = m_thingScale * fraction;
      Size.X = (int) (m_thingData.Size.X * fraction);
      Size.Y = (int) (m_thingData.Size.Y * fraction);
      setupGeometry();
      m_geometry.scale( fraction );
    }


    /// <summary>
    /// MapThing values are layered on top of what initThing applied: flips are ORed into the sprite
    /// effects, color and scale are multiplied, the angle (in degrees here) is added as radians,
    /// and the z offset is added.
    /// </summary>
    private void initMapThing( MapThing mapThing ) {
      if (mapThing == null) { return; }

      m_mapThing = mapThing;

      if (m_mapThing.m_flipHorizontal) {
        m_spriteEffects |= SpriteEffects.FlipHorizontally;
      }
      if (m_mapThing.m_flipVertical) {
        m_spriteEffects |= SpriteEffects.FlipVertically;
      }
      m_color = Functions.multiplyColors( m_color, m_mapThing.Color );
      Scale *= m_mapThing.Scale;
      setAngle( m_angle + MathHelper.ToRadians( m_mapThing.Angle ) );
      m_zLocation += m_mapThing.OffsetZ;

      // A map placement can promote a thing to the FLYING layer but never demote it.
      if (m_mapThing.DrawLayer == DrawLayer.FLYING) {
        DrawLayer = DrawLayer.FLYING;
      }
    }


    /// <summary>
    /// Copies physics, tint and size settings from the data. When MinScale and MaxScale differ,
    /// each instance gets a random scale in that range, which setupArea and setupGeometry reuse
    /// through m_thingScale.
    /// </summary>
    private void initThing( ThingData data ) {
      if (data == null) { return; }
      m_thingData = data;
      m_zLocation += m_thingData.OffsetZ;
      setAngle( m_angle + m_thingData.StartAngle );
      m_grip = m_thingData.Grip;
      m_fallSpeedMultiplier = m_thingData.FallSpeedMultiplier;
      BounceMultiplier = m_thingData.BounceMultiplier;
      m_color = Functions.multiplyColors( m_color, m_thingData.Color );
      m_thingScale = m_thingData.Scale;
      if (m_thingData.MinScale != m_thingData.MaxScale) {
        m_thingScale = RandomMath.RandomFloat( m_thingData.MinScale, m_thingData.MaxScale );
      }
      Scale *= m_thingScale;
      Size = data.Size;
      if (m_thingData.Refract) {
        refract( FENRELIX.Code.GUI.GUIConstants.STANDARD_REFRACT_RATE, FENRELIX.Code.GUI.GUIConstants.STANDARD_REFRACT_AMOUNT );
      }
      // Things with interaction data are registered with ThingManager as useable; Dispose(bool)
      // removes them again.
      if (m_thingData.Interaction != null) {
        Interaction = new Interact( this, m_thingData.Interaction );
        ThingManager.addUseable( this );
      }
      if (m_thingData.Light != null) {
        m_light = App.getLightComponent().addLight( m_thingData.Light, this );
      }
    }

    /// <summary>
    /// Implemented By Subclasses.
    /// Should contain behavior specific to the object.
    /// </summary>
    public virtual LifeStatus updateSelf( float ticksPerSecond ) {
      return LifeStatus.ALIVE;
    }

    /// <summary>
    /// Not Intended To Be Overridden.
    /// </summary>
    public LifeStatus update( float ticksPerSecond ) {
      if (LifeStatus == LifeStatus.ALIVE) {
        LifeStatus = updateSelf( ticksPerSecond );
      }
      return LifeStatus;
    }


    /// <summary>
    /// Releases the shake helper once it reports done; assigning null through the property disposes
    /// it.
    /// </summary>
    protected void updateShake( float ticksPerSecond ) {
      if (ShakeOffset != null) {
        ShakeOffset.Update( ticksPerSecond );
        if (ShakeOffset.isDone()) {
          ShakeOffset = null;
        }
      }
    }


    protected bool isShaking() {
      if (ShakeOffset == null) { return false; }
      if (ShakeOffset.isDone()) { return false; }
      return true;
    }


    protected bool isNotShaking() {
      return !isShaking();
    }

    /// <summary>
    /// Checked in this order; isOnCamera relies on the texture or animation, which the previous
    /// test has already required.
    /// </summary>
    public virtual bool shouldDraw() {
      if (LifeStatus == LifeStatus.DEAD) { return false; }
      if (getTexture().IsNull) { return false; }
      if (!isOnCamera()) { return false; }
      if (!isVisible()) { return false; }
      return true;
    }


    /// <summary>
    /// Not Intended To Be Overridden.
    /// </summary>
    public void Draw( SpriteBatch spriteBatch, Color color ) {
      DrawSelf( spriteBatch, color );
    }

    /// <summary>
    /// Not Intended To Be Overriden.
    /// </summary>
    public void Draw( SpriteBatch spriteBatch ) {
      DrawSelf( spriteBatch );
    }


    /// <summary>
    /// Can Be Implemented By Subclasses.
    /// Some Subclasses (eg. Bot) may need to apply modifiers after drawSelf() is
    /// called on Thing.
    /// </summary>
    public virtual void DrawSelf( SpriteBatch spriteBatch ) {
      DrawSelf( spriteBatch, m_color );
    }


    /// <summary>
    /// Can Be Implemented By Subclasses.
    /// Some Subclasses (eg. Bot) may need to apply modifiers after drawSelf() is
    /// called on Thing.
    /// </summary>
    public virtual void DrawSelf( SpriteBatch spriteBatch, Color color ) {
      // Animated things hand all effects to the Animation and return; the texture path below runs
      // only when there is no animation.
      Color savedColor = color;
      if (m_animation != null) {
        m_animation.setFlasher( m_flasher );
        m_animation.setRefracter( m_refracter );
        m_animation.setDissolver( m_dissolver );
        // White means no tint override, so the animation goes back to its own default color.
        if (color != Color.White) {
          m_animation.setColor( color );
        } else {
          m_animation.restoreDefaultColor();
        }
        m_animation.setAngle( getAngle() );
        m_animation.Draw( spriteBatch );
        return;
      }

      // Position is world-to-screen converted, shaken, offset and lifted by height in
      // getDrawLocation, and scale shrinks or grows with distance from the camera.
      if (!m_texture.IsNull) {
        float zLocation = getZLocation();
        float distanceFromCamera = getDistanceFromCamera( zLocation );
        Vector2 location = getLocation();
        Vector2 drawLocation = getDrawLocation( location, zLocation );

        m_drawable.Texture = m_texture;
        m_drawable.Location = drawLocation;
        m_drawable.Origin = m_origin;
        m_drawable.Color = savedColor;
        m_drawable.ScaleVector = Vector2.Multiply( ScaleVector, getDrawScale( distanceFromCamera ) );
        m_drawable.Rotation = getDrawAngle();
        m_drawable.SpriteEffect = m_spriteEffects;
        m_drawable.Flasher = m_flasher;
        m_drawable.Refracter = m_refracter;
        m_drawable.Dissolver = m_dissolver;
        DrawManager.Draw( spriteBatch, ref m_drawable );
      }
    }


    /// <summary>
    /// Can Be Implemented By Subclasses.
    /// </summary>
    protected virtual void drawShadow( SpriteBatch spriteBatch ) {
      Vector2 location = getLocation();
      drawShadow( spriteBatch, location );
    }


    /// <summary>
    /// Can Be Implemented By Subclasses.
    /// </summary>
    protected virtual void drawShadow( SpriteBatch spriteBatch, Vector2 location ) {
      if (m_animation != null) {
        drawShadow( spriteBatch, location, m_animation.getDrawAngle() );
      } else {
        drawShadow( spriteBatch, location, getDrawAngle() );
      }
    }


    /// <summary>
    /// Can Be Implemented By Subclasses.
    /// </summary>
    protected virtual void drawShadow( SpriteBatch spriteBatch, Vector2 location, float angle ) {
      // Only things above the ground cast a shadow; this reads m_zLocation directly, not the
      // attached-parent height from getZLocation.
      if (m_zLocation <= 0) { return; }

      m_drawable.SpriteEffect = m_spriteEffects;
      m_drawable.Rotation = angle;

      // Shadow image priority: a dedicated shadow texture from ThingData, then the current
      // animation frame, then the thing's own texture.
      if (m_thingData != null && m_thingData.Shadow != null) {
        float zLocation = getZLocation();
        float distanceFromCamera = getDistanceFromCamera( zLocation );
        m_drawable.Texture = AssetManager.getTexture( m_thingData.Shadow );
        m_drawable.Scale = getDrawScale( distanceFromCamera );
        m_drawable.Origin = Functions.getCenter( m_drawable.Texture );
        // A dedicated shadow texture is drawn unrotated, overriding the rotation set above.
        m_drawable.Rotation = 0;
      } else
      if (m_animation != null) {
        float zLocation = m_animation.getZLocation();
        float distanceFromCamera = m_animation.getDistanceFromCamera( zLocation );
        m_drawable.Texture = m_animation.getTexture();
        m_drawable.Scale = m_animation.getDrawScale( distanceFromCamera );
        if (m_thingData != null) {
          // Squashes the shadow vertically by scaling the Y component of the scale vector just set
          // from the draw scale.
          m_drawable.ScaleVector.Y *= m_thingData.ShadowYScale;
        }
        if (m_animation.shouldMirror()) {
          m_drawable.SpriteEffect |= SpriteEffects.FlipHorizontally;
        }
        m_drawable.Origin = m_origin;
      } else {
        float zLocation = getZLocation();
        float distanceFromCamera = getDistanceFromCamera( zLocation );
        m_drawable.Texture = getTexture();
        m_drawable.Scale = getDrawScale( distanceFromCamera );
        if (m_thingData != null) {
          m_drawable.ScaleVector.Y *= m_thingData.ShadowYScale;
        }
        m_drawable.Origin = m_origin;
      }

      // Converted without the height lift used in getDrawLocation, so the shadow stays on the
      // ground while the sprite rises above it.
      m_drawable.Location = Functions.convertWorldToScreenLocation( ref location );
      // Black at half the thing's current opacity: a fully opaque thing casts a shadow at 0.5
      // opacity.
      m_drawable.Color = Functions.setOpacity( Color.Black, (m_color.A / 255f) * 0.5f );
      m_drawable.Flasher = m_flasher;
      m_drawable.Refracter = m_refracter;
      m_drawable.Dissolver = m_dissolver;

      DrawManager.Draw( spriteBatch, ref m_drawable );
    }


    /// <summary>
    /// Can Be Implemented By Subclasses.
    /// </summary>
    [Conditional( "DEBUG" )]
    protected virtual void drawExtents( SpriteBatch spriteBatch ) {
      if (!ConfigOptions.DrawExtents) {
        return;
      }
      if (!isOnCamera()) { return; }

      spriteBatch.Draw(
        AssetManager.getBlankTexture(), Functions.convertWorldToScreenArea( getArea() ),
        null, Functions.getColor( Color.Blue, 0.25f ), 0,
        Vector2.Zero, SpriteEffects.None, 0.9999f
        );

      {
        Rectangle rect = new Rectangle(
          (int) m_location.X - 1, (int) m_location.Y - 1, 3, 3
        );
        spriteBatch.Draw(
          AssetManager.getBlankTexture(), Functions.convertWorldToScreenArea( rect ),
          Functions.getColor( Color.HotPink, 0.75f )
        );
      }


      Area area = getGeometry();
      area.drawExtents( spriteBatch );
    }


    public Color getColor() {
      return m_color;
    }


    public void setColor( Color color ) {
      m_color = color;
    }


    /// <summary>
    /// Loads the graphic, then forces the DECAL layer when the data asks for it.
    /// </summary>
    protected void setupAnimation( ThingData thingData ) {
      setupAnimation( thingData.Graphic );
      if (thingData != null && thingData.DrawAsDecal) {
        DrawLayer = DrawLayer.DECAL;
      }
    }


    /// <summary>
    /// When animation data exists, the animation is attached and its first frame becomes the
    /// texture, so texture-based sizing and origin still work; otherwise the name is loaded as a
    /// plain texture.
    /// </summary>
    protected void setupAnimation( string graphicName ) {
      if (graphicName == null) { return; }

      m_animationData = GameDataManager.getAnimationData( graphicName );
      if (m_animationData != null) {
        setAnimation( graphicName );
        setTexture( m_animation.getFirstFrameTexture() );
        if (m_animationData.DrawAsDecal) {
          DrawLayer = DrawLayer.DECAL;
        }
      } else {
        setTexture( AssetManager.getHotTexture( graphicName ) );
      }
    }


    /// <summary>
    /// A new animation is created only when none is attached, the current one was canceled, or the
    /// name differs. The old one is canceled and released only after the new one is created, so an
    /// unknown name keeps the current animation. Whenever the resulting animation has the requested
    /// name it is restarted, so calling again with the same name restarts it.
    /// </summary>
    public Animation setAnimation( string animName ) {
      if (string.IsNullOrEmpty( animName )) {
        return null;
      }

      if (
        m_animation == null ||
        m_animation.isCanceled() ||
        m_animation.getName() != animName
      ) {
        Animation anim = AnimationManager.createCustom( animName, this, 0 );
        if (anim != null) {
          if (m_animation != null) {
            m_animation.cancel();
            AnimationManager.releaseCustom( m_animation );
          }

          m_animation = anim;
          onAnimationAttached( m_animation );
        }
      }

      if (m_animation != null && m_animation.getName() == animName) {
        m_animation.restart();
      }

      return m_animation;
    }


    public string getAnimationName() {
      if (m_animation != null) {
        return m_animation.getName();
      }
      return null;
    }


    public string getIdleAnimationName() {
      if (m_animationData != null) {
        return m_animationData.m_name;
      }
      return null;
    }


    public void setDefaultAnimation() {
      setAnimation( m_thingData.Graphic );
    }


    /// <summary>
    /// When the current animation finishes, it moves to the ChainTo animation if one is named,
    /// carrying over its ScaleRadius. If there is no chain or the chain cannot be created, it falls
    /// back to the idle animation from the animation data, or to the ThingData graphic.
    /// </summary>
    public virtual void updateAnimation( float ticksPerSecond ) {
      if (m_animation != null) {
        if (m_animation.update( ticksPerSecond ) == LifeStatus.DEAD) {
          if (m_animation.Data.ChainTo != null) {
            Animation anim = m_animation;
            setAnimation( m_animation.Data.ChainTo );

            if (m_animation != null) {
              m_animation.setRadius( anim.ScaleRadius );
              return;
            }
          }

          if (m_animationData != null) {
            setAnimation( m_animationData.m_name );
          } else {
            setDefaultAnimation();
          }
        }
      }
    }


    /// <summary>
    /// Only cancels when the named animation is the one playing; it then switches to the default
    /// graphic.
    /// </summary>
    public bool cancelAnimation( string name ) {
      if (m_animation != null && m_animation.getName() == name) {
        setDefaultAnimation();
        return true;
      }
      return false;
    }


    public void stopLoopingAnimation() {
      if (m_animation != null) {
        m_animation.stopLooping();
      }
    }


    /// <summary>
    /// Frames are converted at 60 per second, so 30 frames schedules the unpause after 0.5 seconds.
    /// The event is scheduled even when no animation is attached.
    /// </summary>
    public void pauseAnimation( int frames ) {
      if (m_animation != null) {
        m_animation.Paused = true;
      }

      World.addDelayedGameEvent(frames / 60f, new DelayedGameEvent.Callback( unpauseAnimation ));
    }


    public void unpauseAnimation() {
      if (m_animation != null) {
        m_animation.Paused = false;
      }
    }


    /// <summary>
    /// Meant to be called every update; ghosts are emitted only until the time set by
    /// ghostForDuration.
    /// </summary>
    protected void ghost() {
      if (World.isTimePast( m_ghostUntilTime )) { return; }

      ghost(
        m_ghostInterval, m_ghostFadeDuration, m_angle, new Vector2( 0 )
      );
    }


    /// <summary>
    /// Rate limited by interval: with interval 0.1 and the last ghost at 2.0, the next one can
    /// appear at 2.1 or later. The ghost copies the current texture, location plus offset, scale,
    /// mirroring, tint and height.
    /// </summary>
    protected void ghost( float interval, float duration, double angle, Vector2 offset ) {
      if (interval <= 0f) { return; }
      if (!World.isTimePast( m_lastGhostTime + interval )) { return; }

      Vector2 location = getLocation() + offset;
      VisualFx fx = VisualFxFactory.createGhostFx(
        getTexture(), location, angle, duration,
        getScale(), shouldMirror(), m_map
      );
      fx.setColor( m_color );
      fx.setZLocation( getZLocation() );
      m_map.addVisualFx( fx );
      m_lastGhostTime = World.getElapsedTime();
    }


    /// <summary>
    /// Side effect: pushes m_angle into the animation before asking, so the answer reflects the
    /// current facing.
    /// </summary>
    public bool shouldMirror() {
      if (m_animation != null) {
        m_animation.setAngle( m_angle );
        return m_animation.shouldMirror();
      }
      return false;
    }


    /// <summary>
    /// Sprite flag and geometry are both changed, then the height score is recomputed since the
    /// polygon's lowest side may have moved.
    /// </summary>
    public void flipHorizontally() {
      m_spriteEffects |= SpriteEffects.FlipHorizontally;
      m_geometry.flipHorizontal();
      updateHeightScore();
    }


    public void flipVertically() {
      m_spriteEffects |= SpriteEffects.FlipVertically;
      m_geometry.flipVertical();
      updateHeightScore();
    }


    /// <summary>
    /// Sets up the ghost() trail: a ghost every interval seconds, each fading over fadeDuration,
    /// for duration seconds from now.
    /// </summary>
    public void ghostForDuration( float interval, float fadeDuration, float duration ) {
      m_ghostInterval = interval;
      m_ghostFadeDuration = fadeDuration;
      m_ghostUntilTime = World.getElapsedTime() + duration;
    }


    /// <summary>
    /// Adds to the current horizontal velocity rather than replacing it.
    /// </summary>
    public void applyForce( Vector2 velocity ) {
      m_velocity = Vector2.Add( m_velocity, velocity );
    }


    /// <summary>
    /// Can Be Overriden (But Not By Obstacle).
    /// </summary>
    public virtual void applyUpwardForce( float velocity ) {
      if (m_grip > 0) {
        velocity /= m_grip;
      }
      if (velocity < 1f) {
        return;
      }
      m_previousUpwardVeloctiy = velocity;
      m_upwardVelocity = velocity;
      m_lastFlyTime = World.getElapsedTime();
      m_zLocation++;
      if (m_thingData != null) {
        // The existing comment refers to falling, but this sets the flying graphic when knocked
        // up; the sound plays each time.
        setAnimation( m_thingData.FlyingGraphic ); // Will fall back to default graphic if falling is undefined.
        AudioManager.PlayCue( m_thingData.KnockUpSound );
      }
    }


    /// <summary>
    /// Can Be Overriden (But Not By Obstacle).
    /// </summary>
    public virtual void applyForce( double angle, float velocity, float acceleration ) {
      if (velocity == 0f) { return; }

      if (velocity < 0) {
        angle += Math.PI;
        velocity = Math.Abs( velocity );
      }

      m_velocity = Functions.shift( m_velocity, angle, velocity );
      m_acceleration = Functions.shift( Vector2.Zero, angle, acceleration );
    }


    /// <summary>
    /// Bounces the velocity off a surface. It takes the direction of travel (or the facing angle
    /// when not moving), mirrors it to 2*PI minus that angle, measures the arc distance to the
    /// surface normal with a sign set by which side it lies on, then reverses the velocity, rotates
    /// it by that amount and flips its Y.
    /// </summary>
    public void applyPhysicsCollision( float surfaceNormal ) {
      float objectAngle = (float) m_angle;
      if (m_velocity != Vector2.Zero) {
        objectAngle = (float) Functions.getAngle( Vector2.Zero, m_velocity );
      }
      float angle = MathHelper.TwoPi - objectAngle;
      float magnitude = (float) Functions.arcDistance( angle, surfaceNormal );
      if (angle < surfaceNormal) {
        magnitude *= -1f;
      }
      m_velocity = Vector2.Multiply( m_velocity, -1f );
      m_velocity = Functions.rotate( m_velocity, magnitude );
      m_velocity.Y *= -1; // Renormalize
    }


    /// <summary>
    /// Steps motion by one time slice (ticksPerSecond acts as the step multiplier). Horizontal
    /// velocity is slowed along its own direction by 500 x (1 + grip) x step; with grip 0 and a
    /// step of 0.0167 that removes about 8.3 per call, and a slower velocity is zeroed instead of
    /// reversed. Location is not moved here; getPhysicsShift supplies the move.
    /// </summary>
    protected void updatePhysics( float ticksPerSecond ) {
      m_velocity = Vector2.Add( m_velocity, m_acceleration );

      if (m_velocity != Vector2.Zero) {
        Vector2 angle = m_velocity;
        angle.Normalize();
        float grip = (1 + m_grip);
        float speed = 500f * grip * ticksPerSecond;
        Vector2 spd = Vector2.Multiply( angle, speed );
        if (spd.LengthSquared() > m_velocity.LengthSquared()) {
          m_velocity = Vector2.Zero;
        } else {
          m_velocity = Vector2.Subtract( m_velocity, spd );
        }
      }

      // Gravity updates vertical speed before height moves, so a thing starts falling on the same
      // step it passes its peak.
      updateGravity( ticksPerSecond );

      float shift = m_upwardVelocity * ticksPerSecond;
      float onGroundLocation = 0f;
      if (m_thingData != null) {
        onGroundLocation = m_thingData.OffsetZ;
      }

      // Pit falls run six times faster and skip the ground test, so no touchdown fires while
      // falling.
      if (InBottomlessPit) {
        shift *= 6f; // Speed things up when falling into a bottomless pit.
        m_zLocation += shift;
        return;
      }

      // Height only moves while above the ground offset; crossing down to it triggers onTouchdown
      // with the speed at impact.
      if (m_zLocation > onGroundLocation) {
        m_zLocation += shift;
        if (m_zLocation <= onGroundLocation) {
          onTouchdown( m_upwardVelocity );
        }
      }
    }


    /// <summary>
    /// Can Be Overriden.
    /// </summary>
    protected virtual void updateGravity( float ticksPerSecond ) {
      if (IgnoreGravity) {
        return;
      }

      if (!InBottomlessPit && m_zLocation <= 0) {
        return;
      }

      m_upwardVelocity -= 1024f * m_fallSpeedMultiplier * ticksPerSecond;
      float terminalVelocity = -1024f * m_fallSpeedMultiplier
        * Functions.sqr( 2f );
      if (m_thingData != null && m_thingData.TerminalVelocity > 0f) {
        terminalVelocity = -1f * m_thingData.TerminalVelocity;
      }
      if (m_upwardVelocity < terminalVelocity) { // Clamp terminal velocity.
        m_upwardVelocity = terminalVelocity;
      }
    }


    /// <summary>
    /// Exact comparison with 0, so a thing resting at a nonzero OffsetZ does not count as on the
    /// ground here.
    /// </summary>
    protected bool isOnGround() {
      if (InBottomlessPit) { return false; }
      if (m_zLocation == 0) { return true; }
      return false;
    }


    protected bool isAtRest() {
      if (
        m_velocity == Vector2.Zero &&
        m_upwardVelocity == 0
      ) {
        return true;
      }
      return false;
    }


    /// <summary>
    /// Can Be Overridden By Subclasses.
    /// </summary>
    public virtual void onTouchdown( float fallSpeed ) {
      checkBottomlessPit();
      if (InBottomlessPit) { return; }

      m_zLocation = m_thingData != null ? m_thingData.OffsetZ : 0f;
      m_upwardVelocity = 0;

      if (BounceMultiplier > 0.0001f) {
        float bounceForce = Math.Abs( BounceMultiplier * fallSpeed );
        bounceForce += m_thingData.BounceUpwardForce;
        applyUpwardForce( bounceForce );
        m_velocity = Vector2.Zero;
        applyForce( m_angle, m_thingData.BounceSideForce, 0 );
      }

      if (m_thingData != null) {
        setAnimation( m_thingData.TouchdownGraphic ); // Will fall back to default graphic if falling is undefined.
        // NOTE: We play this audio cue ourselves, so we ignore the return parameter of this call.
        if (SpawnTime > 0.01f || this == PlayerManager.getFirstPlayerUnit()) {
          AudioManager.PlayCue3D( m_thingData.TouchdownSound, this );
        }
        PlayerManager.getPlayer().requestPersistentRumble(
          m_thingData.TouchdownRumbleIntensity, m_thingData.TouchdownRumbleDuration
        );
      }

      ScriptManager.onTouchdown( this );
    }


    /// <summary>
    /// Dead and flying things never fall in; otherwise falling starts when no terrain supports the
    /// thing.
    /// </summary>
    public void checkBottomlessPit() {
      if (LifeStatus == LifeStatus.DEAD) { return; }
      if (isFlying()) { return; }

      if (isOverPit()) {
        fallIntoBottomlessPit();
      }
    }


    /// <summary>
    /// Can Be Overridden By SubClasses.
    /// </summary>
    public virtual void fallIntoBottomlessPit() {
      if (InBottomlessPit) { return; }
      InBottomlessPit = true;

      // We need to track the last location the object was at so that visual fx can relocate.
      LastFallLocation = getLocation();
      DrawLayer = DrawLayer.SUBTERRAIN;

      World.addTriggeredGameEvent(
        checkBottomlessPitDeath, fallPenalty
      );
      if (m_thingData != null) {
        AudioManager.PlayCue3D( m_thingData.FallSound, this );
      }
    }


    /// <summary>
    /// Turns true only after the height has dropped below -6000.
    /// </summary>
    public bool checkBottomlessPitDeath() {
      if (m_zLocation < -6000) {
        return true;
      }
      return false;
    }


    /// <summary>
    /// Can Be Overridden By SubClasses.
    /// </summary>
    public virtual void fallPenalty() { }


    private void touchdownRumble() {
      PlayerManager.getPlayer().requestRumble( m_thingData.TouchdownRumbleIntensity );
    }


    /// <summary>
    /// Horizontal move for this step, velocity times the step multiplier; callers apply it, for
    /// example with shiftLocation.
    /// </summary>
    protected Vector2 getPhysicsShift( float ticksPerSecond ) {
      return Vector2.Multiply( m_velocity, ticksPerSecond );
    }


    public Vector2 getVelocity() {
      return m_velocity;
    }


    /// <summary>
    /// Multiplies the grip, so a thing with grip 0 stays at 0 whatever the amount.
    /// </summary>
    public void modifyGrip( float amount ) {
      m_grip *= amount;
    }


    /// <summary>
    /// location should not be adjusted for attachpoints etc.
    /// </summary>
    protected virtual Vector2 getDrawLocation( Vector2 location, float zLocation ) {
      if (!m_useScreenLocation) {
        Vector2 drawLocation = Functions.convertWorldToScreenLocation( ref location );
        if (ShakeOffset != null && !ShakeOffset.isDone()) {
          Vector2 offset = ShakeOffset.Offset;
          drawLocation.X += offset.X;
          drawLocation.Y += offset.Y;
        }
        if (m_thingData != null) {
          drawLocation.X += Scale * Camera.Zoom * m_offset.X;
          drawLocation.Y += Scale * Camera.Zoom * m_offset.Y;
        }
        drawLocation.Y -= Functions.calcZShift( zLocation ) * Camera.Zoom;
        return drawLocation;
      }
      return location;
    }


    /// <summary>
    /// Negated because world angles run counterclockwise (setAngle negates the Y of the direction)
    /// while sprite rotation is applied the other way.
    /// </summary>
    protected float getDrawAngle() {
      return 0f - ((float) m_angle + m_rotation);
    }


    /// <summary>
    /// Scales inversely with camera distance: at a distance equal to DEFAULT_CAMERA_Z the thing's
    /// own scale is used, and higher things closer to the camera draw larger.
    /// </summary>
    protected virtual float getDrawScale( float distanceFromCamera ) {
      return (getScale() * Camera.DEFAULT_CAMERA_Z) / distanceFromCamera;
    }


    public bool hasLineOfSight( Thing target ) {
      return hasLineOfSight( m_location, target, false );
    }


    /// <summary>
    /// Checks only obstacles from the grid within the bounding box of the two points. The target
    /// itself is skipped, vulnerable obstacles are skipped when checkInvulnerableOnly is set, and
    /// sight is blocked by the first obstacle that stops projectiles and whose area the segment
    /// crosses.
    /// </summary>
    public bool hasLineOfSight( Vector2 location, Thing target, bool checkInvulnerableOnly ) {
      Vector2 targetLocation = target.getLocation();
      using (PooledSet<Obstacle> obstacles = GridManager.getObstacles( Functions.getBoundBox( location, targetLocation ) )) {
        foreach (Obstacle obstacle in obstacles) {
          if (obstacle == target) {
          } else if (checkInvulnerableOnly && !obstacle.isInvulnerable()) {
          } else if (obstacle.stopsProjectiles() && Functions.isIntersecting( location, targetLocation, obstacle.getArea() )) {
            return false;
          }
        }
      }
      return true;
    }

    public bool hasLineOfMovement( Vector2 end ) {
      return hasLineOfMovement( m_location, end, null );
    }


    public bool hasLineOfMovement( Thing target ) {
      return hasLineOfMovement( m_location, target.getLocation(), target );
    }


    /// <summary>
    /// Same search as line of sight, but blocked by obstacles that stop units; the ignore argument
    /// lets the target obstacle itself be skipped.
    /// </summary>
    public bool hasLineOfMovement( Vector2 start, Vector2 end, Thing ignore ) {
      using (PooledSet<Obstacle> obstacles = GridManager.getObstacles( Functions.getBoundBox( start, end ) )) {
        foreach (Obstacle obstacle in obstacles) {
          if (obstacle == ignore) { continue; }
          if (obstacle.stopsUnits() && Functions.isIntersecting( start, end, obstacle.getArea() )) {
            return false;
          }
        }
      }

      return true;
    }


    /// <summary>
    /// Can Be Overridden By Subclasses.
    /// If an Animation stops being the way to draw this Thing,
    /// this function should be changed to only use Graphic textures.
    /// </summary>
    public virtual bool isOnCamera() {
      if (m_animation != null) {
        return m_animation.isOnCamera();
      }
      return Camera.intersectsDrawArea( getTextureArea() );
    }


    /// <summary>
    /// Appends without checking for duplicates.
    /// </summary>
    public void addGridSquare( Point gridSquare ) {
      m_gridSquares.Add( gridSquare );
    }


    protected virtual void clearGridRecord() { }


    /// <summary>
    /// Origin defaults to the texture center: 64x32 gives (32,16). A nonzero OriginX or OriginY
    /// from the data replaces that axis, so (32,28) with OriginY 28. An explicit origin of 0 cannot
    /// be configured.
    /// </summary>
    public void setTexture( TextureHandle texture ) {
      m_texture = texture;
      if (m_texture.IsNull) {
        m_origin = Vector2.Zero;
        return;
      }
      m_origin = Functions.getCenter( m_texture );
      if (m_thingData != null) {
        if (m_thingData.OriginX != 0) {
          m_origin.X = m_thingData.OriginX;
        }
        if (m_thingData.OriginY != 0) {
          m_origin.Y = m_thingData.OriginY;
        }
      }
    }


    /// <summary>
    /// Can Be Overridden By Subclasses.
    /// </summary>
    protected virtual void setLocation( Vector2 destination ) {
      m_location = destination;
      m_geometry.setLocation( destination );
      if (m_thingData != null && m_thingData.Size == Point.Zero) {
        m_rectangle = m_geometry.getPolygonBoundBox();
      } else if (
        m_thingData != null && m_thingData.UpperLeftOffset != Point.Zero &&
        m_texture.IsNull
      ) {
        Vector2 pos = destination;
        pos.X += m_offset.X;
        pos.Y += m_offset.Y;
        m_rectangle = Functions.center( m_rectangle, pos );
      } else {
        m_rectangle = Functions.center( m_rectangle, destination );
      }
      updateHeightScore();
    }


    /// <summary>
    /// Starts from getLocation, which for an attached thing is the parent's position plus the
    /// attach offset.
    /// </summary>
    public void shiftLocation( Vector2 shift ) {
      Vector2 oldLoc = getLocation();
      Vector2 newLoc = Vector2.Add( oldLoc, shift );
      setLocation( newLoc );
    }


    /// <summary>
    /// Sets height directly, clamped to at least 0, and cancels vertical speed.
    /// </summary>
    public void fly( float amount ) {
      m_zLocation += amount;
      m_zLocation = Functions.clamp( m_zLocation, 0, 9999999f );
      m_lastFlyTime = World.getElapsedTime();
      m_upwardVelocity = 0f;
    }


    public Thing getAttachedTo() {
      return m_attachedTo;
    }


    /// <summary>
    /// Follows the attachment chain recursively, so nested attachments add up their offsets.
    /// </summary>
    public Vector2 getLocation() {
      if (m_attachedTo != null) {
        return Vector2.Add( m_attachedTo.getLocation(), m_attachOffset );
      }
      return m_location;
    }


    /// <summary>
    /// Can Be Overriden.
    /// </summary>
    public virtual float getZLocation() {
      if (m_attachedTo != null) {
        return m_attachedTo.getZLocation() + AttachOffsetZ;
      }
      return m_zLocation;
    }


    /// <summary>
    /// Straight-line distance from the camera: sqrt((Camera.Height - z)^2 + Camera.Projection^2).
    /// With height 1000, z 0 and projection 0 this is 1000.
    /// </summary>
    public float getDistanceFromCamera( float zLocation ) {
      return (float) Math.Sqrt(
        Functions.sqr( Camera.Height - zLocation ) +
        Functions.sqr( Camera.Projection )
      );
    }


    /// <summary>
    /// Can Be Overriden.
    /// </summary>
    public virtual string getName() {
      return m_name;
    }


    /// <summary>
    /// A help text id on the map placement takes priority over the name.
    /// </summary>
    public string getDisplayName() {
      if (m_mapThing != null && !string.IsNullOrEmpty( m_mapThing.HelpTextId )) {
        return GameDataManager.getDisplayName( m_mapThing.HelpTextId );
      }
      return GameDataManager.getDisplayName( getName() );
    }


    public virtual string getTextDataID() {
      return getName();
    }


    /// <summary>
    /// Can Be Overriden.
    /// </summary>
    public virtual void setAngle( double angle ) {
      // If this object was ungeometryish clamped, we would never be able to set it to exactly 0 or PI.
      if (m_thingData != null) {
        if (m_thingData.RotateGeometry) {
          double shift = m_angle - angle;
          m_geometry.rotate( shift );
        } else if (m_thingData.MirrorGeometry) {
          bool goingLeft = Functions.isLeft( m_angle );
          bool currentlyLeft = Functions.isLeft( angle );
          if (goingLeft != currentlyLeft) {
            m_geometry.flipHorizontal();
          }
        }
      }
      m_angle = Functions.clampAngle( angle );
      m_direction = new Vector2( (float) Math.Cos( m_angle ), -(float) Math.Sin( m_angle ) );
      updateHeightScore();
    }
    
    
    public double getAngle() {
      return m_angle;
    }


    public float getScale() {
      return m_scale;
    }


    public virtual Rectangle getArea() {
      return m_rectangle;
    }


    /// <summary>
    /// Same width and height as the current rectangle, placed at another location.
    /// </summary>
    public Rectangle getArea( Vector2 location ) {
      return Functions.getRectangle( location, new Point( m_rectangle.Width, m_rectangle.Height ) );
    }


    /// <summary>
    /// Fills Size from the texture when it is zero, then scales by the per-thing scale (only with
    /// ThingData) and the map scale: Size 40x20 with 1.5 and 2 gives 120x60. Size itself stays
    /// unscaled.
    /// </summary>
    public Rectangle setupArea( Vector2 location ) {
      if (Size == Point.Zero && !m_texture.IsNull) {
        Size.X = m_texture.Width;
        Size.Y = m_texture.Height;
      }
      Point pSize = Size;
      if (m_thingData != null) {
        pSize.X = (int) (pSize.X * m_thingScale);
        pSize.Y = (int) (pSize.Y * m_thingScale);
      }
      if (m_mapThing != null) {
        pSize.X = (int) (pSize.X * m_mapThing.Scale);
        pSize.Y = (int) (pSize.Y * m_mapThing.Scale);
      }

      return Functions.getRectangle( location, pSize );
    }


    /// <summary>
    /// Changes depending on the texture, the zlocation, and the scale.
    /// </summary> 
    public Rectangle getTextureArea() {
      if (m_texture.IsNull) { return Rectangle.Empty; }

      float zLocation = getZLocation();
      float distanceFromCamera = getDistanceFromCamera( zLocation );
      Vector2 location = getLocation();
      Vector2 drawLocation = getDrawLocation( location, zLocation );
      float scale = getDrawScale( distanceFromCamera );
      Point size;
      size.X = (int) (m_texture.Width * scale);
      size.Y = (int) (m_texture.Height * scale);

      Rectangle rectangle;
      Functions.getRectangle( ref drawLocation, ref size, out rectangle );
      return rectangle;
    }


    public Area getGeometry() {
      return m_geometry;
    }


    public bool isLocationValid() {
      return isLocationValid( getLocation() );
    }


    /// <summary>
    /// Can Be Overriden.
    /// </summary>
    public virtual bool isLocationValid( Vector2 location ) {
      return true;
    }


    /// <summary>
    /// Can Be Overriden.
    /// </summary>
    public virtual bool isLocationValid( Vector2 location, GridManager.CheckType terrainCheckType ) {
      return true;
    }


    /// <summary>
    /// Intended to be called multiple times on update.
    /// Does not guarantee that a new location has been found.
    /// </summary>
    public bool attemptForceToValidLocation() {
      float maxDistance = RandomMath.RandomFloat( 10f, 10f * (1 + m_forceToValidLocationAttempts) );
      double angle = RandomMath.RandomDouble( Math.PI * 2 );
      Vector2 destination = Functions.shift( getLocation(), angle, maxDistance );
      if (isLocationValid( destination )) {
        setLocation( destination );
        m_forceToValidLocationAttempts = 0;
        return true;
      }

      m_forceToValidLocationAttempts++;
      return false;
    }


    public bool forceToValidLocation() {
      return forceToValidLocation( 60, false );
    }


    public bool forceToValidIsometricGridCenter() {
      return forceToValidLocation( 60, true );
    }


    public bool forceToValidIsometricGridCenter( int maxAttempts ) {
      return forceToValidLocation( maxAttempts, true );
    }


    /// <summary>
    /// Tries random points around the current location with radius growing each attempt, from 32 up
    /// to 32 x (1 + i); the default 60 attempts reach 1920. Each point can be snapped to an
    /// isometric grid center and must pass the point-in-polygon check. On failure the location is
    /// left unchanged.
    /// </summary>
    public bool forceToValidLocation( int maxAttempts, bool isoCenterOnly ) {
      for (int i = 0; i < maxAttempts; i++) {
        float maxDistance = RandomMath.RandomFloat( 32f, 32f * (1 + i) );
        double angle = RandomMath.RandomDouble( Math.PI * 2 );
        Vector2 destination = Functions.shift( getLocation(), angle, maxDistance );
        if (isoCenterOnly) {
          destination = Functions.snapToIsometricGridCenter( destination );
        }
        if (isLocationValid( destination, GridManager.CheckType.POINT_IN_POLY )) {
          setLocation( destination );
          return true;
        }
      }

      return false;
    }


    /// <summary>
    /// Moves to the center of the closest walkable tile polygon found by the grid search.
    /// </summary>
    public bool forceToValidTerrainTileCenter( int maxAttempts ) {
      TerrainTile closestTile = GridManager.getClosestWalkableTerrainTile( getLocation(), maxAttempts );
      if (closestTile != null) {
        Vector2 tileLocation = closestTile.getGeometry().getPolygon().Center;
        setLocation( tileLocation );
        return true;
      }
      return false;
    }


    /// <summary>
    /// Only a thing on or below the ground and not rising can be over a pit.
    /// </summary>
    protected virtual bool isOverPit() {
      if (m_zLocation > 0) { return false; }
      if (m_upwardVelocity > 0) { return false; }
      return !isOverTerrain();
    }


    public bool isOverTerrain() {
      return getSupportingTile() != null;
    }


    /// <summary>
    /// Runs a terrain-only collision test with the bounding box and polygon; both pooled parameter
    /// and result objects are released by the using blocks. Returns null when the result is not on
    /// solid ground.
    /// </summary>
    public TerrainTile getSupportingTile() {
      using (GridManager.CollisionParameters parameters = GridManager.CollisionParameters.create()) {
        parameters.BoundBox = getArea();
        parameters.Polygon = getGeometry().getPolygon();
        parameters.CheckUnits = false;
        parameters.CheckObstacles = false;
        parameters.CheckTerrain = true;
        parameters.TerrainCheck = GridManager.CheckType.BOUNDING;

        using (GridManager.CollisionResult result = GridManager.detectCollisions( parameters )) {
          if (result.OnSolidGround) {
            return result.SupportingTile;
          }
        }
      }

      return null;
    }


    public virtual TextureHandle getTexture() {
      return m_texture;
    }


    /// <summary>
    /// Hidden either at runtime through Visible or permanently through the data's Invisible flag.
    /// </summary>
    public bool isVisible() {
      if (!Visible) { return false; }
      if (m_thingData != null && m_thingData.Invisible) { return false; }
      return true;
    }


    /// <summary>
    /// Replaces any current flasher, disposing it first. The rate is divided by 30, so 2 cycles per
    /// second becomes 0.0667.
    /// </summary>
    public void flash( Color color, float cyclesPerSecond ) {
      if (m_flasher != null) m_flasher.Dispose();
      m_flasher = FlasherFactory.create( color );
      m_flasher.setModulationRate( cyclesPerSecond / 30f );
    }


    public void flash( Color color, GUIFlasher.Type type, float cyclesPerSecond ) {
      if (m_flasher != null) m_flasher.Dispose();
      m_flasher = FlasherFactory.create( color, type );
      m_flasher.setModulationRate( cyclesPerSecond / 30f );
    }


    public void setFlashRange( float min, float max ) {
      if (m_flasher != null) {
        m_flasher.setRange( min, max );
      }
    }


    /// <summary>
    /// Like flash, but the flasher is given a duration after which it expires.
    /// </summary>
    public void flashForDuration( Color color, float cyclesPerSecond, float seconds ) {
      if (m_flasher != null) m_flasher.Dispose();
      m_flasher = FlasherFactory.create( color );
      m_flasher.setDuration( seconds );
      m_flasher.setModulationRate( cyclesPerSecond / 30f );
    }


    public bool isFlashing() {
      if (m_flasher != null && !m_flasher.hasExpired()) {
        return true;
      }
      return false;
    }


    /// <summary>
    /// Also clears any flashing the animation carries, since animations draw with their own
    /// flasher.
    /// </summary>
    public void stopFlashing() {
      if (m_flasher != null) m_flasher.Dispose();
      m_flasher = null;

      if (m_animation != null) {
        m_animation.stopFlashing();
      }
    }
    

    /// <summary>
    /// Each call replaces the effect object; the old one is simply dropped.
    /// </summary>
    public void refract( float rate, float amount ) {
      m_refracter = new Refracter( rate, amount );
    }


    public void stopRefracting() {
      m_refracter = null;
    }


    public virtual void dissolve( float duration ) {
      m_dissolver = new Dissolver( duration );
    }


    /// <summary>
    /// Same effect type as dissolve with the second argument set, used for the reverse direction.
    /// </summary>
    public void solidify( float duration ) {
      m_dissolver = new Dissolver( duration, true );
    }


    private TransitionHelper Desaturate { get; set; }
    /// <summary>
    /// Starts a transition and a persistent world event: updateDesaturate copies the transition
    /// value onto the drawable each time, and isFullyDesaturated is the stop condition.
    /// </summary>
    public void desaturate() {
      Desaturate = new TransitionHelper( 0.75f, 1f, 1f );
      World.addPersistentGameEvent( updateDesaturate, isFullyDesaturated );
    }


    private void updateDesaturate() {
      m_drawable.Desaturation = Desaturate.getCurrentValue();
    }


    private bool isFullyDesaturated() {
      return m_drawable.Desaturation <= 0;
    }


    /// <summary>
    /// Can Be Overridden By Subclasses.
    /// </summary>
    public virtual bool isLivingThing() {
      return false;
    }


    /// <summary>
    /// Can Be Overridden By Subclasses.
    /// </summary>
    public virtual bool isUnit() {
      return false;
    }


    /// <summary>
    /// Can Be Overridden By Subclasses.
    /// </summary>
    public virtual bool isObstacle() {
      return false;
    }


    public MapThing getMapThing() {
      return m_mapThing;
    }


    /// <summary>
    /// Map-placed things use the map ID; spawned ones use the dynamic ID, -1 unless a subclass
    /// assigns one.
    /// </summary>
    public int getID() {
      if (m_mapThing != null) {
        return m_mapThing.getID();
      }
      return m_dynamicId;
    }


    public void activate() {
      if (m_mapThing != null) {
        m_mapThing.m_active = true;
      }
    }


    /// <summary>
    /// Dead things are never useable, whatever their interaction says.
    /// </summary>
    public virtual bool isUseable() {
      if (LifeStatus == LifeStatus.DEAD) { return false; }
      return Interaction != null;
    }


    public virtual bool isUseableBy( Unit unit ) {
      if (!isUseable()) { return false; }
      return Interaction.isUseableBy( unit );
    }
    

    public void onUseable() {
      if (Interaction != null) {
        Interaction.onUseable();
      }
    }


    public void onUnuseable() {
      if (Interaction != null) {
        Interaction.onUnuseable();
      }
    }


    /// <summary>
    /// Can Be Overidden By SubClasses - Generally To Send Network Messages.
    /// </summary>
    public virtual void onUsed( Unit user ) {
      if (Interaction == null) { return; }

      if (Interaction.Data.ConfirmStringId != null) {
        Interaction.confirmUse( user );
      } else {
        Interaction.use( user );
      }
    }

    /// <summary>
    /// Can Be Overriden By Subclasses.
    /// </summary>
    public virtual void destroy() {
      LifeStatus = LifeStatus.DEAD;
    }


    /// <summary>
    /// Can Be Overriden By Subclasses.
    /// </summary>
    public virtual void delete() {
      LifeStatus = LifeStatus.DEAD;
    }


    /// <summary>
    /// Handles First Tick Initialization
    /// </summary>
    public virtual void onWorldStart() {
      m_ghostUntilTime = -1f;
      m_lastGhostTime = 0f;
      m_velocity = Vector2.Zero;
      m_acceleration = Vector2.Zero;
      m_simpleAceleration = 0f;
      m_upwardVelocity = 0f;
      m_lastFlyTime = 0f;

      if (m_zLocation < 0f) {
        m_zLocation = 0f;
      }

      InBottomlessPit = false;
      IgnoreGravity = false;
      stopFlashing();
      SpawnTime = 0f;
    }


    public void onConversationComplete() {
      if (Interaction != null) {
        Interaction.onConversationComplete();
      }
    }


    public void checkNextConversation() {
      if (Interaction != null) {
        Interaction.checkNextConversation();
      }
    }


    public void useScreenLocation() {
      m_useScreenLocation = true;
    }


    public void useWorldLocation() {
      m_useScreenLocation = false;
    }


    /// <summary>
    /// Uses the configured distance when positive, otherwise max(125, width / 1.2): width 300 gives
    /// 250, width 90 gives 125.
    /// </summary>
    public float getUseDistance() {
      if (Interaction == null) { return 0f; }
      if (Interaction.Data.Distance > 0f) {
        return Interaction.Data.Distance;
      }
      return Math.Max( 125f, getArea().Width / 1.2f );
    }


    /// <summary>
    /// The X offset is negated once for a horizontal sprite flip and once for animation mirroring,
    /// so the two together cancel: OffsetX 20 with both stays 20. The Y offset follows only the
    /// vertical flip.
    /// </summary>
    public Vector2 getUseLocation() {
      if (Interaction == null) { return getLocation(); }
      float xShift = Interaction.Data.OffsetX;
      if (((int) m_spriteEffects & (int) SpriteEffects.FlipHorizontally) == (int) SpriteEffects.FlipHorizontally) {
        xShift *= -1;
      }
      if (shouldMirror()) {
        xShift *= -1;
      }

      float yShift = Interaction.Data.OffsetY;
      if (((int) m_spriteEffects & (int) SpriteEffects.FlipVertically) == (int) SpriteEffects.FlipVertically) {
        yShift *= -1;
      }

      return getLocation() + new Vector2( xShift, yShift );
    }


    /// <summary>
    /// DEPRECATED: Will Be Removed
    /// Outside events should use the version of updatePhysics that takes a ticksPerSecond parameter.
    /// </summary>
    protected void updatePhysics() {
      updatePhysics( World.getTicksPerSecond() );
    }


    protected void updateShake() {
      updateShake( World.getTicksPerSecond() );
    }


    /// <summary>
    /// Can Be Overriden By SubClasses.
    /// </summary>
    public virtual void onAnimationAttached( Animation anim ) {
    }


    /// <summary>
    /// Callbacks for persistent events started by the SetRed, SetGreen and SetBlue script actions;
    /// each writes the transition's current value into one color channel.
    /// </summary>
    private void updateRedTransitionInternal() {
      m_color = Functions.setRed( m_color, m_redTransition.getCurrentValue() );
    }


    private void updateBlueTransitionInternal() {
      m_color = Functions.setBlue( m_color, m_blueTransition.getCurrentValue() );
    }


    private void updateGreenTransitionInternal() {
      m_color = Functions.setGreen( m_color, m_greenTransition.getCurrentValue() );
    }


    /// <summary>
    /// Driven by the world after World.addOpacityUpdate; returns true once the transition is done.
    /// </summary>
    public bool updateOpacity() {
      m_color = Functions.setOpacity( m_color, m_opacityTransition.getCurrentValue() );
      return (m_opacityTransition.isDone());
    }


    /// <summary>
    /// Applies a script action to this thing. Actions handled by subclasses fall through the final
    /// group and do nothing here.
    /// </summary>
    public virtual void runScriptAction( ScriptAction script ) {
      switch (script.m_action) {
        case ScriptAction.Action.Destroy:
          destroy();
          break;
        case ScriptAction.Action.Delete:
          delete();
          break;
        case ScriptAction.Action.PlayAnimation:
          string animName = script.TargetNames[0];
          setAnimation( animName );
          break;
        case ScriptAction.Action.AdjustZLocation:
          // The Distance is relative: a z of 10 with Distance 30 moves to 40 over Duration,
          // through a persistent event that stops once adjustZLocation's transition is done.
          float zTarget = m_zLocation + script.Distance;
          m_adjustZ = new TransitionHelper( m_zLocation, zTarget, script.Duration );
          World.addPersistentGameEvent( adjustZLocation, doneAdjustingZLocation );
          break;
        case ScriptAction.Action.SetScale:
          Scale = script.Fraction;
          break;
        case ScriptAction.Action.SetRed:
          // A zero duration sets the channel at once; otherwise it fades from the current channel
          // value (as a fraction of 255) to Fraction.
          if (script.Duration == 0f) {
            m_color = Functions.setRed( m_color, script.Fraction );
            break;
          }
          m_redTransition = new TransitionHelper( m_color.R / 255f, script.Fraction, script.Duration );
          World.addPersistentGameEvent( updateRedTransition, m_redTransition.isDone );
          break;
        case ScriptAction.Action.SetGreen:
          if (script.Duration == 0f) {
            m_color = Functions.setGreen( m_color, script.Fraction );
            break;
          }
          m_greenTransition = new TransitionHelper( m_color.G / 255f, script.Fraction, script.Duration );
          World.addPersistentGameEvent( updateGreenTransition, m_greenTransition.IsDone );
          break;
        case ScriptAction.Action.SetBlue:
          if (script.Duration == 0f) {
            m_color = Functions.setBlue( m_color, script.Fraction );
            break;
          }
          m_blueTransition = new TransitionHelper( m_color.B / 255f, script.Fraction, script.Duration );
          World.addPersistentGameEvent( updateBlueTransition, m_blueTransition.IsDone );
          break;
        case ScriptAction.Action.SetOpacity:
          if (script.Duration == 0f) {
            m_color = Functions.setOpacity( m_color, script.Fraction );
            break;
          }
          // The existing opacity transition is reused so the world's opacity update keeps working
          // with one object.
          if (m_opacityTransition != null) {
            m_opacityTransition.reset( m_color.A / 255f, script.Fraction, script.Duration );
          } else {
            m_opacityTransition = new TransitionHelper( m_color.A / 255f, script.Fraction, script.Duration );
          }
          World.addOpacityUpdate( this );
          break;
        case ScriptAction.Action.Flash:
          // Zero duration flashes until stopped; otherwise the flash expires after Duration. Both
          // use the standard flash range.
          if (script.Duration == 0f) {
            flash( Color.White, script.Speed );
            setFlashRange( FENRELIX.Code.GUI.GUIConstants.STANDARD_FLASH_LOW, FENRELIX.Code.GUI.GUIConstants.STANDARD_FLASH_HIGH );
          } else {
            flashForDuration( Color.White, script.Speed, script.Duration );
            setFlashRange( FENRELIX.Code.GUI.GUIConstants.STANDARD_FLASH_LOW, FENRELIX.Code.GUI.GUIConstants.STANDARD_FLASH_HIGH );
          }
          break;
        case ScriptAction.Action.StopFlashing:
          stopFlashing();
          break;
        case ScriptAction.Action.Shake:
          OffsetHelper shake = OffsetHelper.create( script.Distance, script.Speed );
          shake.setHorizontal();
          shake.setDuration( script.Duration );
          // Animated things shake through their animation; otherwise the own shake offset is
          // updated by a persistent event until isNotShaking returns true.
          if (m_animation != null) {
            m_animation.setShakeOffset( shake );
          } else {
            ShakeOffset = shake;
            World.addPersistentGameEvent( updateShake, isNotShaking );
          }
          break;
        case ScriptAction.Action.UseableOn:
          if (Interaction != null) {
            Interaction.Enabled = true;
          }
          break;
        case ScriptAction.Action.UseableOff:
          if (Interaction != null) {
            Interaction.Enabled = false;
          }
          break;
        case ScriptAction.Action.ToggleUseable:
          if (Interaction != null) {
            Interaction.Enabled = !Interaction.Enabled;
          }
          break;
        case ScriptAction.Action.ToggleFlying:
          // Sets flying to BoolValue rather than toggling it, then rechecks the pit so a thing
          // that stops flying over a pit falls in.
          if (m_mapThing != null) {
            m_mapThing.Flying = script.BoolValue;
            checkBottomlessPit();
          }
          break;
        case ScriptAction.Action.AddToGroup:
          addToGroup( script.TargetNames[0] );
          break;
        case ScriptAction.Action.RemoveFromGroup:
          removeFromGroup( script.TargetNames[0] );
          break;
        case ScriptAction.Action.SetHelpTextId:
          if (m_mapThing != null) {
            m_mapThing.HelpTextId = script.TargetNames[0];
          }
          break;
        case ScriptAction.Action.SetInvulnerable:
        case ScriptAction.Action.SetVulnerable:
        case ScriptAction.Action.SetGoalAngle:
        case ScriptAction.Action.AngleTowardTarget:
        case ScriptAction.Action.SetTargetable:
        case ScriptAction.Action.SetUntargetable:
        case ScriptAction.Action.ApplyForce:
        case ScriptAction.Action.ApplyUpwardForce:
        default:
          break;
      }
    }


    /// <summary>
    /// Persistent-event pair for AdjustZLocation: one writes the transition value into z, the other
    /// clears the transition and ends the event once done.
    /// </summary>
    private void adjustZLocation() {
      if (m_adjustZ != null) {
        m_zLocation = m_adjustZ.getCurrentValue();
      }
    }

    private bool doneAdjustingZLocation() {
      if (m_adjustZ == null || m_adjustZ.isDone()) {
        m_adjustZ = null;
        return true;
      }
      return false;
    }


    public virtual string getFirstGroupName() {
      if (m_mapThing != null) {
        return m_mapThing.getFirstGroupName();
      }
      return null;
    }


    public virtual List<string> getGroupNames() {
      if (m_mapThing != null) {
        return m_mapThing.getGroupNames();
      }
      return null;
    }


    public virtual bool hasGroupName( string name ) {
      if (m_mapThing != null) {
        return m_mapThing.hasGroupName( name );
      }
      return false;
    }


    /// <summary>
    /// True when any listed name matches; null or empty lists give false.
    /// </summary>
    public virtual bool hasGroupName( List<string> names ) {
      if (names == null) {
        return false;
      }
      foreach (string name in names) {
        if (hasGroupName( name )) {
          return true;
        }
      }
      return false;
    }


    public virtual void addToGroup( string groupName ) {
      if (m_mapThing != null) {
        m_mapThing.addToGroup( groupName );
      }
    }


    public virtual void removeFromGroup( string groupName ) {
      if (m_mapThing != null) {
        m_mapThing.removeFromGroup( groupName );
      }
    }


    /// <summary>
    /// Can Be Overridden By Subclasses.
    /// </summary>
    public virtual bool isFlying() {
      if (m_thingData != null && m_thingData.Flying) {
        return true;
      }
      if (m_mapThing != null && m_mapThing.Flying) {
        return true;
      }
      return false;
    }


    public Map getMap() {
      return m_map;
    }


    /// <summary>
    /// The optional validity check uses the virtual isLocationValid; after moving, the pit check
    /// runs so teleporting onto a pit starts a fall.
    /// </summary>
    public virtual bool teleportTo( Vector2 destination, bool requireValidDestination ) {
      if (requireValidDestination && !isLocationValid( destination )) {
        return false;
      }

      setLocation( destination );
      checkBottomlessPit();
      return true;
    }


    public virtual void moveTo( Vector2 destination, float duration ) { }


    public virtual void stop() { }


    /// <summary>
    /// Releases in order: useable registration, the world's record of the thing, the animation, the
    /// geometry, the light (not in the editor), the flasher, the shake helper and any pending
    /// opacity update.
    /// </summary>
    protected virtual void Dispose( bool disposing ) {
      if (IsDisposed) { return; }

      if (Interaction != null) {
        ThingManager.removeUseable( this );
        Interaction = null;
      }

      World.onDeleted( this );

      if (m_animation != null) {
        m_animation.onFinish();
        AnimationManager.releaseCustom( m_animation );
        m_animation = null;
      }

      m_geometry.Dispose();

      if (!World.IN_EDITOR) {
        App.getLightComponent().removeLight( m_light );
        m_light = null;
      }

      // Disposed Members
      if (m_flasher != null) {
        m_flasher.Dispose();
        m_flasher = null;
      }

      setShakeOffset( null );

      World.removeOpacityUpdate( this );
    }


    /// <summary>
    /// IsDisposed is set only after Dispose(bool) finishes, and both check it, so a second call
    /// does nothing.
    /// </summary>
    public void Dispose() {
      if (IsDisposed) { return; }
      Dispose( true );
      IsDisposed = true;
      GC.SuppressFinalize( this );
    }


    /// <summary>
    /// The low part of the score is the polygon's highest-side Y, or the rectangle bottom when
    /// there is no polygon, in which case height is added at read time. The rectangle X is ORed
    /// into the upper 32 bits: X 100 and bottom 250 give (100 &lt;&lt; 32) | 250. The scale score
    /// is Scale x 1000 plus the map's sort modifier, so Scale 1.5 gives 1500.
    /// </summary>
    protected void updateHeightScore() {
      Polygon polygon = m_geometry.getPolygon();
      if (polygon != null) {
        m_heightScore = (long) polygon.highestSideYValue();
        m_zToHeight = false;
      } else {
        m_heightScore = m_rectangle.Bottom;
        m_zToHeight = true;
      }
      // The upper 32 bits are always the x coordinate.
      // This resolves for height matching ties by going
      // from score 0 to score 2147483647.
      m_heightScore |= (long) m_rectangle.X << 32;

      m_scaleScore = (int) (Scale * 1000);
      if (m_mapThing != null) {
        m_scaleScore += m_mapThing.SortModifier;
      }
    }


    /// <summary>
    /// Rectangle-based scores add height divided by 8: a z of 40 adds 5.
    /// </summary>
    public long getHeightScore() {
      if (!m_zToHeight) {
        return m_heightScore;
      } else {
        return m_heightScore + ((int) getZLocation() >> 3);
      }
    }


    public int getScaleScore() {
      return m_scaleScore;
    }


    public sealed override int GetHashCode() {
      return m_hashCode;
    }


    /// <summary>
    /// Disposes the previous helper before storing the new one; used by the ShakeOffset property,
    /// defaults and Dispose.
    /// </summary>
    private void setShakeOffset( OffsetHelper offsetHelper ) {
      if (m_shakeOffset != null) {
        m_shakeOffset.Dispose();
      }
      m_shakeOffset = offsetHelper;
    }
  }
}
