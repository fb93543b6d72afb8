/*
 * Scrolls the credits up the screen, either as a standalone screen with its own background and
 * music, or over a running game. The constructor turns each CreditNames entry into one or two text
 * lines stacked downward from Y = 1130, then places and scales them for the resolution. Update
 * moves every line up at a resolution-scaled speed, Draw skips lines far off screen, and isDone
 * reports when the last entry has risen above the top. Standalone, the screen exits by itself when
 * finished; in game, Update never exits it.
 */
using System.Collections.Generic;
using FENRELIX.Code.GUI.Input;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace FENRELIX.Code.GUI {
	public class CreditsScreen : MenuScreen {
		
		/// <summary>
		/// True when shown over a running game: no background or back panel, the back button
		/// disabled, no music handling, and scrolling pauses while the world is not running.
		/// </summary>
		private bool m_inGame;

		private const string START_CUE = "NarrationArena10";
		/// <summary>
		/// Ensures the INTRO music is started only once, after START_CUE has stopped.
		/// </summary>
		private bool m_musicStarted;

		/// <summary>
		/// One inner list per CreditNames entry, holding one text per column. isDone relies on each
		/// inner list having at least one element, which holds because Split always returns at
		/// least one segment.
		/// </summary>
		private List<List<GUIComponentText>> m_creditLines = new List<List<GUIComponentText>>();

		public CreditsScreen( ScreenManager screenManager, bool inGame ) : base( screenManager ) {
			m_location = GUIConstants.NATIVE_CENTER;
			m_size = new Vector2( GUIConstants.NATIVE_SCREEN_WIDTH, GUIConstants.NATIVE_SCREEN_HEIGHT );

			m_inGame = inGame;

			if( !inGame ) {
				createBackgroundImage( "Screen_Start" );
			}
			else {
				m_drawBack = false;
				m_drawBorder = false;
			}

			Vector2 flushVector = m_location;
			flushVector.Y = 1130;

			foreach( string credit in CreditNames ) {
				List<GUIComponentText> subLines = new List<GUIComponentText>();

				// Set up if it is large, small, or normal.
				string font;
				string name;

				// Line spacing is 64, or 48 for tiny lines (64 * 0.75).
				float increment = 64;
				bool localize = false;

				// A leading "*" means a large, localized heading; "~" means a tiny, localized
				// line; anything else is a medium line shown verbatim. The prefix is dropped
				// before display.
				if( credit.StartsWith("*") ) {
					font = Fonts.CREDIT_LETTERS_LARGE;
					name = credit.Substring(1);
					localize = true;
				}
				else if( credit.StartsWith("~") ) {
					font = Fonts.CREDIT_LETTERS_TINY;
					name = credit.Substring(1);
					increment *= 0.75f;
					localize = true;
				}
				else {
					font = Fonts.CREDIT_LETTERS_MEDIUM;
					name = credit;
				}
				// "^" splits an entry into columns. Exactly two segments are placed 320 left and
				// right of center; one segment, or three or more, all stay centered.
				string[] segments = name.Split (new char[]{'^'});
				float columnShift = 320;
				for( int i = 0; i < segments.Length; i++ ) {
					Vector2 localLoc = flushVector;

					string text = segments[i];
					if( segments.Length == 2 ) {
						if( i == 0 ) {
							localLoc.X -= columnShift;
						}
						else {
							localLoc.X += columnShift;
						}
					}

					if( localize ) {
						// Localized segments are display-name keys, so each column is looked up on
						// its own; "~Design^Engineering" yields two lookups.
						text = GameDataManager.getDisplayName( text );
					}
					GUIComponentText creditText = new GUIComponentText( localLoc );
					creditText.setFont( font );
					creditText.setText( text );
					creditText.setJustification( GUIComponent.Justification.CENTER );
					creditText.centerVertically();
					// The BLACK_CREDITS progress flag switches every line from white to black
					// text.
					if( ProgressManager.hasFlag( ProgressManager.FlagSet.FLAGS, ProgressManager.BLACK_CREDITS ) ) {
							
						creditText.setTextColor( Color.Black );
					}
					else {
						creditText.setTextColor( Color.White );
					}

					subLines.Add( creditText );
				}

				m_creditLines.Add( subLines );

				flushVector.Y += increment;
			}

			GUIComponentButton button = createCancelButton();
			button.setText( GameDataManager.getDisplayName("Shell_Back") );
			button.setPressSound( "MenuBack" );
			// The back button stays hidden; in game it is also disabled.
			button.hide();
			if( m_inGame ) {
				button.disable();
			}

			scaleForResolution();

			float modifier = GUIConstants.getResolutionScale();

			// Credit lines are not added as components, so here each one is moved to its
			// resolution-scaled location with CENTER flush and scaled by the same factor as the
			// rest of the screen.
			foreach( List<GUIComponentText> textList in m_creditLines ) {
				foreach( GUIComponentText text in textList ) {
					text.setScaledLocation( text.getLocation(), GUIComponent.Flush.CENTER);
					text.modifyScale( modifier );
				}
			}

			// Standalone only: music is stopped when no world is in progress, and START_CUE plays
			// once; Update starts INTRO after it ends.
			if( !inGame ) {
				if( !World.isInProgress() ) {
					AudioManager.stopMusic();
				}
				ProgressManager.playCueOnce( START_CUE );
			}
		}

		protected override void handleCommands() {
			// Look for component commands.
			foreach( GUIComponent component in m_components ) {
				ComponentCommand command = component.getCommand();
				if( command != null && command.Activated ) {
					// Go back if at the main menu.
					if( command.m_type.Equals( "CANCEL" ) ) {
						exit();
					}

					command.Activated = false;
					break;
				}
			}
		}

		private void exit() {
			ExitScreen();
			
			// Town music is started only when no world is in progress.
			if( !World.isInProgress() ) {
				AudioManager.playMusic( "TownMusicRough" );
			}
		}

		/// <summary>
		/// Each entry is one credit line in the format the constructor parses: an optional "*" or
		/// "~" prefix, then text with "^" between two columns. The order here is the on-screen
		/// order, and the last entry decides when isDone fires.
		/// </summary>
		public static string[] CreditNames = {
			"*Valvanix Games",
			"",

			"~Design^Engineering",
			"Arlen Dunmore^Gideon Ashby",
			"",
			"~Design and Writing^Engineering",
			"Grant Harlow^Anders Calder",
			"",
			"~Sound and Music^Art",
			"Dorian Penwick^Jana Fenn",
			"",
			"~featuring",
			"Lowell Brightwater",
			"~as the Narrator",
			"",
			"",

			"*Additional Credits",
			"",

			"~Models and Weapons",
			"Milo Ferrant",
			"",
			"~Animation",
			"Marty Quell",
			"",
			"~Visual FX",
			"Ansel Moray",
			"",
			"~QA",
			"Jasper Kettle",
			"",
			"~Map Beautification",
			"Brent Oakes",
			"",
			"~Map Beautification",
			"Toby Whitcombe",
			"",
			"~AdditionalVoices",
			"Avery Blaine",
			"",
			"~AdditionalVoices",
			"Kira Walden",
			"",
			"~AdditionalEngineering",
			"Rupert Hale",
			"Reid T. Marlow",
			"Gareth Corvin",
			"OutOfOrder Games",
			"Evan \"quillfeather\" Lark",
			"",
			"~Localization",
			"Elena Varga (EV Translation)",
			"",
			"~CertTesting",
			"VMC Game Labs",
			"",
			"~TestManagers",
			"Silas Grover",
			"Edwin Mallory",
			"",
			"~SrLeads",
			"Julian Dorsey",
			"Anton Treves",
			"",
			"~TestLead",
			"Wallace N. Conway II",
			"",
			"~SoftwareTestEngineers",
			"Percy Bramble",
			"Fenton Cole",
			"Curtis Hadley",
			"Rowan Mercer",
			"Joel Petrov",
			"",
			"",
			"*Special Thanks",
			"",
			"Ada Linwood",
			"Dexter Ember",
			"Amos Arden",
			"Stuart Goldfield",
			"Alec Amberly",
			"Hugo Dane",
			"Tobias Pallister",
			"Jude Ellery",
			"Rosa Sterling",
			"and",
			"Adrian Dunmore",
			"",
			"",
			"*Acknowledgements",
			"",
			"~ValvanixGamesThanks4",
			"~ValvanixGamesThanks5",
			"",
			"Jonah & Sylvia Brightwater",
			"Vera Holt",
			"Albert & Mira Harlow",
			"Jill, Edie, & Ira Harlow",
			"Dale & Doris Penwick",
			"Maren Lacey",
			"Ada Linwood",
			"Alma Morrow Lind",
			"Morgan Pike",
			"Adrian Dunmore",
			"Greta Rollins",
			"Jack, Lena, & Dean Ashby",
			"Rosa Sterling",
			"Joss Stanwick",
			"Wes Calder & Tess Chandler",
			"Elsa Calder",
			"Felix & Nora Fenn",
			"",
			"",
			"",
			"",

			"*WarnerBrosPublishedBy",
			"",
			"*WarnerBrosInteractiveEntertainment",
			"",
			"~DirectorDeveloperRelationsAcquisitions",
			"Miles Lorne",
			"",
			"~AttorneyLegalBusinessAffairs",
			"Alice Carver",
			"",
			"~RatingsSpecialist",
			"Abel Frost",
			"",
			"~SubmissionSpecialist",
			"Jared Trent",
			"",
			"~ManagerFirstPartyOperations",
			"Willa Bristow",
			"",
			"~CoordinatorMarketing",
			"Lacey Winslow",
			"",
			"~ManagerMarketing",
			"Harvey Lindell",
			"",
			"~CoordinatorMarketingAssets",
			"Jolie Marsh",
			"",
			"~ManagerMarketingAssets",
			"Dwayne Fairley",
			"",
			"~VicePresidentMarketing",
			"Drew Millan",
			"",
			"~RepresentativePR",
			"Hazel Hargrove",
			"",
			"~ManagerPR",
			"Tamsin Fisk",
			"",
			"~VicePresidentPR",
			"Reese Sinclair",
			"",
			"~DirectorFirstPartyOperations^DirectorTalentRelations",
			"Bryn Alder^Kara Finch",
			"",
			"~ManagerRightsandClearance^DirectorInformationTechnology",
			"Joan Elwood^Alden Duval",
			"",
			"~InformationTechnology^InformationTechnology",
			"Amelia Hardwick^Seth Mayfield",
			"Jonas Lebrun^Melvin Barlow",
			"Rhea Cowan^Mason 'Tank' Rowland",
			"Aldous Beckett^Paxton Pryor",
			"",
			"~SalesUS^SalesUS",
			"Maude Dorval^Glen Mackey",
			"Phoebe Armitage^Shelby Gale",
			"Marisa Lyle-Clayton^Abby Rourke",
			"Eden Stroud^Cole Stratton",
			"Petra Cobb^ ",
			"",
			"~SalesBrazil^SalesCanada",
			"Caio Ornelas^D. Desmond Sutcliffe",
			"",
			"~SalesCanada^SalesMexico",
			"Rune Falk^Javier Corral",
			"",
			"~SpecialistSalesProjects^ManagerTradeMarketing",
			"Dina Laroche^Stellan Hoskins",
			"",
			"~ManagerSalesAnalysis^ManagerSalesAnalysis",
			"Clive Hurst^Delia Garnett",
			"Sol Hartley^ ",
			"",
			"~ManagerBusinessDevelopmentLicensing",
			"Bram Ellison",
			"",
			"~AnalystBusinessDevelopment",
			"Axel Schroder",
			"",
			"~DirectorSalesAnalysis^ManagerSalesCommunications",
			"Nate Pellegrino^Gwen Archer",
			"",
			"~VicePresidentTradeMarketing",
			"Ines Markley",
			"",
			"~SeniorVicePresidentSalesAmericas",
			"Kieran Kearney",
			"",
			"~VicePresidentBusinessDevelopment^DeputyGeneralCounsel",
			"Sean Jarvis^Judith Stokes",
			"",
			"~VicePresidentFinance^VicePresidentProduction",
			"Stefan Chalmers^Piers Wylde",
			"",
			"~VicePresidentDevelopment",
			"Kendall Stanton",
			"",
			"~SeniorVicePresidentWorldwideMarketing",
			"Roscoe Ames",
			"",
			"~SeniorVicePresidentProductionDevelopment",
			"Selena Royce",
			"",
			"~SeniorVicePresidentBusinessOperations",
			"Delphine Barker",
			"",
			"~SeniorVicePresidentGamesEU",
			"Oscar Wendt",
			"",
			"~President",
			"Marcel Trudeau",
			"",
			"",
			"*EMEARegionalOffice",
			"",
			"~MarketingPRDirectorEMEA",
			"Harriet Woodbury",
			"",
			"~PAtoHarrietWoodbury^ProductManagerEMEA",
			"Lena McAllister^Rory Lightfoot",
			"",
			"~MarketingManagerEMEA^MarketingManagerEMEA",
			"Jess Fairbanks^Octave Perrin",
			"",
			"~PrManagerEMEA^PrExecutiveEMEA",
			"Joy Skelton^Gordon Kelso",
			"",
			"~JuniorManagerCreativeServicesLocalisationEMEA",
			"Zara Thorne",
			"",
			"~MarketingPRIntern^SalesAnalysisManagerEMEA",
			"Jamie MacLeod^Dermot Price",
			"",
			"~SalesAnalysisManagerEMEA^SalesCoordinatorEMEA",
			"Dermot Price^Samir Ashford",
			"",
			"~DirectorInternationalFinance",
			"Malcolm Marwood",
			"",
			"",
			"*APACRegionalOffice",
			"",
			"~DirectorSalesandMarketingAPAC",
			"Mitchell Ainsley",
			"",
			"~ManagerPublicRelationsAPAC",
			"Jules Gresham",
			"",
			"~ManagerMarketingAPAC^NationalAccountManager",
			"Neil Wade^Duncan Carlisle Hyde",
			"",

			"",
			"",
			"",
			"FMOD Sound System, Copyright © Firelight Technologies, LTD., 1994-2012",
			"",
			"Powered by Mono, a high-peformance runtime engine from Xamarin",
			"Copyright © 2011-2012, Xamarin Inc.",
			"Copyright © 2001-2010, Novell Inc.",
			"",
			"",
			"",
			"",
			"~ValvanixGamesShortCopyright",
			"www.studio.example",
			"",
			"",
			"",
			"",
			"",
		};

		public override void Update( GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen ) {
			base.Update( gameTime, otherScreenHasFocus, coveredByOtherScreen );

			// The music check runs before the in-game early return, but its !m_inGame test keeps
			// it to the standalone screen.
			if( !m_inGame && !m_musicStarted && !AudioManager.IsPlayingCue( START_CUE ) && !World.isInProgress() ) {
				AudioManager.playMusic( "INTRO" );
				m_musicStarted = true;
			}

			// In game, the lines freeze while the world is not running.
			if( m_inGame && !World.isRunning() ) return;

			// Speed is 57 units per second times the resolution scale; at scale 1.5 that is 85.5
			// per second, and a 1/60 s frame moves each line up about 1.43.
			float speedModifier = 57 * GUIConstants.getResolutionScale();
			Vector2 shiftVector = new Vector2( 0, -( speedModifier * (float)gameTime.ElapsedGameTime.TotalSeconds ) );

			foreach( List<GUIComponentText> textList in m_creditLines ) {
				foreach( GUIComponentText text in textList ) {
					text.shiftLocation( shiftVector );
				}
			}

			// Standalone credits exit on their own once isDone is true.
			if( !m_inGame && isDone() ) {
				exit();
			}
		}

		public override void Draw( GameTime gameTime ) {

			// The background is drawn before the sprite batch begins, and only when no world is in
			// progress.
			if( !World.isInProgress() ) {
				m_background.Draw( this.ScreenManager.SpriteBatch );
			}

			this.ScreenManager.SpriteBatch.Begin( SpriteSortMode.Deferred, BlendState.NonPremultiplied );

			// The border and back panel follow the base screen's flags; in game both are turned
			// off in the constructor.
			Rectangle area = getArea();

			if( m_drawBorder ) {
				Rectangle border = new Rectangle( area.X - 1, area.Y - 1, area.Width + 2, area.Height + 2 );
				DrawManager.drawRectangle( this.ScreenManager.SpriteBatch, border, m_borderColor );
			}
			if( m_drawBack ) {
				DrawManager.drawRectangle( this.ScreenManager.SpriteBatch, area, m_backColor );
			}

			foreach( GUIComponent component in m_components ) {
				component.Draw( this.ScreenManager.SpriteBatch );
			}
			
			foreach( List<GUIComponentText> textList in m_creditLines ) {
				foreach( GUIComponentText text in textList ) {

					// Lines more than 150 below the screen height, or more than 150 above the top,
					// are not drawn but keep moving in Update.
					float yValue = text.getLocation().Y;
					if( yValue > GUIConstants.SCREEN_HEIGHT + 150f ) {
						continue;
					}
					if( yValue < -150f ) {
						continue;
					}

					text.Draw( this.ScreenManager.SpriteBatch );
				}
			}

			this.ScreenManager.SpriteBatch.End();
		}

		protected bool isDone() {
			// Uses the first segment of the last entry. Because every other line sits above it,
			// all of them have already passed the top by the time its Y drops below 0.
			if( m_creditLines[m_creditLines.Count-1][0].getLocation().Y < 0 ) {
				return true;
			}
			return false;
		}
	}
}
