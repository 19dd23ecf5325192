// Stand-in for the Nini INI-file library (Nini.Config), written from this program's callers:
// reads an INI file ([Section] headers, "key = value" lines, ';' or '#' comment lines), keeps
// the sections and keys in order and writes them back.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace Nini.Config
{
    public class IniConfigSource
    {
        private readonly ConfigCollection configs = new ConfigCollection();
        // Lines before the first section header (comments, stray text), written back first.
        private readonly List<string> preamble = new List<string>();
        private string savePath;

        /// <summary>An empty source with no file; Save(path) gives it one.</summary>
        public IniConfigSource() { }

        /// <summary>Loads the INI file at path; Save() writes back to it.</summary>
        public IniConfigSource(string path)
        {
            if (path == null) throw new ArgumentNullException("path");
            Load(File.ReadAllLines(path));
            savePath = path;
        }

        /// <summary>The sections; Configs[name] is null when there is no such section.</summary>
        public ConfigCollection Configs { get { return configs; } }

        /// <summary>Adds an empty section at the end (or returns the one of that name).</summary>
        public IConfig AddConfig(string name)
        {
            if (name == null) throw new ArgumentNullException("name");
            return configs.GetOrAdd(name);
        }

        /// <summary>Writes to the file this source was loaded from or last saved to.</summary>
        public void Save()
        {
            if (savePath == null)
                throw new InvalidOperationException("The INI source has no file to save to.");
            Save(savePath);
        }

        /// <summary>Writes the source to path, which later Save() calls use.</summary>
        public void Save(string path)
        {
            if (path == null) throw new ArgumentNullException("path");
            var sb = new StringBuilder();
            foreach (string raw in preamble) sb.AppendLine(raw);
            bool first = preamble.Count == 0;
            foreach (IniSection s in configs.Sections)
            {
                if (!first) sb.AppendLine();
                first = false;
                sb.Append('[').Append(s.Name).Append(']').AppendLine();
                foreach (IniSection.Line l in s.Lines)
                {
                    if (l.Key == null) sb.AppendLine(l.Value);
                    else sb.Append(l.Key).Append(" = ").Append(Quote(l.Value)).AppendLine();
                }
            }
            File.WriteAllText(path, sb.ToString(), new UTF8Encoding(false));
            savePath = path;
        }

        private void Load(string[] lines)
        {
            IniSection current = null;
            foreach (string line in lines)
            {
                string t = line.Trim();
                if (t.Length == 0) continue;
                if (t[0] == '[' && t[t.Length - 1] == ']')
                {
                    current = configs.GetOrAdd(t.Substring(1, t.Length - 2).Trim());
                    continue;
                }
                int eq = t.IndexOf('=');
                bool comment = t[0] == ';' || t[0] == '#';
                if (comment || eq <= 0 || current == null)
                {
                    // Comments and lines that are no key of a section are kept as written.
                    if (current == null) preamble.Add(t);
                    else current.Lines.Add(new IniSection.Line { Key = null, Value = t });
                    continue;
                }
                current.SetRaw(t.Substring(0, eq).Trim(), Unquote(t.Substring(eq + 1).Trim()));
            }
        }

        // A value with outer blanks or outer quotes is written in double quotes so that it reads
        // back unchanged; reading strips one pair of outer double quotes.
        private static string Quote(string v)
        {
            if (v.Length > 0 && (char.IsWhiteSpace(v[0]) || char.IsWhiteSpace(v[v.Length - 1])
                                 || (v[0] == '"' && v[v.Length - 1] == '"')))
                return "\"" + v + "\"";
            return v;
        }

        private static string Unquote(string v)
        {
            if (v.Length >= 2 && v[0] == '"' && v[v.Length - 1] == '"')
                return v.Substring(1, v.Length - 2);
            return v;
        }
    }
}
