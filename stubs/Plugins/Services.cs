// Plain stand-ins for the ad, tracking and offer-wall SDK managers, the web view and the analytics call: they log.
using UnityEngine;
public class SdkSingleton<T> : MonoBehaviour where T : SdkSingleton<T> {
  public static T instance;
  public void Awake() {
    if (instance != null && instance != this) { Destroy(gameObject); return; }
    instance = (T)this; DontDestroyOnLoad(gameObject);
  }
}
public class AdManager : SdkSingleton<AdManager> {
  public static AdManager ins => instance;
  public bool noAD;
  float blockedUntil;
  public void DeactiveInterstitial(float seconds) => blockedUntil = Time.realtimeSinceStartup + seconds;
  public void ShowInterstitial(string tag) { if (!noAD && Time.realtimeSinceStartup >= blockedUntil) Debug.Log("ShowInterstitial " + tag); }
}
public class AD_IGAWorks : SdkSingleton<AD_IGAWorks> { public void FirstTimeExperience(string code) => Debug.Log("FirstTimeExperience " + code); }
// noahID stays null until the SDK has an id; nothing here sets it.
public class AD_NoahManager : SdkSingleton<AD_NoahManager> { public string noahID; public string GetNoahID() => noahID; }
public class TapjoyLib : SdkSingleton<TapjoyLib> { public void NotifyPid(string id) => Debug.Log("NotifyPid " + id); }
public class WebViewUtil : MonoBehaviour {
  public string url; public bool visible;
  public void SetURL(string u) { url = u; visible = true; Debug.Log("WebView " + u); }
  public void Hide() => visible = false;
}
namespace IgaworksUnityAOS {
public static class IgaworksUnityPluginAOS { public static class Adbrix { public static void buy(string sku) => Debug.Log("analytics buy " + sku); } }
}
