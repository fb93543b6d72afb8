/*
 * Shows a map node on a menu screen, built from a node image, a completion star, a name label and
 * an animation, all placed at the node data's location. The star and name start hidden. Move,
 * scale and scaled-location calls are forwarded to every child so the parts stay together. Draw
 * re-places the image and animation each frame, adding a vertical wobble to the image and fading
 * its color by FadeOpacity. A node starts locked and becomes selectable once unlocked. It also
 * gives the chosen map's file path, display text and audio cue.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using FENRELIX.Code.DataStructures;
using FENRELIX.Code.Players;
using FENRELIX.Code.Input;
using FENRELIX.Code.Helpers;


namespace FENRELIX.Code.GUI
{
    public class GUIComponentMapNode : GUIComponent
    {
        private GUIComponentImage m_image;
        private GUIComponentImage m_completedImage;
        private GUIComponentText m_name;
        private GUIComponentAnimation m_anim;
        
        private MapNodeData m_data;
        private MenuScreen m_owner;
        /// <summary>
        /// Nodes start locked, so isSelectable returns false until unlock runs.
        /// </summary>
        private bool m_locked = true;
        /// <summary>
        /// Once set, display name and description come from CompletedTextId instead of the map
        /// name.
        /// </summary>
        private bool m_completed;

		public Color Color { get; set; }

        /// <summary>
        /// Unlocks when the data starts unlocked, when progress already lists the map, or when
        /// banked goal pieces reach GoalPiecesRequired; in each of those cases it also calls
        /// ProgressHelper.unlockMap, even if the map was already listed.
        /// </summary>
        public GUIComponentMapNode(MapNodeData data, MenuScreen owner) : base(data.m_location)
        {
            Vector2 locToUse = new Vector2(m_location.X, m_location.Y);
            m_data     = data;
            m_owner     = owner;
            m_image     = new GUIComponentImage(m_data.m_location);
            m_image.setTexture(m_data.m_graphicName);
            m_image.setJustification(Justification.CENTER);

            locToUse    = new Vector2(m_data.m_location.X, m_data.m_location.Y);
            m_completedImage    = new GUIComponentImage(locToUse);
            m_completedImage.setTexture("GUI\\Shell\\memorial_completed_star");
            m_completedImage.setJustification(Justification.CENTER);
            m_completedImage.hide();

            // The name label sits 55 px below the node center and stays hidden.
            locToUse            = new Vector2(m_data.m_location.X, m_data.m_location.Y + 55);
            m_name              = new GUIComponentText(locToUse);
            m_name.setText(GameDataManager.getDisplayName(m_data.m_name));
            m_name.setFont(Fonts.MENU_TITLE);
            m_name.setTextColor(GUIConstants.MENU_TEXT_COLOR);
            m_name.setJustification(Justification.CENTER);
            m_name.setOutlineColor(Color.Black);
            m_name.centerVertically();
            m_name.hide();

            m_anim       = new GUIComponentAnimation(m_data.m_location);
            
            if(m_data.m_startsUnlocked || ProgressHelper.isMapUnlocked(m_data.m_name) ||
                (ProgressHelper.getGoalPiecesBanked() >= m_data.GoalPiecesRequired))
            {
                unlock();
                ProgressHelper.unlockMap(m_data.m_name);
            }

			Color = Color.White;

        }

        public override void    clear()
        {
            m_anim.clear();
            m_image.clear();
            m_completedImage.clear();
            m_name.clear();
        }

        /// <summary>
        /// Shows the star with a scale-in and switches display text to the completed entries.
        /// </summary>
        public void     markCompleted()
        {
            m_completedImage.show();
            m_completedImage.scaleInOverDuration(9, 0.4f);
            m_completed     = true;
        }
		public void     setAnimation(String anim)
        {
            m_anim.setAnimation(anim);
        }

		/// <summary>
		/// Only the star and animation are advanced here; the image and name need no per-frame
		/// update.
		/// </summary>
		public override void    Update(GameTime gameTime)
        {
            base.Update(gameTime);
            m_completedImage.Update(gameTime);
            m_anim.Update(gameTime);
        }

        public override void    setScaledLocation(float x, float y, Flush flush)
        {
            base.setScaledLocation(x, y, flush);
            m_image.scaleLocation(flush);
            m_completedImage.scaleLocation(flush);
            m_name.scaleLocation(flush);
            m_anim.scaleLocation(flush);
        }

        /// <summary>
        /// Does not call the base method; it shifts each child by the difference. Moving from
        /// (100,100) to (120,90) shifts all four children by (20,-10).
        /// </summary>
        public override void    setLocation(Vector2 location)
        {
            Vector2 moveAmount  = location - m_location;
            m_location          = location;
            m_image.shiftLocation(moveAmount);
            m_completedImage.shiftLocation(moveAmount);
            m_name.shiftLocation(moveAmount);
            m_anim.shiftLocation(moveAmount);
        }

        public override void    modifyScale(float modifier)
        {
            base.modifyScale(modifier);
            m_image.modifyScale(modifier);
            m_completedImage.modifyScale(modifier);
            m_name.modifyScale(modifier);
            m_anim.modifyScale(modifier);
        }

        public override void    Draw(SpriteBatch spriteBatch)
        {

            if (!m_isVisible)
            {
                return;
            }

            // The node's color is faded by FadeOpacity before it is applied to the image.
            Color currentColor = Color;
            currentColor    = Functions.setOpacity(currentColor, FadeOpacity);

            // The animation uses the location without wobble; only the image below gets the
            // wobble, and the name and star keep their own positions.
            Vector2 locToUse = getLocation();
            m_anim.setLocation(locToUse);
            m_anim.setScale(Scale);

            // Draw the wobble
            locToUse.Y += getWobbleOffset() * GUIConstants.getResolutionScale();

            m_image.setLocation(locToUse);
            m_image.setScale(Scale);
            m_image.setColor(currentColor);
            m_image.setFlasher(m_flasher);

            // The draw order puts the animation at the back, then the image, the name, and the
            // completion star on top.
            m_anim.Draw(spriteBatch);
            m_image.Draw(spriteBatch);
            m_name.Draw(spriteBatch);
            m_completedImage.Draw(spriteBatch);
        }
        
        /// <summary>
        /// With mouse input, Inflate with negative values shrinks the image's rectangle by 64 px
        /// times the resolution scale on each side. At scale 1, a 256x256 image gives a 128x128 hit
        /// area.
        /// </summary>
        public override Rectangle   getArea()
        {
            Rectangle rect  = m_image.getArea();
            if((bool)ConfigOptions.UseMouse)
                rect.Inflate((int)(GUIConstants.getResolutionScale() * -64), (int)(GUIConstants.getResolutionScale() * -64));

            return rect;
        }

        public override bool        contains(Vector2 location)
        {
            return getArea().Contains(Functions.getPoint(location));
        }
        public void                 unlock()
        {
            m_locked        = false;
        }
        public override bool        isSelectable()
        {
            return !m_locked;
        }
        /// <summary>
        /// "ProtoIntro01b" is redirected to "ProtoIntro01", so it loads the default map path plus
        /// "ProtoIntro01.map".
        /// </summary>
        public String               getFullMapName()
        {
            String name = m_data.m_name;

            // We are going to hack this so that the intro prototype points to the regular prototype.
            if (name == "ProtoIntro01b")
                name = "ProtoIntro01";

            name = MapData.getDefaultMapPath() + name + ".map";
            return name;
        }
        public String               getMapName()
        {
            return m_data.m_name;
        }
        /// <summary>
        /// Marks the cue as played before playing it. When PlayCue returns 0, onDone is called
        /// directly with the cue name, so callers waiting on it still continue.
        /// </summary>
        public void                 playAudioCue(Action<String> onDone)
        {
            ProgressManager.setFlag(ProgressManager.FlagSet.AUDIO_CUES_PLAYED, m_data.AudioCue);
            if (AudioManager.PlayCue(m_data.AudioCue, onDone) == 0 && onDone != null)
            {
                onDone(m_data.AudioCue);
            }
        }
        public String               getDisplayName()
        {
            if (m_completed)
                return GameDataManager.getDisplayName(m_data.CompletedTextId);

            return GameDataManager.getDisplayName(m_data.m_name);
        }
        public String               getDescription()
        {
            if (m_completed)
                return GameDataManager.getDescription(m_data.CompletedTextId);

            return GameDataManager.getDescription(m_data.m_name);
        }
        public MapNodeData          getData()
        {
            return m_data;
        }
    }
}
