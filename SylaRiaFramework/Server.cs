using UnityEngine;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text.Json;

namespace SylaRiaFramework
{
  /// <summary>
  /// The game server's addresses and the settings (bind) it hands out.
  /// </summary>
  public static class Server
  {
    public const string APP_ROOT = "https://app.example/sylaria";
    public const string AMS_TIME = APP_ROOT + "/time.php";
    public const string AMS_TIMEFORMAT = APP_ROOT + "/timeformat.php";

    public static Dictionary<string, string> bind;

    public static string GetBind(string key)
    {
      string value;
      return bind != null && bind.TryGetValue(key, out value) ? value : string.Empty;
    }
  }

  /// <summary>
  /// The player's save data, kept as text in persistentDataPath/savedata.txt.
  /// </summary>
  public static class User
  {
    public static Dictionary<string, string> savedata = new Dictionary<string, string>();
    public static int chip;

    public static string language
    {
      get { return Application.systemLanguage == SystemLanguage.Japanese ? "Japanese" : "English"; }
    }

    public static string languageDir
    {
      get { return language == "Japanese" ? "la_ja" : "la_en"; }
    }

    static string SavePath
    {
      get { return Application.persistentDataPath + "/savedata.txt"; }
    }

    public static void SetData<T>(string key, T value)
    {
      savedata[key] = Convert.ToString(value, CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// Gives default(T) when the key is missing or its value does not parse.
    /// </summary>
    public static bool GetData<T>(string key, out T value)
    {
      value = default(T);
      string text;
      if (!savedata.TryGetValue(key, out text)) return false;
      try
      {
        value = (T)Convert.ChangeType(text, typeof(T), CultureInfo.InvariantCulture);
        return true;
      }
      catch (Exception)
      {
        return false;
      }
    }

    public static void Save(bool savePrefs)
    {
      File.WriteAllText(SavePath, JsonSerializer.Serialize(savedata));
      if (savePrefs) PlayerPrefs.Save();
    }

    /// <summary>
    /// An unreadable file leaves savedata empty and sets SaveDataCheckManager.error; readable data
    /// without "check_data" sets SaveDataCheckManager.oldData.
    /// </summary>
    public static void Load()
    {
      savedata = new Dictionary<string, string>();
      SaveDataCheckManager.error = false;
      try
      {
        if (File.Exists(SavePath))
          savedata = JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(SavePath)) ?? savedata;
      }
      catch (Exception e)
      {
        Debug.LogError("User.Load: " + e.Message);
        SaveDataCheckManager.error = true;
      }
      SaveDataCheckManager.oldData = !SaveDataCheckManager.error && !savedata.ContainsKey("check_data");
    }
  }
}
