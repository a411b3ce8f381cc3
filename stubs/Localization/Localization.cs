// Stand-in for Unity Localization: locales, string tables given by the host, localized strings, variables.
using System.Collections.Generic;
using UnityEngine.Localization.Settings;
using UnityEngine.Localization.SmartFormat.PersistentVariables;
using UnityEngine.Localization.Tables;

namespace UnityEngine.Localization
{
    public struct LocaleIdentifier
    {
        public string Code;
    }

    public class Locale
    {
        public LocaleIdentifier Identifier;

        public Locale(string code)
        {
            Identifier.Code = code;
        }
    }

    /// <summary>
    /// A table entry; its text is looked up in the selected locale's tables on each call.
    /// </summary>
    [System.Serializable]
    public class LocalizedString : IVariable
    {
        public TableReference TableReference;
        public TableEntryReference TableEntryReference;

        public LocalizedString() { }

        public LocalizedString(TableReference table, TableEntryReference entry)
        {
            TableReference = table;
            TableEntryReference = entry;
        }

        public bool IsEmpty => string.IsNullOrEmpty(TableReference.TableCollectionName)
            || string.IsNullOrEmpty(TableEntryReference.Key);

        /// <summary>
        /// Returns the stored text as it is, with no smart formatting; Unity Localization runs
        /// smart entries through Smart Format with the string's variables and arguments.
        /// </summary>
        public string GetLocalizedString()
        {
            return LocalizationSettings.GetEntry(TableReference.TableCollectionName, TableEntryReference.Key);
        }
    }
}

namespace UnityEngine.Localization.Tables
{
    /// <summary>
    /// Tables are referenced by name and entries by key only; Unity also allows a table GUID and a
    /// numeric entry id.
    /// </summary>
    public struct TableReference
    {
        public string TableCollectionName;
        public static implicit operator TableReference(string name) => new TableReference { TableCollectionName = name };
    }

    public struct TableEntryReference
    {
        public string Key;
        public static implicit operator TableEntryReference(string key) => new TableEntryReference { Key = key };
    }
}

namespace UnityEngine.Localization.SmartFormat.PersistentVariables
{
    public interface IVariable { }

    /// <summary>
    /// Named variables; an unknown name throws KeyNotFoundException.
    /// </summary>
    public class VariablesGroupAsset : ScriptableObject
    {
        readonly Dictionary<string, IVariable> variables = new Dictionary<string, IVariable>();

        public IVariable this[string name]
        {
            get => variables[name];
            set => variables[name] = value;
        }
    }
}

namespace UnityEngine.Localization.Settings
{
    public class LocalesProvider
    {
        public List<Locale> Locales { get; } = new List<Locale>();

        public Locale GetLocale(string code) => Locales.Find(l => l.Identifier.Code == code);
    }

    public static class LocalizationSettings
    {
        // locale code -> table name -> entry key -> text
        static readonly Dictionary<string, Dictionary<string, Dictionary<string, string>>> tables = new();

        static LocalizationSettings()
        {
            Engine.Resetting += () =>
            {
                AvailableLocales = new LocalesProvider();
                SelectedLocale = null;
                tables.Clear();
            };
        }

        public static LocalesProvider AvailableLocales { get; private set; } = new LocalesProvider();
        /// <summary>
        /// A plain property here: setting it raises no SelectedLocaleChanged event, and reading it
        /// never picks a startup locale; Unity Localization does both.
        /// </summary>
        public static Locale SelectedLocale { get; set; }
        public static YieldInstruction InitializationOperation { get; } = new YieldInstruction();

        /// <summary>
        /// Host: adds a locale (or gets it) with the given entries of a table; the first locale added is selected.
        /// </summary>
        public static Locale AddTable(string code, string table, params (string key, string text)[] entries)
        {
            var locale = AvailableLocales.GetLocale(code);
            if (locale == null)
            {
                AvailableLocales.Locales.Add(locale = new Locale(code));
                tables[code] = new Dictionary<string, Dictionary<string, string>>();
            }
            SelectedLocale ??= locale;
            if (!tables[code].TryGetValue(table, out var t))
            {
                tables[code][table] = t = new Dictionary<string, string>();
            }
            foreach (var (key, text) in entries)
            {
                t[key] = text;
            }
            return locale;
        }

        internal static string GetEntry(string table, string key)
        {
            if (SelectedLocale != null && tables.TryGetValue(SelectedLocale.Identifier.Code, out var byName)
                && table != null && byName.TryGetValue(table, out var t) && key != null && t.TryGetValue(key, out var text))
            {
                return text;
            }
            return $"No translation found for '{key}' in {table}";
        }
    }
}
