// Plain stand-in for the mobile ads SDK: the request type and its native calls, recorded per handle.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;
using GoogleMobileAds.Api;
namespace GoogleMobileAds.Api {
public enum Gender { Unknown, Male, Female }
public class AdRequest {
  public List<string> Keywords { get; set; } = new();
  public List<string> TestDevices { get; set; } = new();
  public DateTime? Birthday { get; set; }
  public Gender? Gender { get; set; }
  public bool? TagForChildDirectedTreatment { get; set; }
  public Dictionary<string, string> Extras { get; set; } = new();
}
}
namespace GoogleMobileAds.iOS {
public class NativeRequest : AdRequest { public string RequestAgent; }
public static class Externs {
  static readonly ConcurrentDictionary<IntPtr, NativeRequest> reqs = new();
  static int n;
  public static NativeRequest GetRequest(IntPtr h) => reqs.GetValueOrDefault(h);
  /// <summary>
  /// Handles here are counters (1, 2, 3, ...) into an in-memory table. The plugin's iOS externs
  /// instead call native code and return native pointers.
  /// </summary>
  public static IntPtr GADUCreateRequest() { var h = (IntPtr)Interlocked.Increment(ref n); reqs[h] = new(); return h; }
  public static void GADUAddKeyword(IntPtr h, string k) => reqs[h].Keywords.Add(k);
  public static void GADUAddTestDevice(IntPtr h, string d) => reqs[h].TestDevices.Add(d);
  public static void GADUSetBirthday(IntPtr h, int y, int m, int d) => reqs[h].Birthday = new DateTime(y, m, d);
  public static void GADUSetGender(IntPtr h, int g) => reqs[h].Gender = (Gender)g;
  public static void GADUTagForChildDirectedTreatment(IntPtr h, bool c) => reqs[h].TagForChildDirectedTreatment = c;
  public static void GADUSetExtra(IntPtr h, string k, string v) => reqs[h].Extras[k] = v;
  public static void GADUSetRequestAgent(IntPtr h, string a) => reqs[h].RequestAgent = a;
}
}
