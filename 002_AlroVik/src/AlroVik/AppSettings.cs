/*
 * Keeps a flat list of key/value pairs in one XML file under the user's roaming application data
 * folder. Get and Set each reopen and parse the whole file on every call, with no caching. Set
 * also rewrites the entire file, so the file is the only state the two methods share.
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
     public static class AppSettings
    {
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
			// A file of three bytes or fewer, such as one holding only a UTF-8 byte order mark,
			// counts as having no settings.
			if (!File.Exists(SettingsFilePath) || fi.Length <= 3)
				throw new KeyNotFoundException();

			using (XmlTextReader reader = new XmlTextReader(SettingsFilePath))
			{
				reader.XmlResolver = null;
				var settings = (List<Setting>)new XmlSerializer(typeof(List<Setting>)).Deserialize(reader);
				// Keys match ignoring case, and SingleOrDefault throws if two stored entries match
				// the same key.
				var pair = settings.SingleOrDefault(s => s.Key.Equals(key, StringComparison.InvariantCultureIgnoreCase));

				if (pair != null)
					return pair.Value;
				else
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

			// An existing entry keeps its original key spelling and only its value changes.
			if (pair != null)
				pair.Value = value;
			else
				settings.Add(new Setting { Key = key, Value = value });

			using (XmlTextWriter writer = new XmlTextWriter(SettingsFilePath, Encoding.UTF8))
			{
				writer.Formatting = Formatting.Indented;
				new XmlSerializer(typeof(List<Setting>)).Serialize(writer, settings);
			}
		}
    }
}
