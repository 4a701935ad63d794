// Stand-in for the Xam.Plugins.Settings package (Plugin.Settings), which NuGet does not serve here:
// the string, int and bool settings Settings.cs reads and writes, kept in a file under
// LocalApplicationData so they last across restarts.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using Plugin.Settings.Abstractions;

namespace Plugin.Settings
{
    public static class CrossSettings
    {
        public static ISettings Current { get; } = new FileSettings();
    }

    internal class FileSettings : ISettings
    {
        private readonly object m_objLock = new object();

        // Worked out on every read and write: the folder follows XDG_DATA_HOME, which tests set late.
        private static string FilePath =>
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create), "Settings.txt");

        public string GetValueOrDefault(string key, string defaultValue) => Read(key) ?? defaultValue;

        public int GetValueOrDefault(string key, int defaultValue) =>
            int.TryParse(Read(key), NumberStyles.Integer, CultureInfo.InvariantCulture, out int intValue) ? intValue : defaultValue;

        public bool GetValueOrDefault(string key, bool defaultValue) =>
            bool.TryParse(Read(key), out bool blnValue) ? blnValue : defaultValue;

        public bool AddOrUpdateValue(string key, string value) => Write(key, value);

        public bool AddOrUpdateValue(string key, int value) => Write(key, value.ToString(CultureInfo.InvariantCulture));

        public bool AddOrUpdateValue(string key, bool value) => Write(key, value.ToString());

        private string Read(string key)
        {
            lock (m_objLock)
            {
                return Load(FilePath).TryGetValue(key, out string strValue) ? strValue : null;
            }
        }

        private bool Write(string key, string value)
        {
            lock (m_objLock)
            {
                string strPath = FilePath;
                Dictionary<string, string> dicValues = Load(strPath);

                // As in the plugin, a null value removes the key.
                if (value == null)
                {
                    dicValues.Remove(key);
                }
                else
                {
                    dicValues[key] = value;
                }

                StringBuilder sbText = new StringBuilder();
                foreach (KeyValuePair<string, string> kvp in dicValues)
                {
                    sbText.Append(Escape(kvp.Key)).Append('=').Append(Escape(kvp.Value)).Append('\n');
                }

                File.WriteAllText(strPath, sbText.ToString(), new UTF8Encoding(false));
                return true;
            }
        }

        private static Dictionary<string, string> Load(string strPath)
        {
            Dictionary<string, string> dicValues = new Dictionary<string, string>();
            if (File.Exists(strPath))
            {
                foreach (string strLine in File.ReadAllLines(strPath, Encoding.UTF8))
                {
                    int intSplit = strLine.IndexOf('=');
                    if (intSplit > 0)
                    {
                        dicValues[Unescape(strLine.Substring(0, intSplit))] = Unescape(strLine.Substring(intSplit + 1));
                    }
                }
            }
            return dicValues;
        }

        // Keys and values may hold '=', backslashes or line breaks; one entry stays one line.
        private static string Escape(string strText) =>
            strText.Replace("\\", "\\\\").Replace("=", "\\e").Replace("\r", "\\r").Replace("\n", "\\n");

        private static string Unescape(string strText)
        {
            StringBuilder sbText = new StringBuilder();
            for (int i = 0; i < strText.Length; i++)
            {
                if (strText[i] == '\\' && i + 1 < strText.Length)
                {
                    i++;
                    sbText.Append(strText[i] == 'e' ? '=' : strText[i] == 'r' ? '\r' : strText[i] == 'n' ? '\n' : strText[i]);
                }
                else
                {
                    sbText.Append(strText[i]);
                }
            }
            return sbText.ToString();
        }
    }
}
