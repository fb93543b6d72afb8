/*
 * Defines a map obstacle that moves, takes damage, dissolves and draws itself. The obstacle is
 * pooled: firstInit builds its Data and fade helper once, defaults clears its per-instance state,
 * and init(data, …) fills it for a new placement before ObstacleManager calls onAdded. Every
 * change of position goes through setLocation, which moves the collision polygon, carries the
 * bounding rectangle's fractional drift and re-registers the obstacle in the grid. Several events
 * (touchdown, dissolve, pit fall, attached animations, on-screen draws) push the obstacle into the
 * manager's update set, and doneUpdating decides when it may leave that set again.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using FENRELIX.Code;
using FENRELIX.Code.Helpers;
using FENRELIX.Code.DataStructures;
using FENRELIX.Code.Players;

namespace FENRELIX.Code.Things
{
    public class Obstacle : LivingThing
    {        
        /// <summary>
        /// Time taken from World.getElapsedTime when init runs; -1 until then.
        /// </summary>
        protected float         m_createdTime       = -1;
        /// <summary>
        /// Preset-move state filled by doPresetMove and read each tick by updatePreseMove and
        /// getPresetMoveFraction.
        /// </summary>
        protected float         m_presetMoveStartTime    = -1;
        protected Vector2       m_presetMoveStartLocation = Vector2.Zero;
        protected bool          m_presetMoveReverse = false;

        public ObstacleData     Data                { get;      protected set; }
        public bool             AlwaysUpdate        { get;      protected set; }

        /// <summary>
        /// Fractional part of past moves that the integer bounding rectangle has not yet absorbed;
        /// see setLocation.
        /// </summary>
        private Vector2         m_rectangleError    = Vector2.Zero;
        /// <summary>
        /// Opacity multiplier eased toward 0.5 while the obstacle hides the player and toward 1
        /// otherwise.
        /// </summary>
        protected TransitionHelper ObscureFade;

        /// <summary>
        /// Per-axis tweens driving a moveTo; both null means no scripted move is running.
        /// </summary>
        private TransitionHelper    MoverX          { get;      set; }
        private TransitionHelper    MoverY          { get;      set; }

        public Obstacle()
        {            
        }
        
        protected override void firstInit()
        {
            base.firstInit();

            // Data is created here once and later only filled by Copy in init, so a reused
            // obstacle keeps the same ObstacleData instance.
            Data        = new ObstacleData("");
            ObscureFade = new TransitionHelper        (1f, 1f, .01f);
        }

        public void init( ObstacleData data, MapThing mapThing, Vector2 location, Map map )
        {
            Data.Copy( data );            
            init( location, data.m_thingData, mapThing, map );

            m_createdTime = World.getElapsedTime();

            // Animation and life are set up before needsUpdate runs, because it reads
            // m_animationData and m_lifeData.
            setupAnimation      ( Data.m_thingData );
            initLife            ( Data.m_lifeData );

            m_reflecting  = Data.Reflection;
            // Obstacles that need per-frame updates are put straight into the UPDATE set by
            // ObstacleManager.add and never report doneUpdating.
            AlwaysUpdate  = needsUpdate();
        }

        protected override void defaults()
        {
            // Returns every Obstacle-specific field to its starting value, with the fade back at
            // full opacity.
            base.defaults();

            m_createdTime           = -1;
            m_presetMoveStartTime   = -1;
            m_presetMoveStartLocation = Vector2.Zero;
            m_presetMoveReverse     = false;
            AlwaysUpdate            = false;
            m_rectangleError        = Vector2.Zero;
            ObscureFade.reset         (1f,1f, 0f);
        }

        protected override void init()
        {
            // The geometry is built first, then widened to cover the whole preset-move path.
            // setLocation with the unchanged location shifts nothing, but it refreshes the height
            // score and grid registration for the new geometry.
            setupGeometry       ();
            expandPresetMoveGeo ();
            setLocation         ( m_location );
        }

        public void onAdded()
        {            
            // Called by ObstacleManager.add after the obstacle is in its sets.
            init();
            setupHealthDecals();

            // A fall-in obstacle starts 1000 units up with a downward velocity, so it has to be in
            // the update set for physics to bring it down; onTouchdown then handles the landing.
            if ( m_mapThing != null && m_mapThing.FallIn )
            {
                m_upwardVelocity        = -2800;
                m_zLocation             = 1000;

                ObstacleManager.addUpate( this );

                AnimationManager.create( "ObstacleFallInShadow", getLocation(), 0 );
            }
            else
            {
                solidify( 1 );
            }
        }

        private void expandPresetMoveGeo()
        {
            // Does nothing unless the obstacle has a preset move.
            if ( Data.PresetMoveDistance <= 0 ) { return; }

            // We have to use the preset move angle in Bastion's coordinate space,
            // not our own.
            float angle = Data.PresetMoveAngle;
            // Mirrors the angle across the vertical axis for a flipped map thing. For an angle a
            // in [0, π) the steps reduce to π − a; for example, π/4 gives remains π/4, hyp 3π/2,
            // remains −π/2, so the angle becomes 3π/4.
            if ( m_mapThing != null && m_mapThing.m_flipHorizontal )
            {
                float remains = (float)( angle % Math.PI );
                float hyp = (float)( Math.PI - remains ) * 2;
                remains   = (float)( Math.PI - hyp );
                angle  -= remains;
            }

            // This is in screen-space, so flip the y-shift.            
            Vector2 move = new Vector2( (float)Math.Cos(angle), -(float)Math.Sin(angle) );

            // To do the preset move properly, we need to know the area our polygon will 
            // be traversing.  To get this area, we duplicate our geometry, translate it
            // by has our preset move value, and then find the convex hull of the union
            // of the two sets of polygon points.  This gets us a polygon volume that
            // we need to add our grid squares to during loading.
            Polygon poly1 = m_geometry.getPolygon();
            using ( Polygon poly2 = poly1.clone() )
            {
                // For example, a 10×10 square moved 30 units along angle 0 yields a hull 40 wide
                // and 10 high covering start, end and everything between.
                poly2.Offset( move * Data.PresetMoveDistance );

                List<Polygon> polys = new List<Polygon>();
                polys.Add( poly1 );
                polys.Add( poly2 );

                using ( Polygon result = Polygon.polyConvexHull( polys ) )
                {
                    // Replace our geomotery with one matching the larger geometry we just
                    // created.
                    m_geometry.Dispose();
                    m_geometry                      = Area.create( this );
                    m_geometry.setLocation          ( m_location );
                    
                    foreach ( Vector2 point in result.Points )
                    {
                        m_geometry.addPoint( point );
                    }                                        
                }
            }

            // Since we changed our geometry, we need to update the rectangle
            m_rectangle     = m_geometry.getPolygonBoundBox();

            // This also needs to default back to zero so others won't
            // think we need to calculate it later on.
            updateHeightScore();
        }

        /// <summary>
        /// On landing, a short vertical shake is added and the thing data's touchdown effect is
        /// played, except in a bottomless pit.
        /// </summary>
        public override void onTouchdown( float fallSpeed )
        {
            base.onTouchdown( fallSpeed );

            if ( InBottomlessPit ) { return; }

            OffsetHelper shake = OffsetHelper.create( 4, 150 );
            shake.setVertical       ();
            shake.setDuration       ( .15f );

            // The shake rides on the animation when there is one. Otherwise the obstacle holds the
            // shake itself and must be in the update set so updateShake runs.
            if ( m_animation != null ) { m_animation.setShakeOffset( shake ); }
            else                       
            { 
                ShakeOffset = shake; 
                ObstacleManager.addUpate( this );
            }

            AnimationManager.create( m_thingData.OnTouchdownFxAnim, getLocation(), 0 );
        }

        /// <summary>
        /// Physics runs only while the obstacle is moving or off the ground.
        /// </summary>
        protected bool needsPhysicsUpdate()
        {
            return
                (   !isAtRest   () || 
                    !isOnGround ()
                );
        }

        /// <summary>
        /// Tells ObstacleManager.update whether the obstacle may leave the update set. Its side
        /// effect drops an expired dissolver, so a later readyForDeletion sees null and reports
        /// true.
        /// </summary>
        public bool doneUpdating()
        {
            if ( AlwaysUpdate ) { return false; }
            
            if ( m_dissolver != null && !m_dissolver.hasExpired() ) { return false; }
            m_dissolver = null;

            if ( needsPhysicsUpdate()   ) { return false; }
            if ( isShaking              () ) { return false; }

            // An animating obstacle stays in the set unless its animation never updates or updates
            // only while visible; DrawSelf re-adds the latter.
            if ( m_animation != null && m_animation.Data.m_type != AnimationType.CONSTANT_NOUPDATE &&
                 !m_animation.Data.OnlyWhenVisible ) { return false; }

            return true;
        }

        /// <summary>
        /// A missing, finished or inverted dissolver all allow deletion, so a dying obstacle waits
        /// only for a dissolve that is still running.
        /// </summary>
        public bool readyForDeletion()
        {
            return ( m_dissolver == null || 
                     m_dissolver.hasExpired() ||
                     m_dissolver.isInverted() );
        }

        public override LifeStatus updateSelf( float ticksPerSecond )
        {
            // Once dead, a running dissolver keeps animating and ALIVE is returned so the manager
            // does not delete the obstacle yet; after it expires, DEAD lets the manager delete it.
            if ( updateLife() == LifeStatus.DEAD )
            {
                if ( m_dissolver != null )
                {
                    if ( m_dissolver.hasExpired() ) { return LifeStatus.DEAD; }
                    updateAnimation ( ticksPerSecond );
                    return LifeStatus.ALIVE;
                }                
                return LifeStatus.DEAD;
            }

            // Position from the physics shift is applied before animation and physics advance for
            // this tick.
            Vector2 physicsShift = getPhysicsShift( ticksPerSecond);
            if ( physicsShift != Vector2.Zero )
            {
                Vector2 newLocation = Vector2.Add( m_location, physicsShift );
                setLocation( newLocation );
            }
                        
            updateAnimation     ( ticksPerSecond );

            if ( needsPhysicsUpdate() ) { updatePhysics( ticksPerSecond ); }
            updateShake( ticksPerSecond );

            return LifeStatus.ALIVE;
        }

        /// <summary>
        /// Rules are checked in order: a preset move always needs updates. A visible animated
        /// obstacle needs them unless its animation never updates or only updates on screen.
        /// Otherwise only a vulnerable obstacle with health regen does. Example: an invisible,
        /// vulnerable obstacle with HealthRegen 2 returns true.
        /// </summary>
        protected bool needsUpdate()
        {
            if ( Data.PresetMoveDistance > 0 ) { return true; }
            
            if ( !m_thingData.Invisible && m_animationData != null )
            {
                if ( m_animationData.m_type == AnimationType.CONSTANT_NOUPDATE ) { return false; }
                if ( m_animationData.OnlyWhenVisible                          ) { return false; }
                return true;
            }

            if ( isInvulnerable() ) { return false; }
            if ( m_lifeData.HealthRegen == 0  ) { return false; }

            return true;
        }

        public sealed override void DrawSelf( SpriteBatch spriteBatch )
        {
            Color color             = m_color;
            
            if ( isObscuringPlayer() )
            {
                // Fades to half opacity over 0.1 while the player is hidden behind this obstacle,
                // and back to full otherwise.
                ObscureFade.setNewGoal(.5f, .1f);
            }
            else
            {
                ObscureFade.setNewGoal(1, .1f);
            }

            // The fade scales the base alpha; for example, alpha 255 with the fade at 0.5 gives
            // opacity 0.5.
            float opacity           = (m_color.A / 255f) * ObscureFade.getCurrentValue();
            color                   = Functions.setOpacity( color, opacity );

            base.DrawSelf( spriteBatch, color );

            // When a one-way animation is on screen, it will be removed from the update list.
            // Since we aren't processing it anymore,we don't know when it's off screen.  We can 
            // check this here because we know we're on screen.
            if ( m_animation != null && m_animation.Data.OnlyWhenVisible ) { ObstacleManager.addUpate( this ); }
        }

        /// <summary>
        /// The player counts as hidden when all of these hold: the obstacle does not draw as a
        /// decal, is allowed to obscure, occlusion is enabled, the obstacle does not rank below the
        /// player in height order, the player's screen position lies inside the obstacle's texture
        /// area horizontally, and the point one third down the player's texture is not above the
        /// obstacle's top.
        /// </summary>
        private bool isObscuringPlayer()
        {
            if ( DrawLayer  == DrawLayer.DECAL                      ) { return false; }
            if ( m_animation != null && m_animation.DrawLayer == DrawLayer.DECAL ) { return false; }
            if ( m_thingData != null && m_thingData.NeverObscuresPlayer )          { return false; }
            if ( !ConfigOptions.UseOcclusion                        ) { return false; }
            PlayerUnit      player  = PlayerManager.getFirstPlayerUnit();
            if ( ThingComparer.Height.Compare( this, player ) < 0 ) { return false; }
            Vector2         center  = player.getLocation();    
            center                  = Functions.convertWorldToScreenLocation( ref center );
            Rectangle       area    = getTextureArea();

            // See if the point from the player to the camera center passes through the transparent
            // object in the region that's above the middle of the player.
            if ( center.X < area.Left || center.X > area.Right   ) { return false; }
            
            Rectangle       pArea   = player.getTextureArea();
            // Example: a player texture with top 100 and height 60 gives 120. An obstacle whose
            // top is at 130 therefore returns false here.
            if ( pArea.Top + pArea.Height / 3 < area.Top ) { return false; }            

            return true;
        }

        protected override void drawShadow( SpriteBatch spriteBatch )
        {
            TextureHandle   handle  = m_texture;
            Vector2         handleC = new Vector2( handle.Width / 2f, handle.Height / 2f );
            Rectangle       shadow  = new Rectangle();

            shadow.Width            = handle.Width;
            shadow.Height           = (int)( handle.Height * 1.5f );
            Rectangle       area    = getArea();
            shadow.X                = area.Right - shadow.Width;
            shadow.Y                = area.Bottom - shadow.Height;
            shadow.Y               += (int)( handleC.Y * 1.5f );

            Vector2         offset  = new Vector2( -16, area.Height / 2f - handle.Height / 2f - -16 );
            shadow.X               += (int)offset.X;
            shadow.Y               += (int)offset.X;            

            shadow                  = Functions.convertWorldToScreenArea( shadow );
            Color           color   = Functions.getColor( Color.Black, .4f );
            float           angle   = (float)Functions.degreesToRadians( 35 );
        }

        private void drawOutline( SpriteBatch spriteBatch )
        {
            // Sadly, we have to partially reimplement the Thing draw architecture to provide just the outline.
            if ( !m_thingData.DrawOutline ) { return; }

            Vector2 offset                      = new Vector2( 2, -2 );
            Vector2 loc                         = m_location + offset;
            float   z                           = getZLocation();
            float   distance                    = getDistanceFromCamera( z );

            DrawManager.Drawable drawable;
            DrawManager.getDrawable(out drawable);
            drawable.Texture                       = getTexture();
            drawable.Location                      = getDrawLocation( loc, z );
            drawable.Origin                        = Functions.getCenter(m_texture);
            drawable.Color                         = Color.Black;
            drawable.Scale                         = getDrawScale( distance );
            drawable.Rotation                      = getDrawAngle();
            drawable.SpriteEffect                  = m_spriteEffects;
            drawable.Flasher                       = m_flasher;
            drawable.Refracter                     = m_refracter;
            drawable.Dissolver                     = m_dissolver;
            DrawManager.Draw( spriteBatch, ref drawable );

            offset                              = new Vector2( -2, -2 );
            loc                                 = m_location + offset;
            drawable.Location                   = getDrawLocation( loc, z );
            DrawManager.Draw( spriteBatch, ref drawable );
        }

        /// <summary>
        /// Every move goes through here so the polygon, rectangle, height score, grid squares and
        /// map areas stay in step with m_location.
        /// </summary>
        protected sealed override void setLocation( Vector2 destination )
        {
            Vector2 move            = destination - m_location;
            m_location              = destination;

            m_geometry.shiftLocation( move );

            // The rectangle can only move by whole units, so the truncated remainder carries over.
            // For example, two moves of 0.6 give offsets 0 then 1, leaving 0.2. The cast truncates
            // toward zero, so negative moves carry a negative remainder.
            move                   += m_rectangleError;
            m_rectangleError.X      = move.X - (int)move.X;
            m_rectangleError.Y      = move.Y - (int)move.Y;
            
            m_rectangle.Offset      ( (int)move.X, (int)move.Y );
            updateHeightScore       ();
            // Old grid squares are dropped before re-registering, so the obstacle is listed only
            // in the squares it covers now.
            clearGridRecord         ();

            GridManager.registerObstacle( this );
            MapAreaManager.checkAreas   ( this );
        }

        /// <summary>
        /// Moves a copy of the polygon to the candidate location and tests it against other
        /// obstacles only. Units are ignored, and only an overlap with an obstacle whose stopsUnits
        /// is true makes the location invalid.
        /// </summary>
        public override bool isLocationValid( Vector2 location )
        {            
            using ( GridManager.CollisionParameters csParams = GridManager.CollisionParameters.create() )
            using ( Polygon poly = getGeometry().getPolygon().clone() )
            {
                poly.Offset                     ( location - m_location );

                csParams.UnitCheck              = GridManager.CheckType.POLYGON;
                csParams.ObstacleCheck          = GridManager.CheckType.POLYGON;
                csParams.BoundBox               = getArea( location );
                csParams.Polygon                = poly;
                csParams.CheckObstacles         = true;
                csParams.CheckUnits             = false;
                csParams.Ignores.Add            ( this );

                using ( GridManager.CollisionResult csResult = GridManager.detectCollisions( csParams ) )
                {
                    // check obstacles to see if they collide.
                    foreach ( Obstacle obs in csResult.ObstacleCollisions )
                    {
                        if ( obs.stopsUnits() )
                        {
                            return false;
                        }
                    }                    
                }
            }

            return true;
        }

        /// <summary>
        /// Starts a timed slide of PresetMoveDistance along PresetMoveAngle, or the opposite way
        /// when reverse. The persistent event calls updatePreseMove until isPresetMoveDone reports
        /// a fraction of 1 or more.
        /// </summary>
        public void doPresetMove( bool reverse )
        {
            if ( Data.PresetMoveDistance <= 0 ) { return; }

            m_presetMoveStartTime = World.getElapsedTime();
            m_presetMoveStartLocation = getLocation();
            m_presetMoveReverse = reverse;            
            World.addPersistentGameEvent( updatePreseMove, isPresetMoveDone );

            AudioManager.PlayCue3D( Data.PresetMoveSound, this );
        }

        private void updatePreseMove()
        {
            float angle = Data.PresetMoveAngle;
            // Reversing turns the angle by π before the same horizontal mirroring used in
            // expandPresetMoveGeo.
            if ( m_presetMoveReverse ) { angle  = (float)Functions.clampAngle(angle + Math.PI); }

            // We have to use the preset move angle in Bastion's coordinate space,
            // not our own.
            if ( m_mapThing != null && m_mapThing.m_flipHorizontal )
            {
                float remains = (float)( angle % Math.PI );
                float hyp = (float)( Math.PI - remains ) * 2;
                remains   = (float)( Math.PI - hyp );
                angle  -= remains;
            }
            
            float fraction          = getPresetMoveFraction();
            Vector2 goal            = Functions.shift( m_presetMoveStartLocation, angle, Data.PresetMoveDistance );
            // The position is interpolated from the recorded start rather than stepped, so every
            // tick lands at start + fraction × path.
            Vector2 newLocation     = Vector2.Lerp( m_presetMoveStartLocation, goal, fraction );
            setLocation(newLocation);
        }

        private bool isPresetMoveDone()
        {
            return ( getPresetMoveFraction() >= 1 );
        }

        private float getPresetMoveFraction()
        {
            // Elapsed time since doPresetMove divided by the duration; for example, 0.5 s into a 2
            // s move gives 0.25.
            return ( ( World.getElapsedTime() - m_presetMoveStartTime ) / Data.PresetMoveDuration );
        }

        protected override void clearGridRecord()
        {
            foreach ( Point point in m_gridSquares )
            {
                GridSquare     square       = GridManager.getGridSquare(point);
                // Squares missing from the grid are skipped.
                if ( square != null ) { square.removeObstacle(this); }
            }

            m_gridSquares.Clear();
        }

        public override void onDeath()
        {
            base.onDeath();
            // Deletion is deferred: the manager checks readyForDeletion each update, so a dissolve
            // can finish first.
            ObstacleManager.checkForDeletion(this);
        }

        public override void onFallDeath()
        {
            base.onFallDeath();
            ObstacleManager.checkForDeletion(this);
        }

        public override void delete()
        {
            // Queued for the manager's cleanup before the base deletion runs.
            ObstacleManager.delete(this);
            base.delete();
        }

        public override bool isPlayerControlled()
        {
            return Data.PlayerControlled;
        }
        
        public override string getName()
        {
            return Data.m_name;
        }

        public override void fallPenalty()
        {
            base.fallPenalty();
            // Falling out of the world kills the obstacle outright.
            LifeStatus      = LifeStatus.DEAD;
        }

        public override void applyForce( double angle, float velocity, float acceleration )
        {
            // Only obstacles with a negative Grip can be pushed; Grip of zero or more ignores all
            // forces.
            if ( Data.m_thingData.Grip >= 0 ) { return; }
            base.applyForce( angle, velocity, acceleration );
        }

        public sealed override bool isObstacle()
        {
            return true;
        }

        /// <summary>
        /// Collision is off while the attached animation disables it or while the obstacle is above
        /// MaxCollisionZ; otherwise Data decides.
        /// </summary>
        public bool stopsUnits()
        {
            if ( m_animation != null && m_animation.Data.OwnerHasNoCollision ) { return false; }            
            if ( m_zLocation > Data.MaxCollisionZ ) { return false; }
            return Data.StopsUnits;
        }

        public bool stopsProjectiles()
        {
            if ( m_animation != null && m_animation.Data.OwnerHasNoCollision ) { return false; }
            if ( m_zLocation > Data.MaxCollisionZ ) { return false; }
            return Data.StopsProjectiles;            
        }
        
        public override void runScriptAction( ScriptAction script )
        {
            // Both angle actions are handled here, and every script action, these included, is
            // still passed on to the base class.
            switch (script.m_action)
            {
                case ScriptAction.Action.SetGoalAngle:
                    setAngle( script.Angle );
                    break;

                case ScriptAction.Action.AngleTowardTarget:
                    Thing target = null;
                    if (script.UsePlayerUnit)
                    {
                        target      = PlayerManager.getFirstPlayerUnit();
                    }
                    else
                    {
                        target      = World.getActiveMapThing( script.getFirstTargetId() );
                    }

                    // Turning is skipped when the target is missing or is this obstacle itself.
                    if ( this != target && target != null )
                    {
                        double angle = Functions.getAngle( this, target );
                        setAngle( angle );
                    }
                    break;
            }

            base.runScriptAction(script);
        }

        public override void fallIntoBottomlessPit()
        {
            base.fallIntoBottomlessPit();
            // Entering the update set lets the fall and dissolve advance even for obstacles that
            // had stopped updating.
            ObstacleManager.addUpate( this );
        }

        public sealed override void dissolve( float duration )
        {
            base.dissolve( duration );
            ObstacleManager.addUpate( this );
        }

        public sealed override void moveTo( Vector2 destination, float duration )
        {
            // The movement event is registered only when no move is running. A running event keeps
            // polling MoverX and MoverY, so replacing them below redirects it. For example, a
            // second moveTo issued mid-move adds no second event.
            if (isAtDestination())
            {
                World.addPersistentGameEvent(updateMovement, isAtDestination);
            }

            MoverX              = new TransitionHelper( m_location.X, destination.X, duration );
            MoverY              = new TransitionHelper( m_location.Y, destination.Y, duration );
        }

        public sealed override void stop()
        {
            // With both tweens gone, isAtDestination turns true and the running event ends on its
            // next check.
            MoverX              = null;
            MoverY              = null;
        }

        public override void onAnimationAttached( Animation anim )
        {
            // Animations that update need the obstacle in the update set to advance.
            if ( anim.Data.m_type != AnimationType.CONSTANT_NOUPDATE ) { ObstacleManager.addUpate( this ); }
        }

        public void updateMovement()
        {
            if ( MoverX == null || MoverY == null ) { return; }

            Vector2 current     = new Vector2( MoverX.getCurrentValue(), MoverY.getCurrentValue() );
            setLocation( current );
        }

        public bool isAtDestination()
        {
            if ( MoverX == null || MoverX.isDone() )
            {
                if ( MoverY == null || MoverY.isDone() ) { return true; }
            } 
            return false;
        }

        /// <summary>
        /// True when the obstacle blocks units or has any collision effect (damage, knockback,
        /// graphic, sound or effect), so contact matters even for non-blocking obstacles.
        /// </summary>
        public bool collidesWithUnits()
        {
            if ( Data.StopsUnits ) { return true; }
            
            if (   Data.CollisionDamage  != 0   || 
                   Data.CollisionGraphic != null||
                   Data.CollisionKnockback  != 0   ||
                   Data.CollisionSound   != null||
                   Data.CollisionFx      != null   ) { return true; }

            return false;
        }
    }
}
