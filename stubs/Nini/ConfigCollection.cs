// Stand-in for the Nini INI-file library (Nini.Config), written from this program's callers:
// the sections of an INI source, looked up by name.
using System;
using System.Collections.Generic;

namespace Nini.Config
{
    public class ConfigCollection
    {
        private readonly List<IniSection> sections = new List<IniSection>();

        internal ConfigCollection() { }

        /// <summary>The section of that name (case-sensitive), or null when there is none.</summary>
        public IConfig this[string name]
        {
            get { return Find(name); }
        }

        internal IList<IniSection> Sections { get { return sections; } }

        internal IniSection Find(string name)
        {
            foreach (IniSection s in sections)
                if (string.Equals(s.Name, name, StringComparison.Ordinal)) return s;
            return null;
        }

        internal IniSection GetOrAdd(string name)
        {
            IniSection s = Find(name);
            if (s == null) { s = new IniSection(name); sections.Add(s); }
            return s;
        }
    }
}
