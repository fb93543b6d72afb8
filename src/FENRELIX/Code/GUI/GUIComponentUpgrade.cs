/*
 * Lists what an upgrade rank will change on a weapon or a unit, with one name-and-value line per
 * attribute showing the current value and the value after the upgrade. The public overloads fill
 * in exactly one of the two targets and delegate to the private setUpgrade. That method rebuilds
 * the list and then scales it. Draw, modifyScale and setScaledLocation pass through to every line.
 */
namespace FENRELIX.Code.GUI {
    using FENRELIX.Code.Combat;
    using FENRELIX.Code.Things;
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Graphics;
    using System.CodeDom;
    using System.Collections.Generic;

    public class GUIComponentUpgrade : GUIComponent {
        private List<GUIComponentNameValueLine> m_upgrades = new List<GUIComponentNameValueLine>();
       
        public GUIComponentUpgrade( Vector2 location )  : base( location )
        {
            
        }

        public void setUpgrade( Weapon weapon, UpgradeData.Rank rankData ) {
            setUpgrade( weapon, null, rankData );
        }

        public void setUpgrade( Unit unit, UpgradeData.Rank rankData ) {
            setUpgrade( null, unit, rankData );
        }

        /// <summary>
        /// Only pass in weapon or Unit.  One or the other.
        /// </summary>
        /// <param name="weapon"></param>
        /// <param name="unit"></param>
        /// <param name="rankData"></param>
        private void setUpgrade( Weapon weapon, Unit unit, UpgradeData.Rank rankData ) {
            // Old lines are dropped, so each call replaces the whole listing.
            m_upgrades.Clear();

            Vector2 loc = m_location;
            string effect = null;

            foreach( UpgradeData.Rank.Change change in rankData.m_changes ) {
                float value = 0f;

                if( weapon != null ) {
                    // Values are read from the weapon when it is set, otherwise from the unit. If
                    // both are null and any change is present, the unit call throws
                    // NullReferenceException.
                    value = weapon.getValue( change.m_type );
                }
                else {
                    value = unit.getValue( change.m_type );
                }

                // An EFFECT change makes no line. It only records the effect name that titles any
                // MODIFIER lines after it in m_changes; a MODIFIER that comes before any EFFECT
                // gets a null name.
                if( change.m_type == AttributeType.EFFECT ) {
                    effect = change.m_newValue;
                }
                else {
                    GUIComponentNameValueLine line = new GUIComponentNameValueLine( loc );
                    line.setJustification( Justification.CENTER );
                    // Line width is 400 multiplied by the component's current Scale.
                    line.setWidth( (int) ( 400f * Scale ) );
                    m_upgrades.Add( line );

                    if( change.m_type == AttributeType.UNLOCKWEAPON ) {
                        line.setName( "New Trick" );
                        line.setValue( null );
                    }
                    else if( change.m_type == AttributeType.MODIFIER ) {
                        line.setName( effect );
                        // The raw float is shown next to the new value text, so 2.5 and "3" give
                        // "2.5 -> 3".
                        line.setValue( value + " -> " + change.m_newValue );
                    }
                    else {
                        // Other attributes are formatted by Attributes.getDisplayString both
                        // before and after UpgradeData applies the change.
                        string oldValue = Attributes.getDisplayString( change.m_type, value );
                        float newValue = UpgradeData.Rank.Change.applyUpgrade( value, change );
                        string newValueS = Attributes.getDisplayString( change.m_type, newValue );

                        line.setName( GameDataManager.getDisplayName( change.m_type.ToString() ) );
                        line.setValue( oldValue + " -> " + newValueS );
                    }

                    // Each line sits 42 units below the previous one; EFFECT changes don't advance
                    // the position.
                    loc.Y += 42;
                }
            }

            float scale = GUIConstants.getResolutionScale();
            // Lines are laid out at unscaled offsets, then scaled together with the component by
            // the resolution scale.
            modifyScale( scale );
        }



        public void setColors( Color nameColor, Color valueColor ) {
        

        }




        public override void Draw( SpriteBatch spriteBatch ) {
            if( !m_isVisible ) {
                return;
            }
            foreach( GUIComponentNameValueLine line in m_upgrades )
            {
                line.Draw( spriteBatch );
            }
        }

        public override void modifyScale( float modifier ) {
            base.modifyScale( modifier );
            foreach( GUIComponentNameValueLine line in m_upgrades ) {
                line.modifyScale( modifier );
            }
        }

        public override void setScaledLocation( float x, float y, Flush flush ) {
            base.setScaledLocation( x, y, flush );
            foreach( GUIComponentNameValueLine line in m_upgrades ) {
                // Each line rescales its own location with the same flush setting.
                line.scaleLocation( flush );
            }
        }


    }
}
