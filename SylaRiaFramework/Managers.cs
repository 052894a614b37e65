/*
 * The long-lived manager components. Singleton<T> keeps the first instance of each type alive
 * across scene loads and destroys later copies, so each manager is reached through its static
 * instance. ServerManager starts the game state on its first Awake by loading the tables and
 * fetching the server's bind settings. It also runs chip updates and split downloads as coroutines
 * that report through status and progress. DialogManager builds one dialog at a time from a prefab
 * and passes the chosen answer to a one-shot callback. TutorialController swaps tutorial popups,
 * and IDManager and ReviewManager store markers in PlayerPrefs.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace SylaRiaFramework
{
  /// <summary>
  /// One live instance a type, kept across scenes; later copies destroy themselves.
  /// </summary>
  public class Singleton<T> : MonoBehaviour where T : Singleton<T>
  {
    public static T instance;

    protected virtual void Awake()
    {
      // A copy that arrives with a reloaded scene finds instance already set and destroys its own
      // object, so only the first one stays.
      if (instance != null)
      {
        Destroy(gameObject);
        return;
      }
      instance = (T)this;
      DontDestroyOnLoad(gameObject);
    }
  }

  /// <summary>
  /// Starts the framework (tables and server settings) and runs the server calls: chips and part
  /// downloads.
  /// </summary>
  public class ServerManager : Singleton<ServerManager>
  {
    /// <summary>0 idle or done, 1 downloading, 2 failed.</summary>
    public int status;
    public float progress;

    protected override void Awake()
    {
      base.Awake();
      // Destroy takes effect later, so a duplicate must return here. Otherwise the tables would
      // load twice and bind would be fetched again.
      if (instance != this) return;
      App.Init();
      StartCoroutine(LoadBind());
    }

    IEnumerator LoadBind()
    {
      using (WWW www = new WWW(Server.APP_ROOT + "/bind.php"))
      {
        yield return www;
        // A network error, or a body that doesn't decode to a JSON object, leaves bind null and
        // shows the error dialog. Server.bind then stays unset.
        var bind = www.error == null ? EncryptUtility.DecodePayload(www.text) as Dictionary<string, object> : null;
        if (bind == null)
        {
          ServerErrorDialog();
          yield break;
        }
        // Every value is turned into a string, so a JSON number 3 is stored as "3".
        Server.bind = bind.ToDictionary(pair => pair.Key, pair => Convert.ToString(pair.Value));
      }
    }

    public void ChipAPI(string kind, int amount, Action<bool> callback)
    {
      StartCoroutine(PostChip(kind, amount, callback));
    }

    IEnumerator PostChip(string kind, int amount, Action<bool> callback)
    {
      WWWForm form = new WWWForm();
      form.AddField("uid", SystemInfo.deviceUniqueIdentifier);
      form.AddField("kind", kind);
      form.AddField("amount", "" + amount);
      using (WWW www = new WWW(Server.APP_ROOT + "/chip.php", form))
      {
        yield return www;
        // Success needs both no network error and a body that parses as a whole number; that
        // number becomes User.chip.
        bool ok = www.error == null && int.TryParse(www.text, out User.chip);
        if (callback != null) callback(ok);
      }
    }

    public void ServerErrorDialog()
    {
      DialogManager.instance.ShowSubmitDialog(User.language == "Japanese" ? "サーバーに接続できません。" : "Could not connect to the server.", res => { });
    }

    /// <summary>
    /// False while a download runs; true with status 0 when the part is already on disk; else starts
    /// fetching url.ext.part into persistentDataPath/zip/.
    /// </summary>
    public bool Download(string url, string name, string ext, float timeoutSeconds, int part)
    {
      // Only one download runs at a time. A call made while one is running returns false and
      // starts nothing.
      if (status == 1) return false;
      // For example, name "story", ext "zip" and part 2 give .../zip/story.zip.2, and the URL gets
      // the same ".zip.2" ending.
      string file = Application.persistentDataPath + "/zip/" + name + "." + ext + "." + part;
      // A part already on disk is not fetched again.
      if (File.Exists(file))
      {
        status = 0;
        return true;
      }
      status = 1;
      progress = 0;
      StartCoroutine(Fetch(url + "." + ext + "." + part, file, timeoutSeconds));
      return true;
    }

    IEnumerator Fetch(string url, string file, float timeoutSeconds)
    {
      // A Stopwatch measures real time, so the timeout still counts while Time.timeScale is 0, as
      // it is under TimePauser.
      var clock = System.Diagnostics.Stopwatch.StartNew();
      using (WWW www = new WWW(url))
      {
        while (!www.isDone && clock.Elapsed.TotalSeconds < timeoutSeconds)
        {
          progress = www.progress;
          yield return null;
        }
        // A timeout leaves isDone false and counts as a failure. Nothing is written, so no partial
        // file is left for the File.Exists check to find on the next call.
        if (!www.isDone || www.error != null)
        {
          Debug.LogError("Download failed: " + url + " " + www.error);
          status = 2;
          yield break;
        }
        // The zip folder is created on first use.
        Directory.CreateDirectory(Path.GetDirectoryName(file));
        File.WriteAllBytes(file, www.bytes);
        progress = 1;
        status = 0;
      }
    }
  }

  public class IDManager : Singleton<IDManager>
  {
    public static int gamecode = 1;
    public static int platform = 2;
    public static string platformName = "ios";

    /// <summary>
    /// Keeps the ended campaign (1 IGAWorks, 2 Tapjoy) with its value.
    /// </summary>
    public void EndTracking(int kind, string value)
    {
      // Each kind has its own key, so a later call for the same kind overwrites the stored value.
      PlayerPrefs.SetString("end_tracking_" + kind, value);
    }
  }

  /// <summary>
  /// Shows Resources/Prefab/Dialog; its buttons call OnYes, OnNo or OnClose.
  /// </summary>
  public class DialogManager : Singleton<DialogManager>
  {
    string yes = "YES", no = "NO", close = "CLOSE";
    GameObject dialog;
    Action<bool> callback;

    public void SetLabel(string yes, string no, string close)
    {
      this.yes = yes;
      this.no = no;
      this.close = close;
    }

    public void ShowSubmitDialog(string text, Action<bool> callback)
    {
      Show(text, callback, false);
    }

    public void ShowSelectDialog(string text, Action<bool> callback)
    {
      Show(text, callback, true);
    }

    void Show(string text, Action<bool> callback, bool select)
    {
      // Only one dialog exists at a time. A new one replaces the old, and the old callback is
      // dropped without being called.
      if (dialog != null) Destroy(dialog);
      dialog = Util.CreateGameObject("Prefab/Dialog", "Dialog", transform);
      this.callback = callback;
      dialog.FindDeep("Message", true).GetComponent<Text>().text = text;
      SetButton("Button_Yes", yes, select);
      SetButton("Button_No", no, select);
      // Select dialogs show Yes and No; submit dialogs show only Close.
      SetButton("Button_Close", close, !select);
    }

    void SetButton(string name, string label, bool active)
    {
      GameObject button = dialog.FindDeep(name, true);
      button.FindDeep("Text", true).GetComponent<Text>().text = label;
      button.SetActive(active);
    }

    public void OnYes() { Answer(true); }
    public void OnNo() { Answer(false); }
    /// <summary>
    /// Close answers true, the same as Yes.
    /// </summary>
    public void OnClose() { Answer(true); }

    void Answer(bool result)
    {
      // A click that arrives after the dialog is gone does nothing.
      if (dialog == null) return;
      Destroy(dialog);
      dialog = null;
      // The callback is cleared before it runs. If that callback opens a new dialog, the new
      // dialog keeps its own callback.
      Action<bool> done = callback;
      callback = null;
      if (done != null) done(result);
    }
  }

  public class ReviewManager : Singleton<ReviewManager>
  {

    public void CheckPoint_Start()
    {
      PlayerPrefs.SetInt("review_checkpoint_start", 1);
    }

    public void CheckPoint_Stage(int stage)
    {
      PlayerPrefs.SetInt("review_checkpoint_stage", stage);
    }

    public IEnumerator LateReview()
    {
      yield return new WaitForSeconds(0.5f);
      // Waits half a second, then opens the address from bind. If bind is not loaded, GetBind
      // gives an empty string.
      Application.OpenURL(Server.GetBind("review_url"));
    }
  }

  public class TutorialController : MonoBehaviour
  {
    public static TutorialController instance;

    void Awake()
    {
      instance = this;
    }

    /// <summary>
    /// Replaces the open popup with a TutorialPopup showing page "name+page" for the language.
    /// </summary>
    public void PopupChange(int page, string name)
    {
      // App.nowPopupObj holds the one open popup, and CreatePopup sets it to the new one.
      if (App.nowPopupObj != null) Destroy(App.nowPopupObj);
      GameObject popup = Util.CreatePopup("Prefab/Popup/TutorialPopup", "TutorialPopup");
      // "la_en" becomes "en", so page 3 of "tap" loads Image/tutorial/tutorial_popup_en/tap3.
      popup.FindDeep("Image", true).GetComponent<Image>().sprite =
        Resources.Load<Sprite>("Image/tutorial/tutorial_popup_" + User.languageDir.Replace("la_", "") + "/" + name + page);
    }
  }
}
