/*
 * Reads the settings file once, when the type is first used, into a static table of sections keyed
 * case-insensitively; each section holds its own case-insensitive key-to-string map. Every typed
 * getter goes through RootGetWall and Get and then parses the string, so a missing file, section
 * or key, or an unparsable value, yields the caller's default.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

namespace Zentevik.EvvaVex.Private.Base.Utilities.BootStrapping
{
  /// <summary>
  /// The settings: values by section and key, read once from the optional file "Security.settings"
  /// beside the assembly ("[Section]" lines, then "key = value" lines; '#' starts a comment; keys
  /// before the first section belong to the root section ""). A missing value gives the caller's
  /// default.
  /// </summary>
  public sealed class Wall
  {
    public const string SettingsFileName = "Security.settings";

    private static readonly Dictionary<string, Wall> sections = Load();

    private readonly Dictionary<string, string> values = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

    private static Dictionary<string, Wall> Load()
    {
      var result = new Dictionary<string, Wall>(StringComparer.OrdinalIgnoreCase);
      string path = Path.Combine(AppContext.BaseDirectory, SettingsFileName);
      if (!File.Exists(path))
      {
        return result;
      }
      // The root section exists before any line is read, so keys above the first header land in
      // "".
      Wall current = new Wall();
      result[""] = current;
      foreach (string rawLine in File.ReadAllLines(path))
      {
        string line = rawLine.Trim();
        if (line.Length == 0 || line.StartsWith("#"))
        {
          continue;
        }
        if (line.StartsWith("[") && line.EndsWith("]"))
        {
          string name = line.Substring(1, line.Length - 2).Trim();
          // A repeated header, or "[]" (which names the root), reopens the existing section, so
          // its keys merge with those already read.
          if (!result.TryGetValue(name, out current))
          {
            current = new Wall();
            result[name] = current;
          }
          continue;
        }
        int eq = line.IndexOf('=');
        // Skips lines with no '=' and lines starting with '=', which have an empty key; a repeated
        // key keeps the last value.
        if (eq > 0)
        {
          current.values[line.Substring(0, eq).Trim()] = line.Substring(eq + 1).Trim();
        }
      }
      return result;
    }

    /// <summary>The section's settings; an absent section is empty.</summary>
    public static Wall RootGetWall(string section)
    {
      Wall wall;
      // A null section means the root; an absent one gets a fresh empty Wall that is not stored,
      // so its lookups all fall to defaults.
      return sections.TryGetValue(section ?? "", out wall) ? wall : new Wall();
    }

    private static string Get(Wall wall, string key)
    {
      string value;
      return wall != null && wall.values.TryGetValue(key, out value) ? value : null;
    }

    public static bool GetBoolean(Wall wall, string key, bool defaultValue)
    {
      bool result;
      string value = Get(wall, key);
      // Accepts "1" and "0" in addition to what bool.TryParse takes, such as "True" or "false";
      // any other text, or null, gives the default.
      if (value == "1") return true;
      if (value == "0") return false;
      return bool.TryParse(value, out result) ? result : defaultValue;
    }

    public static int GetInt(Wall wall, string key, int defaultValue)
    {
      int result;
      string value = Get(wall, key);
      // A "0x" prefix means hex: "0x1F" gives 31, and "0x" alone or bad digits give the default;
      // other values parse as invariant-culture decimals.
      if (value != null && value.StartsWith("0x", StringComparison.OrdinalIgnoreCase))
      {
        return int.TryParse(value.Substring(2), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out result) ? result : defaultValue;
      }
      return int.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out result) ? result : defaultValue;
    }

    public static bool RootGetBoolean(string key, bool defaultValue)
    {
      return GetBoolean(RootGetWall(""), key, defaultValue);
    }

    public static bool RootGetBoolean(string section, string key, bool defaultValue)
    {
      return GetBoolean(RootGetWall(section), key, defaultValue);
    }

    public static int RootGetInt(string section, string key, int defaultValue)
    {
      return GetInt(RootGetWall(section), key, defaultValue);
    }

    /// <summary>The value, or null when it is not set.</summary>
    public static string RootGetString(string section, string key)
    {
      return Get(RootGetWall(section), key);
    }
  }
}
