/*
 * Drives the in-game options dialog, which has two views sharing one window: a main panel (volume
 * sliders, chat mute, language, account buttons, external links) and a login/register form.
 * OpenMenu reloads the main panel from PlayerPrefs and the current user, so anything shown there
 * reflects stored state rather than what was last on screen. Volume and chat-mute edits are
 * written to PlayerPrefs as soon as they happen. A language choice is only held in a field until
 * ConfirmOptions applies it. Login, registration, starting a new account and an applied language
 * change each end by clearing cached version numbers and temp files and loading the loading scene.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using UnityEssentials;
using UnityEngine.UI;


namespace PixelStarships
{
        /// <summary>
        /// Only the first instance to run Awake is set up; any later instance skips setup in Awake
        /// and destroys itself the first time OpenMenu runs on it.
        /// </summary>
        public class OptionsMenuPanel : DialogPanel
        {
#region Static Fields
                /// <summary>
                /// Holds the GameObject of the first instance that ran Awake. OpenMenu compares
                /// against it to decide between showing the menu and destroying a duplicate.
                /// </summary>
                private static GameObject singletonObject = null;
#endregion

#region Component Variables
                public GameObject optionsMenuMainPanel;
                public Slider optionsMenuMusicSlider;
                public Text optionsMenuMusicText;
                public GameObject optionsMenuMusicBarFrame;
                public GameObject optionsMenuMusicBar;
                public GameObject optionsMenuMusicHandle;
                public Slider optionsMenuSoundSlider;
                public Text optionsMenuSoundText;
                public GameObject optionsMenuSoundBarFrame;
                public GameObject optionsMenuSoundBar;
                public GameObject optionsMenuSoundHandle;
                public GameObject optionsMenuLoginButton;
                public Text optionsMenuLoginText;
                public GameObject optionsMenuRegisterNewAccountButton;
                public Text optionsMenuRegisterNewAccountText;
                public GameObject optionsMenuBroadcastButton;
                public GameObject optionsMenuBroadcastIcon;
                public Text optionsMenuBroadcastText;
                public GameObject optionsMenuLanguageButton;
                public Text optionsMenuLanguageText;
                public GameObject optionsMenuChatMuteButton;
                public Text optionsMenuChatMuteText;
                public GameObject optionsMenuConfirmButton;
                public Text optionsMenuConfirmText;
                public Text optionsMenuEULAText;
                public Text optionsMenuCreditsText;
                public Text optionsMenuPrivacyText;
                public Text optionsMenuHowToPlayText;
                public GameObject optionsRegisterLoginMenuPanel;
                public Text optionsRegisterLoginMenuTitleText;
                public GameObject optionsRegisterLoginMenuEmailTextField;
                public GameObject optionsRegisterLoginMenuPasswordTextField;
                public GameObject optionsRegisterLoginMenuConfirmButton;
                public Text optionsRegisterLoginMenuConfirmText;
                public Text optionsRegisterLoginMenuCancelText;
                public GameObject optionsRegisterLoginMenuCancelButton;
                public Text optionsRegisterLoginMenuEmailPlaceholderText;
                public Text optionsRegisterLoginMenuPasswordPlaceholderText;
                public Text optionsRegisterLoginMenuEmailErrorText;
                public Text optionsRegisterLoginMenuPasswordErrorText;
#endregion

#region Fields
                /// <summary>
                /// Start and stop recording icons, fetched once in Awake from the sprite manager by
                /// key.
                /// </summary>
                private Sprite broadcastStartSprite;
                private Sprite broadcastStopSprite;
                /// <summary>
                /// Pending language selection. It is reset from the user or server language on
                /// every OpenMenu, cycled by ChangeLocalizationLanguage, and acted on only in
                /// ConfirmOptions; the "en" default is replaced before it is read.
                /// </summary>
                private string changedLanguageKey = "en";
                /// <summary>
                /// Chooses the call ConfirmLoginRegister makes with the shared form: true after
                /// ShowLoginMenu (log in), false after ShowRegisterMenu (register).
                /// </summary>
                private bool loginMenuOpen = false;
                /// <summary>
                /// Mirrors the "ChatMuted" PlayerPrefs int (0 means unmuted), loaded in OpenMenu
                /// and flipped by ToggleChatMute.
                /// </summary>
                private bool chatMuted = false;
#endregion

#region Word-Language Conversion
                /// <summary>
                /// Maps each language key to an English display name, which is then passed to
                /// GetLocalizedText as the lookup key for the button label. Its three keys are
                /// exactly the ones ChangeLocalizationLanguage cycles through; any other key is
                /// shown as "English".
                /// </summary>
                public static readonly Dictionary<string, string> localizedLanguageText = new Dictionary<string, string>
                {
                        {"en", "English"},
                        {"zh-Hans", "Chinese(Simp.)"},
                        {"zh-Hant", "Chinese(Trad.)"}
                };
#endregion

                protected override void Awake()
                {
                        // A duplicate instance falls through without calling base.Awake or setting
                        // sprites and texts. OpenMenu destroys it later.
                        if (OptionsMenuPanel.singletonObject == null)
                        {
                                OptionsMenuPanel.singletonObject = this.gameObject;
                                base.Awake();
#region Set Sprites
                                // Both the main panel and the login/register panel use the same
                                // sliced window sprite, so switching views keeps the same frame.
                                Singleton<SharedManager>.Instance.SetSpriteKey(this.optionsMenuMainPanel, "alertWindow", true, Image.Type.Sliced);
                                Singleton<SharedManager>.Instance.SetSpriteKey(this.optionsRegisterLoginMenuPanel, "alertWindow", true, Image.Type.Sliced);
                                Singleton<SharedManager>.Instance.SetSpriteKey(this.optionsMenuMusicHandle, "VolumeAdjustButton", false, Image.Type.Sliced);
                                Singleton<SharedManager>.Instance.SetSpriteKey(this.optionsMenuSoundHandle, "VolumeAdjustButton", false, Image.Type.Sliced);
                                Singleton<SharedManager>.Instance.SetSpriteKey(this.optionsMenuBroadcastIcon, "Rec_Icon_SettingMenu", false, Image.Type.Sliced);

                                // These two sprites are kept as fields rather than applied here;
                                // only the start icon is put on the broadcast icon above.
                                this.broadcastStartSprite = SingletonManager<SpriteManager>.Instance.GetSpriteByKey("Rec_Icon_SettingMenu");
                                this.broadcastStopSprite = SingletonManager<SpriteManager>.Instance.GetSpriteByKey("RecStop_Icon_SettingMenu");

                                Singleton<SharedManager>.Instance.SetSpriteKey(this.optionsMenuConfirmButton, "LoginSkipButton", true, Image.Type.Sliced);
                                Singleton<SharedManager>.Instance.SetSpriteKey(this.optionsRegisterLoginMenuConfirmButton, "LoginSkipButton", false, Image.Type.Sliced);
                                Singleton<SharedManager>.Instance.SetSpriteKey(this.optionsRegisterLoginMenuCancelButton, "LoginSkipButton", false, Image.Type.Sliced);

                                Singleton<SharedManager>.Instance.SetSpriteKey(this.optionsMenuLoginButton, "OptionLoginBox", true, Image.Type.Simple);
                                Singleton<SharedManager>.Instance.SetSpriteKey(this.optionsMenuBroadcastButton, "OptionLoginBox", true, Image.Type.Simple);
                                Singleton<SharedManager>.Instance.SetSpriteKey(this.optionsMenuRegisterNewAccountButton, "OptionLoginBox", true, Image.Type.Simple);
                                Singleton<SharedManager>.Instance.SetSpriteKey(this.optionsMenuChatMuteButton, "OptionLoginBox", true, Image.Type.Simple);
                                Singleton<SharedManager>.Instance.SetSpriteKey(this.optionsMenuLanguageButton, "OptionLoginBox", true, Image.Type.Simple);
                                Singleton<SharedManager>.Instance.SetSpriteKey(this.optionsRegisterLoginMenuEmailTextField, "OptionLoginBox", false, Image.Type.Sliced);
                                Singleton<SharedManager>.Instance.SetSpriteKey(this.optionsRegisterLoginMenuPasswordTextField, "OptionLoginBox", false, Image.Type.Sliced);

                                // The frame and bar sprites are applied separately for music and
                                // sound; the bars get an extra true argument that the frames do
                                // not.
                                Singleton<SharedManager>.Instance.SetSpriteKey(this.optionsMenuMusicBarFrame, "upgradeShipDetailinfoBarFrame", false, Image.Type.Sliced);
                                Singleton<SharedManager>.Instance.SetSpriteKey(this.optionsMenuSoundBarFrame, "upgradeShipDetailinfoBarFrame", false, Image.Type.Sliced);
                                Singleton<SharedManager>.Instance.SetSpriteKey(this.optionsMenuMusicBar, "upgradeShipDetailinfoBar", false, Image.Type.Sliced, true);
                                Singleton<SharedManager>.Instance.SetSpriteKey(this.optionsMenuSoundBar, "upgradeShipDetailinfoBar", false, Image.Type.Sliced, true);
#endregion

#region Set Texts
                                this.optionsMenuMusicText.text = SingletonManager<LocalizationManager>.Instance.GetLocalizedText("Music");
                                this.optionsMenuSoundText.text = SingletonManager<LocalizationManager>.Instance.GetLocalizedText("Sound");
                                this.optionsMenuLoginText.text = SingletonManager<LocalizationManager>.Instance.GetLocalizedText("Login As");
                                this.optionsMenuBroadcastText.text = SingletonManager<LocalizationManager>.Instance.GetLocalizedText("Broadcast");
                                // Placeholder label only; OpenMenu overwrites it with the name for
                                // the user's effective language.
                                this.optionsMenuLanguageText.text = SingletonManager<LocalizationManager>.Instance.GetLocalizedText("English");
                                // Initial "Unmuted" label; OpenMenu replaces it from the stored
                                // ChatMuted preference.
                                this.optionsMenuChatMuteText.text = SingletonManager<LocalizationManager>.Instance.GetLocalizedText("Chat") + ": " + SingletonManager<LocalizationManager>.Instance.GetLocalizedText("Unmuted");
                                this.optionsMenuEULAText.text = SingletonManager<LocalizationManager>.Instance.GetLocalizedText("EULA");
                                this.optionsMenuCreditsText.text = SingletonManager<LocalizationManager>.Instance.GetLocalizedText("Credits");
                                this.optionsMenuPrivacyText.text = SingletonManager<LocalizationManager>.Instance.GetLocalizedText("Privacy");
                                this.optionsMenuHowToPlayText.text = SingletonManager<LocalizationManager>.Instance.GetLocalizedText("How 2 Play");
                                this.optionsMenuConfirmText.text = SingletonManager<LocalizationManager>.Instance.GetLocalizedText("Ok");

                                this.optionsRegisterLoginMenuCancelText.text = SingletonManager<LocalizationManager>.Instance.GetLocalizedText("Cancel");
                                this.optionsRegisterLoginMenuEmailPlaceholderText.text = SingletonManager<LocalizationManager>.Instance.GetLocalizedText("Email");
                                this.optionsRegisterLoginMenuPasswordPlaceholderText.text = SingletonManager<LocalizationManager>.Instance.GetLocalizedText("Password");
#endregion
                        }
                }

                /// <summary>
                /// Called whenever the dialog is shown, and again internally after the
                /// login/register form closes or a registration succeeds. Each call resets the
                /// pending language, sliders and mute state from storage, so an unconfirmed
                /// language change is discarded.
                /// </summary>
                public override void OpenMenu()
                {
                        base.OpenMenu();
                        // The base OpenMenu always runs first, even on a duplicate that is about
                        // to be destroyed below.
                        if (OptionsMenuPanel.singletonObject == this.gameObject)
                        {
                                // Effective language is the user's key, or the server's current
                                // language when the user key is empty. ConfirmOptions repeats this
                                // same expression, so a change is only seen when the pending key
                                // differs from it. Example: user key empty, server "en" gives "en"
                                // here.
                                this.changedLanguageKey = SingletonManager<UserManager>.Instance.user.LanguageKey == string.Empty ? SingletonManager<LocalizationManager>.Instance.CurrentServerLanguage : SingletonManager<UserManager>.Instance.user.LanguageKey;
                                // Both volumes default to 1 (full) when no preference has been
                                // saved yet. Setting slider values here may run any change
                                // handlers bound to the sliders.
                                this.optionsMenuMusicSlider.value = PlayerPrefs.GetFloat("MusicVolume", 1f);
                                this.optionsMenuSoundSlider.value = PlayerPrefs.GetFloat("SoundVolume", 1f);
                                // Any non-zero stored value counts as muted; ToggleChatMute only
                                // ever writes 0 or 1.
                                this.chatMuted = PlayerPrefs.GetInt("ChatMuted", 0) == 0 ? false : true;

                                this.optionsMenuChatMuteText.text = SingletonManager<LocalizationManager>.Instance.GetLocalizedText("Chat") + ": " + SingletonManager<LocalizationManager>.Instance.GetLocalizedText(this.chatMuted ? "Muted" : "Unmuted");

                                string email = SingletonManager<UserManager>.Instance.user.Email;
                                // An email that is null, empty or only whitespace means no
                                // registered account. RegisterNewAccountClicked uses the same
                                // test, so the label shown here matches what a click on that
                                // button will do.
                                if (email == null || email.Trim() == string.Empty)
                                {
                                        this.optionsMenuRegisterNewAccountText.text = SingletonManager<LocalizationManager>.Instance.GetLocalizedText("Register");
                                }
                                else
                                {
                                        this.optionsMenuRegisterNewAccountText.text = SingletonManager<LocalizationManager>.Instance.GetLocalizedText("New Account");
                                }
                                // Unknown keys fall back to "English"; for example, a server
                                // language such as "fr" would be labelled "English" here.
                                this.optionsMenuLanguageText.text = SingletonManager<LocalizationManager>.Instance.GetLocalizedText(OptionsMenuPanel.localizedLanguageText.ContainsKey(changedLanguageKey) ? OptionsMenuPanel.localizedLanguageText[changedLanguageKey] : "English");
                                // Always returns to the main view, even if the dialog was last
                                // closed while the login/register form was showing.
                                this.optionsMenuMainPanel.SetActive(true);
                                this.optionsRegisterLoginMenuPanel.SetActive(false);
                                // When this flag is set, the language button and the four link
                                // labels are hidden. Nothing in this class turns them back on, and
                                // ConfirmOptions also refuses to apply a language change under the
                                // same flag.
                                if (SingletonManager<Configuration>.Instance.ShouldHideEnglish)
                                {
                            this.optionsMenuLanguageButton.SetActive(false);
                        this.optionsMenuEULAText.gameObject.SetActive(false);
                        this.optionsMenuCreditsText.gameObject.SetActive(false);
                        this.optionsMenuPrivacyText.gameObject.SetActive(false);
                        this.optionsMenuHowToPlayText.gameObject.SetActive(false);
                                }
                        }
                        else
                        {
                                // A second instance is removed here instead of being shown,
                                // leaving the first instance as the only options dialog.
                                Destroy(this.gameObject);
                        }
                }

                /// <summary>
                /// Stores the slider value and also pushes it to the currently playing music
                /// source, so the change is heard at once.
                /// </summary>
                public void UpdateMusicVolume()
                {
                        PlayerPrefs.SetFloat("MusicVolume", this.optionsMenuMusicSlider.value);
                        SingletonManager<SoundManager>.Instance.SetCurrentMusicSourceVolume(this.optionsMenuMusicSlider.value);
                }

                /// <summary>
                /// Sound effects volume is only saved to PlayerPrefs here; no sound manager call is
                /// made.
                /// </summary>
                public void UpdateSoundVolume()
                {
                        PlayerPrefs.SetFloat("SoundVolume", this.optionsMenuSoundSlider.value);
                }

                /// <summary>
                /// Switches the shared form into login mode. Both inputs and both error labels are
                /// cleared so text from a previous login or register attempt does not carry over.
                /// </summary>
                public void ShowLoginMenu()
                {
                        this.optionsMenuMainPanel.SetActive(false);
                        this.optionsRegisterLoginMenuPanel.SetActive(true);
                        this.optionsRegisterLoginMenuTitleText.text = SingletonManager<LocalizationManager>.Instance.GetLocalizedText("Account Login");
                        this.optionsRegisterLoginMenuConfirmText.text = SingletonManager<LocalizationManager>.Instance.GetLocalizedText("Login");
                        this.optionsRegisterLoginMenuEmailTextField.GetComponent<InputField>().text = string.Empty;
                        this.optionsRegisterLoginMenuPasswordTextField.GetComponent<InputField>().text = string.Empty;
                        this.optionsRegisterLoginMenuEmailErrorText.text = string.Empty;
                        this.optionsRegisterLoginMenuPasswordErrorText.text = string.Empty;

                        this.loginMenuOpen = true;
                }

                /// <summary>
                /// Bound to the button whose label OpenMenu sets: with no email the register form
                /// opens, otherwise the user is asked to confirm starting over with a fresh
                /// account.
                /// </summary>
                public void RegisterNewAccountClicked()
                {
                        string email = SingletonManager<UserManager>.Instance.user.Email;
                        if (email == null || email.Trim() == string.Empty)
                        {
                                this.ShowRegisterMenu();
                        }
                        else
                        {
                                this.CreateNewAccount();
                        }
                }

                /// <summary>
                /// Same form as ShowLoginMenu with register titles. Setting loginMenuOpen to false
                /// is what makes ConfirmLoginRegister call RegisterAccount instead of
                /// LoginExistingAccount.
                /// </summary>
                public void ShowRegisterMenu()
                {
                        this.optionsMenuMainPanel.SetActive(false);
                        this.optionsRegisterLoginMenuPanel.SetActive(true);
                        this.optionsRegisterLoginMenuTitleText.text = SingletonManager<LocalizationManager>.Instance.GetLocalizedText("Register New Account");
                        this.optionsRegisterLoginMenuConfirmText.text = SingletonManager<LocalizationManager>.Instance.GetLocalizedText("Register");
                        this.optionsRegisterLoginMenuEmailTextField.GetComponent<InputField>().text = string.Empty;
                        this.optionsRegisterLoginMenuPasswordTextField.GetComponent<InputField>().text = string.Empty;
                        this.optionsRegisterLoginMenuEmailErrorText.text = string.Empty;
                        this.optionsRegisterLoginMenuPasswordErrorText.text = string.Empty;

                        this.loginMenuOpen = false;
                }

                /// <summary>
                /// Only shows a confirmation dialog; nothing is reset unless that dialog invokes
                /// ConfirmNewAccountCreation through the lambda.
                /// </summary>
                public void CreateNewAccount()
                {
                        SingletonManager<SoundManager>.Instance.PlaySound("Click.wav");
                        this.uiManager.ShowOptionsPanel(SingletonManager<LocalizationManager>.Instance.GetLocalizedText("New Account"), SingletonManager<LocalizationManager>.Instance.GetLocalizedText("Are you sure you want to start a new journey?"), () => this.ConfirmNewAccountCreation(), 4f);
                }

                /// <summary>
                /// Resets tutorial state and creates a new account, then clears cached version
                /// numbers and temp files before loading the loading scene. Successful login and
                /// applied language changes use the same clear-then-reload steps.
                /// </summary>
                public void ConfirmNewAccountCreation()
                {
                        SingletonManager<TutorialManager>.Instance.resetStates();
                        SingletonManager<UserManager>.Instance.NewAccount();

                        Singleton<SharedManager>.Instance.ClearPlayerPrefVersionNumbers();
                        Singleton<SharedManager>.Instance.DeleteTempFiles();

                        this.uiManager.GoToScene("LoadingScene");
                }
                /// <summary>
                /// Returns to the main view through OpenMenu, which also reloads every setting from
                /// storage.
                /// </summary>
                public void CloseLoginRegisterMenu()
                {
                        SingletonManager<SoundManager>.Instance.PlaySound("Click.wav");
                        this.optionsRegisterLoginMenuPanel.SetActive(false);
                        this.OpenMenu();
                }

                /// <summary>
                /// Validates both fields before any server call. Both checks always run, so an
                /// invalid email and a short password can show their errors together.
                /// </summary>
                public void ConfirmLoginRegister()
                {
                        SingletonManager<SoundManager>.Instance.PlaySound("Click.wav");
                        bool validatedFields = true;
                        // Errors from a previous attempt are cleared first so that only current
                        // failures are shown.
                        this.optionsRegisterLoginMenuEmailErrorText.text = string.Empty;
                        this.optionsRegisterLoginMenuPasswordErrorText.text = string.Empty;
                        if (!TestEmail.IsEmail(this.optionsRegisterLoginMenuEmailTextField.GetComponent<InputField>().text))
                        {
                                validatedFields = false;
                                this.optionsRegisterLoginMenuEmailErrorText.text = SingletonManager<LocalizationManager>.Instance.GetLocalizedText("Invalid e-mail address.") + " " + SingletonManager<LocalizationManager>.Instance.GetLocalizedText("Please try again.");
                        }
                        // Passwords shorter than 5 characters are rejected: 4 characters fails, 5
                        // passes. No upper limit is checked here.
                        if (this.optionsRegisterLoginMenuPasswordTextField.GetComponent<InputField>().text.Length < 5)
                        {
                                validatedFields = false;
                                this.optionsRegisterLoginMenuPasswordErrorText.text = SingletonManager<LocalizationManager>.Instance.GetLocalizedText("Invalid password.") + " " + SingletonManager<LocalizationManager>.Instance.GetLocalizedText("Please try again.");
                        }

                        if (validatedFields)
                        {
                                this.optionsRegisterLoginMenuEmailErrorText.text = string.Empty;
                                this.optionsRegisterLoginMenuPasswordErrorText.text = string.Empty;

                                // The wait panel is opened before the request. AccountLogin and
                                // AccountRegister close it as their first step, whether the
                                // request succeeded or failed.
                                this.uiManager.ShowWaitPanel(SingletonManager<LocalizationManager>.Instance.GetLocalizedText("Please wait..."));

                                // The mode set by the last ShowLoginMenu or ShowRegisterMenu call
                                // decides which request is sent with the same email and password.
                                if (this.loginMenuOpen)
                                {
                                        SingletonManager<UserManager>.Instance.LoginExistingAccount(this.optionsRegisterLoginMenuEmailTextField.GetComponent<InputField>().text, this.optionsRegisterLoginMenuPasswordTextField.GetComponent<InputField>().text, AccountLogin);
                                }
                                else
                                {
                                        SingletonManager<UserManager>.Instance.RegisterAccount(this.optionsRegisterLoginMenuEmailTextField.GetComponent<InputField>().text, this.optionsRegisterLoginMenuPasswordTextField.GetComponent<InputField>().text, AccountRegister);
                                }
                        }
                }

                /// <summary>
                /// Callback for LoginExistingAccount. On success, tutorial state and local caches
                /// are reset and the game reloads through the loading scene. On failure the form
                /// stays open with a message under the email field.
                /// </summary>
                public void AccountLogin(string url, string message, bool success, System.Action failAction = null)
                {
                        this.uiManager.CloseWaitPanel();
                        if (success)
                        {
                                SingletonManager<TutorialManager>.Instance.resetStates();
                                this.optionsRegisterLoginMenuPanel.SetActive(false);
                                Singleton<SharedManager>.Instance.ClearPlayerPrefVersionNumbers();
                                Singleton<SharedManager>.Instance.DeleteTempFiles();

                                this.uiManager.GoToScene("LoadingScene");
                        }
                        else
                        {
                                // The login failure message goes under the email field while the
                                // password error label is left empty.
                                this.optionsRegisterLoginMenuEmailErrorText.text = SingletonManager<LocalizationManager>.Instance.GetLocalizedText("Login Failed.") + " " + SingletonManager<LocalizationManager>.Instance.GetLocalizedText("Please try again.");
                        }
                }

                /// <summary>
                /// Callback for RegisterAccount. On success the user stays in the game: the form
                /// closes, OpenMenu re-reads the user's email to relabel the account button, and a
                /// popup confirms the registration.
                /// </summary>
                public void AccountRegister(string url, string message, bool success, System.Action failAction = null)
                {
                        this.uiManager.CloseWaitPanel();

                        if (success)
                        {
                                this.optionsRegisterLoginMenuPanel.SetActive(false);
                                this.OpenMenu();

                                this.uiManager.ShowPopupPanel(SingletonManager<LocalizationManager>.Instance.GetLocalizedText("Registration Complete"), SingletonManager<LocalizationManager>.Instance.GetLocalizedText("Registration success! You can now login to your account in other devices."));
                        }
                        else
                        {
                                // Registration failure keeps the form open and its inputs filled
                                // so the user can retry.
                                this.optionsRegisterLoginMenuEmailErrorText.text = SingletonManager<LocalizationManager>.Instance.GetLocalizedText("Registration Failed.") + " " + SingletonManager<LocalizationManager>.Instance.GetLocalizedText("Please try again.");
                        }
                }

                /// <summary>
                /// Plays the menu sound and opens the EULA page in the system's URL handler,
                /// outside the game.
                /// </summary>
                public void ShowEULA()
                {
                        SingletonManager<SoundManager>.Instance.PlaySound("menuOpen.wav");
                        Application.OpenURL("http://www.game-site.example/eula");
                }

                /// <summary>
                /// Same pattern as ShowEULA, for the credits page.
                /// </summary>
                public void ShowCredits()
                {
                        SingletonManager<SoundManager>.Instance.PlaySound("menuOpen.wav");
                        Application.OpenURL("http://www.game-site.example/credits");
                }
                /// <summary>
                /// Same pattern as ShowEULA, for the privacy page.
                /// </summary>
                public void ShowPrivacy()
                {
                        SingletonManager<SoundManager>.Instance.PlaySound("menuOpen.wav");
                        Application.OpenURL("http://www.game-site.example/privacypolicy");
                }
                /// <summary>
                /// Same pattern as ShowEULA, for the how-to-play guide.
                /// </summary>
                public void ShowHowToPlay()
                {
                    SingletonManager<SoundManager>.Instance.PlaySound("menuOpen.wav");
                    Application.OpenURL("http://pixelstarships.wikia.com/wiki/How_2_Play");
                }

                /// <summary>
                /// Cycles the pending language en, then zh-Hans, then zh-Hant, then back to en. Any
                /// other key, such as a server language outside the table, jumps to "en". Only the
                /// label changes here; nothing is applied until ConfirmOptions.
                /// </summary>
                public void ChangeLocalizationLanguage()
                {
                        SingletonManager<SoundManager>.Instance.PlaySound("Click.wav");
                        switch (this.changedLanguageKey)
                        {
                                case "en":
                                        this.changedLanguageKey = "zh-Hans";
                                        break;
                                case "zh-Hans":
                                        this.changedLanguageKey = "zh-Hant";
                                        break;
                                case "zh-Hant":
                                        this.changedLanguageKey = "en";
                                        break;
                                default:
                                        this.changedLanguageKey = "en";
                                        break;
                        }
                        this.optionsMenuLanguageText.text = SingletonManager<LocalizationManager>.Instance.GetLocalizedText(OptionsMenuPanel.localizedLanguageText.ContainsKey(this.changedLanguageKey) ? OptionsMenuPanel.localizedLanguageText[changedLanguageKey] : "English");
                }

                /// <summary>
                /// Applies the pending language only when it differs from the effective one and
                /// English is not hidden. Example: effective "en", three clicks return the pending
                /// key to "en", so confirming just closes the menu.
                /// </summary>
                public void ConfirmOptions()
                {
                        SingletonManager<SoundManager>.Instance.PlaySound("Click.wav");
                        if (this.changedLanguageKey != (SingletonManager<UserManager>.Instance.user.LanguageKey == string.Empty ? SingletonManager<LocalizationManager>.Instance.CurrentServerLanguage : SingletonManager<UserManager>.Instance.user.LanguageKey) && !SingletonManager<Configuration>.Instance.ShouldHideEnglish)
                        {
                                // The user record and the localization manager are both updated
                                // before caches are cleared and the loading scene is requested.
                                SingletonManager<UserManager>.Instance.ChangeLanguage(this.changedLanguageKey);
                                SingletonManager<LocalizationManager>.Instance.ChangeLanguage(this.changedLanguageKey);
                                Singleton<SharedManager>.Instance.ClearPlayerPrefVersionNumbers();
                                Singleton<SharedManager>.Instance.DeleteTempFiles();
                                this.uiManager.GoToScene("LoadingScene");
                        }
                        // Reached in both cases, so the menu closes whether or not a scene change
                        // was requested.
                        this.CloseMenu();
                }

                /// <summary>
                /// Unlike the language setting, the mute state is saved at once and is not rolled
                /// back by closing the menu without confirming.
                /// </summary>
                public void ToggleChatMute()
                {
                        this.chatMuted = !this.chatMuted;
                        this.optionsMenuChatMuteText.text = SingletonManager<LocalizationManager>.Instance.GetLocalizedText("Chat") + ": " + SingletonManager<LocalizationManager>.Instance.GetLocalizedText(this.chatMuted ? "Muted" : "Unmuted");
                        PlayerPrefs.SetInt("ChatMuted", this.chatMuted ? 1 : 0);
                }
        }
}
