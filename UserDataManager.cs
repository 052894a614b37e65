/*
 * Copies App's static progress fields into User's key-value save data and back again. Awake keeps
 * the first component as the shared instance, and other code such as StoryController.StoryInit
 * calls Save through it after updating App values. Save stages each field as a string under a
 * named key, then has User write the data out. Load does the reverse: it asks User to load, then
 * pulls each key back into its App field. A field added to one method needs the same key added to
 * the other, or it will be written but never restored, or read but never written.
 */
using UnityEngine;
using SylaRiaFramework;

/// <summary>
/// Holds the only instance and writes or reads every App progress value to or from User save data.
/// </summary>
public class UserDataManager : MonoBehaviour {

	/// <summary>
	/// Set by the first Awake and never cleared here; StoryController.StoryInit calls
	/// instance.Save(), so this component must have woken before any story starts.
	/// </summary>
	public static UserDataManager instance;

    void Awake()
    {
        // Destroys the whole GameObject of a later copy, not just this component, so anything else
        // attached to that object goes with it.
        if (instance != null)
        {
            Destroy(gameObject);
        }
        else
        {
            instance = this;
            // GetType().ToString() yields "UserDataManager", so the surviving object is easy to
            // find by that name in the hierarchy.
            gameObject.name = GetType().ToString();
        }
    }

    /// <summary>
    /// App.isFinish is set before the check below, so it is raised even when the save is skipped.
    /// </summary>
    void OnApplicationQuit()
    {
        //セーブ、ロードが動作中は、セーブしないようにする
        App.isFinish = true;

        // Saves on quit only after initialisation and when no loading animation is running, so
        // half-loaded values are not written.
        if (App.isInit == true && App.isLoadingAnim == false)
        {
            Save();
            Debug.Log("お疲れさまです.");
        }
        else
        {
            Debug.Log("すぐに終了した.");
        }

    }

    /// <summary>
    /// Each value is stored as a string under a fixed key; Load must read the same key names, for
    /// example "spAttackMAX" for App.spAttackMax.
    /// </summary>
    public void Save()
    {
        // The "" + value concatenation turns each field into the text of its ToString, and Load
        // turns that text back into the field's type through GetData.
        User.SetData<string>("floor", "" + App.floor);
        User.SetData<string>("stage", "" + App.stage);
        User.SetData<string>("loopcnt", "" + App.loopcnt);
        User.SetData<string>("prod", "" + App.prod);
        User.SetData<string>("ruikeiProd", "" + App.ruikeiProd);
        User.SetData<string>("highProd", "" + App.highProd);
        User.SetData<string>("prodSpeed", "" + App.prodSpeed);
        User.SetData<string>("ruikeiDamage", "" + App.ruikeiDamage);
        User.SetData<string>("highDamage", "" + App.highDamage);
        User.SetData<string>("touchRuikeiDamage", "" + App.touchRuikeiDamage);
        User.SetData<string>("firstTimePlay", App.firstTimePlay);
        User.SetData<string>("enemyEncountCnt", "" + App.enemyEncountCnt);
        User.SetData<string>("winCnt", "" + App.winCnt);
        User.SetData<string>("loseCnt", "" + App.loseCnt);
        User.SetData<string>("boostTimer", "" + App.boostTimer);
        User.SetData<string>("norma", "" + App.norma);
        User.SetData<string>("spAttackID", "" + App.spAttackID);
        User.SetData<string>("spAttackTimer", "" + App.spAttackTimer);
        User.SetData<string>("spAttackMAX", "" + App.spAttackMax);
        User.SetData<string>("playerHP", "" + App.playerHP);
        // Null arrays are left out, and the saved value under that key keeps its earlier content.
        if (App.charaNum != null)
        {
            // Arrays are packed into a single string by NumberUtility and unpacked by
            // NumberUtility.TryValues in Load, so the two calls must stay paired for each key.
            User.SetData<string>("charaNum", NumberUtility.FromValues<int>(App.charaNum));
        }
        if (App.charaSpeed != null)
        {
            User.SetData<string>("charaSpeed", NumberUtility.FromValues<double>(App.charaSpeed));
        }
        User.SetData<string>("tapCnt", "" + App.tapCnt);
        User.SetData<string>("prodBoostSpeed", "" + App.prodBoostSpeed);
        User.SetData<string>("stopFloor", "" + App.stopFloor);
        User.SetData<string>("charaClassNum", "" + App.charaClassNum);
        User.SetData<string>("isNegativeFeedBack", "" + App.isNegativeFeedBack);
        User.SetData<string>("resumeTimer", "" + App.resumeTimer);
        User.SetData<string>("oldResumeTimer", "" + App.oldResumeTimer);
        if (App.cntLookedStory != null)
        {
            User.SetData<string>("cntLookedStory", NumberUtility.FromValues<int>(App.cntLookedStory));
        }
        if (App.enemyIDs != null)
        {
            User.SetData<string>("enemyIDs", NumberUtility.FromValues<int>(App.enemyIDs));
        }
        User.SetData<string>("enemyEvo", "" + App.enemyEvo);
        User.SetData<string>("EnemyMAXHP", "" + App.EnemyMAXHP);
        User.SetData<string>("enemyGold", "" + App.enemyGold);
        User.SetData<string>("enemyDamage", "" + App.enemyDamage);
        User.SetData<string>("enemySpeed", "" + App.enemySpeed);
        User.SetData<string>("enemyAppearMin", "" + App.enemyAppearMin);
        User.SetData<string>("enemyAppearMax", "" + App.enemyAppearMax);
        if (App.itemNum != null)
        {
            User.SetData<string>("itemNum", NumberUtility.FromValues<int>(App.itemNum));
        }
        User.SetData<string>("backgroundID", "" + App.backgroundID);
        User.SetData<string>("BGM_ID", "" + App.BGM_ID);
        if (App.isTutorial != null)
        {
            // The bool array uses its own pair, FromBools here and ToBools in Load, rather than
            // the numeric FromValues and TryValues.
            User.SetData<string>("isTutorial", NumberUtility.FromBools(App.isTutorial));
        }
        // Everything above is only staged in User data; this call writes it out.
        User.Save(false);
    }

    /// <summary>
    /// Only firstTimePlay and the array fields are guarded by ContainsKey, so a key missing from
    /// savedata leaves those App values as they were; the scalar fields rely on GetData for that
    /// case.
    /// </summary>
    public void Load()
    {

        // User.Load must run first; every GetData below reads from the data it loads.
        User.Load();
        User.GetData("floor", out App.floor);
        User.GetData("stage", out App.stage);
        User.GetData("loopcnt", out App.loopcnt);
        User.GetData("prod", out App.prod);
        User.GetData("ruikeiProd", out App.ruikeiProd);
        User.GetData("highProd", out App.highProd);
        User.GetData("prodSpeed", out App.prodSpeed);
        User.GetData("ruikeiDamage", out App.ruikeiDamage);
        User.GetData("highDamage", out App.highDamage);
        User.GetData("touchRuikeiDamage", out App.touchRuikeiDamage);
        // firstTimePlay is a string and is read straight from savedata; if the key is missing the
        // current value stays.
        if (User.savedata.ContainsKey("firstTimePlay")) { App.firstTimePlay = User.savedata["firstTimePlay"]; }
        User.GetData("enemyEncountCnt", out App.enemyEncountCnt);
        User.GetData("winCnt", out App.winCnt);
        User.GetData("loseCnt", out App.loseCnt);
        User.GetData("boostTimer", out App.boostTimer);
        User.GetData("norma", out App.norma);
        User.GetData("spAttackID", out App.spAttackID);
        User.GetData("spAttackTimer", out App.spAttackTimer);
        User.GetData("spAttackMAX", out App.spAttackMax);
        User.GetData("playerHP", out App.playerHP);
        if (User.savedata.ContainsKey("charaNum"))
        {
            // The bool result of TryValues is not checked, and because the parameter is out,
            // App.charaNum is replaced by whatever TryValues assigns, even when the stored text
            // does not parse.
            NumberUtility.TryValues(User.savedata["charaNum"], out App.charaNum);
        }
        if (User.savedata.ContainsKey("charaSpeed"))
        {
            NumberUtility.TryValues(User.savedata["charaSpeed"], out App.charaSpeed);
        }
        User.GetData("tapCnt", out App.tapCnt);
        User.GetData("prodBoostSpeed", out App.prodBoostSpeed);
        User.GetData("stopFloor", out App.stopFloor);
        User.GetData("charaClassNum", out App.charaClassNum);
        User.GetData("isNegativeFeedBack", out App.isNegativeFeedBack);
        User.GetData("resumeTimer", out App.resumeTimer);
        User.GetData("oldResumeTimer", out App.oldResumeTimer);
        if (User.savedata.ContainsKey("cntLookedStory"))
        {
            // cntLookedStory must come back at least as long as the largest story ID, because
            // StoryController.StoryInit indexes it by selectStoryID without a length check.
            NumberUtility.TryValues(User.savedata["cntLookedStory"], out App.cntLookedStory);
        }
        if (User.savedata.ContainsKey("enemyIDs"))
        {
            NumberUtility.TryValues(User.savedata["enemyIDs"], out App.enemyIDs);
        }
        User.GetData("enemyEvo", out App.enemyEvo);
        User.GetData("EnemyMAXHP", out App.EnemyMAXHP);
        User.GetData("enemyGold", out App.enemyGold);
        User.GetData("enemyDamage", out App.enemyDamage);
        User.GetData("enemySpeed", out App.enemySpeed);
        User.GetData("enemyAppearMin", out App.enemyAppearMin);
        User.GetData("enemyAppearMax", out App.enemyAppearMax);
        if (User.savedata.ContainsKey("itemNum"))
        {
            NumberUtility.TryValues(User.savedata["itemNum"], out App.itemNum);
        }
        User.GetData("backgroundID", out App.backgroundID);
        User.GetData("BGM_ID", out App.BGM_ID);
        if (User.savedata.ContainsKey("isTutorial"))
        {
            // isTutorial is assigned directly, unlike the other arrays which go through TryValues.
            App.isTutorial = NumberUtility.ToBools(User.savedata["isTutorial"]);
        }

    }
}
