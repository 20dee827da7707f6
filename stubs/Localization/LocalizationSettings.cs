// Stand-in for UnityEngine.Localization.Settings (LocalizationSettings, its locales and string database).
// Two locales are available, in the project's order: index 0 Persian ("fa"), index 1 English ("en"). As the package's
// player-prefs locale selector does, the selected locale's code is kept (and saved) in PlayerPrefs ("selected-locale"), so a start
// selects the locale chosen before, else "fa". Setting SelectedLocale keeps it and raises SelectedLocaleChanged. Lookups finish at once: they return the entry of
// the selected locale's table where one was added (StringDatabase.AddTable, the stand-in's way for a host to load tables),
// else the key itself.
using System;
using System.Collections.Generic;
using UnityEngine.Localization.SmartFormat;
using UnityEngine.Localization.Tables;
using UnityEngine.ResourceManagement.AsyncOperations;

namespace UnityEngine.Localization.Settings
{
    public class LocalizationSettings
    {
        static readonly LocalizationSettings instance = new LocalizationSettings();
        const string SelectedLocaleKey = "selected-locale";

        LocalizationSettings() { }

        public static LocalesProvider AvailableLocales { get; } = new LocalesProvider();
        public static LocalizedStringDatabase StringDatabase { get; } = new LocalizedStringDatabase();
        public static AsyncOperationHandle<LocalizationSettings> InitializationOperation => new AsyncOperationHandle<LocalizationSettings>(instance);

        public static event Action<Locale> SelectedLocaleChanged;

        public static Locale SelectedLocale
        {
            get => AvailableLocales.Locales.Find(l => l.Identifier.Code == PlayerPrefs.GetString(SelectedLocaleKey))
                   ?? (AvailableLocales.Locales.Count > 0 ? AvailableLocales.Locales[0] : null);
            set
            {
                if (SelectedLocale == value) return;
                PlayerPrefs.SetString(SelectedLocaleKey, value?.Identifier.Code ?? "");
                PlayerPrefs.Save();
                SelectedLocaleChanged?.Invoke(value);
            }
        }
    }

    public class LocalesProvider
    {
        public List<Locale> Locales { get; } = new List<Locale>
        {
            new Locale(new LocaleIdentifier("fa"), "Persian (fa)"),
            new Locale(new LocaleIdentifier("en"), "English (en)"),
        };
    }

    public class LocalizedStringDatabase
    {
        readonly List<StringTable> tables = new List<StringTable>();

        public SmartFormatter SmartFormatter { get; } = new SmartFormatter();

        // A table loaded again (a new start in the same process) takes the place of the one of its name and locale.
        public void AddTable(StringTable table)
        {
            tables.RemoveAll(t => t.TableCollectionName == table.TableCollectionName && t.LocaleIdentifier.Code == table.LocaleIdentifier.Code);
            tables.Add(table);
        }

        public AsyncOperationHandle<string> GetLocalizedStringAsync(string tableReference, string tableEntryReference)
        {
            string code = LocalizationSettings.SelectedLocale?.Identifier.Code;
            foreach (var table in tables)
                if (table.TableCollectionName == tableReference && table.LocaleIdentifier.Code == code
                    && table.TryGetValue(tableEntryReference, out var localized))
                    return new AsyncOperationHandle<string>(localized);
            return new AsyncOperationHandle<string>(tableEntryReference);
        }
    }
}
