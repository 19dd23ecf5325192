// Stand-in for the Nini INI-file library (Nini.Config), written from this program's callers:
// one section of an INI source, with the typed getters and the setter the program calls.
namespace Nini.Config
{
    public interface IConfig
    {
        /// <summary>The value stored for the key, or defaultValue when the key is absent.</summary>
        string GetString(string key, string defaultValue);

        /// <summary>The stored value read as an integer (invariant culture), or defaultValue when
        /// the key is absent. A present value that is not an integer throws FormatException.</summary>
        int GetInt(string key, int defaultValue);

        /// <summary>Stores value (invariant culture for numbers, "" for null) under key; a new key
        /// goes after the section's existing keys.</summary>
        void Set(string key, object value);
    }
}
