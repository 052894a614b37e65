/*
 * Checks the local save file against a value kept in PlayerPrefs, then logs the device in to the
 * app server and registers it when the server asks. Start keeps one persistent instance and builds
 * the login credentials. It then runs Load when the save file exists, or CreateNewFile when it
 * does not. Both store the response text of Server.AMS_TIME under KEY when that entry is missing,
 * and both end up in Save. Load also uses KEY and the oldData and error flags to accept the save
 * or call ErrorDialog.
 */
using UnityEngine;
using System.Collections;
using System.IO;
using SylaRiaFramework;

public class SaveDataCheckManager : MonoBehaviour
{

    /// <summary>
    /// uid and pass are posted as form fields by both the login and register requests, and Start
    /// fills them before either request starts.
    /// </summary>
    private string uid = string.Empty;
    private string pass = string.Empty;
    private string check_data = string.Empty;

    /// <summary>
    /// Holds the first object to run Start, and any later copy destroys itself.
    /// </summary>
    public static SaveDataCheckManager instance = null;
    public static string AMS_LOGIN = Server.APP_ROOT + "/login.php";
    public static string AMS_REGISTER = Server.APP_ROOT + "/register.php";

    /// <summary>
    /// Start fills {0} with Application.persistentDataPath by rewriting this static field in place;
    /// afterwards it has no placeholder left, so formatting it again leaves it unchanged.
    /// </summary>
    public static string SAVEDATA_PATH = @"{0}/savedata.txt";
    /// <summary>
    /// Names the PlayerPrefs entry that holds the server response text, and whether it exists
    /// decides which branch Load takes.
    /// </summary>
    public static string KEY = "gp";

    /// <summary>
    /// Load reads error and oldData right after User.Load(); nothing in this class sets them.
    /// </summary>
    public static bool error;
    public static bool oldData;

    private static System.Action<bool> fn;

    void Start()
    {
        if (instance != null)
        {
            Destroy(gameObject);
        }
        else
        {
            instance = this;
            DontDestroyOnLoad(gameObject);

            // The device id is the login identity, and the stored pass below goes with it.
            uid = SystemInfo.deviceUniqueIdentifier;
            // A random password made once per install and kept, so knowing the device id is not enough to log in.
            if (!PlayerPrefs.HasKey("pass"))
            {
                PlayerPrefs.SetString("pass", System.Guid.NewGuid().ToString("N"));
            }
            pass = PlayerPrefs.GetString("pass");

            SAVEDATA_PATH = string.Format(SAVEDATA_PATH, Application.persistentDataPath);

            // The save file's presence picks the path: an existing file goes through the checks
            // and login in Load, and a missing one is created.
            if (File.Exists(SAVEDATA_PATH))
            {
                StartCoroutine(Load());
            }
            else
            {
                Debug.Log("ID12");
                StartCoroutine(CreateNewFile());
            }
        }
    }

    /// <summary>
    /// On a network error this shows the server error dialog and destroys the object without
    /// saving. Unlike Load, this path ends after Save with no login request, and the object stays
    /// alive.
    /// </summary>
    IEnumerator CreateNewFile()
    {
        if (!PlayerPrefs.HasKey(KEY))
        {
            using (WWW www = new WWW(Server.AMS_TIME))
            {
                yield return www;
                if (www.error != null)
                {
                    ServerManager.instance.ServerErrorDialog();
                    Destroy(gameObject);
                    yield break;
                }
                PlayerPrefs.SetString(KEY, "" + www.text);
            }
        }
        else
        {
            PlayerPrefs.GetString(KEY);
        }

        Save();
    }

    /// <summary>
    /// Marks check_data as "1" and writes the user data with User.Save(true). CreateNewFile, Load's
    /// accepted case and ErrorDialog's missing-file case all come here.
    /// </summary>
    void Save()
    {
        User.SetData<string>("check_data", "1");
        User.Save(true);
    }

    IEnumerator Load()
    {
        // If no key is stored, the key is fetched, and a load with oldData set is accepted and
        // saved; otherwise the key is deleted and ErrorDialog runs. If a key is already stored,
        // oldData set leads to ErrorDialog, and otherwise only a set error flag does.
        if (!PlayerPrefs.HasKey(KEY))
        {
            using (WWW www = new WWW(Server.AMS_TIME))
            {
                yield return www;
                if (www.error != null)
                {
                    ServerManager.instance.ServerErrorDialog();
                    Destroy(gameObject);
                    yield break;
                }

                PlayerPrefs.SetString(KEY, "" + www.text);
            }
            User.Load();
            if (oldData)
            {
                Debug.Log("ID3");
                Save();
            }
            else
            {
                Debug.Log("ID5");
                // With the entry deleted, the next start takes this no-key branch again.
                PlayerPrefs.DeleteKey(KEY);
                ErrorDialog();
            }
        }
        else
        {
            User.Load();
            if (oldData)
            {
                Debug.Log("ID4");
                ErrorDialog();
            }
            else
            {
                Debug.Log("ID6");
                if (error)
                { // FileFormatErrorにより初期化が入ったら
                    ErrorDialog();
                }
            }
        }

        // Login runs whatever the checks above decided, even while an error dialog is open; time
        // and key are always sent as "0".
        WWWForm form = new WWWForm();
        form.AddField("uid", uid);
        form.AddField("pass", pass);
        form.AddField("time", "0");
        form.AddField("key", "0");

        using (WWW www = new WWW(AMS_LOGIN, form))
        {
            yield return www;
            if (www.error != null)
            {
                ServerManager.instance.ServerErrorDialog();
            }
            else
            {
                string firstTimeUser = www.text;

                // "0" needs nothing further and "1" runs Register and waits for it. Any other
                // reply, including an empty one, shows the server error dialog.
                if (firstTimeUser == "0")
                {

                }
                else if (firstTimeUser == "1")
                {
                    yield return StartCoroutine(Register());
                }
                else
                {
                    ServerManager.instance.ServerErrorDialog();
                }
            }
        }
        // The object is destroyed after login whatever the result, as it also is on the earlier
        // fetch failure.
        Destroy(gameObject);
    }

    IEnumerator Register()
    {
        // Posts the same four fields as login; only transport errors are reported, and the
        // response text is not read.
        WWWForm form = new WWWForm();
        form.AddField("uid", uid);
        form.AddField("pass", pass);
        form.AddField("time", "0");
        form.AddField("key", "0");

        using (WWW www = new WWW(AMS_REGISTER, form))
        {
            yield return www;
            if (www.error != null)
            {
                ServerManager.instance.ServerErrorDialog();
            }
        }
    }

    private void ErrorDialog()
    {
        // With no save file, this writes a fresh save and shows nothing. Otherwise it shows an
        // invalid-save message in Japanese or English, chosen by User.language. The callback
        // ignores res, so any button quits the app.
        if (!File.Exists(SAVEDATA_PATH))
        {
            Save();
        }
        else
        {
            string str = string.Empty;
            if (User.language == "Japanese")
            {
                str = "\n不正なセーブデータです。このアプリを遊ぶには、アプリを入れ直してください。\n";
            }
            else
            {
                str = "\nInvalid save data . \nTo play this app , please re-install the app . ?\n";
            }
            DialogManager.instance.SetLabel("YES", "NO", "CLOSE");
            DialogManager.instance.ShowSubmitDialog(str, res =>
            {
                Application.Quit();
            }
            );
        }
    }
}
