/*
 * Shows a paused, list-based menu of the conversations a speaker offers, and starts the one the
 * player picks. The constructor splits the speaker's conversations by the CONVERSATIONS_COMPLETE
 * flag and puts only the not-yet-completed ones into a scroll pane as ConversationComponent rows.
 * It also stops the world and the player and builds the layout. Each frame, Update refreshes the
 * name and description panel from the pane's selection and fades the scroll arrows; HandleInput or
 * handleCommands then either starts the selected conversation or closes. The close paths shown all
 * go through exit, which resumes the world that the constructor stopped.
 */
using System.Collections.Generic;
using FENRELIX.Code.GUI.Input;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using FENRELIX.Code.Players;
using FENRELIX.Code.Things;

namespace FENRELIX.Code.GUI {
	public class ConversationInventoryScreen : MenuScreen {
		
		// Things that the speaker uses to run its behavior.
		private Interact m_speaker;

		// Things the user interacts with.
		private GUIComponentVerticalScrollPane m_conversationPane;
		private GUIComponentText m_nameText;
		private GUIComponentTextBox m_description;
		/// <summary>
		/// Scroll hints above and below the list; both start hidden and are faded in by Update only
		/// when the list is long enough.
		/// </summary>
		private GUIComponentImage m_upArrow;
		private GUIComponentImage m_downArrow;

		public ConversationInventoryScreen( ScreenManager screenManager, Interact speaker ) : base( screenManager ) {
			m_drawBorder = false;
			setBackColor( Color.Black.setOpacity( 0.5f ) );

			m_speaker = speaker;

			m_gamepadLocation = GamepadLocation.BOTTOM_RIGHT;

			createBackgroundImage( "Screen_Pack" ).shiftLocation( new Vector2( -50, 20 ) );

			Vector2 location = m_location;

			// Title text.
			location.Y = GUIConstants.NATIVE_TITLE_SAFE_AREA.Top + 147;
			m_titleText = createTitleText();
			m_titleText.setLocation( new Vector2( 730, 162 ) );
			m_titleText.setText( GameDataManager.getDisplayName( "Discuss" ) );

			m_upArrow = new GUIComponentImage( new Vector2( 732, 250 ) );
			m_upArrow.setTexture( "GUI\\Shell\\lost_and_found_arrows" );
			m_upArrow.setJustification( GUIComponent.Justification.CENTER );
			m_upArrow.setVerticalJustification( GUIComponent.VerticalJustification.CENTER );
			// Same texture as the down arrow, rotated a quarter turn (PI / 2) here and three
			// quarters (1.5 * PI) there, so the two point opposite ways.
			m_upArrow.setAngle( System.Math.PI / 2 );
			// Opacity starts at 0, so the arrow stays invisible until Update fades it in.
			m_upArrow.FadeOpacity = 0;
			m_upArrow.WobbleDistance = 8;
			m_upArrow.WobbleSpeed = 0.03f;
			addComponent( m_upArrow );

			location.Y += 40;
			location.Y += 95;
			// offsetY holds the list's top edge: the title-safe top plus 147, 40 and 95, that is
			// top + 282.
			float offsetY = location.Y;

			// List of all items that can be selected.
			location.X = m_location.X + -480;
			// The pane's bounds reach 265 left of and 55 above the list origin and span 880 by
			// 600; for an origin at (X, Y) that covers X-265 to X+615 and Y-55 to Y+545.
			Rectangle listBounds = new Rectangle( (int)location.X - 265, (int)location.Y - 55, 880, 600 );
			m_conversationPane = new GUIComponentVerticalScrollPane( location, 100, 600, listBounds );
			m_conversationPane.ScrollSound = "MenuSelect";
			addComponent( m_conversationPane );

			// The list of all convos.
			List<string> available = new List<string>();
			List<string> completed = new List<string>();

			// A conversation marked in CONVERSATIONS_COMPLETE goes to completed; all others go to
			// available, and only available ones become rows.
			foreach( string convo in speaker.getAvailableConversations() ) {
				if( ProgressManager.hasFlag( ProgressManager.FlagSet.CONVERSATIONS_COMPLETE, convo ) ) {
					completed.Add( convo );
				}
				else {
					available.Add( convo );
				}
			}

			// Let the scripts know when there is nothing new to discuss.
			if( available.Count == 0 ) {
				// The screen still opens in this case, with an empty list.
				ScriptManager.onNoConversations( m_speaker.Owner.getName() );
			}

			foreach( string convo in available ) {
				// Every row is built at the same location value; the conversation id is also the
				// key for its icon data, display name and description.
				ConversationData convoData = GameDataManager.getConversationData( convo );
				ConversationComponent component = new ConversationComponent( convo, convoData.IconGraphic, location );
				m_conversationPane.addItem( component );
			}

			m_downArrow = new GUIComponentImage( new Vector2( 732, 930 ) );
			m_downArrow.setTexture( "GUI\\Shell\\lost_and_found_arrows" );
			m_downArrow.setJustification( GUIComponent.Justification.CENTER );
			m_downArrow.setVerticalJustification( GUIComponent.VerticalJustification.CENTER );
			m_downArrow.setAngle( System.Math.PI * 1.5 );
			m_downArrow.FadeOpacity = 0;
			m_downArrow.WobbleDistance = 8;
			m_downArrow.WobbleSpeed = 0.03f;
			m_downArrow.WobbleShift = 30;
			addComponent( m_downArrow );

			// Description and counter.
			location.X = (m_location.X + 50);
			location.Y = offsetY;

			m_nameText = new GUIComponentText( new Vector2(1405, 200));
			m_nameText.setFont( Fonts.MEDIUM_LETTERS );
			m_nameText.centerVertically();
			m_nameText.setJustification( GUIComponent.Justification.CENTER );
			// Non-default languages get the name drawn at 0.8 scale.
			if( !Localization.isDefaultLang() ) {
				m_nameText.setScale( 0.8f );
			}
			addComponent( m_nameText );

			location.Y += 50;

			m_description = new GUIComponentTextBox(new Vector2(1190, 275));
			m_description.setSize( 432, 450 );
			m_description.setTextColor( Color.Black );
			m_description.DrawOutline = false;
			addComponent( m_description );

			GUIComponentButton cancelButton = createCancelButton();
			cancelButton.setText( GameDataManager.getDisplayName("Shell_Back") );
			cancelButton.setPressSound( "MenuBack" );

			// With a mouse, the back button is moved and wired straight to exit; without one, a
			// Select prompt is added instead, with no press sound of its own.
			if( ConfigOptions.UseMouse ) {
				cancelButton.shiftLocation( new Vector2( -152, -8 ) );
				cancelButton.OnActivated = exit;
			}
			else {
				GUIComponentButton confirmButton = createConfirmButton();
				confirmButton.setText( GameDataManager.getDisplayName("Select") );
				confirmButton.setPressSound( null );
			}
			
			scaleForResolution();

			// Pause the game
			World.stop();
			GameplayScreen.instantFadeOutUI();

			AudioManager.PlayCue( "MenuOpenNEW" );
			ProgressManager.playCueOnce( "0-0NarrationRedux45" );

			// Stop the player.
			PlayerUnit player = PlayerManager.getFirstPlayerUnit();
			// The first player unit's weapon activity is cancelled and then the unit is stopped,
			// while the world stays paused.
			player.cancelWeaponActivity();
			player.stop();
		}

		public override void Update( GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen ) {
			updateSelected();

			// Arrows appear only with six or more rows. Both fade in first; then the up arrow
			// fades out on the first row, or the down arrow on the last. Below six rows both fade
			// out.
			if( m_conversationPane.getItemCount() >= 6 ) {
				m_upArrow.fadeInOverDuration( 0.2f );
				m_downArrow.fadeInOverDuration( 0.2f );
				if( m_conversationPane.isFirstSelected() ) {
					m_upArrow.fadeOutOverDuration( 0.2f );
				}
				else if( m_conversationPane.isLastSelected() ) {
					m_downArrow.fadeOutOverDuration( 0.2f );
				}
			}
			else {
				m_upArrow.fadeOutOverDuration( 0.2f );
				m_downArrow.fadeOutOverDuration( 0.2f );
			}

			base.Update( gameTime, otherScreenHasFocus, coveredByOtherScreen );
		}

		/**
		 * Update the bottom text to show the components that are selected.
		 */
		private void updateSelected() {
			// Runs every frame from Update: Highlight is set again each time, and the name and
			// description are looked up by the selected conversation's id. Nothing changes when
			// the selection is null or not a ConversationComponent.
			ConversationComponent selection = m_conversationPane.getSelected() as ConversationComponent;
			if( selection != null ) {
				selection.Highlight = true;
				
				m_nameText.setText( GameDataManager.getDisplayName( selection.getName() ) );
				m_description.setText( GameDataManager.getDescription( selection.getName() ) );
			}
		}

		public override void HandleInput( InputHandler input ) {
			ConversationComponent selection = m_conversationPane.getSelected() as ConversationComponent;

			// All input is ignored for the first 0.35 seconds after the screen opens.
			if( !ScreenManager.isTimePast( OpenTime + 0.35f ) ) return;

			// Cancel, Start and Back all close through exit, so the world resumes.
			if( input.wasCancelPressed() || input.wasButtonPressed( Buttons.Start ) || input.wasButtonPressed( Buttons.Back ) ) {
				exit();
				return;
			}
			if( m_speaker != null ) {
				// With a mouse, select only counts while the cursor is over the list, so clicks
				// elsewhere on the screen do not start a conversation.
				if( input.wasSelectPressed() && selection != null && (!ConfigOptions.UseMouse || isCursorInScrollArea( m_conversationPane ) ) ) {
					string selected = selection.getName();

					// The conversation is started before exit resumes the world.
					speak( selected );
					exit();
					return;
				}
			}

			// Scrolling runs only when no close or select happened this frame, since both of those
			// paths return early.
			handleListScrolling( input, m_conversationPane, selection );

			base.HandleInput( input );
		}

		private void exit() {
			ExitScreen();

			AudioManager.PlayCue( "MenuCloseNEW" );

			World.resume();
		}

		private void speak( string conversation ) {
			m_speaker.startConversation( conversation );
		}

		protected override void handleCommands() {
			// Only the first activated command found is handled; it is reset and the loop stops.
			// SPEAK starts the conversation named by the command value and closes; CANCEL just
			// closes.
			foreach( GUIComponent component in m_components) {
				ComponentCommand command = component.getCommand();
				if( command != null && command.Activated ) {
					// Go to screen.
					if( command.m_type.Equals( "SPEAK" ) ) {
						speak( command.m_value );
						exit();
					}
					if( command.m_type.Equals( "CANCEL" ) ) {
						exit();
					}
					command.Activated = false;
					break;
				}
			}
		}

		/// <summary>
		/// Left empty; cancel input is handled in HandleInput, which closes through exit.
		/// </summary>
		protected override void OnCancel() {
		}

		/// <summary>
		/// Overridden with no body, so nothing is unloaded here.
		/// </summary>
		public override void UnloadContent() {
			// Do nothing.
		}

		// A component that represents an entry in the list.
		private class ConversationComponent : GUIComponent {
			/// <summary>
			/// Each row bundles a highlight bar, a count text, an icon and a name, all positioned
			/// from the row's location and kept in step by the overrides below.
			/// </summary>
			private GUIComponentText CountText {
				get;
				set;
			}

			private GUIComponentText NameText {
				get;
				set;
			}

			/// <summary>
			/// Drawn behind the row only while Highlight is true, 252 to the right of the row's
			/// location.
			/// </summary>
			private GUIComponentImage TextHighlight;
			private string m_name;

			private GUIComponentImage Icon;

			// Is selected?
			public bool Highlight {
				get;
				set;
			}

			// Darken this item.
			public bool Dim {
				get;
				set;
			}

			public ConversationComponent(string name, string iconName, Vector2 location) : base( location ) {
				m_name = name;

				TextHighlight = new GUIComponentImage(new Vector2(location.X+252, location.Y));
				TextHighlight.setJustification( GUIComponent.Justification.CENTER );
				TextHighlight.setTexture( "GUI\\Shell\\lost_and_found_highlight" );

				// Setup the text count.
				location.X += -70;
				// Offsets from the row location: count text at X-70, icon at X-20 (-70+50), name
				// at X+50 (-20+70); for a row at X = 100 these are 30, 80 and 150.
				CountText = new GUIComponentText( location );
				CountText.setFont( Fonts.MEDIUM_LETTERS );
				CountText.setJustification( Justification.RIGHT );
				CountText.centerVertically();

				location.X += 50;
				Icon = new GUIComponentImage( location );
				Icon.setScale( 0.59f );
				Icon.setJustification( Justification.CENTER );
				// A null icon name leaves the icon without a texture. Icon names containing "Lush"
				// are drawn at 0.15 instead of 0.59.
				if( iconName != null ) {
					Icon.setTexture( iconName );

					if( iconName.Contains( "Lush" ) ) {
						Icon.setScale( 0.15f );
					}
				}
				
				// Setup the displayed name.
				location.X += 70;
				NameText = new GUIComponentText( location );
				NameText.setFont( Fonts.MEDIUM_LETTERS );
				NameText.centerVertically();
				NameText.setText( GameDataManager.getDisplayName( name ) );
			}

			public string getName() {
				return m_name;
			}

			public override Rectangle getArea() {
				// Only the icon and the name count toward the row's area; the highlight and the
				// count text are left out.
				return Rectangle.Union( Icon.getArea(), NameText.getArea() );
			}

			public override void Draw( SpriteBatch spriteBatch ) {
				if( Highlight ) {
					TextHighlight.Draw( spriteBatch );
				}
				// Colors are set on every draw, so a change to Dim shows on the next frame. Dim
				// uses 0.65 grey at half alpha; otherwise the text is black and the icon untinted
				// white.
				if( Dim ) {
					Color dimColor = new Color( 0.65f, 0.65f, 0.65f, 0.5f );
					CountText.setTextColor( dimColor );
					NameText.setTextColor( dimColor );
					Icon.setColor( dimColor );
				}
				else {
					CountText.setTextColor( Color.Black );
					NameText.setTextColor( Color.Black );
					Icon.setColor( Color.White );
				}
				CountText.Draw( spriteBatch );
				Icon.Draw( spriteBatch );
				NameText.Draw( spriteBatch );

				base.Draw( spriteBatch );
			}

			public override void modifyScale( float modifier ) {
				base.modifyScale( modifier );
				TextHighlight.modifyScale( modifier );
				Icon.modifyScale( modifier );

				CountText.modifyScale( modifier );
				NameText.modifyScale( modifier );
			}

			public override void setLocation( Vector2 location ) {
				// The shift must be taken before base.setLocation updates m_location; afterwards
				// it would be zero and the children would not move.
				Vector2 shift = location - m_location;

				base.setLocation( location );

				TextHighlight.shiftLocation( shift);
				Icon.shiftLocation( shift );

				CountText.shiftLocation( shift );
				NameText.shiftLocation( shift );
			}

			public override void setScaledLocation( float x, float y, GUIComponent.Flush flush ) {
				base.setScaledLocation( x, y, flush );

				// Children rescale their own locations with the same flush as the row.
				TextHighlight.scaleLocation( flush );
				Icon.scaleLocation( flush );

				CountText.scaleLocation(flush);
				NameText.scaleLocation(flush);

			}

			public override void onSelected() {
				// Keeps Highlight in step with the pane's selection, alongside updateSelected,
				// which also sets it each frame.
				Highlight = true;
				base.onSelected();
			}

			public override void onUnselected() {
				Highlight = false;
				base.onUnselected();
			}
		}
	}
}
