// Stand-in for UnityEngine.Localization (com.unity.localization): Locale, LocaleIdentifier and StringTable.
// Nothing is loaded from assets: the settings offer the locales "fa" and "en" (see LocalizationSettings).
using System.Collections.Generic;

namespace UnityEngine.Localization
{
    public struct LocaleIdentifier
    {
        public LocaleIdentifier(string code) { Code = code; }
        public string Code { get; }
        public override string ToString() => Code;
    }

    public class Locale
    {
        public Locale(LocaleIdentifier identifier, string name) { Identifier = identifier; this.name = name; }
        public LocaleIdentifier Identifier { get; }
        public string name { get; set; }
        public override string ToString() => name;
    }
}

namespace UnityEngine.Localization.Tables
{
    // One string table of a collection (e.g. "StingTabel") for one locale.
    public class StringTable
    {
        readonly Dictionary<string, string> entries = new Dictionary<string, string>();

        public StringTable(string tableCollectionName, LocaleIdentifier localeIdentifier)
        {
            TableCollectionName = tableCollectionName;
            LocaleIdentifier = localeIdentifier;
        }

        public string TableCollectionName { get; }
        public LocaleIdentifier LocaleIdentifier { get; }

        public void AddEntry(string key, string localized) => entries[key] = localized;
        public bool TryGetValue(string key, out string localized) => entries.TryGetValue(key, out localized);
    }
}
