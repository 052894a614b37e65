/*
 * Shared helpers that hold no state, apart from CreatePopup setting App.nowPopupObj.
 * EncryptUtility turns dictionaries into URL-safe Base64 JSON payloads and back, and hashes
 * strings to lowercase hex. NumberUtility stores arrays as bracketed, comma-ended text for save
 * data, and Calc scales base values read from the chara table, so App.Init must run first. Util
 * and Extensions create and find GameObjects, and Zipper joins the parts that
 * ServerManager.Download wrote and extracts them.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;

namespace SylaRiaFramework
{
  /// <summary>
  /// Request payloads: JSON in URL-safe Base64, and the hashes that sign requests.
  /// </summary>
  public static class EncryptUtility
  {
    public static string EncodePayload(Dictionary<string, string> data)
    {
      // Padding is dropped and '+' and '/' become '-' and '_', so the text can go in a URL.
      // DecodePayload reverses these steps.
      return Convert.ToBase64String(Encoding.UTF8.GetBytes(JsonSerializer.Serialize(data))).TrimEnd('=').Replace('+', '-').Replace('/', '_');
    }

    /// <summary>
    /// Null when the text is no payload.
    /// </summary>
    public static object DecodePayload(string text)
    {
      string b64 = (text ?? string.Empty).Trim().Replace('-', '+').Replace('_', '/');
      try
      {
        // Padding is restored to a multiple of four: 6 characters get "==" and 8 get none. Bad
        // Base64 gives null; deciding whether the text is JSON is left to MiniJSON.
        return MiniJSON.Json.Deserialize(Encoding.UTF8.GetString(Convert.FromBase64String(b64.PadRight((b64.Length + 3) / 4 * 4, '='))));
      }
      catch (FormatException)
      {
        return null;
      }
    }

    public static string EncryptSHA1(string text)
    {
      // The result is the lowercase hex of the UTF-8 bytes: 40 characters for SHA-1 and 32 for
      // MD5.
      return Convert.ToHexStringLower(SHA1.HashData(Encoding.UTF8.GetBytes(text)));
    }

    public static string EncryptMD5(string text)
    {
      return Convert.ToHexStringLower(MD5.HashData(Encoding.UTF8.GetBytes(text)));
    }
  }

  /// <summary>
  /// Arrays as save text: "[1,2,]", each value followed by a comma.
  /// </summary>
  public static class NumberUtility
  {
    public static string FromValues<T>(T[] values)
    {
      // [1,2] gives "[1,2,]", and an empty array gives "[]".
      return "[" + string.Concat(values.Select(v => Convert.ToString(v, CultureInfo.InvariantCulture) + ",")) + "]";
    }

    public static bool TryValues(string text, out int[] values)
    {
      values = TryParse(text, s => int.Parse(s, CultureInfo.InvariantCulture));
      return values != null;
    }

    public static bool TryValues(string text, out double[] values)
    {
      values = TryParse(text, s => double.Parse(s, CultureInfo.InvariantCulture));
      return values != null;
    }

    static T[] TryParse<T>(string text, Func<string, T> parse)
    {
      try
      {
        // The trailing comma leaves an empty part, which RemoveEmptyEntries drops: "[1,2,]" gives
        // [1, 2] and "[]" gives an empty array. A value that isn't a number gives null rather than
        // a shorter array, and a null text throws.
        return text.Trim('[', ']').Split(',', StringSplitOptions.RemoveEmptyEntries).Select(parse).ToArray();
      }
      catch (FormatException)
      {
        return null;
      }
    }

    public static string FromBools(bool[] values)
    {
      // true, false gives "[1,0,]". ToBools reads any non-zero value as true.
      return FromValues(values.Select(b => b ? 1 : 0).ToArray());
    }

    public static bool[] ToBools(string text)
    {
      int[] values;
      return TryValues(text, out values) ? values.Select(v => v != 0).ToArray() : null;
    }
  }

  /// <summary>
  /// Damage and HP: the base value in the chara table's SPEED column times the count or level.
  /// </summary>
  public static class Calc
  {
    public static double GetCharaDamage(int chara, int count, double baseSpeed)
    {
      // Damage is baseSpeed times count; for example, 2.5 with 4 gives 10.
      return baseSpeed * count;
    }

    public static double GetPlayerHP(long level)
    {
      // The SPEED cell of row 0 is the HP per level, and the same cell of row 1 is the tap damage
      // per level. A base of 50 at level 3 gives 150.
      return Base(0) * level;
    }

    public static double GetTapDamage(long level)
    {
      return Base(1) * level;
    }

    static double Base(int row)
    {
      // The cell is parsed again on every call.
      return double.Parse(App.chara[row][(int)CHARA_CSV.SPEED], CultureInfo.InvariantCulture);
    }
  }

  public static class Util
  {
    public static GameObject CreatePopup(string path, string name)
    {
      App.nowPopupObj = CreateGameObject(path, name, null);
      return App.nowPopupObj;
    }

    public static GameObject CreateGameObject(string path, string name, Transform parent)
    {
      GameObject obj = UnityEngine.Object.Instantiate(Resources.Load<GameObject>(path));
      obj.name = name;
      // Without a parent, the object stays at the scene root.
      if (parent != null) obj.transform.SetParent(parent);
      return obj;
    }
  }

  public static class Zipper
  {
    /// <summary>
    /// Joins zipPath.1 .. zipPath.parts into zipPath and extracts it into persistentDataPath.
    /// </summary>
    public static void UnZip(string zipPath, int parts)
    {
      // Zero parts does nothing and does not create the zip file.
      if (parts <= 0) return;
      using (FileStream zip = File.Create(zipPath))
      {
        for (int part = 1; part <= parts; part++)
        {
          // Parts are appended in order from 1 up to parts into one file, which replaces any
          // earlier zip. A missing part throws and leaves a partial zip.
          using (FileStream slice = File.OpenRead(zipPath + "." + part)) slice.CopyTo(zip);
        }
      }
      // true lets the extraction overwrite files that are already there.
      ZipFile.ExtractToDirectory(zipPath, Application.persistentDataPath, true);
    }
  }

  public static class ButtonUtility
  {
    public static int GetID(string name)
    {
      // Returns the number after the last '_': "Button_Chara_12" gives 12. A name with no number
      // there throws.
      return int.Parse(name.Substring(name.LastIndexOf('_') + 1));
    }

    public static GameObject GetObj(string message)
    {
      return GameObject.Find(message);
    }

    public static GameObject GetParentObj(string message)
    {
      // GetObj gives null when no object matches, and this line then throws.
      return GetObj(message).transform.parent.gameObject;
    }

    public static bool IsFirstTap()
    {
      // True only in the frame in which the left mouse button goes down.
      return Input.GetMouseButtonDown(0);
    }
  }

  public static class Extensions
  {
    /// <summary>
    /// The object itself or the first descendant with that name, else null.
    /// </summary>
    public static GameObject FindDeep(this GameObject self, string name, bool includeInactive)
    {
      // The search is depth-first with children in order, and the first match wins. Without
      // includeInactive, an inactive object and everything below it are skipped.
      if (!includeInactive && !self.activeInHierarchy) return null;
      if (self.name == name) return self;
      foreach (Transform child in self.transform)
      {
        GameObject found = child.gameObject.FindDeep(name, includeInactive);
        if (found != null) return found;
      }
      return null;
    }

    /// <summary>
    /// This overload always skips inactive objects.
    /// </summary>
    public static GameObject FindDeep(this Transform self, string name)
    {
      return self.gameObject.FindDeep(name, false);
    }
  }
}
