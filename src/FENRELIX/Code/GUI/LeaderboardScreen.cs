/*
 * Downloads a leaderboard asynchronously and shows it as a page of twelve row components, with the
 * local player's row marked and the selection scrollable across pages. LoadContent records the
 * local Steam id and starts a "Me" read. Each frame, Update polls the pending IAsyncResult and
 * routes it by its AsyncState string to onDownload or onPaged, which rebuild m_entries and set
 * m_firstRow and m_selectedRow. Draw and drawRows then copy entry values into the row components.
 * Input moves the selection through selectNextRow and selectPrevRow, which scroll through the
 * local entries or ask the reader for another page. The X button cycles through the Friends, Me
 * and Top views, activating a row opens the Steam overlay for that player, and all of this is
 * ignored while a request is pending.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Net;

using FENRELIX.Code.GUI;
using FENRELIX;
using FENRELIX.Code.Helpers;

namespace FENRELIX.Code.GUI
{
    /// <summary>
    /// Full-screen menu for one leaderboard; what is read comes from the LeaderboardData passed in,
    /// and only one download or page request is pending at a time.
    /// </summary>
    public sealed class LeaderboardScreen : MenuScreen
    {
        private const int TITLE_HEIGHT = 75;
        private const int HEADER_HEIGHT = 50;
        private const int MARGIN = 50;
        /// <summary>
        /// Safe-area height less two top margins, the title band, the header band and one more
        /// margin, i.e. Height - 225; used only by tableArea as the unscaled table height.
        /// </summary>
        private static readonly int TABLE_HEIGHT = GUIConstants.NATIVE_TITLE_SAFE_AREA.Height - MARGIN * 2 - TITLE_HEIGHT - HEADER_HEIGHT - MARGIN;
        /// <summary>
        /// Vertical spacing of the row components: the first sits at Y 374, so row i is at 374 +
        /// 37i and the twelfth at 781, above the down arrow at 820.
        /// </summary>
        private const int ROW_HEIGHT = 37;
        /// <summary>
        /// Count of row components and the step by which m_firstRow jumps between pages.
        /// </summary>
        private static readonly int PAGE_SIZE = 12;

        /// <summary>
        /// Which read startDownloading issues; cycleView steps FRIENDS to ME to TOP and back to
        /// FRIENDS.
        /// </summary>
        private enum View
        {
            FRIENDS,
            ME,
            TOP,
        }

        /// <summary>
        /// One table row: background panel, optional highlight, rank, name and score texts, and ten
        /// checkmark images. Children sit at offsets from the row location, and every scale or
        /// location change is passed on to all of them.
        /// </summary>
        private class LeaderboardRowComponent : GUIComponent
        {
            private GUIComponentImage Panel { get; set; }
            private GUIComponentImage HighlightPanel { get; set; }
            private GUIComponentText RankText { get; set; }
            private GUIComponentText NameText { get; set; }
            private GUIComponentText ScoreText { get; set; }
            /// <summary>
            /// Ten images, one per low bit of the value given to setIdols.
            /// </summary>
            private GUIComponentImage[] Checkmarks { get; set; }

            /// <summary>
            /// Set each frame by drawRows for the selected slot; clearText resets it.
            /// </summary>
            public bool Highlight { get; set; }

            public LeaderboardRowComponent(Vector2 location)
                : base(location)
            {
                this.Panel = new GUIComponentImage(location);
                this.Panel.setJustification(GUIComponent.Justification.CENTER);
                this.Panel.setTexture("GUI\\Shell\\leaderboard_bar");

                this.HighlightPanel = new GUIComponentImage(location);
                this.HighlightPanel.setJustification(GUIComponent.Justification.CENTER);
                this.HighlightPanel.setTexture("GUI\\Text_Highlight_04");
                this.HighlightPanel.StretchX = 1.736f;
                this.HighlightPanel.StretchY = 0.5385f;

                // Offsets from the row centre: rank starts 648 pixels left, name 340 pixels left,
                // and the score is right-aligned 660 pixels right of centre.
                this.RankText = new GUIComponentText(location + new Vector2(-648, 1));
                this.RankText.setFont(Fonts.LEADERBOARD_NUMBERS);
                this.RankText.setJustification(GUIComponent.Justification.LEFT);
                this.RankText.centerVertically();
                this.RankText.setScale(0.8f);

                this.NameText = new GUIComponentText(location + new Vector2(-340, 0));
                this.NameText.setFont(Fonts.MEDIUM_LETTERS);
                this.NameText.setJustification(GUIComponent.Justification.LEFT);
                this.NameText.centerVertically();
                this.NameText.setScale(0.8f);

                this.ScoreText = new GUIComponentText(location + new Vector2(660, 1));
                this.ScoreText.setFont(Fonts.LEADERBOARD_NUMBERS);
                this.ScoreText.setJustification(GUIComponent.Justification.RIGHT);
                this.ScoreText.centerVertically();
                this.ScoreText.setScale(0.8f);

                // Checkmarks use an absolute X of 1250 rather than an offset from the row,
                // stepping 41 pixels each (1250 up to 1619). This matches the 41-pixel step of the
                // idol header icons built by getIdolIcons from X 1245.
                Vector2 markLocation = new Vector2(1250, location.Y);
                this.Checkmarks = new GUIComponentImage[10];
                for (int i = 0; i < this.Checkmarks.Length; i++)
                {
                    this.Checkmarks[i] = new GUIComponentImage(markLocation);
                    this.Checkmarks[i].setLocation(markLocation);
                    this.Checkmarks[i].setJustification(Justification.CENTER);
                    this.Checkmarks[i].setTexture("GUI\\Shell\\x");
                    this.Checkmarks[i].hide();
                    markLocation.X += 41;
                }
            }

            /// <summary>
            /// Blanks a row for a slot past the last entry; with the name empty, isSelectable
            /// returns false, so empty slots cannot be chosen.
            /// </summary>
            public void clearText()
            {
                this.Highlight = false;

                this.RankText.setText(string.Empty);
                this.NameText.setText(string.Empty);
                this.ScoreText.setText(string.Empty);

                for (int i = 0; i < this.Checkmarks.Length; i++)
                {
                    this.Checkmarks[i].hide();
                }
            }

            public void setRank(int value)
            {
                this.RankText.setNumber(value);
            }

            /// <summary>
            /// Name turns dark blue when it equals myName. drawRows passes the gamertag itself as
            /// myName for the local player and null for others, so the local row is blue and the
            /// rest black.
            /// </summary>
            public void setName(string value, string myName)
            {
                this.NameText.setText(value);
                if (this.NameText.getText() == myName)
                {
                    this.NameText.setTextColor(Color.DarkBlue);
                }
                else
                {
                    this.NameText.setTextColor(Color.Black);
                }
            }

            public void setScore(int value)
            {
                this.ScoreText.setNumber(value);
            }

            /// <summary>
            /// Bit i of value shows checkmark i, so 5 (binary 101) shows checkmarks 0 and 2; bits
            /// above 9 are never read.
            /// </summary>
            public void setIdols(long value)
            {
                for (int i = 0; i < this.Checkmarks.Length; i++)
                {
                    if ((value & (1 << i)) == 0)
                    {
                        this.Checkmarks[i].hide();
                    }
                    else
                    {
                        this.Checkmarks[i].show();
                    }
                }
            }

            /// <summary>
            /// Hit area is the highlight panel's area shrunk by 20 pixels at top and bottom, 40
            /// pixels of height in total, keeping its centre.
            /// </summary>
            public override Rectangle getArea()
            {
                Rectangle area = this.HighlightPanel.getArea();
                area.Inflate(0, -20);
                return area;
            }

            /// <summary>
            /// Rows with no name, i.e. those emptied by clearText, are skipped for selection.
            /// </summary>
            public override bool isSelectable()
            {
                return !string.IsNullOrEmpty(this.NameText.getText());
            }

            public override void Draw(SpriteBatch spriteBatch)
            {
                this.Panel.Draw(spriteBatch);
                if (this.Highlight)
                {
                    this.HighlightPanel.Draw(spriteBatch);
                    this.HighlightPanel.Draw(spriteBatch);
                    this.HighlightPanel.Draw(spriteBatch);
                }
                this.RankText.Draw(spriteBatch);
                this.NameText.Draw(spriteBatch);
                this.ScoreText.Draw(spriteBatch);
                foreach (GUIComponentImage mark in this.Checkmarks)
                {
                    mark.Draw(spriteBatch);
                }

                base.Draw(spriteBatch);
            }

            public override void modifyScale(float modifier)
            {
                base.modifyScale(modifier);
                this.Panel.modifyScale(modifier);
                this.HighlightPanel.modifyScale(modifier);
                this.RankText.modifyScale(modifier);
                this.NameText.modifyScale(modifier);
                this.ScoreText.modifyScale(modifier);
                for (int i = 0; i < this.Checkmarks.Length; i++)
                {
                    this.Checkmarks[i].modifyScale(modifier);
                }
            }

            /// <summary>
            /// The shift has to be computed before base.setLocation replaces m_location, otherwise
            /// it would be zero and the children would stay put. Each child moves by the same
            /// delta, so its offset from the row is kept.
            /// </summary>
            public override void setLocation(Vector2 location)
            {
                Vector2 diff = location - this.m_location;

                base.setLocation(location);
                this.Panel.shiftLocation(diff);
                this.HighlightPanel.shiftLocation(diff);
                this.RankText.shiftLocation(diff);
                this.NameText.shiftLocation(diff);
                this.ScoreText.shiftLocation(diff);
                for (int i = 0; i < this.Checkmarks.Length; i++)
                {
                    this.Checkmarks[i].shiftLocation(diff);
                }
            }

            /// <summary>
            /// The base class places the row itself; each child then rescales its own location with
            /// the same flush setting.
            /// </summary>
            public override void setScaledLocation(float x, float y, GUIComponent.Flush flush)
            {
                base.setScaledLocation(x, y, flush);
                this.Panel.scaleLocation(flush);
                this.HighlightPanel.scaleLocation(flush);
                this.RankText.scaleLocation(flush);
                this.NameText.scaleLocation(flush);
                this.ScoreText.scaleLocation(flush);
                for (int i = 0; i < this.Checkmarks.Length; i++)
                {
                    this.Checkmarks[i].scaleLocation(flush);
                }
            }
        }

        /// <summary>
        /// Leaderboard description: its name for the reader calls, its display text id and its
        /// column list.
        /// </summary>
        private LeaderboardData m_data;
        /// <summary>
        /// Always PAGE_SIZE components; slot k shows entry m_firstRow + k.
        /// </summary>
        private List<LeaderboardRowComponent> m_rows = new List<LeaderboardRowComponent>();
        /// <summary>
        /// Reader entries with rank 0 removed; m_firstRow and m_selectedRow index into this list,
        /// not into the reader's.
        /// </summary>
        private List<LeaderboardEntry> m_entries = new List<LeaderboardEntry>();

        /// <summary>
        /// Upgrade graphic names in the same order as m_idolImages.
        /// </summary>
        private string[] m_idolIcons;
        private GUIComponentImage[] m_idolImages;
        /// <summary>
        /// One fewer than the icons, so a line falls between each pair of neighbouring icon
        /// columns.
        /// </summary>
        private GUIComponentBox[] m_idolGridLines;

        /// <summary>
        /// Offset of the highlighted slot from m_firstRow; drawRows highlights slot m_selectedRow
        /// and showGamercard opens entry m_firstRow + m_selectedRow.
        /// </summary>
        private int m_selectedRow;
        /// <summary>
        /// Index in m_entries of the entry shown in the top slot.
        /// </summary>
        private int m_firstRow;
        /// <summary>
        /// Rank at the edge of the page, saved by pageDown or pageUp so onPaged can find where to
        /// continue in the new entries.
        /// </summary>
        private int m_lastRank;

        private LeaderboardReader m_leaderboardReader;
        /// <summary>
        /// Non-null while a read or page request is pending; isDownloading tests it, and its
        /// AsyncState string tells Update which handler to call.
        /// </summary>
        private IAsyncResult m_downloadingData;
        private View m_view;

        private GUIComponentBox m_boxOne;
        private GUIComponentBox m_boxTwo;
        private GUIComponentText m_modeText;
        private GUIComponentImage m_headerBar;
        private GUIComponentText m_rankLabel;
        private GUIComponentText m_gamertagLabel;
        private GUIComponentText m_scoreLabel;
        private GUIComponentText m_viewText;
        private GUIComponentText m_totalText;
        private GUIComponentImage m_upArrow;
        private GUIComponentImage m_downArrow;

        /// <summary>
        /// Local player's Steam id, compared with each entry's Gamer.Id to find and colour the
        /// player's own row.
        /// </summary>
        private ulong m_gamerTag;

        /// <summary>
        /// Builds every component at fixed native coordinates and then rescales for the resolution;
        /// no data is fetched until LoadContent.
        /// </summary>
        public LeaderboardScreen(ScreenManager screenManager, LeaderboardData data)
            : base(screenManager)
        {
            this.m_data = data;
            this.m_selectedRow = 0;
            this.m_firstRow = 0;
            this.m_drawBack = false;
            this.m_drawBorder = false;

            this.SelectionChangeSound = "MenuSelect";

            createBackgroundImage(this, "Screen_Start");

            // Two translucent black layers: alpha 0.47 over the full screen height, and a darker
            // 0.68 band from Y 214 to 907 behind the table.
            Color boxOneColor = new Color(0f, 0f, 0f, 0.47f);
            this.m_boxOne = new GUIComponentBox(new Vector2(275, 0));
            this.m_boxOne.setColors(boxOneColor, boxOneColor);
            this.m_boxOne.setSize(1384, GUIConstants.NATIVE_SCREEN_HEIGHT);
            this.addComponent(this.m_boxOne);

            Color boxTwoColor = new Color(0f, 0f, 0f, 0.68f);
            this.m_boxTwo = new GUIComponentBox(new Vector2(275, 214));
            this.m_boxTwo.setColors(boxTwoColor, boxTwoColor);
            this.m_boxTwo.setSize(1384, 693);
            this.addComponent(this.m_boxTwo);

            GUIComponentImage titleBar = new GUIComponentImage(Vector2.Zero);
            titleBar.setTexture("GUI\\Shell\\leaderboard_header");
            titleBar.setJustification(GUIComponent.Justification.CENTER);
            titleBar.setVerticalJustification(GUIComponent.VerticalJustification.CENTER);
            this.addComponent(titleBar);

            this.m_titleText = MenuScreen.createTitleText(this);
            this.m_titleText.setLocation(new Vector2(GUIConstants.NATIVE_CENTER_X, 150));
            this.m_titleText.setText(GameDataManager.getDisplayName("LeaderboardSelectScreenTitle"));

            // Done after the title text is positioned so the bar sits centred behind it.
            titleBar.setLocation(this.m_titleText.getLocation());

            this.m_modeText = new GUIComponentText(new Vector2(306, 250));
            this.m_modeText.setJustification(GUIComponent.Justification.LEFT);
            this.m_modeText.centerVertically();
            this.m_modeText.setTextColor(Color.White);
            this.m_modeText.setFont(Fonts.SUBTITLES);
            this.addComponent(this.m_modeText);

            this.m_headerBar = new GUIComponentImage(new Vector2(GUIConstants.NATIVE_CENTER_X, 302));
            this.m_headerBar.setTexture("GUI\\Shell\\leaderboard_bar");
            this.m_headerBar.setJustification(GUIComponent.Justification.CENTER);
            this.m_headerBar.setVerticalJustification(GUIComponent.VerticalJustification.CENTER);
            // The header uses the same bar texture as the rows, stretched to 1.41 times their
            // height.
            this.m_headerBar.StretchY = 1.41f;
            this.addComponent(this.m_headerBar);

            this.m_rankLabel = new GUIComponentText(new Vector2(302, 302));
            this.m_rankLabel.setJustification(GUIComponent.Justification.LEFT);
            this.m_rankLabel.centerVertically();
            this.m_rankLabel.setTextColor(Color.Black);
            this.m_rankLabel.setFont(Fonts.SUBTITLES);
            this.m_rankLabel.setText(GameDataManager.getDisplayName("RANK"));
            this.m_rankLabel.setScale(0.8f);
            this.addComponent(this.m_rankLabel);

            this.m_gamertagLabel = new GUIComponentText(new Vector2(620, 302));
            this.m_gamertagLabel.AlwaysUpperCase = true;
            this.m_gamertagLabel.setJustification(GUIComponent.Justification.LEFT);
            this.m_gamertagLabel.centerVertically();
            this.m_gamertagLabel.setTextColor(Color.Black);
            this.m_gamertagLabel.setFont(Fonts.SUBTITLES);
            this.m_gamertagLabel.setText(GameDataManager.getDisplayName("SteamID"));
            this.m_gamertagLabel.setScale(0.8f);
            this.addComponent(this.m_gamertagLabel);

            this.m_scoreLabel = new GUIComponentText(new Vector2(1628, 302));
            this.m_scoreLabel.setJustification(GUIComponent.Justification.RIGHT);
            this.m_scoreLabel.centerVertically();
            this.m_scoreLabel.setTextColor(Color.Black);
            this.m_scoreLabel.setFont(Fonts.SUBTITLES);
            this.m_scoreLabel.setText(GameDataManager.getDisplayName("SCORE"));
            this.m_scoreLabel.setScale(0.8f);
            this.addComponent(this.m_scoreLabel);

            this.m_viewText = new GUIComponentText(new Vector2(306, 870));
            this.m_viewText.setJustification(GUIComponent.Justification.LEFT);
            this.m_viewText.centerVertically();
            this.m_viewText.setTextColor(Color.White);
            this.m_viewText.setFont(Fonts.SUBTITLES);
            this.addComponent(this.m_viewText);

            this.m_totalText = new GUIComponentText(new Vector2(1624, 870));
            this.m_totalText.setJustification(GUIComponent.Justification.RIGHT);
            this.m_totalText.centerVertically();
            this.m_totalText.setTextColor(Color.White);
            this.m_totalText.setFont(Fonts.SUBTITLES);
            this.addComponent(this.m_totalText);

            // Each row opens the gamercard when activated, so with a mouse a click on a row works
            // without the confirm button.
            Vector2 rowLocation = new Vector2(GUIConstants.NATIVE_CENTER_X, 374);
            for (int i = 0; i < PAGE_SIZE; i++)
            {
                LeaderboardRowComponent row = new LeaderboardRowComponent(rowLocation);
                row.OnActivated += this.showGamercard;
                this.m_rows.Add(row);
                this.addComponent(row);
                rowLocation.Y += ROW_HEIGHT;
            }

            // Rotated copies of one arrow texture, a quarter turn one way for up and three
            // quarters for down. They start fully faded and are faded in and out by Update
            // depending on whether there is more to scroll to.
            this.m_upArrow = new GUIComponentImage(new Vector2(GUIConstants.NATIVE_CENTER_X, 344));
            this.m_upArrow.setTexture("GUI\\Shell\\lost_and_found_arrows");
            this.m_upArrow.setJustification(GUIComponent.Justification.CENTER);
            this.m_upArrow.setVerticalJustification(GUIComponent.VerticalJustification.CENTER);
            this.m_upArrow.Angle = (float)(Math.PI / 2.0);
            this.m_upArrow.FadeOpacity = 0;
            this.m_upArrow.WobbleDistance = 8;
            this.m_upArrow.WobbleSpeed = 0.03f;
            this.addComponent(this.m_upArrow);

            this.m_downArrow = new GUIComponentImage(new Vector2(GUIConstants.NATIVE_CENTER_X, 820));
            this.m_downArrow.setTexture("GUI\\Shell\\lost_and_found_arrows");
            this.m_downArrow.setJustification(GUIComponent.Justification.CENTER);
            this.m_downArrow.setVerticalJustification(GUIComponent.VerticalJustification.CENTER);
            this.m_downArrow.Angle = (float)(Math.PI * 3.0 / 2.0);
            this.m_downArrow.FadeOpacity = 0;
            this.m_downArrow.WobbleDistance = 8;
            this.m_downArrow.WobbleSpeed = 0.03f;
            this.m_downArrow.WobbleShift = 30;
            this.addComponent(this.m_downArrow);

            //Create Buttons
            this.m_xButton = createButtonX(this);
            // Cycles the view. This label names the view the next press will switch to and is kept
            // current by onDownload.
            this.m_xButton.enable();
            this.m_xButton.setText(GameDataManager.getDisplayName("MyScore"));
            this.m_xButton.OnActivated += this.cycleView;

            GUIComponentButton confirmButton = null;
            // The confirm and Y buttons exist only for controller or keyboard input; with a mouse
            // the rows and arrows are used directly.
            if (!ConfigOptions.UseMouse)
            {
                confirmButton = createConfirmButtonOnly(this);
                confirmButton.enable();
                confirmButton.setText(GameDataManager.getDisplayName("SteamID"));
                confirmButton.OnActivated += this.showGamercard;
            }

            GUIComponentButton cancelButton = createCancelButton(this);
            cancelButton.setText(GameDataManager.getDisplayName("Exit"));
            cancelButton.OnActivated += this.ExitScreen;

            if (!ConfigOptions.UseMouse)
            {
                this.m_yButton = createButtonY(this);
                this.m_yButton.disable();
            }

            this.getIdolIcons();
            this.scaleForResolution();
        }

        public override void LoadContent()
        {
            // The id is read before the first download so onDownload and drawRows can recognise
            // the player's own entry.
            this.m_gamerTag = SteamWrapper.SteamWrapper_GetSteamId();
            this.startDownloading(View.ME);
        }

        /// <summary>
        /// Each view issues a different reader call with the leaderboard name and a state string.
        /// None of these strings is "Page Up" or "Page Down", so Update sends their completion to
        /// onDownload. m_view changes at once, so the view label updates while the download runs.
        /// </summary>
        private void startDownloading(View view)
        {
            switch (view)
            {
                case View.FRIENDS:
                    this.m_downloadingData = LeaderboardReader.BeginFriendRead(this.m_data.Name, "Friends");
                    break;
                case View.ME:
                    this.m_downloadingData = LeaderboardReader.BeginUserRead(this.m_data.Name, "Me");
                    break;
                case View.TOP:
                    this.m_downloadingData = LeaderboardReader.BeginGlobalRead(this.m_data.Name, "Top");
                    break;
            }
            this.m_view = view;
        }

        /// <summary>
        /// Finishes a full read. The selection first goes to the reader's PageStart, with
        /// m_firstRow half a page above it (PageStart 20 gives m_firstRow 14).
        /// </summary>
        private void onDownload(IAsyncResult result)
        {
            this.m_downloadingData = null;
            this.m_leaderboardReader = LeaderboardReader.EndRead(result);

            this.m_selectedRow = this.m_leaderboardReader.PageStart;
            this.m_firstRow = Math.Max(this.m_selectedRow - PAGE_SIZE / 2, 0);

            this.m_entries.Clear();
            foreach (LeaderboardEntry entry in this.m_leaderboardReader.Entries)
            {
                // Entries with rank 0 are dropped here and again in onPaged, so every index in
                // m_entries belongs to a ranked entry.
                if (entry.Rank != 0)
                {
                    this.m_entries.Add(entry);
                }
            }

            // Outside the Top view, the page is snapped to the one holding the player's own entry:
            // index 27 gives m_firstRow 24 and m_selectedRow 3.
            if (this.m_leaderboardReader != null && this.m_view != View.TOP)
            {
                for (int i = 0; i < this.m_entries.Count; i++)
                {
                    if (this.m_entries[i].Gamer.Id == this.m_gamerTag)
                    {
                        this.m_firstRow = (i / PAGE_SIZE) * PAGE_SIZE;
                        this.m_selectedRow = i - this.m_firstRow;
                        break;
                    }
                }
            }

            // Labels the X button with the view that cycleView will switch to next, matching the
            // names drawTitle uses for those views.
            switch (this.m_view)
            {
                case View.FRIENDS:
                    this.m_xButton.setText(GameDataManager.getDisplayName("MyScore"));
                    break;
                case View.ME:
                    this.m_xButton.setText(GameDataManager.getDisplayName("Overall_Leaderboard"));
                    break;
                case View.TOP:
                    this.m_xButton.setText(GameDataManager.getDisplayName("Friends"));
                    break;
            }
        }

        /// <summary>
        /// One header icon per upgrade of unit "1_BaseAttacker", placed from X 1245 in 41-pixel
        /// steps at Y 322 and bottom-justified. Icons and grid lines stay hidden until drawRows
        /// meets an IDOL_ICONS column. At least one upgrade is needed, because the grid-line array
        /// has Count - 1 elements.
        /// </summary>
        private void getIdolIcons()
        {
            UnitData idolUnitData = GameDataManager.getUnitData("1_BaseAttacker");
            this.m_idolIcons = new string[idolUnitData.Upgrades.Count];
            this.m_idolImages = new GUIComponentImage[idolUnitData.Upgrades.Count];
            this.m_idolGridLines = new GUIComponentBox[idolUnitData.Upgrades.Count - 1];
            Vector2 iconLocation = new Vector2(1245, 322);
            int count = 0;
            foreach (UpgradeData upgradeData in idolUnitData.Upgrades)
            {
                this.m_idolIcons[count] = upgradeData.Graphic;
                this.m_idolImages[count] = new GUIComponentImage(iconLocation);
                this.m_idolImages[count].setTexture("GUI\\Shell\\leaderboard_bar");
                this.m_idolImages[count].setJustification(Justification.CENTER);
                this.m_idolImages[count].setVerticalJustification(VerticalJustification.BOTTOM);
                this.m_idolImages[count].setScale(0.5245f);
                this.m_idolImages[count].setTexture(upgradeData.Graphic);
                this.m_idolImages[count].hide();
                this.addComponent(this.m_idolImages[count]);

                if (count < this.m_idolGridLines.Length)
                {
                    // Each line is 2 pixels wide and 450 tall, placed 24 pixels right of and 32
                    // below its icon, so it runs down through the table between two checkmark
                    // columns.
                    this.m_idolGridLines[count] = new GUIComponentBox(iconLocation + new Vector2(24, 32));
                    this.m_idolGridLines[count].setColors(Color.Black, Color.Black);
                    this.m_idolGridLines[count].setSize(2, 450);
                    this.m_idolGridLines[count].hide();
                    this.addComponent(this.m_idolGridLines[count]);
                }

                iconLocation.X += 41;
                count++;
            }
        }

        /// <summary>
        /// The title-safe area with every field multiplied by scale and truncated to int.
        /// </summary>
        private Rectangle titleArea(float scale)
        {
            Rectangle titleArea = GUIConstants.NATIVE_TITLE_SAFE_AREA;
            titleArea.X = (int)(titleArea.X * scale);
            titleArea.Y = (int)(titleArea.Y * scale);
            titleArea.Width = (int)(titleArea.Width * scale);
            titleArea.Height = (int)(titleArea.Height * scale);

            return titleArea;
        }

        /// <summary>
        /// Band of HEADER_HEIGHT directly below the TITLE_HEIGHT band, scaled like titleArea.
        /// </summary>
        private Rectangle headerArea(float scale)
        {
            Rectangle headerArea = GUIConstants.NATIVE_TITLE_SAFE_AREA;
            headerArea.X = (int)(headerArea.X * scale);
            headerArea.Y = (int)((headerArea.Y + TITLE_HEIGHT) * scale);
            headerArea.Width = (int)(headerArea.Width * scale);
            headerArea.Height = (int)(HEADER_HEIGHT * scale);

            return headerArea;
        }

        /// <summary>
        /// Starts below both the title and header bands and is TABLE_HEIGHT tall, all scaled; at
        /// scale 0.5 its Y is (safe.Y + 125) * 0.5.
        /// </summary>
        private Rectangle tableArea(float scale)
        {
            Rectangle tableArea = GUIConstants.NATIVE_TITLE_SAFE_AREA;
            tableArea.X = (int)(tableArea.X * scale);
            tableArea.Y = (int)((tableArea.Y + HEADER_HEIGHT + TITLE_HEIGHT) * scale);
            tableArea.Width = (int)(tableArea.Width * scale);
            tableArea.Height = (int)(TABLE_HEIGHT * scale);

            return tableArea;
        }

        /// <summary>
        /// Only sets the mode, view and total texts each frame; the text components draw
        /// themselves. The total shows 0 until a reader exists.
        /// </summary>
        private void drawTitle(SpriteBatch spriteBatch, GameTime gameTime)
        {
            this.m_modeText.setText(GameDataManager.getDisplayName("MODE") + ": ");
            this.m_modeText.addText(GameDataManager.getDisplayName(this.m_data.DisplayTextId));

            this.m_viewText.setText(GameDataManager.getDisplayName("VIEW") + ": ");
            switch (this.m_view)
            {
                case View.FRIENDS:
                    this.m_viewText.addText(GameDataManager.getDisplayName("Friends"));
                    break;
                case View.ME:
                    this.m_viewText.addText(GameDataManager.getDisplayName("MyScore"));
                    break;
                default:
                    this.m_viewText.addText(GameDataManager.getDisplayName("Overall_Leaderboard"));
                    break;
            }

            this.m_totalText.setText(GameDataManager.getDisplayName("TOTAL") + ": ");
            if (this.m_leaderboardReader != null)
            {
                this.m_totalText.addNumber(this.m_leaderboardReader.TotalLeaderboardSize);
            }
            else
            {
                this.m_totalText.addNumber(0);
            }
        }

        /// <summary>
        /// Maps entry index row to slot row - m_firstRow for each of the PAGE_SIZE slots, clears
        /// slots past the last entry, and fills the others from the columns defined in m_data.
        /// </summary>
        private void drawRows(SpriteBatch spriteBatch, GameTime gameTime)
        {
            using (PooledStringBuilder psb = PooledStringBuilder.create())
            {
                float resolutionScale = GUIConstants.getResolutionScale();
                Rectangle tableArea = this.tableArea(resolutionScale);
                Vector2 location = new Vector2(tableArea.X, tableArea.Y);
                for (int row = this.m_firstRow; row < this.m_firstRow + PAGE_SIZE; row++)
                {
                    LeaderboardRowComponent rowComponent = this.m_rows[row - this.m_firstRow];
                    if (row >= this.m_entries.Count)
                    {
                        rowComponent.clearText();
                        continue;
                    }

                    LeaderboardEntry entry = this.m_entries[row];
                    // Highlight is reassigned for every filled slot each frame, so moving
                    // m_selectedRow moves the highlight on the next draw.
                    if (row - this.m_firstRow == this.m_selectedRow)
                    {
                        rowComponent.Highlight = true;
                    }
                    else
                    {
                        rowComponent.Highlight = false;
                    }

                    location.X = tableArea.X;
                    for (int column = 0; column < this.m_data.Columns.Count; location.X += this.m_data.Columns[column].Width * resolutionScale, column++)
                    {
                        LeaderboardData.ColumnData columnData = this.m_data.Columns[column];
                        switch (columnData.Type)
                        {
                            case LeaderboardData.ColumnData.DataType.RANK:
                                rowComponent.setRank(entry.Rank);
                                break;
                            case LeaderboardData.ColumnData.DataType.GAMERTAG:
                                // For the local player, the gamertag is also passed as myName so
                                // setName colours the row dark blue.
                                if (entry.Gamer.Id == this.m_gamerTag)
                                {
                                    rowComponent.setName(entry.Gamer.Gamertag, entry.Gamer.Gamertag);
                                }
                                else
                                {
                                    rowComponent.setName(entry.Gamer.Gamertag, null);
                                }
                                break;
                            // A SCORE column shows the score label and hides the idol header. An
                            // IDOL_ICONS column does the reverse and reads Rating as a bit mask
                            // for the checkmarks. If both appear, the later column decides what
                            // stays visible.
                            case LeaderboardData.ColumnData.DataType.SCORE:
                                rowComponent.setScore(entry.Rating);
                                this.m_scoreLabel.show();

                                foreach (GUIComponentImage idol in this.m_idolImages)
                                {
                                    idol.hide();
                                }
                                foreach (GUIComponentBox gridLine in this.m_idolGridLines)
                                {
                                    gridLine.hide();
                                }
                                break;
                            case LeaderboardData.ColumnData.DataType.IDOL_ICONS:
                                rowComponent.setIdols(entry.Rating);
                                this.m_scoreLabel.hide();

                                foreach (GUIComponentImage idol in this.m_idolImages)
                                {
                                    idol.show();
                                }
                                foreach (GUIComponentBox gridLine in this.m_idolGridLines)
                                {
                                    gridLine.show();
                                }
                                break;
                        }
                    }
                    
                    location.Y += ROW_HEIGHT * resolutionScale;
                }
            }
        }

        /// <summary>
        /// Draws "Downloading" centred in the table area. The origin is set to half the measured
        /// text size so the string is centred on that point rather than starting there.
        /// </summary>
        private void drawDownloading(SpriteBatch spriteBatch, GameTime gameTime)
        {
            using (PooledStringBuilder psb = PooledStringBuilder.create())
            {
                float resolutionScale = GUIConstants.getResolutionScale();
                Rectangle tableArea = this.tableArea(resolutionScale);

                Vector2 location = Functions.getCenter(tableArea);
                SpriteFont font = AssetManager.getFont(Fonts.BIG_LETTERS);

                DrawManager.StringDrawable drawObject = DrawManager.getStringDrawable();
                drawObject.Font = font;
                drawObject.Scale = resolutionScale;
                drawObject.Location = location;

                psb.Text.Length = 0;
                psb.Text.Append("Downloading");
                drawObject.Text = psb.Text;

                Vector2 offset = font.MeasureString(psb.Text) / 2;
                drawObject.Origin = offset;

                Color color = Color.White;
                // Alpha is (sin(t / 800) + 1) / 2 * 255, which pulses between 0 and 255 about
                // every 5 seconds; at t = 0 it is 127.
                color.A = (byte)((Math.Sin(gameTime.TotalGameTime.TotalMilliseconds / 800) + 1) / 2 * 255);
                drawObject.Color = color;

                DrawManager.DrawString(spriteBatch, drawObject);
            }
        }

        /// <summary>
        /// Polls the pending request each frame and, when it is done, hands it to the matching
        /// handler by its state string. Otherwise it fades the scroll arrows by page position.
        /// Network errors while doing so are rethrown as LeaderboardDownloadException.
        /// </summary>
        public override void Update(GameTime gameTime, bool otherScreenHasFocus, bool coveredByOtherScreen)
        {
            base.Update(gameTime, otherScreenHasFocus, coveredByOtherScreen);

            try
            {
                if (this.isDownloading())
                {
                    if (this.m_downloadingData.IsCompleted)
                    {
                        string text = this.m_downloadingData.AsyncState as string;
                        if (text == "Page Up")
                        {
                            this.onPaged(this.m_downloadingData, false);
                        }
                        else if (text == "Page Down")
                        {
                            this.onPaged(this.m_downloadingData, true);
                        }
                        else
                        {
                            this.onDownload(this.m_downloadingData);
                        }
                        // Cleared after handling so isDownloading turns false and input, drawing
                        // and view cycling resume.
                        this.m_downloadingData = null;
                    }
                }
                else if (this.m_entries.Count > PAGE_SIZE)
                {
                    // Both arrows fade in, then those that do not apply fade out again.
                    this.m_upArrow.fadeInOverDuration(0.2f);
                    this.m_downArrow.fadeInOverDuration(0.2f);

                    if (this.m_firstRow == 0)
                    {
                        this.m_upArrow.fadeOutOverDuration(0.2f);
                    }

                    // The down arrow goes when m_firstRow reaches the start of the last full
                    // multiple of PAGE_SIZE; with 30 entries that threshold is 24.
                    if (this.m_firstRow >= (this.m_entries.Count / PAGE_SIZE) * PAGE_SIZE)
                    {
                        this.m_downArrow.fadeOutOverDuration(0.2f);
                    }
                }
                else
                {
                    this.m_upArrow.fadeOutOverDuration(0.2f);
                    this.m_downArrow.fadeOutOverDuration(0.2f);
                }
            }
            catch (NetworkException)
            {
                throw new LeaderboardDownloadException();
            }
        }

        /// <summary>
        /// The SpriteBatch is ended in finally so a throw while drawing does not leave it begun.
        /// Download text takes priority, and rows appear only once a reader exists.
        /// </summary>
        public override void Draw(GameTime gameTime)
        {
            base.Draw(gameTime);
            SpriteBatch spriteBatch = this.ScreenManager.SpriteBatch;
            spriteBatch.Begin();
            try
            {
                this.drawTitle(spriteBatch, gameTime);
                if (this.isDownloading())
                {
                    this.drawDownloading(spriteBatch, gameTime);
                }
                else if (this.m_leaderboardReader != null)
                {
                    this.drawRows(spriteBatch, gameTime);
                }
            }
            finally
            {
                spriteBatch.End();
            }
        }

        private bool isDownloading()
        {
            return this.m_downloadingData != null;
        }

        /// <summary>
        /// row is a slot offset from m_firstRow. It is visible only when its entry index lies
        /// inside m_entries and the slot lies in 0..PAGE_SIZE-1.
        /// </summary>
        private bool isVisible(int row)
        {
            if (this.m_firstRow + row >= m_entries.Count)
            {
                return false;
            }
            if (this.m_firstRow + row < 0)
            {
                return false;
            }

            return row >= 0 && row < PAGE_SIZE;
        }

        /// <summary>
        /// row is an entry index. A new page is requested only if the reader allows it and row
        /// falls within the last PAGE_SIZE entries; with 40 entries, row 28 qualifies since 28 + 12
        /// &gt;= 40.
        /// </summary>
        private bool shouldPageDown(int row)
        {
            return this.m_leaderboardReader.CanPageDown && this.m_entries.Count != 0 && row + PAGE_SIZE >= this.m_entries.Count;
        }

        /// <summary>
        /// Saves the rank of the last visible entry before requesting; with m_firstRow 24 and 30
        /// entries that is index 29. The "Page Down" state routes the result to onPaged.
        /// </summary>
        private void pageDown()
        {
            int index = Math.Min(this.m_firstRow + PAGE_SIZE, this.m_entries.Count) - 1;
            this.m_lastRank = this.m_entries[index].Rank;
            this.m_downloadingData = this.m_leaderboardReader.BeginPageDown(null, "Page Down");
        }

        /// <summary>
        /// selectedRow is a slot offset. Steps in order: move down one slot, then fetch a further
        /// page if near the end of local entries, then jump to the next local page with its first
        /// slot selected.
        /// </summary>
        private void selectNextRow(int selectedRow)
        {
            // try next row
            if (this.isVisible(selectedRow + 1))
            {
                this.m_selectedRow++;
                return;
            }
            // try next page
            if (this.shouldPageDown(this.m_firstRow + selectedRow + 1))
            {
                this.pageDown();
                return;
            }
            // jump to next page
            int firstRow = this.m_firstRow + PAGE_SIZE;
            // No further local entries and no page to fetch: the selection stays where it is.
            if (firstRow >= this.m_entries.Count)
            {
                return;
            }

            this.m_selectedRow = 0;
            this.m_firstRow = firstRow;
            return;
        }

        /// <summary>
        /// row is an entry index, passed as m_firstRow - 1; it is true when that lies within the
        /// first PAGE_SIZE entries, the list is not empty and the reader can page up.
        /// </summary>
        private bool shouldPageUp(int row)
        {
            return row - PAGE_SIZE < 0 && this.m_entries.Count != 0 && this.m_leaderboardReader.CanPageUp;
        }

        /// <summary>
        /// Saves the rank of the top visible entry so onPaged can find the entry just above it in
        /// the new data.
        /// </summary>
        private void pageUp()
        {
            this.m_lastRank = this.m_entries[this.m_firstRow].Rank;
            this.m_downloadingData = this.m_leaderboardReader.BeginPageUp(null, "Page Up");
        }

        /// <summary>
        /// Mirrors selectNextRow: move up one slot, then fetch an earlier page, then jump to the
        /// previous local page with its last slot selected.
        /// </summary>
        private void selectPrevRow(int selectedRow)
        {
            // try prev row
            if (this.isVisible(selectedRow - 1))
            {
                this.m_selectedRow--;
                return;
            }
            // try prev page
            if (this.shouldPageUp(this.m_firstRow - 1))
            {
                this.pageUp();
                return;
            }
            // jump to prev page
            int firstRow = this.m_firstRow - PAGE_SIZE;
            // A jump that would pass index 0 is clamped. For example m_firstRow 24 gives 12 with
            // slot 11, entry 23, while m_firstRow 5 gives firstRow -7, slot 5 and m_firstRow 0.
            if (firstRow < 0)
            {
                this.m_selectedRow = PAGE_SIZE + firstRow;
            }
            else
            {
                this.m_selectedRow = PAGE_SIZE - 1;
            }
            this.m_firstRow = Math.Max(0, firstRow);
        }

        /// <summary>
        /// Applies a completed page request and rebuilds m_entries. Paging down selects the first
        /// entry ranked after m_lastRank, from the top of the list. Paging up puts the last entry
        /// ranked before m_lastRank in the bottom slot: index 30 gives m_firstRow 19 and slot 11,
        /// while index 5 gives m_firstRow -6, so slot 5 and m_firstRow 0.
        /// </summary>
        private void onPaged(IAsyncResult result, bool down)
        {
            if (down)
            {
                this.m_leaderboardReader.EndPageDown(result);
                this.m_selectedRow = 0;
                this.m_firstRow = 0;

                for (int i = 0; i < this.m_leaderboardReader.Entries.Count; i++)
                {
                    LeaderboardEntry entry = this.m_leaderboardReader.Entries[i];
                    if (entry.Rank > this.m_lastRank)
                    {
                        this.m_selectedRow = i;
                        break;
                    }
                }
            }
            else
            {
                this.m_leaderboardReader.EndPageUp(result);
                this.m_selectedRow = PAGE_SIZE - 1;

                for (int i = this.m_leaderboardReader.Entries.Count - 1; i >= 0; i--)
                {
                    LeaderboardEntry entry = this.m_leaderboardReader.Entries[i];
                    if (entry.Rank < this.m_lastRank)
                    {
                        this.m_firstRow = i - (PAGE_SIZE - 1);
                        if (this.m_firstRow < 0)
                        {
                            this.m_selectedRow = PAGE_SIZE + this.m_firstRow - 1;
                            this.m_firstRow = 0;
                        }
                        break;
                    }
                }
            }

            this.m_entries.Clear();
            foreach (LeaderboardEntry entry in this.m_leaderboardReader.Entries)
            {
                if (entry.Rank != 0)
                {
                    this.m_entries.Add(entry);
                }
            }
        }

        /// <summary>
        /// Opens the Steam overlay profile of the selected entry. It does nothing before the first
        /// read, while a request is pending, or when the index falls outside m_entries (for example
        /// -1 from a mouse hover on no row).
        /// </summary>
        private void showGamercard()
        {
            if (this.m_leaderboardReader == null)
            {
                return;
            }
            if (this.isDownloading())
            {
                return;
            }
            int i = this.m_firstRow + this.m_selectedRow;
            if (i >= 0 && i < this.m_entries.Count)
            {
                LeaderboardEntry entry = this.m_entries[i];
                SteamWrapper.ActivateGameOverlayToUser("steamid", entry.Gamer.Id);
            }
        }

        /// <summary>
        /// Ignored while a request is pending, so only one request is ever outstanding.
        /// </summary>
        private void cycleView()
        {
            if (this.isDownloading())
            {
                return;
            }

            if (this.m_view == View.FRIENDS)
            {
                this.startDownloading(View.ME);
            }
            else if (this.m_view == View.ME)
            {
                this.startDownloading(View.TOP);
            }
            else
            {
                this.startDownloading(View.FRIENDS);
            }
        }

        /// <summary>
        /// Input is handled only after the base class and only when data is loaded and nothing is
        /// pending, since each move can start a page request.
        /// </summary>
        public override void HandleInput(FENRELIX.Code.GUI.Input.InputHandler input)
        {
            base.HandleInput(input);
            if (this.isDownloading())
            {
                return;
            }
            if (this.m_leaderboardReader == null)
            {
                return;
            }
            if (ConfigOptions.UseMouse)
            {
                // With a mouse, the selection follows the hovered component; IndexOf gives -1 when
                // it is not a row, which isVisible and showGamercard then reject.
                this.m_selectedRow = this.m_rows.IndexOf(this.m_selectedComponent as LeaderboardRowComponent);
                Vector2 cursor = input.getCursorLocation();
                // Hovering an arrow scrolls at most once per 0.6 s. Passing slot 0 or PAGE_SIZE -
                // 1 makes the one-slot move fail, so selectPrevRow or selectNextRow moves a whole
                // page or fetches one.
                if (ScreenManager.isTimePast(this.m_lastManualSelectionChange + 0.6f))
                {
                    if (this.m_upArrow.contains(cursor))
                    {
                        this.selectPrevRow(0);
                        this.m_lastManualSelectionChange = ScreenManager.getElapsedTime();
                        return;
                    }
                    if (this.m_downArrow.contains(cursor))
                    {
                        this.selectNextRow(PAGE_SIZE - 1);
                        this.m_lastManualSelectionChange = ScreenManager.getElapsedTime();
                        return;
                    }
                }
            }
            else
            {
                // A fresh press moves one row at once and restarts the hold delay.
                if (input.wasUpPressed())
                {
                    this.selectPrevRow(this.m_selectedRow);
                    this.m_lastManualSelectionChange = ScreenManager.getElapsedTime();
                    return;
                }
                if (input.wasDownPressed())
                {
                    this.selectNextRow(this.m_selectedRow);
                    this.m_lastManualSelectionChange = ScreenManager.getElapsedTime();
                    return;
                }
                // Holding a direction repeats only after SCALE_IN_DURATION since the last fresh
                // press, and then at most once every 0.1 s.
                if (input.isUpPressed())
                {
                    if (ScreenManager.isTimePast(this.m_lastManualSelectionChange + SCALE_IN_DURATION) && ScreenManager.isTimePast(this.m_lastRepeatSelectionChange + 0.1f))
                    {
                        this.selectPrevRow(this.m_selectedRow);
                        this.m_lastRepeatSelectionChange = ScreenManager.getElapsedTime();
                        return;
                    }
                }
                else if (input.isDownPressed())
                {
                    if (ScreenManager.isTimePast(this.m_lastManualSelectionChange + SCALE_IN_DURATION) && ScreenManager.isTimePast(this.m_lastRepeatSelectionChange + 0.1f))
                    {
                        this.selectNextRow(this.m_selectedRow);
                        this.m_lastRepeatSelectionChange = ScreenManager.getElapsedTime();
                        return;
                    }
                }
            }
        }
    }
}
