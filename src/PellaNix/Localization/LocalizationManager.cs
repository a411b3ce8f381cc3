/*
 * Keeps one scene-wide instance that tracks the active Unity Localization locale and switches it.
 * On startup it restores a locale saved in PlayerPrefs. Switching runs in a coroutine that waits
 * for localization to initialize, then sets the locale, fires onLocaleChanged and saves the
 * choice. It also holds three variable group assets, chosen by VariableType, whose LocalizedString
 * entries can be pointed at other table entries or read as localized text. Other code should only
 * read _Instance after this Awake has run.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.Localization.Settings;
using AYellowpaper.SerializedCollections;
using UnityEngine.Localization.SmartFormat.PersistentVariables;
using UnityEngine.Localization.Tables;
using UnityEngine.Events;

namespace PellaNix.Localization
{
    /// <summary>
    /// Runs this Awake ahead of scripts at the default order, so _Instance is set before they check
    /// IsEnabled.
    /// </summary>
    [DefaultExecutionOrder(-1)]
    public class LocalizationManager : MonoBehaviour
    {
        public static LocalizationManager _Instance;

        public static bool IsEnabled => _Instance != null;

        /// <summary>
        /// Set for the whole switch coroutine; while it is true, further SelectLocale calls are
        /// dropped, not queued.
        /// </summary>
        private bool loadingLocale = false;
        [SerializeField] private bool loadAndSaveLocale = true;
        
        public string currentLocale;
        /// <summary>
        /// Position of currentLocale in AvailableLocales.Locales, or -1 when the code is not
        /// listed.
        /// </summary>
        private int currentLocaleIndex;

        private const string LOCALE_KEY = "currentLocale";
        private const string LOCALE_INDEX = "currentLocaleIndex";
        
        [Header("Variable Groups")]
        public VariablesGroupAsset gameVariables;
        public VariablesGroupAsset UIVariables;
        public VariablesGroupAsset characterVariables;
        
        public UnityEvent<string, int> onLocaleChanged;
        
        private void Awake()
        {
            // A duplicate manager removes only this component with Destroy(this), so its
            // GameObject stays.
            if (!_Instance)
            {
                _Instance = this;
                Setup();
            }
            else
            {
                Destroy(this);
            }
        }

        private void Setup()
        {
            currentLocale = LocalizationSettings.SelectedLocale.Identifier.Code;
            currentLocaleIndex = GetLocaleIndex(currentLocale);

            if (loadAndSaveLocale)
            {
                string playerSavedLocale = PlayerPrefs.GetString(LOCALE_KEY, string.Empty);
                int playerSavedLocaleIndex = PlayerPrefs.GetInt(LOCALE_INDEX, -1);
                // A saved locale is used only when both keys exist; the saved index is checked
                // only for being non-negative, and the code alone decides the switch. For example,
                // saved "fr" with index 2 while the current locale is "en" starts a switch to
                // "fr", while saved "en" does nothing.
                if (playerSavedLocale != string.Empty && playerSavedLocaleIndex >= 0)
                {
                    if (playerSavedLocale != currentLocale)
                    {
                        SelectLocale(playerSavedLocale);
                    }
                }
            }
        }

        /// <summary>
        /// Linear scan that returns the first locale whose code matches, or -1 if none does.
        /// </summary>
        private int GetLocaleIndex(string code)
        {
            for (var j = 0; j < LocalizationSettings.AvailableLocales.Locales.Count; j++)
            {
                if (LocalizationSettings.AvailableLocales.Locales[j].Identifier.Code == code)
                {
                    return j;
                }
            }

            return -1;
        }
        
        public void SelectLocale(string locale)
        {
            // Unknown codes, and any call made while a switch is still running, are ignored
            // without a message.
            if (!loadingLocale && (LocalizationSettings.AvailableLocales.GetLocale(locale) != null))
            {
                StartCoroutine(ISelectLocale(locale));
            }
        }

        public void SelectLocale(int index)
        {
            // The index must lie in 0..Count-1, or the list indexer throws before the null check
            // is reached.
            if (!loadingLocale && LocalizationSettings.AvailableLocales.Locales[index] != null)
            {
                    StartCoroutine(ISelectLocale(LocalizationSettings.AvailableLocales.Locales[index].Identifier.Code));
            }
        }
        
        private IEnumerator ISelectLocale(string locale)
        {
            loadingLocale = true;
            // Waits for localization to finish initializing, so a switch started from Awake can't
            // run before the locales are ready.
            yield return LocalizationSettings.InitializationOperation;
            LocalizationSettings.SelectedLocale = LocalizationSettings.AvailableLocales.GetLocale(locale);
            currentLocale = locale;
            currentLocaleIndex = GetLocaleIndex(currentLocale);
            
            // Listeners receive the new code and its index after SelectedLocale has already
            // changed.
            onLocaleChanged?.Invoke(currentLocale, currentLocaleIndex);
            
            if (loadAndSaveLocale)
            {
                PlayerPrefs.SetString(LOCALE_KEY, locale);
                PlayerPrefs.SetInt(LOCALE_INDEX , currentLocaleIndex);
            }
            loadingLocale = false;
        }
        
        /// <summary>
        /// Repoints the named variable to another entry inside the table it already uses. The name
        /// must exist in the group for that type and hold a LocalizedString.
        /// </summary>
        public void SetTableEntry(VariableType type, string name, string value)
        {
            (GetVariableGroup(type)[name] as LocalizedString).TableEntryReference = value;
        }

        /// <summary>
        /// Copies both the table and the entry, so the variable can move to a different table;
        /// inGameId is not read here.
        /// </summary>
        public void SetTableEntry(LocalizationStringRef data)
        {
            var str = GetVariableGroup(data.type)[data.variableName] as LocalizedString;
            str.TableReference = data.localizedString.TableReference;
            str.TableEntryReference = data.localizedString.TableEntryReference;
        }
        
        /// <summary>
        /// Copies only the entry reference from value; the variable keeps its own table.
        /// </summary>
        public void SetVariable(VariableType type, string name, LocalizedString value) 
        {
            (GetVariableGroup(type)[name] as LocalizedString).TableEntryReference = value.TableEntryReference;
        }

        public string GetLocalizedVariable(VariableType type, string key)
        {
            return (GetVariableGroup(type)[key] as LocalizedString).GetLocalizedString();
        }
        
        /// <summary>
        /// Reads characterVariables directly, the same group that VariableType.Char selects.
        /// </summary>
        public string GetLocalizedName(string alias)
        {
            return (characterVariables[alias] as LocalizedString).GetLocalizedString();
        }
        
        private VariablesGroupAsset GetVariableGroup(VariableType type)
        {
            switch (type)
            {
                case VariableType.Game: return gameVariables;
                case VariableType.Char: return characterVariables;
                case VariableType.UI: return UIVariables;
                // Any other type yields null, and the indexing in the callers then throws.
                default: return null;
            }
        }
    }

    /// <summary>
    /// Serializable so it can be set in the inspector; it pairs a variable slot with the
    /// LocalizedString that SetTableEntry assigns to it.
    /// </summary>
    [System.Serializable]
    public class LocalizationStringRef
    {
        public string inGameId;
        public string variableName;
        public VariableType type;
        public LocalizedString localizedString;
    }
}
