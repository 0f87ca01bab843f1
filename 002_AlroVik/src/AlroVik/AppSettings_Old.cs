/*
 * Holds two copies of the same XML key/value store, one on the same WordSettings.xml path as
 * AppSettings and one on a separate Settings.xml file. Each class loads the whole file on every
 * Get, while Set reads, edits and rewrites it in full. Both nested Setting types serialize as
 * ArrayOfSetting and Setting elements, so either class can parse the other's file layout.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.Serialization;
using System.IO;

namespace AlroVik
{

    public static class AppSettings_Old
    {
        /// <summary>
        /// This is the same file as AppSettings.SettingsFilePath, so both classes read and write
        /// one store.
        /// </summary>
        public static readonly string SettingsFilePath = Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                @"AlraLio\AlroVik\WordSettings.xml");

        public class Setting
        {
            public string Key;
            public object Value;
        }

        public static object Get(string key)
        {
            FileInfo fi = new FileInfo(SettingsFilePath);
            // A missing file, or one of at most three bytes, means there are no settings, and the
            // exception then carries no message. A missing key below gets a message naming the
            // key.
            if (!File.Exists(SettingsFilePath) || fi.Length <= 3)
                throw new KeyNotFoundException();

            using (XmlTextReader reader = new XmlTextReader(SettingsFilePath))
            {
                // Clearing the resolver keeps the reader from fetching external DTDs or entities
                // that the file refers to.
                reader.XmlResolver = null;
                var settings = (List<Setting>)new XmlSerializer(typeof(List<Setting>)).Deserialize(reader);
                var pair = settings.SingleOrDefault(s => s.Key.Equals(key, StringComparison.InvariantCultureIgnoreCase));

                if (pair != null)
                    return pair.Value;

                throw new KeyNotFoundException("Key not found: " + key);
            }
        }

        public static void Set(string key, object value)
        {
            List<Setting> settings;

            FileInfo fi = new FileInfo(SettingsFilePath);
            // This is the same emptiness test as in Get, but here it starts a fresh list, so the
            // first Set creates the file.
            if (!File.Exists(SettingsFilePath) || fi.Length <= 3)
                settings = new List<Setting>();
            else
            {
                using (XmlTextReader reader = new XmlTextReader(SettingsFilePath))
                {
                    reader.XmlResolver = null;
                    settings = (List<Setting>)new XmlSerializer(typeof(List<Setting>)).Deserialize(reader);
                }
            }

            var pair = settings.SingleOrDefault(s => s.Key.Equals(key, StringComparison.InvariantCultureIgnoreCase));

            // Updating in place means a key differing only in case replaces the stored value and
            // keeps the stored key text, so Set never adds a case-variant duplicate.
            if (pair != null)
                pair.Value = value;
            else
                settings.Add(new Setting { Key = key, Value = value });

            // The writer creates or truncates the file and writes the full list. The
            // AlraLio\AlroVik folder must already exist, since it is not created here.
            using (XmlTextWriter writer = new XmlTextWriter(SettingsFilePath, Encoding.UTF8))
            {
                writer.Formatting = Formatting.Indented;
                new XmlSerializer(typeof(List<Setting>)).Serialize(writer, settings);
            }
        }
    }

    /// <summary>
    /// Uses the same logic as AppSettings_Old but points at its own Settings.xml, so its keys never
    /// mix with the WordSettings.xml store.
    /// </summary>
    public static class AlroVikSettings
    {
        public static readonly string SettingsFilePath = Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                @"AlraLio\AlroVik\Settings.xml");

        public class Setting
        {
            public string Key;
            public object Value;
        }

        public static object Get(string key)
        {
            FileInfo fi = new FileInfo(SettingsFilePath);
            if (!File.Exists(SettingsFilePath) || fi.Length <= 3)
                throw new KeyNotFoundException();

            using (XmlTextReader reader = new XmlTextReader(SettingsFilePath))
            {
                reader.XmlResolver = null;
                var settings = (List<Setting>)new XmlSerializer(typeof(List<Setting>)).Deserialize(reader);
                // The value comes back as whatever the serializer rebuilt from its xsi:type, for
                // example a stored int as a boxed int, so callers must cast.
                var pair = settings.SingleOrDefault(s => s.Key.Equals(key, StringComparison.InvariantCultureIgnoreCase));

                if (pair != null)
                    return pair.Value;

                throw new KeyNotFoundException("Key not found: " + key);
            }
        }

        public static void Set(string key, object value)
        {
            List<Setting> settings;

            FileInfo fi = new FileInfo(SettingsFilePath);
            if (!File.Exists(SettingsFilePath) || fi.Length <= 3)
                settings = new List<Setting>();
            else
            {
                using (XmlTextReader reader = new XmlTextReader(SettingsFilePath))
                {
                    reader.XmlResolver = null;
                    settings = (List<Setting>)new XmlSerializer(typeof(List<Setting>)).Deserialize(reader);
                }
            }

            var pair = settings.SingleOrDefault(s => s.Key.Equals(key, StringComparison.InvariantCultureIgnoreCase));

            if (pair != null)
                pair.Value = value;
            else
                settings.Add(new Setting { Key = key, Value = value });

            // Value is declared as object, so serializing works for types the serializer knows
            // without extra type hints, such as primitives and strings.
            using (XmlTextWriter writer = new XmlTextWriter(SettingsFilePath, Encoding.UTF8))
            {
                writer.Formatting = Formatting.Indented;
                new XmlSerializer(typeof(List<Setting>)).Serialize(writer, settings);
            }
        }
    }
}
