/*
 * Drives the player-controlled unit from one frame of input at a time and handles its death,
 * revival, pit falls, pass-outs and level-ups. handleInput runs first through
 * handleUseAndWeaponInput, which fires at most one weapon slot. It then builds a movement vector
 * from the stick, the keys or a clicked move target, and picks a facing from the cursor, the right
 * stick or a locked enemy. setMoveStyle and moveInput then apply both. Lock-on is handled by
 * updateLock, shouldLock, findLockTarget and switchLockTarget, which share m_lockTarget,
 * m_lockUntilTime and the projectile list filled by notifyIncomingProjectile. onDeath saves music,
 * brightness and lights that revive and onWorldStart later restore or remove.
 */
using System;
using System.Collections.Generic;
using FENRELIX.Code.GUI;
using FENRELIX.Code.GUI.Input;
using FENRELIX.Code.DataStructures;
using FENRELIX.Code.Players;
using FENRELIX.Rendering;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using FENRELIX.Code.Combat;

namespace FENRELIX.Code.Things
{
	//**************************************************************************
	//**************************************************************************
	public sealed class PlayerUnit : Unit
	{
		//**************************************************************************
		public PlayerUnit( UnitData data,
						   MapThing mapThing,
						   Vector2 location,
						   int id,
						   Map map ) : this( data, mapThing, location, null, id, map )
		{
		}

		//**************************************************************************
		public PlayerUnit( UnitData data,
						   MapThing mapThing,
						   Vector2 location,
						   PlayerUnit partner,
						   int id,
						   Map map )
		{
			// init runs before anything else so the unit's data, map and location are in place
			// before health, exploration and move style are set.
			init( data, mapThing, location, id, map );

			// Health starts full; with LinkHealth it is then overwritten with half of max health,
			// using integer division (max 101 gives 50).
			healFraction( 1 );

			if( ConfigOptions.LinkHealth )
			{
				m_health = getMaxHealth() / 2;
			}

			ExploreTiles = true;
			CameraTrackZ = true;

			// Facing and moving angles are equal, so the arc distance is 0 and the move style
			// starts as FORWARD.
			setMoveStyle( false, m_angle, m_angle );

			// The world calls playNoInputCue once shouldPlayNoInputCue returns true; onWorldStart
			// registers the same pair again for each new world.
			World.addTriggeredGameEvent( shouldPlayNoInputCue, playNoInputCue );
		}

		//**************************************************************************
		private void playNoInputCue()
		{
			ProgressManager.playEachCueOnce( AudioCues.PLAYER_IDLES );
		}

		//**************************************************************************
		private bool shouldPlayNoInputCue()
		{
			// The idle cue never plays on the hub map.
			if( m_map.isHub() )
			{
				return false;
			}

			// m_lastMoveInputTime is refreshed by handleInput whenever there is movement input, so
			// this becomes true 30 time units after the last input; for example, last input at 12
			// makes it true after 42.
			if( World.isTimePast( m_lastMoveInputTime + 30 ) )
			{
				return true;
			}

			return false;
		}

		//**************************************************************************
		public override void onPhasedIn()
		{
			base.onPhasedIn();

			if( m_healthMeter != null )
			{
				m_healthMeter.setup();
			}

			// Only within the first 10 world frames, so a unit phased in later on a start-fall map
			// stays on the ground. The flying graphic set here makes onTouchdown treat the landing
			// as a hard landing.
			if( m_map.Data.PlayerStartFall )
			{
				if( World.getFrame() < 10 )
				{
					m_zLocation = START_FALL_Z;
					setAnimation( m_data.m_thingData.FlyingGraphic );
				}
			}
		}

		//**************************************************************************
		protected override void onIdle()
		{
			// Restores the current animation data's graphic; nothing happens when no animation
			// data is set.
			if( m_animationData != null )
			{
				setAnimation( m_animationData.m_name );
			}
		}

		//**************************************************************************
		private float m_nextFidgetTime = Single.MaxValue;

		//**************************************************************************
		public override LifeStatus updateSelf( float ticksPerSecond )
		{
			// The heal hint timer advances before the base unit update runs for this tick.
			updateHealHint( ticksPerSecond );

			return base.updateSelf( ticksPerSecond );
		}

		//**************************************************************************
		public override void onDeath()
		{
			// The owning player is notified before any of the unit's state is cleared.
			m_player.onUnitDeath();

			// Motion and both pass-out flags are cleared so the body neither slides nor waits for
			// a get-up while dead.
			m_velocity = Vector2.Zero;
			m_upwardVelocity = 0;
			m_passedOut = false;
			m_hardLandPassedOut = false;

			stop();

			// The kill sound comes from the data of whatever last hit the unit and is positioned
			// at that source's owner.
			if( LastHitSource != null )
			{
				AudioManager.PlayCue3D( LastHitSource.getData().PlayerKillSound, LastHitSource.getOwner() );
			}

			// Music and brightness are saved so revive can restore them; the scene then dims to
			// 0.15 over 0.5.
			m_preDeathMusic = AudioManager.getMusicName();
			AudioManager.playMusic( m_data.PlayerUnitData.OnDeathMusic );

			m_preDeathBrightness = App.getLightComponent().getBrightness();
			App.getLightComponent().adjustToBrightness( 0.15f, 0.5f );

			base.onDeath();
		}

		//**************************************************************************
		private String m_preDeathMusic;
		/// <summary>
		/// Used by revive if no death has recorded a brightness yet.
		/// </summary>
		private float m_preDeathBrightness = 0.5f;
		/// <summary>
		/// Filled by onReviveMessageDelivered and emptied, with the lights removed from the light
		/// component, by revive and onWorldStart.
		/// </summary>
		private List<Light> m_deathLights = new List<Light>();

		//**************************************************************************
		public void onReviveMessageDelivered()
		{
			// Places three lights 120 degrees apart (angles 0, 2π/3 and 4π/3) on a circle of
			// radius 35 around a point offset by (-30, -25) from the unit. Each one starts at
			// opacity 0 with a fade speed of 0.04.
			double deltaAngle = System.Math.PI * 2 / 3;
			double angle = 0;
			m_deathLights.Clear();
			Vector2 source = getLocation() + new Vector2( -30, -25 );
			for( int i = 0; i < 3; ++i )
			{
				Vector2 loc = Functions.shift( source, angle, 35 );
				angle += deltaAngle;

				Light light = App.getLightComponent().addLight( "Circle", loc );
				light.Scale = 1.5f;
				light.Opacity = 0.0f;
				light.FadeSpeed = 0.04f;

				m_deathLights.Add( light );
			}
		}

		//**************************************************************************
		public override void fallIntoBottomlessPit()
		{
			// A unit already in the pit ignores further calls, so velocity and input are not
			// changed twice.
			if( InBottomlessPit )
			{
				return;
			}

			base.fallIntoBottomlessPit();

			// Keeps at least 300 of downward speed: -100 becomes -300, while -500 is kept as it
			// is.
			m_upwardVelocity = System.Math.Min( m_upwardVelocity, -300 );
			setAnimation( m_thingData.FlyingGraphic );
			setIdleAnimation( m_data.m_thingData.Graphic );
			// Player input stays off until takeFallPenaltyDamage turns it back on after the
			// respawn landing.
			m_player.AllowInput = false;
		}

		//**************************************************************************
		public override void fallPenalty()
		{
			// Respawns the unit above a walkable spot and drops it from height, with damage
			// applied on landing.
			InBottomlessPit = false;
			m_velocity = Vector2.Zero;
			// The large downward speed, together with the z of 1200 set below, makes the drop
			// short.
			m_upwardVelocity = -2800;

			Animation anim = AnimationManager.create( m_data.FallPenaltyFx, getLocation(), 0.0f );
			if( anim != null )
			{
				anim.setZLocation( getZLocation() );
				anim.DrawLayer = DrawLayer.SUBTERRAIN;
			}

			// The centre of the last supporting tile is preferred while it is still walkable.
			// Otherwise the last fall location is used, with Vector2.Zero read as "none", and the
			// unit is then forced to a valid terrain tile centre.
			if( LastSupportingTile != null &&
				LastSupportingTile.Walkable )
			{
				Vector2 loc = LastSupportingTile.getGeometry().getPolygon().Center;
				setLocation( loc );
			}
			else
			{
				if( LastFallLocation != Vector2.Zero )
				{
					setLocation( LastFallLocation );
				}

				forceToValidTerrainTileCenter( 100 );
			}

			stop();

			// Swaps the pit decal back to the normal shadow: the shadow fades in over 0.25 and the
			// over-pit decal's fade opacity goes to 0.
			if( m_overPitDecal != null &&
				m_shadowDecal != null )
			{
				m_shadowDecal.fadeInOverDuration( 0.25f );
				m_overPitDecal.FadeOpacity = 0.0f;
			}

			m_zLocation = 1200;
			// The flying graphic makes onTouchdown run hardLandPassOut when the unit lands.
			setAnimation( m_data.m_thingData.FlyingGraphic );

			this.DrawLayer = DrawLayer.GROUND;

			// Camera tracking is paused while the camera pans to the respawn point over 0.25;
			// takeFallPenaltyDamage turns tracking back on.
			Camera.TrackPlayers = false;
			Camera.moveToOverDuration( getLocation(), 0.25f );
			// The damage waits until isOnGround reports true, which is after the drop from z 1200.
			World.addTriggeredGameEvent( isOnGround, takeFallPenaltyDamage );
		}

		//**************************************************************************
		private void takeFallPenaltyDamage()
		{
			// A fraction of max health, truncated, with a minimum of 1. For example, max 100 with
			// fraction 0.25 gives 25, and fraction 0.005 gives 0, which is raised to 1.
			int damage = (int)( m_maxHealth * m_thingData.FallDamageFraction );
			damage = Math.Max( 1, damage );
			takeDamage( damage );
			// Input is restored only if the unit survived the damage; a fatal fall leaves it to
			// the death handling.
			if( isAlive() )
			{
				m_player.AllowInput = true;
			}

			if( m_healthMeter != null )
			{
				m_healthMeter.show();
			}

			Camera.TrackPlayers = true;
		}

		//**************************************************************************
		public void handleInput( InputHandler input )
		{
			// A dead unit only plays its fidget animation when it is showing its normal graphic
			// and the fidget time has passed; every other input is ignored.
			if( isAlive() == false )
			{
				if( m_animation.getName() == m_data.m_thingData.Graphic &&
					World.isTimePast( m_nextFidgetTime ) )
				{
					setAnimation( m_thingData.FidgetGraphic );
					setNextFidgetTime();
				}

				return;
			}

			if( input.isDown( Controls.Heal ) )
			{
				if( m_map.isHub() )
				{
					// On the hub the heal button toggles the camera zoom, with a 0.35 debounce
					// (0.25 zoom duration plus 0.1). A factor between 0.5 and 1 requests no zoom
					// but still records the switch time and plays the sound.
					if( input.wasPressed( Controls.Heal ) &&
						World.isTimePast( m_lastZoomSwitch + 0.25f + 0.1f ) )
					{
						float factor = Camera.getZoomRequestValue( "TOWN_VIEW" );

						if( factor >= 1.0f )
						{
							Camera.requestZoom( "TOWN_VIEW", 0.5f, 0.25f, Single.MaxValue );
						}
						else if( factor <= 0.5f )
						{
							Camera.requestZoom( "TOWN_VIEW", 1.0f, 0.25f, Single.MaxValue );
						}

						m_lastZoomSwitch = World.getElapsedTime();

						AudioManager.PlayCue( "CameraZoom" );
					}
				}
				else
				{
					// Potions can't be used while falling into a pit or while passed out or
					// getting up.
					if( InBottomlessPit == false &&
						isPassedOutOrGettingUp() == false )
					{
						InGameUI.onAttackInput( fireWeapon( Weapon.SlotType.CONSUMABLE ) );
					}
				}
			}

			// On the hub, attack buttons reveal the HUD and input processing continues.
			if( m_map.isHub() )
			{
				if( input.wasPressed( Controls.PrimaryAttack ) ||
					input.wasPressed( Controls.SecondaryAttack ) ||
					input.wasPressed( Controls.Shield ) ||
					input.wasPressed( Controls.SpecialAttack ) )
				{
					InGameUI.showHud();
				}
			}

			// Opening the inventory ends this frame's input handling, so no movement or aiming is
			// applied.
			if( input.wasPressed( Controls.Inventory ) )
			{
				InGameUI.showMoneyImmediately();

				App.getScreenManager().AddScreen( new SeedInventoryScreen( App.getScreenManager(), null ) );
				return;
			}

			if( ConfigOptions.UseMouse &&
				!ConfigOptions.UseWASD &&
				input.isDown( Controls.Move ) )
			{
				Functions.convertScreenToWorldLocation( input.getCursorLocation() );
			}

			// Weapons are processed before the AllowInput check, so firing is decided even on
			// frames where movement input is then dropped (unless god mode is on).
			Weapon weaponFired = handleUseAndWeaponInput( input );

			if( m_player.AllowInput == false &&
				ConfigOptions.GodMode == false )
			{
				return;
			}

			// For a non-automatic weapon, only the first frame of a trigger press counts for
			// aiming and lock below; held frames act as if nothing was fired.
			if( weaponFired != null && weaponFired.getData().FullyAutomatic == false )
			{
				if( weaponFired.getFramesTriggerHeldFor() > 1 )
				{
					weaponFired = null;
				}
			}

			// angleInput decides the movement direction and facing; distanceInput keeps the raw
			// stick and key input used to decide whether the unit is strafing.
			Vector2 angleInput = Vector2.Zero;
			Vector2 distanceInput = Vector2.Zero;
			// With a controller the left stick and directional input are summed; with WASD only
			// the directional input is used.
			if( ConfigOptions.UseMouse == false )
			{
				distanceInput += input.getLeftStickLocation();
			}

			if( ConfigOptions.UseMouse == false ||
				ConfigOptions.UseWASD == true )
			{
				distanceInput += input.getDirection();
				angleInput = Functions.rotateInput( distanceInput );

				//****************************************************
				// block movement that is too extream wrt current facing
				// this preserves wasd while allowing a preference for
				// slightly facing the mouse cursor when strafing
				if( ConfigOptions.UseMouse == true &&
					ConfigOptions.UseWASD == true &&
					m_strafe == false &&
					angleInput != Vector2.Zero )
				{
					// Movement within 20 degrees (π/9) of the facing, or beyond about 99 degrees
					// (π/2 + π/20), is left alone. In between, the input is replaced by the
					// current direction plus a 0.2-length step toward it, so the unit turns
					// gradually rather than snapping.
					double moveAngle = Functions.getAngle( Vector2.Zero, angleInput );
					double arcDist = Functions.arcDistance( m_angle, moveAngle );

					double minArcDist = System.Math.PI / 9;
					double maxArcDist = System.Math.PI / 2 + System.Math.PI / 20;

					if( arcDist < maxArcDist && arcDist > minArcDist )
					{
						Vector2 diff = Vector2.Subtract( angleInput, m_direction );
						diff.Normalize();
						diff = Vector2.Multiply( diff, 0.2f );
						angleInput = Vector2.Add( m_direction, diff );
					}
				}
			}
			else
			{
				// In click-to-move mode, Stop clears the target. Holding Move sets a new target
				// only when the cursor's world point is more than 16 units away (16² = 256
				// squared), and a marker animation is spawned there. While something is being
				// used, no new target is set.
				if( input.wasPressed( Controls.Stop ) )
				{
					stopMoving();
				}
				else
				if( input.isDown( Controls.Move ) &&
					canMove() &&
					m_somethingUsed == false )
				{
					Vector2 loc = input.getCursorLocation();
					loc = Functions.convertScreenToWorldLocation( loc );
					Vector2 diff = Vector2.Subtract( loc, m_location );

					if( diff.LengthSquared() > 16 * 16 )
					{
						m_moveTarget = loc;
						AnimationManager.create( "MoveMarker", m_moveTarget, 0 );
					}
				}

				// A zero move target means there is no target; otherwise the unit steers toward
				// it.
				if( m_moveTarget != Vector2.Zero )
				{
					angleInput = m_moveTarget - m_location;
				}
			}
			//*****************************************************

			double directionAngle = 0;

			// Any movement input wakes a passed-out unit instead of moving it, and this frame's
			// remaining input is skipped.
			if( angleInput != Vector2.Zero )
			{
				if( m_passedOut )
				{
					getUp();
					return;
				}
				else
				if( m_hardLandPassedOut )
				{
					hardLandGetUp();
					return;
				}

				directionAngle = Functions.getAngle( Vector2.Zero, angleInput );

				// Movement input resets the idle-cue timer and interrupts and reschedules the
				// fidget.
				m_lastMoveInputTime = World.getElapsedTime();

				cancelAnimation( m_thingData.FidgetGraphic );
				setNextFidgetTime();
			}

			bool validDistanceInput = false;

			// Distance is either 0 or 1, whatever the stick magnitude; backpedal factors may
			// reduce it below.
			float distance = angleInput.Length();
			if( distance > 0 )
			{
				distance = 1;
			}

			bool aimedWithCursor = false;
			// Cursor aiming applies in mouse mode unless the fired weapon auto-locks with the
			// mouse or Shield is held.
			if( weaponFired == null ||
				weaponFired.getData().AutoLockWithMouse == false )
			{
				//**************************************
				if( ConfigOptions.UseMouse == true &&
					input.isDown( Controls.Shield ) == false )
				{
					Vector2 cursor = input.getCursorLocation();
					cursor = Functions.convertScreenToWorldLocation( cursor );
					// The unit faces the cursor only while the lock window is open or a non-MOVE
					// weapon was just fired. Each shot extends the window by that weapon's
					// auto-lock duration.
					if( World.isTimePast( m_lockUntilTime ) == false ||
						( weaponFired != null &&
						  weaponFired.getData().SlotType != Weapon.SlotType.MOVE ) )
					{
						if( weaponFired != null )
						{
							m_lockUntilTime = World.getElapsedTime() + weaponFired.getAutoLockDuration();
						}

						if( cursor != Vector2.Zero )
						{
							validDistanceInput = true;
							double angle = Functions.getAngle( getLocation(), cursor );
							setGoalAngle( angle );

							// Backpedal: the arc between facing and movement, divided by π, gives
							// a value from 0 to 1 that interpolates from 1 down to
							// BackpedalSpeedModifier. With a modifier of 0.6, moving straight away
							// gives 0.6 and moving sideways gives 0.8.
							float arcDist = (float)( Functions.arcDistance( angle, directionAngle ) / System.Math.PI );
							float backpedal = MathHelper.Lerp( 1.0f, m_data.BackpedalSpeedModifier, arcDist );
							distance *= backpedal;

							// The lock line is shown for the fired weapon, or else the last weapon
							// fired; if there is neither, it is shown.
							Weapon showLockWeapon = weaponFired;
							if( showLockWeapon == null )
							{
								showLockWeapon = LastWeaponFired;
							}

							if( showLockWeapon == null ||
								showLockWeapon.getData().ShowLockLine )
							{
								InGameUI.getPlayerUI( m_player.Index ).showLockOnLine( this, cursor, 150 );
							}
						}
					}

					// In mouse aiming any stick-based lock target is dropped every frame.
					m_lockTarget = null;
					aimedWithCursor = true;
				}
			}

			if( aimedWithCursor == false )
			{
				Vector2 rightInput = input.getRightStickLocation();
				rightInput = Functions.rotateInput( rightInput );
				Weapon defenseWeapon = m_weaponArsenal.getDefaultWeapon( Weapon.SlotType.DEFENSE );
				// A right stick beyond magnitude 0.15 (0.0225 squared), with an allowed defence
				// weapon, aims the defence direction. It also drops the lock and the list of
				// incoming projectiles.
				if( ConfigOptions.UseMouse == false &&
					rightInput.LengthSquared() > MIN_RIGHT_STICK_LENGTH_SQRD &&
					defenseWeapon != null &&
					isWeaponAllowed( defenseWeapon.getName() ) )
				{
					double ropeDirection = Functions.getAngle( Vector2.Zero, rightInput );

					m_lockTarget = null;
					m_incomingProjectiles.Clear();

					setGoalAngle( ropeDirection );
					// Counts as strafing only when the unit is also moving.
					if( distanceInput != Vector2.Zero )
					{
						validDistanceInput = true;
					}
				}
				else
				{
					// Otherwise updateLock may acquire, keep, switch or drop m_lockTarget and turn
					// the unit toward it.
					updateLock( input, weaponFired );
				}

				// While a live target is locked the unit strafes, with the same backpedal scaling
				// as cursor aiming.
				if( m_lockTarget != null &&
					m_lockTarget.isAlive() )
				{
					validDistanceInput = true;
					float arcDist = (float)( Functions.arcDistance( Functions.getAngle( this, m_lockTarget ), directionAngle ) / System.Math.PI );
					float backpedal = MathHelper.Lerp( 1.0f, m_data.BackpedalSpeedModifier, arcDist );
					distance *= backpedal;
				}
				else
				if( ConfigOptions.UseMouse == true )
				{
					// Mouse auto-lock weapons, and Shield in click-to-move mode, face the cursor
					// directly.
					if( ( weaponFired != null && weaponFired.getData().AutoLockWithMouse ) ||
						( ConfigOptions.UseWASD == false && input.isDown( Controls.Shield ) ) )
					{
						Vector2 cursor = input.getCursorLocation();
						cursor = Functions.convertScreenToWorldLocation( cursor );
						if( cursor != Vector2.Zero )
						{
							validDistanceInput = true;
							double angle = Functions.getAngle( getLocation(), cursor );
							setGoalAngle( angle );
							if( weaponFired != null &&
								weaponFired.getData().ShowLockLine )
							{
								InGameUI.getPlayerUI( m_player.Index ).showLockOnLine( this, cursor, 150 );
							}
						}
					}
				}
			}

			// Animation speed follows the move fraction times each animation's factor; the body
			// animation is capped at 1.
			if( m_legAnimation != null &&
				m_legAnimation.Data.OwnerMoveFractionPlaySpeed > 0 )
			{
				m_legAnimation.PlaySpeed = distance * m_legAnimation.Data.OwnerMoveFractionPlaySpeed;
			}

			if( m_animation.Data.OwnerMoveFractionPlaySpeed > 0 )
			{
				m_animation.PlaySpeed = Math.Min( 1, distance * m_animation.Data.OwnerMoveFractionPlaySpeed );
			}

			// The move style only changes while moving. The facing used is offset by the
			// animation's RotateLegs, subtracted when the animation is mirrored.
			if( distance > 0 )
			{
				double angle = m_angle;
				if( m_animation.shouldMirror() )
				{
					angle -= m_animation.Data.RotateLegs;
				}
				else
				{
					angle += m_animation.Data.RotateLegs;
				}

				setMoveStyle( validDistanceInput, angle, directionAngle );
			}

			if( m_allowInput )
			{
				if( ConfigOptions.UseMouse &&
					ConfigOptions.UseWASD == false )
				{
					// In click-to-move mode the unit heads for the target until it reaches it
					// exactly or has none. It then sends a zero-distance move along its facing and
					// clears the target.
					if( m_moveTarget != Vector2.Zero &&
						m_moveTarget != m_location )
					{
						if( validDistanceInput )
						{
							moveInput( m_moveTarget, distance, validDistanceInput );
						}
						else
						{
							moveInput( m_moveTarget, distance );
						}
					}
					else
					{
						moveInput( m_angle, 0, validDistanceInput );
						m_moveTarget = Vector2.Zero;
					}
				}
				else
				{
					moveInput( directionAngle, distance, validDistanceInput );
				}
			}
			else
			{
				// When movement is not allowed, the strafe flag is cleared.
				m_strafe = false;
			}

			// The primary weapon's angle follows the unit's facing every frame.
			Weapon primaryWeapon = getPrimaryWeapon();
			if( primaryWeapon != null )
			{
				primaryWeapon.setAngle( getAngle() );
			}

			if( m_allowInput == false )
			{
				return;
			}

			// The fidget only plays from the plain idle graphic once the scheduled time has
			// passed.
			if( m_animation.getName() == m_data.m_thingData.Graphic &&
				World.isTimePast( m_nextFidgetTime ) )
			{
				setAnimation( m_thingData.FidgetGraphic );
				setNextFidgetTime();
			}
		}

		//**********************************************************************
		private void setNextFidgetTime()
		{
			// The next fidget is scheduled 4 to 6 time units from now.
			m_nextFidgetTime = World.getElapsedTime() + RandomMath.RandomBetween( 4.0f, 6.0f );
		}

		//**************************************************************************
		private Weapon handleUseAndWeaponInput( InputHandler input )
		{
			// While in a pit or passed out, nothing fires and any pending use state is cleared.
			if( InBottomlessPit )
			{
				m_somethingUsed = false;
				return null;
			}

			if( isPassedOutOrGettingUp() )
			{
				m_somethingUsed = false;
				return null;
			}

			// A trigger-locked weapon keeps firing its slot until the unit is airborne, the clip
			// is empty, the weapon is unequipped, or it is out of ammo with a one-shot clip. Once
			// it is released, normal input is checked in the same frame.
			if( TriggerLockedWeapon != null )
			{
				if( InBottomlessPit ||
					getZLocation() > 0 ||
					TriggerLockedWeapon.isClipEmpty() ||
					TriggerLockedWeapon.isEquipped() == false ||
					( TriggerLockedWeapon.hasAmmo() == false && TriggerLockedWeapon.ClipShotNum == 1 ) )
				{
					TriggerLockedWeapon = null;
				}
				else
				{
					m_somethingUsed = false;
					return fireWeapon( TriggerLockedWeapon.getData().SlotType );
				}
			}

			Weapon fired = null;
			bool doCheck = true;
			// Use works from the Use button, or from a left click within 70 of the use icon.
			// m_somethingUsed then holds back weapon input until Use is released, so the press
			// that interacts doesn't also attack.
			if( m_player.getUseTarget() != null )
			{
				if( input.wasPressed( Controls.Use ) ||
					( ConfigOptions.UseMouse &&
					  input.wasMouseButtonPressed( Controls.MouseButtons.Left ) &&
					  InGameUI.getPlayerUI( ProfileManager.PlayerIndex ).isNearUseIcon( input.getCursorLocationWithHeight(), 70 ) ) )
				{
					m_player.useThing();
					m_somethingUsed = true;
					doCheck = false;
				}
			}

			if( m_somethingUsed == true )
			{
				if( input.isDown( Controls.Use ) )
				{
					doCheck = false;
				}
				else
				{
					m_somethingUsed = false;
				}
			}

			if( doCheck == true )
			{
				bool didReload = false;
				// A successful reload uses up the frame, and no weapon fires.
				if( input.wasPressed( Controls.Reload ) )
				{
					didReload = manualReload();
				}

				if( didReload == false )
				{
					// Only one slot fires per frame, in this priority: special, primary,
					// secondary, defence, then dodge. In click-to-move mode, the frame an attack
					// is pressed also stops movement.
					if( input.isDown( Controls.SpecialAttack ) )
					{
						fired = fireWeapon( Weapon.SlotType.SPECIAL );
						InGameUI.onAttackInput( fired );

						if( ConfigOptions.UseMouse == true &&
							ConfigOptions.UseWASD == false &&
							input.wasPressed( Controls.SpecialAttack ) )
						{
							stopMoving();
						}
					}
					else if( ( ConfigOptions.UseMouse == false || input.isShiftDown() ) &&
							 input.isDown( Controls.PrimaryAttack ) )
					{
						fired = fireWeapon( Weapon.SlotType.PRIMARY );
						InGameUI.onAttackInput( fired );

						if( ConfigOptions.UseMouse == true &&
							ConfigOptions.UseWASD == false &&
							input.wasPressed( Controls.PrimaryAttack ) )
						{
							stopMoving();
						}
					}
					else if( input.isDown( Controls.PrimaryAttack ) )
					{
						fired = fireWeapon( Weapon.SlotType.PRIMARY );
						InGameUI.onAttackInput( fired );

						if( ConfigOptions.UseMouse == true &&
							ConfigOptions.UseWASD == false &&
							input.wasPressed( Controls.PrimaryAttack ) )
						{
							stopMoving();
						}
					}
					else if( shouldFireSecondary( input ) )
					{
						fired = fireWeapon( Weapon.SlotType.SECONDARY );
						InGameUI.onAttackInput( fired );

						if( ConfigOptions.UseMouse == true &&
							ConfigOptions.UseWASD == false &&
							input.wasPressed( Controls.SecondaryAttack ) )
						{
							stopMoving();
						}
					}
					else if( ( ConfigOptions.UseMouse == false && input.getRightStickLocation().LengthSquared() > MIN_RIGHT_STICK_LENGTH_SQRD ) ||
							 input.isDown( Controls.Shield ) )
					{
						fired = fireWeapon( Weapon.SlotType.DEFENSE );
						InGameUI.onAttackInput( fired );

						if( ConfigOptions.UseMouse == true &&
							ConfigOptions.UseWASD == false &&
							input.wasPressed( Controls.Shield ) )
						{
							stopMoving();
						}
					}
					else if( input.wasPressed( Controls.Dodge ) )
					{
						// Dodge uses wasPressed, so holding the button does not repeat it.
						fired = fireWeapon( Weapon.SlotType.MOVE );
					}
				}
			}

			return fired;
		}

		//**************************************************************************
		private bool shouldFireSecondary( InputHandler input )
		{
			if( input.isDown( Controls.SecondaryAttack ) == false )
			{
				return false;
			}

			return true;
		}

		//**************************************************************************
		private bool manualReload()
		{
			// Each of primary and secondary reloads when its clip holds more than one shot, is not
			// full, is not already reloading and does not regenerate on its own (ClipRegenInterval
			// <= 0).
			bool reloadPrimary = false;
			Weapon primary = getEquippedWeapon( Weapon.SlotType.PRIMARY );
			if( primary != null )
			{
				WeaponData data = primary.getData();
				if( primary.isReloading() == false &&
					data.ClipSize > 1 &&
					primary.isClipFull() == false &&
					data.ClipRegenInterval <= 0 )
				{
					if( shouldPlayReloadGraphic( data ) )
					{
						setAnimation( data.ReloadGraphic );
					}

					AudioManager.PlayCue( data.ReloadSound );
					primary.reload();
					reloadPrimary = true;
				}
			}

			bool reloadSecondary = false;
			Weapon secondary = getEquippedWeapon( Weapon.SlotType.SECONDARY );
			if( secondary != null )
			{
				WeaponData data = secondary.getData();
				if( secondary.isReloading() == false &&
					data.ClipSize > 1 &&
					secondary.isClipFull() == false &&
					data.ClipRegenInterval <= 0 )
				{
					// The secondary's graphic and sound play only if the primary did not reload,
					// so a double reload gives one cue.
					if( reloadPrimary == false )
					{
						if( shouldPlayReloadGraphic( data ) )
						{
							setAnimation( data.ReloadGraphic );
						}

						AudioManager.PlayCue( data.ReloadSound );
					}

					secondary.reload();
					reloadSecondary = true;
				}
			}

			if( reloadPrimary || reloadSecondary )
			{
				// Returns true if either weapon started reloading, after showing the "Reloading"
				// bubble.
				ThoughtBubble.lowPriority( getData().ReloadingIcon, GameDataManager.getDisplayName( "Reloading" ), 1.0f );

				return true;
			}
			
			return false;
		}

		//**************************************************************************
		private bool shouldPlayReloadGraphic( WeaponData data )
		{
			// The reload graphic replaces only the idle animation or the weapon's own graphics, so
			// other animations are not cut short.
			if( data.UseReloadGraphic == false )
			{
				return false;
			}

			if( isPlayingIdleAnimation() )
			{
				return true;
			}

			if( m_animation.getName() == data.Graphic ||
				m_animation.getName() == data.AlternateGraphic )
			{
				return true;
			}

			return false;
		}

		//**************************************************************************
		private void setMoveStyle( bool strafe, double facingAngle, double moveAngle )
		{
			// Arc distance under 45 degrees gives FORWARD, and over 145 degrees gives BACKWARD.
			// Otherwise the move is compared with facing ±90 degrees; for example, facing 0 and
			// moving π/2 matches the counter-clockwise side exactly and gives STRAFE_LEFT.
			double deltaAngle = Functions.arcDistance( facingAngle, moveAngle );
			if( deltaAngle < System.Math.PI / 4 )
			{
				setMoveStyle( MoveStyle.FORWARD );
			}
			else if( deltaAngle > System.Math.PI * 145 / 180 )
			{
				setMoveStyle( MoveStyle.BACKWARD );
			}
			else
			{
				double ccw = Functions.clampAngle( facingAngle + System.Math.PI / 2 );
				double distCCW = Functions.arcDistance( moveAngle, ccw );
				double cw = Functions.clampAngle( facingAngle - System.Math.PI / 2 );
				double distCW = Functions.arcDistance( moveAngle, cw );
				if( distCCW < distCW )
				{
					setMoveStyle( MoveStyle.STRAFE_LEFT );
				}
				else
				{
					setMoveStyle( MoveStyle.STRAFE_RIGHT );
				}
			}
		}

		//**************************************************************************
		private const float MIN_RIGHT_STICK_LENGTH_SQRD  = 0.0225f;

		/// <summary>
		/// Read by shouldPlayNoInputCue and refreshed on each movement input.
		/// </summary>
		private float m_lastMoveInputTime;
		/// <summary>
		/// Time of the last hub zoom toggle; -1 lets the first toggle happen at once.
		/// </summary>
		private float m_lastZoomSwitch = -1;
		/// <summary>
		/// End of the window in which the unit keeps facing the cursor or lock target; -1 means the
		/// window has ended.
		/// </summary>
		private float m_lockUntilTime = -1;
		/// <summary>
		/// Throttles right-stick target switching to one switch every 0.2.
		/// </summary>
		private float m_lastLockSwitchTime = -1;
		/// <summary>
		/// Starts very large so the first eligible update shows the heal hint at once.
		/// </summary>
		private float m_timeSinceLastHealHint = Single.MaxValue / 2;
		/// <summary>
		/// Weapon names recorded on challenge maps so restoreWeapons can put the loadout back; null
		/// means none recorded.
		/// </summary>
		private string m_primaryWeaponSlot;
		private string m_secondaryWeaponSlot;
		private string m_specialWeaponSlot;

		//**************************************************************************
		private void updateLock( InputHandler input, Weapon weaponFired )
		{
			// hadTarget lets the acquired and lost callbacks fire only when the lock state
			// changes.
			bool hadTarget = ( m_lockTarget != null );
			float maxRange = Single.MaxValue;
			double maxArcDistance = System.Math.PI * 2;
			if( shouldLock( input, weaponFired, out maxRange, out maxArcDistance ) )
			{
				bool lockedShield = false;
				// With Shield held, the lock jumps to the living owner of the first incoming
				// projectile within 100.
				if( input.isDown( Controls.Shield ) )
				{
					foreach( Projectile proj in m_incomingProjectiles )
					{
						if( Functions.withinDistance( this, proj, 100 ) )
						{
							Unit unit = proj.Owner.Unit;
							if( unit != null &&
								unit.isAlive() )
							{
								m_lockTarget = unit;
								lockedShield = true;

								break;
							}
						}
					}
				}

				if( lockedShield == false )
				{
					// A new target is searched for only when the current one is missing, dead, off
					// camera or untargetable; otherwise it is kept or switched.
					if( m_lockTarget == null ||
						m_lockTarget.isAlive() == false ||
						m_lockTarget.isOnCamera() == false ||
						m_lockTarget.isTargetable() == false )
					{
						m_lockTarget = findLockTarget( maxRange, maxArcDistance );
					}
					else
					{
						Unit newTarget = null;
						Vector2 rightStick = input.getRightStickLocation();
						// The right stick past 0.15 squared switches targets, at most once every
						// 0.2. Stick angles between 90 and 270 degrees pick the false direction.
						if( ConfigOptions.UseMouse == false &&
							rightStick.LengthSquared() > 0.15f &&
							World.isTimePast( m_lastLockSwitchTime + 0.2f ) )
						{
							double rightStickAngle = Functions.getAngle( Vector2.Zero, rightStick );
							bool direction = true;
							if( rightStickAngle > System.Math.PI / 2 && rightStickAngle < System.Math.PI * 3 / 2 )
							{
								direction = false;
							}

							newTarget = switchLockTarget( m_lockTarget, direction );

							if( newTarget != null )
							{
								m_lockTarget = newTarget;
								m_lastLockSwitchTime = World.getElapsedTime();
								AudioManager.PlayCue( "MenuCycling" );
							}
						}
						else
						if( input.wasPressed( Controls.CycleLeft ) )
						{
							newTarget = switchLockTarget( m_lockTarget, false );
						}
						else
						if( input.wasPressed( Controls.CycleRight ) )
						{
							newTarget = switchLockTarget( m_lockTarget, true );
						}

						if( newTarget != null )
						{
							m_lockTarget = newTarget;
							m_lastLockSwitchTime = World.getElapsedTime();
							AudioManager.PlayCue( "MenuCycling" );
						}
					}
				}
			}
			else
			{
				m_lockTarget = null;
			}

			if( hadTarget &&
				m_lockTarget == null )
			{
				onLockTargetLost();
			}
			else
			if( hadTarget == false &&
				m_lockTarget != null )
			{
				onLockTargetAcquired();
			}

			// A live target turns the unit toward it, and a shot extends the lock window by the
			// weapon's auto-lock duration.
			if( m_lockTarget != null &&
				m_lockTarget.isAlive() )
			{
				double lockAngle = Functions.getAngle( this, m_lockTarget );
				setGoalAngle( lockAngle );
				Weapon weapon = weaponFired;
				if( weapon == null )
				{
					weapon = LastWeaponFired;
				}

				if( weapon == null ||
					weapon.getData().ShowLockLine )
				{
					InGameUI.getPlayerUI( m_player.Index ).showLockOnLine( this, m_lockTarget );
				}

				if( weaponFired != null )
				{
					m_lockUntilTime = World.getElapsedTime() + weaponFired.getAutoLockDuration();
				}
			}

			// Only projectiles notified since the previous call are ever considered.
			m_incomingProjectiles.Clear();
		}

		//**************************************************************************
		private bool shouldLock( InputHandler input, Weapon weaponFired, out float maxRange, out double arcDistance )
		{
			// Defaults allow any range and the full circle.
			maxRange = Single.MaxValue;
			arcDistance = System.Math.PI * 2;

			if( weaponFired != null )
			{
				// A weapon with no auto-lock duration closes the window, and one without ammo also
				// refuses the lock.
				if( weaponFired.getAutoLockDuration() == 0 )
				{
					m_lockUntilTime = -1;
				}

				if( weaponFired.hasAmmo() == false )
				{
					m_lockUntilTime = -1;
					return false;
				}

				// AutoLock weapons lock at once, using their own range and arc limits.
				if( weaponFired.getData().AutoLock )
				{
					maxRange = weaponFired.getData().AutoLockRange;
					arcDistance = weaponFired.getData().AutoLockArcDistance;

					return true;
				}
			}

			// With no such weapon, the lock holds only while the window is open.
			if( World.isTimePast( m_lockUntilTime ) == false )
			{
				return true;
			}

			return false;
		}

		//**************************************************************************
		private void onLockTargetAcquired()
		{
			m_weaponArsenal.onLockTargetAcquired();
		}

		//**************************************************************************
		private void onLockTargetLost()
		{
			m_weaponArsenal.onLockTargetLost();
		}

		//**************************************************************************
		private Unit findLockTarget( float maxRange, double maxArcDistance )
		{
			// Looks for the closest non-friendly, targetable, on-camera unit within range and arc,
			// and no higher than z 150.
			ThingFilter filter = ThingFilter.create();
			filter.IgnoreUnit = null;
			filter.IgnoreFriends = true;
			filter.IgnoreDisarmed = false;
			filter.RequireOnCamera = true;
			filter.MaxDistance = maxRange;
			filter.FacingBonus = 8;
			filter.MaxArcDistance = (float)maxArcDistance;
			filter.RequiresInvulnerableLoS = false;
			filter.MaxZ = 150;
			filter.RequireTargetable = true;

			// In mouse mode the arc is measured around the cursor direction instead of the unit's
			// facing.
			if( ConfigOptions.UseMouse == true )
			{
				Vector2 cursor = m_player.getInputHandler().getCursorLocation();
				cursor = Functions.convertScreenToWorldLocation( cursor );
				double angle = Functions.getAngle( getLocation(), cursor );
				filter.UseCustomAngle = true;
				filter.CustomAngle = angle;
			}

			return GameFilters.getClosestEnemy( this, filter );
		}

		//**************************************************************************
		private Unit switchLockTarget( Unit currentTarget, bool direction )
		{
			// Picks the enemy with the smallest arc from the current target's bearing in the given
			// direction. Units that are the current target, off camera, untargetable or above z
			// 150 are skipped, and null means none, which leaves the lock unchanged.
			double lockAngle = Functions.getAngle( this, currentTarget );
			double mostCounterClockwiseArcDistance = Double.MaxValue;
			Unit mostCCUnit = null;
			foreach( Unit unit in UnitManager.getEnemyUnits() )
			{
				if( unit != currentTarget &&
					unit.isOnCamera() == true &&
					unit.isTargetable() == true &&
					unit.getZLocation() <= 150 )
				{
					double otherAngle = Functions.getAngle( this, unit );
					double aDist = Functions.arcDistanceInDirection( lockAngle, otherAngle, direction );

					if( aDist < mostCounterClockwiseArcDistance )
					{
						mostCounterClockwiseArcDistance = aDist;
						mostCCUnit = unit;
					}
				}
			}

			return mostCCUnit;
		}

		//**************************************************************************
		private void updateHealHint( float elapsedSeconds )
		{
			// While a usable potion is equipped with ammo, health is low and the unit is alive,
			// the "Heal!" hint shows again once more than 2 units of time have built up. When any
			// condition fails, the timer resets to very large so the next eligible update shows it
			// at once.
			if( ConfigOptions.ShowUIAnimations == false )
			{
				return;
			}

			Weapon potion = getEquippedWeapon( Weapon.SlotType.CONSUMABLE );
			if( potion != null &&
				potion.getAmmo() > 0 &&
				hasLowHealth() &&
				isAlive() &&
				isWeaponAllowed( potion.getName() ) )
			{
				if( m_timeSinceLastHealHint > 2 )
				{
					float scale;
					string graphicFileName = Controls.Heal.getTexturePath( out scale );
					string str = null;
					// A blank key texture means the key's text is drawn on it instead.
					if( graphicFileName == "GUI\\BlankKey" )
					{
						str = Controls.Heal.getKeyString();
					}

					if( ConfigOptions.UseMouse )
					{
						scale *= 0.8f;
					}

					ThoughtBubble.lowPriority( graphicFileName, str, GameDataManager.getDisplayName( "Heal!" ), scale );
					m_timeSinceLastHealHint = 0;
					return;
				}

				m_timeSinceLastHealHint += elapsedSeconds;
				return;
			}

			m_timeSinceLastHealHint = Single.MaxValue / 2;
		}

		//**************************************************************************
		public override void pickupWeaponLoot( String weaponName )
		{
			pickupWeapon( weaponName );
		}

		//**************************************************************************
		public override LivingThing getTargetThing()
		{
			// Null when nothing is locked.
			return m_lockTarget;
		}

		//**************************************************************************
		public void notifyIncomingProjectile( Projectile projectile )
		{
			// Projectiles stay listed until the next updateLock or right-stick defence aim clears
			// them.
			m_incomingProjectiles.Add( projectile );
		}

		//**************************************************************************
		public void onLevelUp( int level )
		{
			// The level-up weapon fires and the effect and sound play even if the unit is dead.
			// Healing, 2 of invulnerability, the animation, the status lock, the flash and the
			// music pause happen only while alive.
			m_weaponArsenal.fireLevelUpWeapon( m_angle );

			if( isAlive() )
			{
				healFraction( 1 );
				setInvulnerableForDuration( 2 );

				float duration = setAnimation( m_data.PlayerUnitData.OnLevelUpAnim ).getDuration();
				Status.disableForDuration( duration );

				// The level bubble appears once the level-up animation has finished.
				World.addDelayedGameEvent( duration, addLevelUpThought );

				flashForDuration( Color.Silver, 3, 4 );

				AudioManager.pauseMusicForDuration( 5.5f );
			}

			AnimationManager.create( m_data.PlayerUnitData.OnLevelUpFxAnim, this, 0 );
			AudioManager.PlayCue( m_data.PlayerUnitData.OnLevelUpSound );
		}

		//**************************************************************************
		private void addLevelUpThought()
		{
			// The shown level comes from ProgressHelper, not from the level argument.
			UnitThoughtBubble.StatusFx fx
				= ThoughtBubble.queue( m_data.LevelUpIcon,
									   GameDataManager.getDisplayName( "Level" ) + " " + ProgressHelper.getExperienceLevel() + "!",
									   1 );

			if( fx != null )
			{
				fx.TextColor = new Color( 0, 122, 239 );
				fx.TextOutlineColor = Color.White;
			}
		}

		//**************************************************************************
		public override void runScriptAction( ScriptAction script )
		{
			// Health-circle actions are handled here, and every action is still passed to the base
			// class.
			switch( script.m_action )
			{
				case ScriptAction.Action.ShowHealthCircle:
					if( m_healthMeter != null )
					{
						m_healthMeter.scaleIn();
					}

					break;

				case ScriptAction.Action.HideHealthCircle:
					if( m_healthMeter != null )
					{
						m_healthMeter.scaleOut();
					}

					break;
			}

			base.runScriptAction( script );
		}

		//**************************************************************************
		public override void stopMoving()
		{
			// The click target is cleared so the next handleInput doesn't steer back toward it.
			m_moveTarget = Vector2.Zero;

			base.stopMoving();
		}

		//**************************************************************************
		public override void groundShift( Vector2 shift )
		{
			base.groundShift( shift );

			// The click target moves with the ground shift, keeping it in the same place relative
			// to the unit.
			if( m_moveTarget != Vector2.Zero )
			{
				m_moveTarget += shift;
			}
		}

		//**************************************************************************
		protected override void onEpsilonMovement()
		{
			// In mouse mode a tiny movement ends click-to-move, so the unit doesn't jitter around
			// its target.
			if( ConfigOptions.UseMouse )
			{
				stopMoving();
			}
		}

		//**************************************************************************
		public override void onWorldStart()
		{
			// Resets every per-world setting; the start location falls back to a valid grid centre
			// when it isn't a valid destination.
			base.onWorldStart();

			setLocation( World.PlayerStartLocation );

			if( isDestinationValid( World.PlayerStartLocation ) != DestinationStatus.VALID )
			{
				forceToValidIsometricGridCenter();
			}

			UnitManager.addPlayerUnit( this );
			m_lastMoveInputTime = 0;
			onIdle();

			m_lockTarget = null;
			m_lockUntilTime = -1;
			m_lastLockSwitchTime = -1;

			healFraction( 1 );

			m_preDeathMusic = null;

			// Removes death lights left from the previous world.
			foreach( Light light in m_deathLights )
			{
				App.getLightComponent().removeLight( light );
			}

			m_deathLights.Clear();

			if( m_map.Data.PlayerStartFall )
			{
				m_zLocation = START_FALL_Z;
				setAnimation( m_data.m_thingData.FlyingGraphic );
			}

			World.addTriggeredGameEvent( shouldPlayNoInputCue, playNoInputCue );
			ThoughtBubble.clear();
			m_lastZoomSwitch = -1;

			this.DrawLayer = DrawLayer.GROUND;
			m_nextFidgetTime = Single.MaxValue;
			
			CameraTrackZ = true;
			m_passedOut = false;
			m_hardLandPassedOut = false;

			// On challenge maps the loadout is recorded so onWorldReset can restore it.
			if( m_map.isChallenge() )
			{
				recordWeapons();
			}

			setMoveStyle( false, m_angle, m_angle );
			m_moveTarget = Vector2.Zero;
			m_somethingUsed = false;
		}

		//**************************************************************************
		private void recordWeapons()
		{
			// An earlier recording is kept until restoreWeapons clears it, so repeated starts
			// don't overwrite the first loadout.
			if( m_primaryWeaponSlot != null ||
			    m_secondaryWeaponSlot != null ||
			    m_specialWeaponSlot != null )
			{
				return;
			}

			Weapon primary = m_weaponArsenal.getDefaultWeapon( Weapon.SlotType.PRIMARY );
			if( primary != null )
			{
				m_primaryWeaponSlot = primary.getName();
			}

			Weapon secondary = m_weaponArsenal.getDefaultWeapon( Weapon.SlotType.SECONDARY );
			if( secondary != null )
			{
				m_secondaryWeaponSlot = secondary.getName();
			}

			Weapon special = m_weaponArsenal.getDefaultWeapon( Weapon.SlotType.SPECIAL );
			if( special != null )
			{
				m_specialWeaponSlot = special.getName();
			}
		}

		//**************************************************************************
		private void restoreWeapons()
		{
			// Each slot is swapped back to its recorded name and its record cleared, so the next
			// challenge start records again.
			swapWeapon( Weapon.SlotType.PRIMARY, m_primaryWeaponSlot );
			m_primaryWeaponSlot = null;

			swapWeapon( Weapon.SlotType.SECONDARY, m_secondaryWeaponSlot );
			m_secondaryWeaponSlot = null;

			swapWeapon( Weapon.SlotType.SPECIAL, m_specialWeaponSlot );
			m_specialWeaponSlot = null;
		}

		//**************************************************************************
		public void onWorldReset()
		{
			m_gridSquares.Clear();
			m_preDeathMusic = null;

			restoreWeapons();
		}

		//**************************************************************************
		public override void revive()
		{
			// getUp plays the get-up animation and makes the unit targetable once it ends. The
			// potion refill, 3 of invulnerability, saved music and brightness follow, and the
			// death lights are removed.
			base.revive();

			getUp();

			m_weaponArsenal.refillAmmo( "HealthPotion", 1 );
			setInvulnerableForDuration( 3 );

			AudioManager.PlayCue( "Revive" );
			if( m_preDeathMusic != null )
			{
				AudioManager.playMusic( m_preDeathMusic );
			}

			App.getLightComponent().adjustToBrightness( m_preDeathBrightness, 0.5f );
			foreach( Light light in m_deathLights )
			{
				App.getLightComponent().removeLight( light );
			}

			m_deathLights.Clear();
		}

		//**************************************************************************
		public override void applyUpwardForce( float velocity )
		{
			// Forces below 1 and dead units are ignored.
			if( velocity < 1 )
			{
				return;
			}

			if( isAlive() == false )
			{
				return;
			}

			base.applyUpwardForce( velocity );

			if( ConfigOptions.ShowUIAnimations == false )
			{
				return;
			}

			// The dodge-key "Recover!" hint appears only while the unit shows the flying graphic
			// and input is allowed.
			if( m_animation.getName() == m_data.m_thingData.FlyingGraphic &&
				m_player.AllowInput == true )
			{
				float scale = 1;
				string grapicFileName = Controls.Dodge.getTexturePath( out scale );
				string str = null;
				if( grapicFileName == "GUI\\BlankKey" )
				{
					str = Controls.Dodge.getKeyString();
				}

				if( ConfigOptions.UseMouse )
				{
					scale *= 0.8f;
				}

				UnitThoughtBubble.StatusFx fx = ThoughtBubble.lowPriority( grapicFileName,
																		str,
																		GameDataManager.getDisplayName( "Recover!" ),
																		scale );
				if( fx != null )
				{
					fx.TextColor = new Color( 0, 122, 239 );
					fx.TextOutlineColor = Color.White;
				}
			}
		}

		//**************************************************************************
		public override void onTouchdown( float fallSpeed )
		{
			// Landings in a pit get no extra handling. Otherwise, horizontal motion stops, an
			// effect and a camera shake play, and a landing from the flying graphic turns into a
			// hard-land pass-out.
			base.onTouchdown( fallSpeed );

			if( InBottomlessPit == false )
			{
				m_velocity = Vector2.Zero;

				AnimationManager.create( m_data.m_thingData.OnTouchdownFxAnim, getLocation(), 0 );

				Camera.shake( 600, 30, 0.25f, System.Math.PI / 2 );

				if( m_animation.getName() == m_data.m_thingData.FlyingGraphic )
				{
					hardLandPassOut();
				}
				else
				{
					AudioManager.PlayCue( "Drop" );
				}
			}
		}

		//**************************************************************************
		public void passOut()
		{
			// The unit stays untargetable until getUp's delayed event runs after its animation.
			setAnimation( m_data.PlayerUnitData.PassOutAnim );
			m_passedOut = true;
			Targetable = false;
		}

		//**************************************************************************
		private void getUp()
		{
			// Status is disabled and the unit stays untargetable for exactly the get-up
			// animation's duration.
			Animation anim = setAnimation( m_data.PlayerUnitData.GetUpAnim );
			Status.disableForDuration( anim.getDuration() );
			m_passedOut = false;

			World.addDelayedGameEvent( anim.getDuration(), makeTagetable );
		}

		//**************************************************************************
		public void hardLandPassOut()
		{
			// Health decals stay hidden until hardLandGetUp shows them again.
			hideHealthDecals();
			setAnimation( m_data.PlayerUnitData.HardLandAnim );
			m_hardLandPassedOut = true;
			Targetable = false;
		}

		//**************************************************************************
		public void hardLandGetUp()
		{
			showHealthDecals();
			Animation anim = setAnimation( m_data.PlayerUnitData.HardLandGetUpAnim );
			Status.disableForDuration( anim.getDuration() );
			m_hardLandPassedOut = false;

			// Targetable comes back when the hard-land get-up animation ends.
			World.addDelayedGameEvent( anim.getDuration(), makeTagetable );
		}

		//**************************************************************************
		private void makeTagetable()
		{
			Targetable = true;
		}

		//**************************************************************************
		public bool canUse()
		{
			if( getZLocation() > 2 )    // hack for falling from bottomless pit and still being able to interact
			{
				return false;
			}

			// The pass-out animation also blocks interaction.
			if( m_animation.getName() == m_data.PlayerUnitData.PassOutAnim )
			{
				return false;
			}

			return true;
		}

		//**************************************************************************
		public int getUnmodifiedMaxHealth()
		{
			return getMaxHealth();
		}

		//**************************************************************************
		public void onKill( LivingThing victim )
		{
		}

		//**************************************************************************
		private Unit m_lockTarget;
		/// <summary>
		/// True from a successful use until the Use button is released; while true, weapon input
		/// and new click targets are held back.
		/// </summary>
		private bool m_somethingUsed;

		//**************************************************************************
		private bool m_passedOut;
		/// <summary>
		/// Set by the pass-out methods; movement input in handleInput calls the matching get-up
		/// instead of moving.
		/// </summary>
		private bool m_hardLandPassedOut;

		//**************************************************************************
		private const float START_FALL_Z = 5000;

		//**************************************************************************
		private Vector2 m_moveTarget = Vector2.Zero;
		/// <summary>
		/// Filled by notifyIncomingProjectile and read by updateLock while Shield is held.
		/// </summary>
		private List<Projectile> m_incomingProjectiles = new List<Projectile>();
	}
}
