/*
 * Decides which server language key the game uses and switches the SmartLocalization
 * LanguageManager to match. A system language name maps to a server key through
 * serverLanguageKeys, and a server key maps to a localization key through unityLanguageKeys; for
 * example ChineseSimplified becomes zh-Hans, then zh-CHS. CurrentServerLanguage is resolved lazily
 * from the logged-in user's LanguageKey or the device language, and ItemManager and LeagueManager
 * read it when building request URLs. A key missing from either table falls back to en.
 */
using System.Collections.Generic;
using UnityEngine;
using SmartLocalization;

namespace PixelStarships
{
    public class LocalizationManager : SingletonManager<PixelStarships.LocalizationManager>
    {

        #region Property Declarations

        /// <summary>
        /// An empty value means not yet resolved; the getter fills it on first read, and setting it
        /// back to empty makes the next read resolve again.
        /// </summary>
        private string _currentServerLanguage = string.Empty;

        #endregion

        #region Variable Declarations

        /// <summary>
        /// Set in Awake; ChangeLanguage and GetLocalizedText use it, so they depend on Awake having
        /// run first.
        /// </summary>
        public LanguageManager languageManager;

        //static map of languages to server language keys
        public static readonly Dictionary<string, string> serverLanguageKeys = new Dictionary<string, string>()
    {
        { string.Empty, "en" },
        { "Afrikaans", "af" },
        { "Arabic", "ar" },
        { "Basque", "eu" },
        { "Belarusian", "be" },
        { "Bulgarian", "bg" },
        { "Catalan", "ca" },
        { "Chinese", "zh-Hans" },
        { "ChineseSimplified", "zh-Hans" },
        { "ChineseTraditional", "zh-Hant" },
        { "Czech", "cs" },
        { "Danish", "da" },
        { "Dutch", "nl" },
        { "English", "en" },
        { "Estonian", "et" },
        { "Faroese", "fo" },
        { "Finnish", "fi" },
        { "French", "fr" },
        { "German", "de" },
        { "Greek", "el" },
        { "Hebrew", "he" },
        { "Hungarian", "hu" },
        { "Icelandic", "is" },
        { "Indonesian", "id" },
        { "Italian", "it" },
        { "Japanese", "ja" },
        { "Korean", "ko" },
        { "Latvian", "lv" },
        { "Lithuanian", "lt" },
        { "Norwegian", "no" },
        { "Polish", "pl" },
        { "Portuguese", "pt" },
        { "Romanian", "ro" },
        { "Russian", "ru" },
        { "SerboCroatian", "sr" },
        { "Slovak", "sk" },
        { "Slovenian", "sl" },
        { "Spanish", "es" },
        { "Swedish", "sv" },
        { "Thai", "th" },
        { "Turkish", "tr" },
        { "Ukrainian", "uk" },
        { "Vietnamese", "vi" },
        { "Unknown", "en" },
    };

        //static map of unity game languages to server language keys
        public static readonly Dictionary<string, string> unityLanguageKeys = new Dictionary<string, string>()
    {
        { "af", "af" },
        { "ar", "ar" },
        { "eu", "eu" },
        { "be", "be" },
        { "bg", "bg" },
        { "ca", "ca" },
        { "zh-Hans", "zh-CHS" },
        { "zh-Hant", "zh-CHT" },
        { "cs", "cs" },
        { "da", "da" },
        { "nl", "nl" },
        { "en", "en" },
        { "et", "et" },
        { "fo", "fo" },
        { "fi", "fi" },
        { "fr", "fr" },
        { "de", "de" },
        { "el", "el" },
        { "he", "he" },
        { "hu", "hu" },
        { "is", "is" },
        { "id", "id" },
        { "it", "it" },
        { "ja", "ja" },
        { "ko", "ko" },
        { "lv", "lv" },
        { "lt", "lt" },
        { "no", "no" },
        { "pl", "pl" },
        { "pt", "pt" },
        { "pt-PT", "pt" },
        { "ro", "ro" },
        { "ru", "ru" },
        { "sr", "sr" },
        { "sk", "sk" },
        { "sl", "sl" },
        { "es", "es" },
        { "es-ES", "es" },
        { "sv-SE", "sv" },
        { "sv", "sv" },
        { "th", "th" },
        { "tr", "tr" },
        { "uk", "uk" },
        { "vi", "vi" },
    };

        //All installed and supported languages
        public static readonly string[] supportedLanguages = { "en", "zh-CHS", "zh-CHT", "es", "ru", "de", "ja", "it", "pt", "ar", "nl", "ko", "sv", "th", "vi", "fr", "tr" };

        #endregion

        #region Methods

        public LocalizationManager()
        {
        }

        #endregion

        #region Properties

        public string CurrentServerLanguage
        {
            set
            {
                _currentServerLanguage = value;
            }

            get
            {
                if (_currentServerLanguage == string.Empty)
                {
                    //determine what Language we should be in according to the phone/pc
                    Debug.LogWarning("Application Language: " + Application.systemLanguage.ToString());
                    // The user's own LanguageKey wins when a user is loaded and the key is neither
                    // null nor empty; otherwise the device language name is mapped, e.g. German
                    // gives de, and an unmapped name gives en.
                    _currentServerLanguage = UserManager.Instance.user != null && UserManager.Instance.user.LanguageKey != string.Empty && UserManager.Instance.user.LanguageKey != null ? UserManager.Instance.user.LanguageKey : ConvertLanguageStringToServerLanguageKey(Application.systemLanguage.ToString());
                }
                return _currentServerLanguage;
            }
        }

        #endregion

        void Awake()
        {
            // Retrieve instance of the language manager
            languageManager = LanguageManager.Instance;
            // Keeps the LanguageManager alive across scene loads, so the reference held here stays
            // valid.
            DontDestroyOnLoad(languageManager);

            // Reading CurrentServerLanguage here touches UserManager.Instance, so that singleton
            // must be available when this Awake runs.
            string unityLanguageKey = ConvertServerLanguageKeyToUnityLanguageKey(CurrentServerLanguage);
            languageManager.ChangeLanguage(unityLanguageKey);

            Debug.LogWarning("Server Language: " + CurrentServerLanguage);
            Debug.LogWarning("Unity Language: " + unityLanguageKey);
        }

        public void ChangeLanguage(string newLanguage)
        {
            this.CurrentServerLanguage = newLanguage;
            // The key passes through two filters, server key to localization key and then the
            // installed list: ChangeLanguage with cs keeps cs as the server language for requests,
            // but the UI switches to en because cs is not in supportedLanguages.
            string checkedUnityLanguage = CheckIfLanguageSupported(ConvertServerLanguageKeyToUnityLanguageKey(CurrentServerLanguage));

            languageManager.ChangeLanguage(checkedUnityLanguage);
            Debug.LogWarning("Updated Server Language: " + CurrentServerLanguage);
            Debug.LogWarning("Updated Unity Language: " + checkedUnityLanguage);
        }

        /// <summary>
        /// Exact, case-sensitive match against supportedLanguages; any other key becomes en.
        /// </summary>
        public string CheckIfLanguageSupported(string languageKey)
        {
            foreach (var language in supportedLanguages)
            {
                if (language == languageKey)
                {
                    return languageKey;
                }
            }
            //almost all iphones have an english installation to default to
            return "en";
        }

        public string GetLocalizedText(string key)
        {
            var textValue = languageManager.GetTextValue(key);
            // Falls back to the key itself when no text is found or the text is empty, so a
            // missing translation shows the lookup key, such as Connection Failure. passed in by
            // ItemManager.
            return (textValue != null && textValue != string.Empty ? textValue : key);
        }

        /// <summary>
        /// Unmapped server keys give en; zh-Hans and zh-Hant become zh-CHS and zh-CHT, the forms
        /// listed in supportedLanguages.
        /// </summary>
        public string ConvertServerLanguageKeyToUnityLanguageKey(string serverKey)
        {
            //quick lookup
            return (unityLanguageKeys.ContainsKey(serverKey) ? unityLanguageKeys[serverKey] : "en");
        }

        /// <summary>
        /// Expects a SystemLanguage enum name as text; an empty string and Unknown are listed
        /// explicitly as en, and any other missing name also gives en.
        /// </summary>
        public string ConvertLanguageStringToServerLanguageKey(string language)
        {
            //quick lookup
            return (serverLanguageKeys.ContainsKey(language) ? serverLanguageKeys[language] : "en");
        }

    }
}
