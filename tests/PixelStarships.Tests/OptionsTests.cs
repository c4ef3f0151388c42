/*
 * Exercises the options menu of the main scene: audio sliders, chat mute, language, account login
 * and registration, and the info links. Each test starts the game, opens the panel and drives its
 * buttons with Click. It then checks the panel's labels, PlayerPrefs, the sound sources, the
 * opened URLs or the user row on the server. An action that ends in a reload is followed by
 * Reload, and the panel has to be opened again afterwards.
 */
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace PixelStarships.Tests
{
    public class OptionsTests : GameTest
    {
        public OptionsTests(ServerFixture server) : base(server)
        {
        }

        /// <summary>
        /// Takes the first AudioSource under the SoundManager, inactive ones included, whose loop
        /// flag equals music. That is the looping source for music and a non-looping one for
        /// effects.
        /// </summary>
        static AudioSource Source(bool music) => SingletonManager<SoundManager>.Instance.GetComponentsInChildren<AudioSource>(true).First(s => s.loop == music);

        static OptionsMenuPanel OpenMenu() => Open<OptionsMenuPanel>();

        static void Confirm(OptionsMenuPanel panel, string email, string password)
        {
            panel.optionsRegisterLoginMenuEmailTextField.GetComponent<InputField>().text = email;
            panel.optionsRegisterLoginMenuPasswordTextField.GetComponent<InputField>().text = password;
            Click(panel.optionsRegisterLoginMenuConfirmButton);
        }

        /// <summary>
        /// Used right after an action that starts a reload. It waits for LoadingScene, runs the
        /// loading synchronously and asserts it ended in MainScene.
        /// </summary>
        static void Reload()
        {
            RunUntil(() => Scene == "LoadingScene");
            Example.Program.RunLoading();
            Assert.Equal("MainScene", Scene);
        }

        [Fact]
        public void OpeningShowsTheSettingsAndRegisterForAPlayerWithoutEmail()
        {
            StartToMainScene();
            OptionsMenuPanel panel = OpenMenu();

            // A new player has both volumes at 1 and chat unmuted. Having no email, the player
            // sees a Register button.
            Assert.Equal(1f, panel.optionsMenuMusicSlider.value);
            Assert.Equal(1f, panel.optionsMenuSoundSlider.value);
            Assert.Equal("Chat: Unmuted", panel.optionsMenuChatMuteText.text);
            Assert.Equal("Register", panel.optionsMenuRegisterNewAccountText.text);
            Assert.Equal("English", panel.optionsMenuLanguageText.text);
            Assert.True(panel.optionsMenuMainPanel.activeSelf);
            Assert.True(panel.optionsMenuLanguageButton.activeSelf);
            Assert.False(panel.optionsRegisterLoginMenuPanel.activeSelf);
        }

        [Fact]
        public void SlidersSetTheMusicAtOnceAndTheNextSoundAndAreShownAgain()
        {
            StartToMainScene();
            OptionsMenuPanel panel = OpenMenu();
            // Setting a Slider's value fires its change event, so these lines act like drags.
            panel.optionsMenuMusicSlider.value = 0.4f;
            panel.optionsMenuSoundSlider.value = 0.25f;

            // The music volume applies to the playing music at once. The sound volume shows on the
            // next effect, here the click played by the language button at 0.25.
            Assert.Equal(0.4f, Source(true).volume);
            Assert.True(Source(true).isPlaying);
            Click(panel.optionsMenuLanguageButton);
            Assert.Equal("Click.wav", Source(false).clip.name);
            Assert.Equal(0.25f, Source(false).volume);

            // Closing via the background and one Tick lets the old panel be destroyed before
            // reopening. The new panel must read back 0.4 and 0.25.
            Click(panel.mainBackground);
            StandIn.Tick();
            panel = OpenMenu();
            Assert.Equal(0.4f, panel.optionsMenuMusicSlider.value);
            Assert.Equal(0.25f, panel.optionsMenuSoundSlider.value);
        }

        [Fact]
        public void ChatMuteFlipsItsLabelAndIsKeptAcrossOpening()
        {
            StartToMainScene();
            OptionsMenuPanel panel = OpenMenu();
            Click(panel.optionsMenuChatMuteButton);
            Assert.Equal("Chat: Muted", panel.optionsMenuChatMuteText.text);

            Click(panel.mainBackground);
            StandIn.Tick();
            panel = OpenMenu();
            Assert.Equal("Chat: Muted", panel.optionsMenuChatMuteText.text);
            Click(panel.optionsMenuChatMuteButton);
            Assert.Equal("Chat: Unmuted", panel.optionsMenuChatMuteText.text);
            // With a default of 1, reading 0 proves the unmuted state was stored rather than the
            // key being missing.
            Assert.Equal(0, PlayerPrefs.GetInt("ChatMuted", 1));
        }

        [Fact]
        public void NewLanguageChangesOnTheServerAndReloadsInThatLanguageUnchangedOnlyCloses()
        {
            StartToMainScene();
            OptionsMenuPanel panel = OpenMenu();
            // One click moves from English to Chinese(Simp.). Confirm sets the server language and
            // deletes this server's local Data folder, so the reload fetches data in the new
            // language.
            Click(panel.optionsMenuLanguageButton);
            Assert.Equal("Chinese(Simp.)", panel.optionsMenuLanguageText.text);
            Click(panel.optionsMenuConfirmButton);

            Assert.Equal("zh-Hans", SingletonManager<LocalizationManager>.Instance.CurrentServerLanguage);
            Assert.False(Directory.Exists(Configuration.Instance.DeviceStoragePath + "/Data/" + Configuration.Instance.ServerName));
            Reload();
            // After the reload the user row holds zh-Hans, and the menu texts are in Simplified
            // Chinese.
            Assert.Equal("zh-Hans", ServerUser(Player.Id, "LanguageKey"));
            panel = OpenMenu();
            Assert.Equal("音乐", panel.optionsMenuMusicText.text);
            Assert.Equal("简体中文", panel.optionsMenuLanguageText.text);

            MainSceneUIManager ui = UI;
            // Confirming with the language unchanged only closes the panel. After 30 frames
            // Unity's bool conversion reports it destroyed, and Assert.Same on the saved reference
            // shows no reload happened.
            Click(panel.optionsMenuConfirmButton);
            StandIn.RunUntil(() => false, 30);
            Assert.False(panel);
            Assert.Same(ui, UI);
            Assert.Equal("zh-Hans", Player.LanguageKey);
        }

        [Fact]
        public void LoginReloadsAsTheAccountsPlayerOnThisDevice()
        {
            // Gives user 103 a password so that the login below can succeed.
            SetOnServer("Users", "Id", 103, "Password", "voidpass");
            StartToMainScene();
            int guest = Player.Id;
            OptionsMenuPanel panel = OpenMenu();
            Click(panel.optionsMenuLoginButton);
            Assert.True(panel.optionsRegisterLoginMenuPanel.activeSelf);
            Assert.Equal("Account Login", panel.optionsRegisterLoginMenuTitleText.text);
            Confirm(panel, "voidwalker@example.com", "voidpass");
            Assert.True(UI.loadingPanel.activeSelf);

            // Logging in reloads as user 103. This device's DeviceKey moves from the guest's row
            // to user 103's row.
            Reload();
            Assert.Equal(103, Player.Id);
            Assert.Equal("Void Runner", SingletonManager<ShipManager>.Instance.playerShip.ShipName);
            Assert.Equal(PlayerPrefs.GetString("DeviceKey", ""), ServerUser(103, "DeviceKey"));
            Assert.Null(ServerUser(guest, "DeviceKey"));
        }

        [Fact]
        public void RegisterGivesThePlayerTheEmailAndShowsRegistrationComplete()
        {
            StartToMainScene();
            OptionsMenuPanel panel = OpenMenu();
            Click(panel.optionsMenuRegisterNewAccountButton);
            Assert.True(panel.optionsRegisterLoginMenuPanel.activeSelf);
            Assert.Equal("Register New Account", panel.optionsRegisterLoginMenuTitleText.text);
            // Registering stores the email and password on the current user without a reload. It
            // shows the Registration Complete popup and turns the button into New Account.
            Confirm(panel, "newpilot@example.com", "secret");

            RunUntil(() => UI.popupPanel.gameObject.activeSelf);
            Assert.Equal("Registration Complete", UI.popupPanel.title.text);
            Assert.Equal("newpilot@example.com", ServerUser(Player.Id, "Email"));
            Assert.Equal("secret", ServerUser(Player.Id, "Password"));
            Assert.True(panel.optionsMenuMainPanel.activeSelf);
            Assert.Equal("New Account", panel.optionsMenuRegisterNewAccountText.text);
        }

        [Fact]
        public void NewAccountAsksThenResetsTheTutorialAndReloadsAsANewPlayer()
        {
            StartToMainScene();
            int old = Player.Id;
            // Once the user has an email and the game restarts, the button reads New Account.
            SetOnServer("Users", "Id", old, "Email", "oldpilot@example.com");
            Restart();
            // Stored tutorial progress that starting a new account must clear.
            PlayerPrefs.SetString("TutorialCompletedSteps", ",1,");
            OptionsMenuPanel panel = OpenMenu();
            Assert.Equal("New Account", panel.optionsMenuRegisterNewAccountText.text);

            Click(panel.optionsMenuRegisterNewAccountButton);
            Assert.Equal("Are you sure you want to start a new journey?", UI.optionPanel.messageText.text);
            // After the player confirms, the reload creates a player with no email, and the old
            // account keeps its email on the server.
            Yes();
            Reload();
            Assert.NotEqual(old, Player.Id);
            Assert.Null(Player.Email);
            Assert.Equal("", PlayerPrefs.GetString("TutorialCompletedSteps", ""));
            Assert.Equal("oldpilot@example.com", ServerUser(old, "Email"));
        }

        [Fact]
        public void LinksOpenTheirUrls()
        {
            StartToMainScene();
            OptionsMenuPanel panel = OpenMenu();
            // The four link texts are clicked in order, and the opened URLs must come back in that
            // same order.
            foreach (Text link in new[] { panel.optionsMenuEULAText, panel.optionsMenuCreditsText, panel.optionsMenuPrivacyText, panel.optionsMenuHowToPlayText })
            {
                Click(link.gameObject);
            }
            Assert.Equal(new[] { "http://www.game-site.example/eula", "http://www.game-site.example/credits", "http://www.game-site.example/privacypolicy", "http://pixelstarships.wikia.com/wiki/How_2_Play" }, StandIn.OpenedUrls);
        }

        [Fact]
        public void AccountFormRejectsInvalidFieldsAndRefusedCredentials()
        {
            StartToMainScene();
            int id = Player.Id;
            OptionsMenuPanel panel = OpenMenu();
            Click(panel.optionsMenuLoginButton);
            // An address without @ sets only the email error, and a four-character password sets
            // only the password error. Both are caught without the loading panel appearing.
            Confirm(panel, "pilot.example.com", "secret");
            Assert.Equal("Invalid e-mail address. Please try again.", panel.optionsRegisterLoginMenuEmailErrorText.text);
            Assert.Equal("", panel.optionsRegisterLoginMenuPasswordErrorText.text);
            Click(panel.optionsMenuLoginButton);
            Confirm(panel, "pilot@example.com", "abcd");
            Assert.Equal("", panel.optionsRegisterLoginMenuEmailErrorText.text);
            Assert.Equal("Invalid password. Please try again.", panel.optionsRegisterLoginMenuPasswordErrorText.text);
            Assert.False(UI.loadingPanel.activeSelf);

            // Refused credentials come back from the server, so the error text is awaited, and the
            // loading panel is off again afterwards.
            Confirm(panel, "voidwalker@example.com", "wrong");
            RunUntil(() => panel.optionsRegisterLoginMenuEmailErrorText.text != "");
            Assert.Equal("Login Failed. Please try again.", panel.optionsRegisterLoginMenuEmailErrorText.text);
            Assert.False(UI.loadingPanel.activeSelf);

            Click(panel.optionsRegisterLoginMenuCancelButton);
            Click(panel.optionsMenuRegisterNewAccountButton);
            // A registration the server refuses leaves the player, the email and the scene
            // unchanged.
            Confirm(panel, "CaptainNova@example.com", "secret");
            RunUntil(() => panel.optionsRegisterLoginMenuEmailErrorText.text != "");
            Assert.Equal("Registration Failed. Please try again.", panel.optionsRegisterLoginMenuEmailErrorText.text);
            Assert.Null(ServerUser(id, "Email"));
            Assert.Equal(id, Player.Id);
            Assert.Equal("MainScene", Scene);
        }

        [Fact]
        public void LanguageCyclesThroughTheThreeAndShouldHideEnglishHidesItAndKeepsIt()
        {
            // With the system language set to French, the label shows English and the first click
            // still reads English. The cycle then moves through the two Chinese options and back
            // to English.
            Application.systemLanguage = SystemLanguage.French;
            StartToMainScene();
            OptionsMenuPanel panel = OpenMenu();
            Assert.Equal("English", panel.optionsMenuLanguageText.text);
            string[] labels = Enumerable.Range(0, 4).Select(i =>
            {
                Click(panel.optionsMenuLanguageButton);
                return panel.optionsMenuLanguageText.text;
            }).ToArray();
            Assert.Equal(new[] { "English", "Chinese(Simp.)", "Chinese(Trad.)", "English" }, labels);

            Click(panel.mainBackground);
            StandIn.Tick();
            // With ShouldHideEnglish set, the reopened menu hides the language button and all four
            // links. Confirming keeps the main scene and sets the server language to fr.
            SingletonManager<Configuration>.Instance.ShouldHideEnglish = true;
            panel = OpenMenu();
            Assert.False(panel.optionsMenuLanguageButton.activeSelf);
            Assert.All(new[] { panel.optionsMenuEULAText, panel.optionsMenuCreditsText, panel.optionsMenuPrivacyText, panel.optionsMenuHowToPlayText }, t => Assert.False(t.gameObject.activeSelf));
            Click(panel.optionsMenuConfirmButton);
            StandIn.RunUntil(() => false, 30);
            Assert.Equal("MainScene", Scene);
            Assert.Equal("fr", ServerUser(Player.Id, "LanguageKey"));
        }
    }
}
