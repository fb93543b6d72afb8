/*
 * Lays out three black text labels stacked 24 units apart below the location, for a timer's name,
 * average and worst values, and draws them together.
 */
namespace FENRELIX.Code.GUI {
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Graphics;

    public class GUIComponentPerfTimer : GUIComponent {
        public GUIComponentPerfTimer( Vector2 location )
            : base( location ) {
            Vector2 loc = m_location;

            m_name = new GUIComponentText( loc );
            m_name.setTextColor( Color.Black );
            loc.Y += 24;

            m_average = new GUIComponentText( loc );
            m_average.setTextColor( Color.Black );
            loc.Y += 24;

            m_worst = new GUIComponentText( loc );
            m_worst.setTextColor( Color.Black );
        }

        /// <summary>
        /// Empty override, so the base class Update does not run for this component.
        /// </summary>
        public override void Update( GameTime gameTime ) {
        }

        public string m_timerName;
        public GUIComponentText m_name;
        public GUIComponentText m_average;
        public GUIComponentText m_worst;

        /// <summary>
        /// Only stores the name; the labels are not changed here.
        /// </summary>
        public void setTimer( string name ) {
            m_timerName = name;
        }

        /// <summary>
        /// Draws all three labels whenever called, with no visibility check.
        /// </summary>
        public override void Draw( SpriteBatch spriteBatch ) {
            m_name.Draw( spriteBatch );
            m_average.Draw( spriteBatch );
            m_worst.Draw( spriteBatch );
        }









    }
}
