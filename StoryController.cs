/*
 * Plays a line-based story script for one stage. StoryInit counts the view and starts Compile,
 * which fetches the stage text from the server or from Resources and walks it line by line. For
 * each line Compile sets one flag per known command by substring match. Interpretation then runs a
 * command or turns the line into display text, which Compile types into the child Text one
 * character at a time. PostInterpretation waits for a click on [l] lines, and clicks arrive
 * through App.isMesBoxClick, which is set outside this class. StoryEnd removes images, stops
 * Compile and chains story 6 into story 7.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Xml.Serialization;
using SylaRiaFramework;
using Random = UnityEngine.Random;

public class StoryController : MonoBehaviour {

    /// <summary>
    /// ストーリーコントローラーインスタンス
    /// </summary>
    public static StoryController instance;
    // ストーリーを飛ばすかのフラグ
    public bool isSkip;
    /// <summary>
    /// Holds the script lines from the latest Compile, which rebuilds it on every run.
    /// </summary>
    public string[] parses;
    /// <summary>
    /// 字幕コマンド.
    /// </summary>
    string[] commandList = {
                               "[wait]",   // [wait|時間(秒)]
                               "[cm]",      // 字幕初期化
                               "[l]",     // メッセージ送りまで待機
                               "[p]",     // 改ページ
                               "[exit]",     // ストーリ終了
                               "[bg]",
                               "[image]",
                               "[imageclear]"
                           };
    /// エスケープシーケンスの変数
    string[] escapes = { "%newline%", "\n" };
    ///文字列
    private TextAsset ta;
    /// 表示文字列
    private Text tm; // インスペクターでアタッチ
    /// メッセージ送りスピード
    public float displaySpeed = 0.1f;
    /// コマンドフラグ
    Dictionary<string, bool> command = new Dictionary<string, bool>();
    /// 所持文字チェック
    string stockMessage = String.Empty;
    /// 所持文字数
    int stockMessageLen = 0;
    /// 改行用変数
    char newline = "\n"[0];
    /// ストーリー実行中のコルーチン
    private Coroutine coroutine;
    /// <summary>
    /// ストーリー終了後に飛ぶシーン
    /// </summary>
    [NonSerialized]
    public string nextScene = "02.select";

    /// <summary>
    /// テキストのインタープリター
    /// </summary>
    /// <returns>The interpretation.</returns>
    IEnumerator Interpretation(string parse)
    {
        // Only the first set flag in this order acts: [wait], [cm], [exit], [bg], [image],
        // [imageclear]. Lines with none of these, including [l] and [p] lines, fall to the text
        // branch, which only fills stockMessage for Compile to type. Every command branch clears
        // isSkip, while the text branch returns before reaching that.
        if (command["[wait]"])
        {
            yield return StartCoroutine(CommandWait(parse));
        }
        else if (command["[cm]"])
        {
            tm.text = string.Empty;
        }
        else if (command["[exit]"])
        {
            // StoryEnd stops the running Compile coroutine, so no later line of the script runs.
            instance.StoryEnd();
        }
        else if (command["[bg]"])
        {
            yield return StartCoroutine(CommandBackGroundChange(parse));
        }
        else if (command["[image]"])
        {
            yield return StartCoroutine(CommandImage(parse));
        }
        else if (command["[imageclear]"])
        {
            // Removes every StoryImage-tagged object, which includes all images placed by [image].
            GameObject[] imageObjs = GameObject.FindGameObjectsWithTag("StoryImage");
            foreach (GameObject obj in imageObjs)
            {
                Destroy(obj);
            }
        }
        else
        {
            // Convert strips the command tokens and escapes, and stockMessageLen becomes the bound
            // of Compile's typing loop.
            stockMessage = Convert(parse);
            stockMessageLen = stockMessage.Length;
            yield break;
        }
        isSkip = false;
    }

    /// <summary>
    /// インタプリタの後に動作する処理
    /// </summary>
    /// <returns>The interpretation.</returns>
    IEnumerator PostInterpretation(string parse)
    {
        // isInputWait is raised while waiting and cleared by CommandClickWait; one more frame
        // passes before the next line starts.
        if (command["[l]"])
        {
            App.isInputWait = true;
            yield return StartCoroutine(CommandClickWait());
            yield return null;
        }
    }

    /// <summary>
    /// [wait]
    /// </summary>
    /// <returns>The interpretation.</returns>
    IEnumerator CommandWait(string src)
    {
        // The flag is only set by the literal "[wait]", so the time follows a bar after it.
        // "[wait]|1.5" splits into "[wait]" and "1.5" and waits 1.5 seconds. With no bar it
        // returns at once, and a time that does not parse waits 0.
        string[] param = src.Split("|"[0]);
        if (param.Length < 2) { yield break; }

        float time = 0;
        float.TryParse(param[1], out time);
        yield return new WaitForSeconds(time);
    }
    /// <summary>
    /// [l]
    /// </summary>
    /// <returns>The interpretation.</returns>
    IEnumerator CommandClickWait()
    {
        // Polls once per frame, then clears both flags so this click is used up and the typing
        // loop does not see it.
        while (!App.isMesBoxClick)
        {
            yield return null;
        }
        App.isMesBoxClick = false;
        App.isInputWait = false;
    }
    /// <summary>
    /// [bg]
    /// </summary>
    /// <returns>The interpretation.</returns>
    IEnumerator CommandBackGroundChange(string src)
    {
        // "[bg]|forest" loads the Resources sprite "Image/forest" onto the child bg_stage; without
        // a bar nothing changes.
        string[] param = src.Split("|"[0]);
        if (param.Length < 2) { yield break; }

        param[1] = param[1].Replace("\r", String.Empty);
        SpriteRenderer sr = transform.FindChild("bg_stage").GetComponent<SpriteRenderer>();
        sr.sprite = Resources.Load<Sprite>("Image/" + param[1]);
    }

    private Vector3 StringToVector3(string str)
    {
        // "1,2" gives (1, 2, 0); a part that fails to parse becomes 0 because TryParse writes 0 on
        // failure.
        if (str == String.Empty) { return Vector3.zero; }

        string[] a = str.Split(",".ToCharArray()[0]);

        float x = 0, y = 0, z = 0;
        if (a.Length >= 1)
        { float.TryParse(a[0], out x); }
        if (a.Length >= 2)
        { float.TryParse(a[1], out y); }
        if (a.Length >= 3)
        { float.TryParse(a[2], out z); }

        return new Vector3(x, y, z);
    }

    private Quaternion StringToQuaternion(string str)
    {
        // Missing x, y and z default to 0 and a missing w to 1, so "0,0,0" gives the identity.
        if (str == String.Empty) { return Quaternion.identity; }

        string[] a = str.Split(",".ToCharArray()[0]);

        float x = 0, y = 0, z = 0, w = 1;
        if (a.Length >= 1)
        { float.TryParse(a[0], out x); }
        if (a.Length >= 2)
        { float.TryParse(a[1], out y); }
        if (a.Length >= 3)
        { float.TryParse(a[2], out z); }
        // A fourth value that fails to parse gives w 0, not 1, since TryParse writes 0 on failure.
        if (a.Length >= 4)
        { float.TryParse(a[3], out w); }

        return new Quaternion(x, y, z, w);
    }

    private Color StringToColor(string str)
    {
        // Missing colour channels become 0 and a missing alpha 1, so "1,0,0" gives opaque red.
        if (str == String.Empty) { return Color.white; }

        string[] a = str.Split(",".ToCharArray()[0]);

        float r = 0, g = 0, b = 0, alpha = 1;
        if (a.Length >= 1)
        { float.TryParse(a[0], out r); }
        if (a.Length >= 2)
        { float.TryParse(a[1], out g); }
        if (a.Length >= 3)
        { float.TryParse(a[2], out b); }
        // As with w, an unparsable fourth value makes alpha 0 rather than 1.
        if (a.Length >= 4)
        { float.TryParse(a[3], out alpha); }

        return new Color(r, g, b, alpha);
    }
    /// <summary>
    /// [image]
    /// </summary>
    /// <returns>The interpretation.</returns>
    IEnumerator CommandImage(string src)
    {
        // "[image]|storage=chara/a|name=a|pos=10,0,0" gives path chara/a, name a and offset
        // (10,0,0), with default rotation, unit scale and white. Keys are tested by substring in
        // the order storage, name, pos, rot, scale, color, and Replace removes every occurrence of
        // the key text.
        string[] param = src.Split("|"[0]);

        string filepath = String.Empty;
        string name = "image";
        Vector3 pos = Vector3.zero;
        Quaternion rot = Quaternion.identity;
        Vector3 scale = new Vector3(1f, 1f, 1f);
        Color col = Color.white;
        foreach (string str in param)
        {
            if (str == string.Empty) { continue; }

            // One-character parts are skipped. Any longer unknown part, apart from the one holding
            // the token, ends the command without placing or changing an image.
            if (str.Length <= 1) { continue; }

            if (str.IndexOf("storage=") >= 0)
            { filepath = str.Replace("storage=", String.Empty); }
            else if (str.IndexOf("name=") >= 0)
            { name = str.Replace("name=", String.Empty); }
            else if (str.IndexOf("pos=") >= 0)
            { pos = StringToVector3(str.Replace("pos=", String.Empty)); }
            else if (str.IndexOf("rot=") >= 0)
            { rot = StringToQuaternion(str.Replace("rot=", String.Empty)); }
            else if (str.IndexOf("scale=") >= 0)
            { scale = StringToVector3(str.Replace("scale=", String.Empty)); }
            else if (str.IndexOf("color=") >= 0)
            { col = StringToColor(str.Replace("color=", String.Empty)); }
            else
            {
                if (str.IndexOf("[image]") >= 0) { continue; }
                // インタプリタの失敗をエラー
                Debug.Log("文法エラー [image]:" + str + "/len:" + str.Length);
                yield break;
            }
        }

        // An image is matched by GameObject name among StoryImage-tagged objects, and the first
        // match is taken.
        GameObject tmpObj = null;
        GameObject[] imageObjs = GameObject.FindGameObjectsWithTag("StoryImage");
        foreach (GameObject imgObj in imageObjs)
        {
            if (imgObj.name == name) { tmpObj = imgObj; break; }
        }

        // 既に画像が出ている時はその画像を変更する
        if (tmpObj == null)
        {
            SpriteRenderer srChara;
            tmpObj = new GameObject();
            srChara = tmpObj.AddComponent<SpriteRenderer>();
            // With gameScreenWidth 640 and gameScreenHeight 960, the added offset is (320, -420,
            // -6) on top of pos and this object's position.
            tmpObj.transform.position = pos + transform.position + new Vector3(CameraUtility.gameScreenWidth / 2, 60 - CameraUtility.gameScreenHeight / 2, -6);
            tmpObj.transform.rotation = rot;
            tmpObj.transform.localScale = scale;
            filepath = filepath.Replace("\r", String.Empty);
            Debug.Log("Image/" + filepath);
            srChara.sprite = Resources.Load<Sprite>("Image/" + filepath);
            srChara.color = col;
            tmpObj.name = name;
            tmpObj.tag = "StoryImage";
            // The tag is what [imageclear], StoryEnd and the name lookup above search by.
            tmpObj.transform.parent = transform;
        }
        else
        {
            SpriteRenderer srChara;
            srChara = tmpObj.GetComponent<SpriteRenderer>();
            tmpObj.transform.position = pos + transform.position + new Vector3(CameraUtility.gameScreenWidth / 2, 60 - CameraUtility.gameScreenHeight / 2, -6);
            tmpObj.transform.rotation = rot;
            tmpObj.transform.localScale = scale;
            filepath = filepath.Replace("\r", String.Empty);
            // On an update the sprite is replaced only when storage is given, but transform and
            // colour are always overwritten, so omitted keys reset to their defaults.
            if (filepath.Length >= 1)
            { srChara.sprite = Resources.Load<Sprite>("Image/" + filepath); }
            srChara.color = col;
        }
    }

    void Awake()
    {
        // Running in Awake sets instance before any Start method can call into it.
        Singleton();
    }

    public void StoryEnd()
    {
        App.isStoryModeAnim = false;
        // カメラを元に戻す
        CameraUtility.instance.BackTrans();

        GameObject[] imageObjs = GameObject.FindGameObjectsWithTag("StoryImage");
        foreach (GameObject obj in imageObjs)
        {
            Destroy(obj);
        }

        // Stops the Compile coroutine that StoryInit started; this also happens when [exit] calls
        // here from inside that coroutine.
        StopCoroutine(coroutine);

        Debug.Log("セレクトストーリーID:" + App.selectStoryID);
        // After story 6, StoryInit(7) starts a fresh Compile and a scene change is requested; for
        // other ids nothing more happens here.
        if (App.selectStoryID == 6)
        { // エンディング見終わったら憧れに戻る
            App.selectStoryID = 7;
            Debug.Log("エンディングID:" + App.selectStoryID);
            instance.StoryInit(App.selectStoryID);

            CameraUtility.instance.SceneTrans("StoryModeScene");
        }
    }

    /// <summary>
    /// ストーリーモードの初期化設定
    /// </summary>
    public void StoryInit(int selectStoryID)
    {
        App.isStoryModeAnim = true;
        int stageNum = selectStoryID;

        App.selectStoryID = selectStoryID;

        // The view count goes from 0 or below to 1, and otherwise up by one: -2 becomes 1 and 3
        // becomes 4. It is indexed by the given id, so the id must be a valid index of
        // cntLookedStory.
        if (App.cntLookedStory[App.selectStoryID] <= 0)
        {
            App.cntLookedStory[App.selectStoryID] = 1;
        }
        else
        {
            App.cntLookedStory[App.selectStoryID]++;
        }
        
        // An id of 0 or below is still counted under its own index but plays stage 1.
        if (stageNum <= 0) { stageNum = 1; }

        // The updated count is saved before the script starts loading.
        UserDataManager.instance.Save();

        coroutine = StartCoroutine(Compile(stageNum));
    }

    IEnumerator Compile(int stageNum)
    {
        // On the first run the keys are added, so every command key exists before Interpretation
        // reads it.
        foreach (string commandName in commandList)
        {
            if (command.ContainsKey(commandName))
            {
                command[commandName] = false;
            }
            else
            {
                command.Add(commandName, false);
            }
        }

        // The first Text found among the children is used for display.
        tm = GetComponentInChildren<Text>();
        tm.text = string.Empty;
        stockMessage = string.Empty;
        stockMessageLen = 0;

        string src = String.Empty;

        // For stage 3 this requests APP_ROOT/<languageDir>/storytext/stage3.txt. On error it loads
        // the Resources asset <languageDir>/storytext/stage3, without an extension as
        // Resources.Load expects. If neither exists, the story ends.
        using (WWW www = new WWW(Server.APP_ROOT + "/" + User.languageDir + "/storytext/stage" + stageNum + ".txt"))
        {
            yield return www;
            if (www.error != null)
            {
                TextAsset ta = Resources.Load<TextAsset>(User.languageDir + "/storytext/stage" + stageNum);
                if (ta == null)
                {
                    Debug.Log("Not Found Text : StoryController : stage" + stageNum + ".txt");
                    StoryEnd();
                    yield break;
                }
                src = ta.text;
            }
            else
            {
                src = www.text;
            }
        }

        // Removing \r first makes CRLF scripts split into the same lines as LF scripts.
        parses = src.Replace("\r", String.Empty).Split("\n"[0]);

        foreach (string parse in parses)
        {
            foreach (string commandName in commandList)
            {
                // Substring matching lets one line raise several flags, and a token inside longer
                // text still counts.
                if (parse.IndexOf(commandName) != -1) { command[commandName] = true; }
                else { command[commandName] = false; }
            }
            // Cleared per line so a command line leaves nothing to type.
            stockMessage = string.Empty;
            stockMessageLen = 0;

            // インタプリタ
            yield return StartCoroutine(Interpretation(parse));

            // 一文字ずつ流し込み
            for (int i = 0; i < stockMessageLen; i++)
            {
                // Text is appended, not replaced, so lines pile up in tm until a [cm] line clears
                // it.
                tm.text += stockMessage.Substring(i, 1);

                // 読み終わった後にクリック
                if (i == stockMessageLen - 1)
                {
                    // A click on the last character sets isSkip and is used up. For a
                    // one-character line, index 0 is also the last, so the clearing of earlier
                    // clicks below does not run.
                    if (App.isMesBoxClick)
                    {
                        isSkip = true;
                        App.isMesBoxClick = false;
                    }

                    // 途中でクリック
                }
                else
                {
                    // A click left over from before this line started is dropped so it cannot skip
                    // the new line.
                    if (i == 0) { App.isMesBoxClick = false; }

                    // For "Hello", a click seen at index 1 appends "llo" at once, leaving i at 5,
                    // and the loop ends after one more wait.
                    if (App.isMesBoxClick)
                    {
                        App.isMesBoxClick = false;
                        i++;
                        while (i < stockMessageLen)
                        {
                            tm.text += stockMessage.Substring(i, 1);
                            i++;
                        }
                    }
                }
                // At the default 0.1 seconds, a 20-character line takes about 2 seconds to appear.
                yield return new WaitForSeconds(displaySpeed);

            }

            // インタプリタ
            yield return StartCoroutine(PostInterpretation(parse));
        }
        // Reaching the end does not call StoryEnd; the script's own [exit] line does that.
        yield break;
    }

    /// <summary>
    /// シングルトン定義
    /// </summary>
    private void Singleton()
    {
        // A second StoryController destroys itself and the first stays the instance.
        if (instance != null && instance != this)
        {
            Destroy(gameObject);
        }
        else
        {
            instance = this;
        }
    }

    /// <summary>
    /// 変換
    /// </summary>
    private string Convert(string src)
    {
        // Only the tokens are removed, so "Hi[l]" becomes "Hi".
        foreach (string command in commandList)
        {
            src = src.Replace(command, string.Empty);
        }

        // escapes is read as find/replace pairs, so "A%newline%B" becomes "A\nB". An odd length
        // logs an error and returns the text with no escapes applied.
        if (escapes.Length % 2 == 1)
        {
            Debug.LogError("escapesの設定がおかしい");
            return src;
        }
        for (int i = 0; i < escapes.Length; i += 2)
        {
            src = src.Replace(escapes[i], escapes[i + 1]);
        }

        // App.Rep is applied last, after tokens and escapes are gone.
        src = App.Rep(src);

        return src;
    }
}
