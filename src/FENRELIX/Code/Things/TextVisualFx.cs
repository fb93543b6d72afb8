using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using FENRELIX.Code.DataStructures;
using FENRELIX.Code.GUI;
using FENRELIX.Code.Helpers;

namespace FENRELIX.Code.Things
{
	/// <summary>
	/// A pooled visual effect that draws text and icon text at a world or screen location,
	/// driven by its transforms.
	/// </summary>
	public sealed class TextVisualFx : AbstractVisualFx
	{
		private static Pool<TextVisualFx> s_pool;

		public static void initPool()
		{
			// Starts with 32 instances. This must run before any create call, since s_pool is null
			// until then.
			s_pool = new Pool<TextVisualFx>( 32, ( Pool<TextVisualFx> p ) => { return new TextVisualFx( p ); } );
			PoolManager.add( s_pool );
		}

		/// <summary>
		/// Creates a new TextVisualFx within Bastion's custom pooling system from libFENRELIX.
		/// You should use this when creating any objects at runtime whenever possible to avoid
		/// garbage collection problems.
		/// </summary>
		public static TextVisualFx create( Vector2 location, Map map )
		{
			TextVisualFx obj = s_pool.Fetch();
			obj.init( location, map );
			return obj;
		}

		/// <summary>
		/// Creates a new TextVisualFx within Bastion's custom pooling system from libFENRELIX.
		/// You should use this when creating any objects at runtime whenever possible to avoid
		/// garbage collection problems.
		/// </summary>
		public static TextVisualFx create( string graphicName, Thing attachTo, float angle, Map map )
		{
			TextVisualFx obj = s_pool.Fetch();
			obj.init( graphicName, attachTo, angle, map );
			return obj;
		}

		/// <summary>
		/// Creates a new TextVisualFx within Bastion's custom pooling system from libFENRELIX.
		/// You should use this when creating any objects at runtime whenever possible to avoid
		/// garbage collection problems.
		/// </summary>
		public static TextVisualFx create( string graphicName, Vector2 location, float angle, Map map )
		{
			TextVisualFx obj = s_pool.Fetch();
			obj.init( graphicName, location, angle, map );
			return obj;
		}

		#region Member Variables

		private List<Transform> m_transforms;
		private List<Transform> m_finished;
		private Pool<TextVisualFx> m_pool;

		#endregion

		/// <summary> This is the constructor that initializes this object with default values. </summary>
		/// <param name="pool"> The pool that is managing this instance of VisualFx.</param>
		private TextVisualFx( Pool<TextVisualFx> pool)
		{
			m_pool = pool;
			m_transforms = new List<Transform>();
			m_finished = new List<Transform>();
		}

		/// <summary>
		/// Initialises defaults for this object, and sets location based on input arguments.
		/// </summary>
		/// <param name="location">Location of this object in world space.</param>
		/// <param name="map"> Map which this object resides on. </param>
		public void init( Vector2 location, Map map)
		{
			init( location, null, null, map );
			init();
		}

		public void init( string graphicName, Vector2 location, double angle, Map map )
		{
			init( location, null, null, map );
			setupAnimation( graphicName );
			m_angle = angle;
			init();
		}

		public void init( string graphicName, Thing attachTo, double angle, Map map )
		{
			init( Vector2.Zero, null, null, map );
			m_attachedTo = attachTo;
			setupAnimation( graphicName );
			m_angle = angle;
			init();
		}

		/// <summary> Zeroes relevant values, usually to prepare this object for immediate pooling/reuse.</summary>
		protected override void defaults() {
			base.defaults();
			// The lists are created in this class's constructor body, so the null checks cover a
			// call to defaults before that body runs. The text components are reused across pooled
			// lives, and only their text is cleared.
			if( m_transforms != null ) m_transforms.Clear();
			if( m_finished != null ) m_finished.Clear();
			HasDrawn = false;
			TextScale = 1;
			Immortal = false;
			if( Text == null )
				Text = new GUIComponentText();
			Text.setText( string.Empty );
			if( IconText == null )
				IconText = new GUIComponentText();
			IconText.setText( string.Empty );
		}

		public override void addTransform( Transform t )
		{
			m_transforms.Add( t );
			// Every transform, including chained ones, is started as it is added.
			t.start();
		}

		/// <summary> Updates timers and animations.</summary>
		/// <param name="ticksPerSecond">How many ticks per sec. Usually unused. </param>
		public override LifeStatus updateSelf( float ticksPerSecond )
		{
			updateAnimation( ticksPerSecond );
				// Returning DEAD here skips the remaining transforms and leaves m_finished
				// unprocessed. Dispose disposes whatever remains in m_finished.
				foreach( Transform trans in m_transforms )
				{
					trans.update( ticksPerSecond );
					if( trans.finished() )
					{
						m_finished.Add( trans );
						if( trans.DestroyOwnerOnFinish )
							return LifeStatus.DEAD;
					}
				}

			// Finished transforms are removed here rather than inside the loop above, because
			// changing m_transforms while enumerating it would throw. Chains start only after
			// their predecessor is removed.
			foreach( Transform trans in m_finished )
			{
				m_transforms.Remove( trans );
				foreach( Transform chained in trans.getChains() )
				{
					addTransform( chained );
				}
				trans.Dispose();
			}
			m_finished.Clear();

			// With no transforms left the effect dies, so one created without any transform dies
			// on its first update.
			if( m_transforms.Count > 0 )
				return LifeStatus.ALIVE;
			else
				return LifeStatus.DEAD;
		}


		/// <returns>Always true to allow drawing properly.</returns>
		public override bool isOnCamera()
		{
			// Never culled, since the text may be drawn in screen space.
			return true;
		}

		/// <summary>Draws this thing to screen if it needs to be.</summary>
		/// <param name="spriteBatch">The SpriteBatch used to draw all Things.</param>
		public override void DrawSelf( SpriteBatch spriteBatch ) {
			HasDrawn = true;
			base.DrawSelf(spriteBatch);
			Text.setScale( TextScale * getScale() * GUIConstants.getResolutionScale() );
			Text.FadeOpacity = Opacity;
			Text.UseWorldLocation = !m_useScreenLocation;

			Vector2 loc = getLocation();
			// Lifts the text by its height in world units. getDrawLocation multiplies the same
			// shift by Camera.Zoom because it works in screen units.
			loc.Y -= Functions.calcZShift( getZLocation() );

			Text.setLocation( loc );
			Text.Draw( spriteBatch );

			IconText.setScale( TextScale * getScale() * GUIConstants.getResolutionScale() );
			IconText.FadeOpacity = Opacity;
			IconText.UseWorldLocation = !m_useScreenLocation;

			loc = getLocation();
			loc.Y -= Functions.calcZShift( getZLocation() );

			IconText.setLocation( loc );
			IconText.Draw( spriteBatch );
		}

		protected override float getDrawScale( float distanceFromCamera )
		{
			// distanceFromCamera is ignored, so text size does not change with depth.
			return getScale() * GUIConstants.getResolutionScale();
		}

		protected override Vector2 getDrawLocation( Vector2 location, float zLocation ) {
			if( !m_useScreenLocation ) {
				Vector2 drawLoc = Vector2.Zero;
				if( m_mapThing != null && m_mapThing.Parallax ) {
					drawLoc = Functions.worldToScreenParallax( location, m_map.Data.Parallax );
				}
				else {
					drawLoc = Functions.convertWorldToScreenLocation( ref location );
				}

				if( ShakeOffset != null )
					drawLoc += ShakeOffset.Offset;

				drawLoc.Y -= Functions.calcZShift( zLocation ) * Camera.Zoom;
				return drawLoc;
			}
			else
				return location;
		}

		public void setZLocation( float zLocation ) {
			m_zLocation = zLocation;
		}

		/// <param name="spriteBatch">The SpriteBatch used to draw all Things.</param>
		protected override void drawExtents( SpriteBatch spriteBatch ) {
		}

		public GUIComponentText Text { get; private set; }
		public GUIComponentText IconText { get; private set; }
		public bool HasDrawn { get; private set; }
		public override bool NeedsUpdate
		{
			get { return m_transforms.Count > 0; }
		}
		public float TextScale { get; set; }

		/// <summary>
		/// Cleans up this instance of VisualFx
		/// </summary>
		protected override void Dispose(bool disposing) {
			// Dispose returns this instance to the pool, so a second call would release it twice.
			if (IsDisposed)
				return;
			base.Dispose(disposing);

			foreach ( Transform trans in m_transforms) {
				trans.Dispose();
			}
			m_transforms.Clear();

			foreach ( Transform trans in m_finished) {
				trans.Dispose();
			}
			m_finished.Clear();

			// Released last, after the lists are emptied, so the next Fetch gets a cleared
			// instance.
			m_pool.Release( this );
		}

		#region Overrides

		protected override bool isOverPit()
		{
			return true;
		}

		#endregion Overrides
	}

	/// <summary>
	/// An equality comparer to compare keys stored in dictionaries with DrawLayer keys.
	/// Since DrawLayers are ordered, this is just simple integer comparison.
	/// </summary>
	public class DrawLayerEqualityComparer : IEqualityComparer<DrawLayer>
	{
		private static DrawLayerEqualityComparer defaultInstance;
		public static DrawLayerEqualityComparer Default
		{
			get
			{
				if( defaultInstance == null )
				{
					defaultInstance = new DrawLayerEqualityComparer();
				}
				return defaultInstance;
			}
		}

		public bool Equals( DrawLayer x, DrawLayer y )
		{
			return x == y;
		}

		public int GetHashCode( DrawLayer obj )
		{
			// The enum's underlying value gives each distinct layer its own hash.
			return (int)obj;
		}
	}
}
