// Replacement for the anti-cheat prefs store (CodeStage.AntiCheat.ObscuredTypes.ObscuredPrefs):
// keeps the values in prefs.json under Application.persistentDataPath, read at the first use
// and written by Save. It does not encrypt; CryptoKey is kept only because the scripts set it.
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using UnityEngine;

namespace CodeStage.AntiCheat.ObscuredTypes
{
  public static class ObscuredPrefs
  {
    public static string CryptoKey;
    static Dictionary<string, string> s_Values;
    static string s_Folder;

    static Dictionary<string, string> Values
    {
      get
      {
        // Unsaved values are dropped when Application.persistentDataPath changes, since the
        // dictionary is reread from the new folder; the real ObscuredPrefs keeps its values in
        // PlayerPrefs, which that path does not affect.
        if (s_Folder != Application.persistentDataPath)
        {
          s_Folder = Application.persistentDataPath;
          string FileName = Path.Combine(s_Folder, "prefs.json");
          s_Values = File.Exists(FileName) ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(FileName)) : new Dictionary<string, string>();
        }
        return s_Values;
      }
    }

    public static bool HasKey(string _Key) { return Values.ContainsKey(_Key); }

    public static void SetString(string _Key, string _Value) { Values[_Key] = _Value; }
    public static string GetString(string _Key, string _Default = "")
    {
      string Value;
      return Values.TryGetValue(_Key, out Value) ? Value : _Default;
    }

    public static void SetInt(string _Key, int _Value) { SetString(_Key, _Value.ToString()); }
    public static int GetInt(string _Key, int _Default = 0)
    {
      int Value;
      return int.TryParse(GetString(_Key, null), out Value) ? Value : _Default;
    }

    public static void SetBool(string _Key, bool _Value) { SetString(_Key, _Value ? "1" : "0"); }
    public static bool GetBool(string _Key, bool _Default = false)
    {
      string Value = GetString(_Key, null);
      return Value == null ? _Default : Value == "1";
    }

    public static void Save()
    {
      Directory.CreateDirectory(Application.persistentDataPath);
      File.WriteAllText(Path.Combine(Application.persistentDataPath, "prefs.json"), JsonSerializer.Serialize(Values));
    }
  }
}
