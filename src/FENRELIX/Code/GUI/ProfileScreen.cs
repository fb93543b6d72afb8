/*
 * Profile selection menu with five slots. createComponents builds one button per slot, remembers
 * which slot holds the active profile and marks it with a star image to its left. Activating a
 * slot moves the marker and loads that profile while keeping the current mouse and WASD choice. It
 * then applies the matching control scheme, resolution and anti-aliasing, and saves the profile if
 * loading did not return SUCCESS.
 */
using System;
using System.Collections.Generic;
using FENRELIX.Code.GUI.Input;
using Microsoft.Xna.Framework;
using FENRELIX.Code.Players;

namespace FENRELIX.Code.GUI
{
    public class ProfileScreen : MainMenuScreen
    {
        const string ProfileString = "ProfileAlt1";
        const string ProfileEmptyString = "ProfileEmpty";

        private List<GUIComponentButton> m_profileButtons = new List<GUIComponentButton>();
        private GUIComponentImage m_activeMarker;

        private int m_activeProfileIndex;

        public ProfileScreen(ScreenManager screenManager) :
            base(screenManager)
        {
        }

        protected override void createComponents()
        {
            m_titleText = createTitleText();
            m_titleText.setLocation(new Vector2(GUIConstants.NATIVE_CENTER_X, 172f));
            m_titleText.setText(GameDataManager.getDisplayName(ProfileString));
            m_titleText.toUpperAlways();

            Vector2 buttonLoc = getOptionStartLocation();
            // Slots are numbered 1 to 5, and each is named by appending its number to the base
            // name. A slot with neither a profile nor a save is labelled empty.
            for (int i = 1; i <= 5; ++i)
            {
                string profileName = ProfileManager.PROFILE_BASE_NAME + i;
                string displayName = null;
                if (!ProfileManager.hasProfile(profileName) && !ProgressManager.hasSave(profileName))
                {
                    displayName = GameDataManager.getDisplayName(ProfileEmptyString);
                }
                else
                {
                    displayName = GameDataManager.getDisplayName("Profile") + " " + i;
                }

                var optionButton = createOptionButton(displayName, buttonLoc);
                optionButton.setCommand("SET_ACTIVE_PROFILE");
                m_profileButtons.Add(optionButton);
                // A button's list index is its slot number minus one; for example, an active
                // profile of base name plus 3 gives index 2. If no slot matches, the index keeps
                // its default of 0 and slot 1 is marked.
                if (profileName == ProfileManager.ActiveProfile.Name)
                {
                    m_activeProfileIndex = m_profileButtons.Count - 1;
                }
                buttonLoc.Y += OPTION_BUTTON_SPACING;
            }

            var selectedButton = getActiveProfileButton();

            m_activeMarker = new GUIComponentImage(Vector2.Zero);
            m_activeMarker.setJustification(Justification.CENTER);
            m_activeMarker.setTexture("GUI\\Shell\\memorial_completed_star");
            m_activeMarker.setScale(0.6f);
            // The marker is placed 200 units left of the active button. updateActiveMarker later
            // changes only its Y, so this X offset stays.
            buttonLoc = selectedButton.getLocation() + new Vector2(-200, 0);
            m_activeMarker.setLocation(buttonLoc);
            addComponent(m_activeMarker);

            //BACK
            m_cancelButton = createCancelButton();
            m_cancelButton.setText(GameDataManager.getDisplayName("Shell_Back"));
            m_cancelButton.OnActivated = (() => ExitScreen());

            //SELECT
            if (!ConfigOptions.UseMouse)
            {
                m_confirmButton = createConfirmButton();
                m_confirmButton.setText(GameDataManager.getDisplayName("Select"));
            }
        }

        private void updateActiveMarker()
        {
            var selectedButton = getActiveProfileButton();
            Vector2 center = m_activeMarker.getLocation();
            center.Y = selectedButton.getLocation().Y;
            m_activeMarker.setLocation(center);
        }

        protected override void handleCommands()
        {
            // At most one activated command is handled per call: the first one found is acted on,
            // its flag is cleared and the loop stops.
            foreach (GUIComponent component in m_components)
            {
                ComponentCommand command = component.getCommand();
                if (command != null && command.Activated == true)
                {
                    if (command.m_type.Equals("SET_ACTIVE_PROFILE"))
                    {
                        // Only profile buttons carry SET_ACTIVE_PROFILE, so the cast holds and
                        // IndexOf gives the slot index.
                        m_activeProfileIndex = m_profileButtons.IndexOf((GUIComponentButton)component);
                        updateActiveMarker();
                        profileActivated(m_activeProfileIndex);
                    }
                    else if (command.m_type.Equals("CANCEL"))
                    {
                        ExitScreen();
                    }
                    command.Activated = false;
                    break;
                }
            }
        }

        private GUIComponentButton getActiveProfileButton()
        {
            return m_profileButtons[m_activeProfileIndex];
        }

        private void profileActivated(int profileIndex)
        {
            // The current mouse and WASD settings are saved before loading and written back
            // afterward, so loading a profile does not change the input mode in use. Those values
            // are then stored into the now active profile.
            bool useMouse = ConfigOptions.UseMouse; //store mouse value
            bool useWasd = ConfigOptions.UseWASD;

            string profileName = ProfileManager.PROFILE_BASE_NAME + (profileIndex + 1);
            // The label switches to "Profile n" right away, replacing the empty label if the slot
            // had one.
            m_profileButtons[profileIndex].setText(GameDataManager.getDisplayName("Profile") + " " + (profileIndex + 1));

            LoadResult result = ProfileManager.loadProfile(profileName);

            ConfigOptions.UseMouse = useMouse; //set it back
            ConfigOptions.UseWASD = useWasd;

            ProfileManager.ActiveProfile.Gamepad = !ConfigOptions.UseMouse;
            ProfileManager.ActiveProfile.WASD = ConfigOptions.UseWASD;

            // Mouse with WASD uses the keyboard scheme, mouse alone uses the mouse scheme, and no
            // mouse also uses the keyboard scheme.
            if (ConfigOptions.UseMouse)
            {
                if (ConfigOptions.UseWASD)
                {
                    Controls.setKeyboardScheme();
                }
                else
                {
                    Controls.setMouseScheme();
                }
            }
            else
            {
                Controls.setKeyboardScheme();
            }

            Profile profile = ProfileManager.ActiveProfile;
            Point res = profile.getResolution();
            App.Resize(res.X, res.Y);
            App.setAntiAlias(profile.AntiAlias);


            // When the load result is anything but SUCCESS, the now active profile is saved with
            // the settings just applied.
            if (result != LoadResult.SUCCESS)
            {
                ProfileManager.saveProfile(profile);
            }
        }
    }
}
