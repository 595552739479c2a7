/*
 * Parses .ini text into sections in file order, each a key-to-value map; lookups by section and
 * key return null when either is absent.
 */
using System.Collections.Generic;

// An .ini text: [section] headers, key=value lines, ';' or '#' comments.
public class IniHandler
{
    public class Section
    {
        public readonly string name;
        public readonly Dictionary<string, string> values = new Dictionary<string, string>();

        public Section(string name)
        {
            this.name = name;
        }

        // null when the key is absent
        public string this[string key]
        {
            // Absent keys read as null rather than throwing.
            get { string value; return values.TryGetValue(key, out value) ? value : null; }
            set { values[key] = value; }
        }

        public string getValue(string key) { return this[key]; }

        public void setValue(string key, string value) { this[key] = value; }
    }

    public readonly List<Section> sections = new List<Section>();

    public Section getSection(string name)
    {
        // Returns the first section with that name; a repeated header adds a second section that
        // this lookup never reaches.
        return sections.Find(s => s.name == name);
    }

    public Section addSection(string name)
    {
        Section section = new Section(name);
        sections.Add(section);
        return section;
    }

    public string getValue(string section, string key)
    {
        Section s = getSection(section);
        return s != null ? s[key] : null;
    }

    public void loadString(string text)
    {
        // Each load replaces all sections parsed before.
        sections.Clear();
        Section current = null;
        foreach (string raw in text.Split('\n'))
        {
            string line = raw.Trim();
            if (line.Length == 0 || line[0] == ';' || line[0] == '#')
            {
                continue;
            }
            // A header needs both brackets on the trimmed line; the name inside is trimmed too.
            if (line[0] == '[' && line[line.Length - 1] == ']')
            {
                current = addSection(line.Substring(1, line.Length - 2).Trim());
            }
            else if (current != null && line.IndexOf('=') > 0)
            {
                int eq = line.IndexOf('=');
                // Splits at the first '=', so "a = b=c" gives key "a" and value "b=c"; a repeated
                // key keeps its last value, and lines before any header or starting with '=' are
                // dropped.
                current[line.Substring(0, eq).Trim()] = line.Substring(eq + 1).Trim();
            }
        }
    }
}
