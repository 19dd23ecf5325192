// Stand-in for the Nini INI-file library (Nini.Config), written from this program's callers:
// one [Section] of an INI file, its keys and comment lines kept in file order.
using System;
using System.Collections.Generic;
using System.Globalization;

namespace Nini.Config
{
    internal sealed class IniSection : IConfig
    {
        // A line of the section: a key with its value, or (Key == null) a comment or other raw
        // line kept as read so that saving does not lose it.
        internal sealed class Line
        {
            public string Key;
            public string Value;
        }

        internal IniSection(string name)
        {
            Name = name;
            Lines = new List<Line>();
        }

        internal string Name { get; private set; }
        internal List<Line> Lines { get; private set; }

        private Line FindKey(string key)
        {
            foreach (Line l in Lines)
                if (l.Key != null && string.Equals(l.Key, key, StringComparison.Ordinal)) return l;
            return null;
        }

        public string GetString(string key, string defaultValue)
        {
            Line l = FindKey(key);
            return l == null ? defaultValue : l.Value;
        }

        public int GetInt(string key, int defaultValue)
        {
            Line l = FindKey(key);
            if (l == null) return defaultValue;
            return int.Parse(l.Value.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture);
        }

        public void Set(string key, object value)
        {
            if (key == null) throw new ArgumentNullException("key");
            string text = value == null ? "" : Convert.ToString(value, CultureInfo.InvariantCulture);
            SetRaw(key, text);
        }

        internal void SetRaw(string key, string text)
        {
            Line l = FindKey(key);
            if (l == null) Lines.Add(new Line { Key = key, Value = text });
            else l.Value = text;
        }
    }
}
