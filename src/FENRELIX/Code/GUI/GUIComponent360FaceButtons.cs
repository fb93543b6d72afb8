/*
 * Draws the four controller face buttons in a diamond with an "or" label at its center, for
 * prompts that show which buttons are accepted. Every button starts dimmed. highlightButton turns
 * one button white and shows it, while hideUnusedButtons hides all four, so calling
 * hideUnusedButtons first and then highlightButton for each accepted button leaves only those on
 * screen. setLocation places every child relative to one center point, and the component never
 * takes selection.
 */
namespace FENRELIX.Code.GUI {
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Graphics;
    using Microsoft.Xna.Framework.Input;
    using System.CodeDom;

    public class GUIComponent360FaceButtons : GUIComponent {
        private GUIComponentImage m_aButton;
        private GUIComponentImage m_bButton;
        private GUIComponentImage m_xButton;
        private GUIComponentImage m_yButton;
        private GUIComponentText m_orText;

        /// <summary>
        /// Dark grey tint, 0.15 on each channel, that marks a button as not highlighted.
        /// </summary>
        private Color DIM_COLOR = new Color( 0.15f, 0.15f, 0.15f );

        public GUIComponent360FaceButtons(Vector2 location) : base(location) 
        {
            // Each child starts at the origin; the setLocation call at the end of the constructor
            // moves all of them into place.
            m_aButton = new GUIComponentImage( Vector2.Zero );
            m_aButton.setTexture( "GUI\\XboxController\\FaceButton_A_Color" );
            m_aButton.setColor( DIM_COLOR );
            m_aButton.setScale( 0.5f );
            m_aButton.setJustification( Justification.CENTER );

            m_bButton = new GUIComponentImage( Vector2.Zero );
            m_bButton.setTexture( "GUI\\XboxController\\FaceButton_B_Color" );
            m_bButton.setColor( DIM_COLOR );
            m_bButton.setScale( 0.5f );
            m_bButton.setJustification( Justification.CENTER );

            m_xButton = new GUIComponentImage( Vector2.Zero );
            m_xButton.setTexture( "GUI\\XboxController\\FaceButton_X_Color" );
            m_xButton.setColor( DIM_COLOR );
            m_xButton.setScale( 0.5f );
            m_xButton.setJustification( Justification.CENTER );

            m_yButton = new GUIComponentImage( Vector2.Zero );
            m_yButton.setTexture( "GUI\\XboxController\\FaceButton_Y_Color" );
            m_yButton.setColor( DIM_COLOR );
            m_yButton.setScale( 0.5f );
            m_yButton.setJustification( Justification.CENTER );

            m_orText = new GUIComponentText( Vector2.Zero );
            m_orText.setFont( Fonts.SMALL_LETTERS );
            m_orText.setJustification( Justification.CENTER );
            m_orText.setOutlineColor( GUIConstants.MENU_TITLE_OUTLINE_COLOR );
            m_orText.centerVertically();
            m_orText.setText( GameDataManager.getDisplayName( "or" ) );

            // This runs after all five children exist, because the override positions each one
            // before passing the location to the base.
            setLocation( location );
        }

        public override void setLocation( Vector2 location ) {
            // Each image sits 40 units from the center. For a center of (100, 100), A goes to
            // (100, 140), B to (140, 100), X to (60, 100) and Y to (100, 60), and the label stays
            // on (100, 100).
            m_aButton.setLocation( location.X, location.Y + 40 );
            m_bButton.setLocation( location.X + 40, location.Y );
            m_xButton.setLocation( location.X - 40, location.Y );
            m_yButton.setLocation( location.X, location.Y - 40 );
            m_orText.setLocation( location );
            base.setLocation( location );
        }

       

        /// <summary>
        /// Buttons are matched with plain equality, so a value that is not exactly A, B, X or Y,
        /// including several flags combined, changes nothing.
        /// </summary>
        public void highlightButton( Buttons button ) {
            if( button == Buttons.A ) {
                m_aButton.setColor( Color.White );
                m_aButton.show();
            }
            if( button == Buttons.B ) {
                m_bButton.setColor( Color.White );
                m_bButton.show();
            }
            if( button == Buttons.X ) {
                m_xButton.setColor( Color.White );
                m_xButton.show();
            }
            if( button == Buttons.Y ) {
                m_yButton.setColor( Color.White );
                m_yButton.show();
            }
        }

        /// <summary>
        /// This only hides; it does not restore the dim color, so a button highlighted earlier
        /// comes back white if it is shown again.
        /// </summary>
        public void hideUnusedButtons() {
            m_aButton.hide();
            m_bButton.hide();
            m_xButton.hide();
            m_yButton.hide();
        }

        public override void Draw( SpriteBatch spriteBatch ) {
            if( !isVisible() ) {
                return;
            }
            m_aButton.Draw( spriteBatch );
            m_bButton.Draw( spriteBatch );
            m_xButton.Draw( spriteBatch );
            m_yButton.Draw( spriteBatch );

            // The label is drawn after the images so it sits on top of them.
            m_orText.Draw ( spriteBatch );
        }

        public override bool isSelectable() {
            return false;
        }
    }
}
