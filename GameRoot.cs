/*
 * Runs the game's main loop on top of the shared static App state. Start reads the floor-ad
 * settings from Server binds, shows the loading scene and starts Init. Init loads save data, or
 * builds and saves defaults on first play, then waits for loading to finish, enables the child
 * objects and moves to the home scene, and also to the story scene on first play. Update does
 * nothing until isGameStarted is set and App is initialised and not loading. It then lets
 * TutorialPopups block the frame, refreshes production speed, boost and cool time, and advances
 * whichever of the clear, game over, stage start or effect phases is flagged. Each phase counts
 * its own timer with Time.deltaTime and clears its App flag when the time is up.
 */
using UnityEngine;
using System.Collections;
using SylaRiaFramework;

/// <summary>
/// ゲームを管理するクラス
/// </summary>
public class GameRoot : MonoBehaviour
{
  /// <summary>
  /// Set only after Init has waited for App.isLoadingAnim to clear, and Update does nothing while
  /// it is false.
  /// </summary>
  bool isGameStarted = false;
  //リザルト→次のステージへのボーナス(秒数)
  float timerClear = 0f;
  //ゲームオーバー後のリトライの時間
  float timerGameOver = 0f;
  //クリアやゲームオーバー時のエフェクトの秒数
  float timerEffect = 0f;
  float timerAutoSave = 0f;
  //ステージ開始時の時間
  float stageStartTimer = 0f;

  //広告表示の範囲
  int[] floorRange;
  //広告表示の範囲での広告表示数
  int[] floorCntMAX;
  //広告表示の範囲での広告表示のカウンター
  int[] floorCnt;


  /// <summary>
  /// 前の階層
  /// </summary>
  public long oldFloor = 0;
  /// <summary>
  /// 戻るボタンのチュートリアルを見たかどうか
  /// </summary>
  public bool lookedBackFloorTutorial;
  /// <summary>
  ///  ボスチュートリアルを見たかどうか
  /// </summary>
  public bool lookedBossTutorial;
  /// <summary>
  /// ショップチュートリアルを見たかどうか
  /// </summary>
  public bool lookedShopTutorial;
  /// <summary>
  /// ゲームオーバーチュートリアルを見たかどうか
  /// </summary>
  public bool lookedGameOverTutorial;
  /// <summary>
  /// ストーリーチュートリアルを見たかどうか
  /// </summary>
  public bool lookedStoryTutorial;
  /// <summary>
  /// シェアチュートリアルを見たかどうか
  /// </summary>
  public bool lookedShareTutorial;
  /// <summary>
  /// チュートリアルアニメかどうか
  /// </summary>
  public bool isTutorialPopupAnim;


  /// <summary>
  /// ステージクリアになったらタイマーをリセットする
  /// </summary>
  public void ResetClearTimer()
  {
    // ClearAnimation adds Time.deltaTime and finishes once timerClear passes 1, so 99999 makes the
    // next clear frame finish at once instead of waiting a second.
    timerClear = 99999f;
  }


  /// <summary>
  /// Appのデータを初期化
  /// </summary>
  void InitAppData()
  {
    // Both arrays get one slot per App.chara row. A row with fewer cells than CHARA_CSV has names
    // is skipped and keeps 0 in both arrays.
    App.charaNum = new int[App.chara.Length];
    App.charaSpeed = new double[App.chara.Length];
    for (int i = 0; i < App.chara.Length; i++)
    {
      int intValue = 0;
      if (App.chara[i].Length < System.Enum.GetNames(typeof(CHARA_CSV)).Length)
        continue;
      // If the BASE cell is not a number, TryParse writes 0, so that character's count becomes 0.
      int.TryParse(App.chara[i][(int)CHARA_CSV.BASE], out intValue);
      App.charaNum[i] = intValue;
      App.charaSpeed[i] = 0;
    }
    // Slots 0 and 1 are reused for player HP and tap damage, which is why UpdateProdSpeed only
    // sums from index 2. This needs at least two chara rows.
    App.charaSpeed[0] = Calc.GetPlayerHP(App.charaNum[0]);
    App.charaSpeed[1] = Calc.GetTapDamage(App.charaNum[1]);

    App.playerHP = App.charaSpeed[0];

    App.charaClassNum = 2;

    ////アイテムの初期化
    App.itemNum = new int[App.item.Length];
    for (int i = 0; i < App.item.Length; i++)
    {
      int intValue = 0;
      // Item rows shorter than ITEM_CSV's name count are skipped and keep a count of 0.
      if (App.item[i].Length < System.Enum.GetNames(typeof(ITEM_CSV)).Length)
        continue;
      int.TryParse(App.item[i][(int)ITEM_CSV.NUM], out intValue);
      App.itemNum[i] = intValue;
    }

    //見たかどうか√
    App.cntLookedStory = new int[10];
    // -1 marks a story that is not unlocked. ClearAnimation raises it to 0 when a stage's NEXT
    // column names that story, so story IDs have to fall in 0..9 here.
    for (int i = 0; i < App.cntLookedStory.Length; i++)
    {
      App.cntLookedStory[i] = -1;
    }

    //チュートリアル
    App.isTutorial = new bool[System.Enum.GetNames(typeof(TUTORIAL_GROUP)).Length];
    //注釈
    App.isAnnotation = new bool[1];
    //階層の初期化
    App.floor = 1;
    //ステージの初期化
    App.stage = 1;
    ////必殺技の初期ID(閃光斬り)
    App.spAttackID = 1;
    ////背景ID
    App.backgroundID = 1;
    ////必殺技の初期再使用時間
    App.spAttackTimer = 600f;
    // Timer and max start equal, so the special attack begins a new game on a full 600-second cool
    // time that UpdateCoolTime counts down.
    App.spAttackMax = 600;
    ////妨害禁止
    App.isNegativeFeedBack = false;


    ////画面タッチの回数
    App.tapCnt = 0;
    ////加算時間
    App.prodBoostSpeed = 1;


    //セーブ
    UserDataManager.instance.Save();
  }

  /// <summary>
  /// ゲームの設定をするコルーチン
  /// </summary>
  /// <returns>The init.</returns>
  IEnumerator Init()
  {
    //設定されていなかったら初期化
    isGameStarted = false;
    //初期データの設定
    UserDataManager.instance.Load();
    //もしxmlのデータがなかったら初期設定
    bool isOpening = true;
    // A loaded save without a "firstTimePlay" key counts as a first launch: defaults are built and
    // saved, and the opening story is queued below.
    if (!User.savedata.ContainsKey("firstTimePlay"))
    {
      InitAppData();
      isOpening = true;
    }
    else
    {
      App.isStoryModeAnim = false;
      isOpening = false;
    }
    //チュートリアルでなければお金を設定
    if (!App.isTutorial[(int)TUTORIAL_GROUP.TAP])
    {
      // Until the TAP tutorial is done, the money is reset from the "first_prod" language string.
      // If that string is not a number, App.prod becomes 0.
      double.TryParse(App.GetLang("first_prod"), out App.prod);
    }
    //ローディングの読み込みを待つ
    while (App.isLoadingAnim)
    {
      // Start set App.isLoadingAnim before starting this coroutine, and LoadingScene clears it at
      // the end of LoadProcess, so this loop holds Init until all downloads are done.
      yield return null;
    }
    //IDの処理が終わったらゲーム開始の判定
    isGameStarted = true;
    //各クラスをオンに
    foreach (Transform child in transform)
    {
      // Re-enables the children that Awake turned off, now that save data and loading are
      // finished.
      child.gameObject.SetActive(true);
    }
    //ステージを開始していない
    App.isStageStartAnim = false;
    //階層情報を更新
    App.LoadFloorData();

    //サーバーから時間を取得(設定していなかったらローカルタイムにする)
    if (App.firstTimePlay == string.Empty)
    {
      // Only runs while no first-play time is stored. If the request fails, the error is logged
      // and the response text is still stored.
      using (WWW www = new WWW(Server.AMS_TIMEFORMAT))
      {
        yield return www;
        if (www.error != null)
        {
          Debug.Log("Failed Get Time Format:" + www.error);
        }
        App.firstTimePlay = www.text;
      }
    }

    // The home scene always loads first. On first play, story 1 is then set up and the story scene
    // is loaded after it.
    CameraUtility.instance.SceneTrans("HomeScene");
    if (isOpening)
    {
      StoryController.instance.StoryInit(1);
      CameraUtility.instance.SceneTrans("StoryModeScene");
    }

    ReviewManager.instance.CheckPoint_Start();
  }

  /// <summary>
  /// Inactive children get no Update, and their Start is put off until Init activates them, so they
  /// cannot read App data before it is loaded.
  /// </summary>
  void Awake()
  {
    //各クラスをオフに
    foreach (Transform child in transform)
    {
      child.gameObject.SetActive(false);
    }
  }

  /// <summary>
  /// The "floor_interstitial_range" bind holds "low-high" pairs split by '|'. For example,
  /// "1-50|51-100" gives floorRange {1,50,51,100}, with pair i stored at 2i and 2i+1.
  /// </summary>
  void Start()
  {
    //フロア広告の範囲
    string[] ranges = Server.GetBind("floor_interstitial_range").Split('|');
    floorRange = new int[ranges.Length * 2];
    for (int counter = 0; counter < ranges.Length; counter++)
    {
      // An empty segment leaves its pair at 0,0, which only matches floor 0.
      if (ranges[counter] == string.Empty)
        continue;
      string[] range = ranges[counter].Split('-');
      floorRange[counter * 2] = int.Parse(range[0]);
      floorRange[counter * 2 + 1] = int.Parse(range[1]);
    }

    //フロア広告の表示カウンター
    string[] cnt = Server.GetBind("floor_interstitial_cnt").Split('|');
    floorCnt = new int[cnt.Length];
    floorCntMAX = new int[cnt.Length];
    for (int counter = 0; counter < cnt.Length; counter++)
    {
      if (cnt[counter] == string.Empty)
        continue;
      floorCntMAX[counter] = int.Parse(cnt[counter]);
      if (PlayerPrefs.HasKey("floor_cnt_" + counter))
      {
        floorCnt[counter] = PlayerPrefs.GetInt("floor_cnt_" + counter);
      }
      else
      {
        floorCnt[counter] = 0;
      }
    }


    // The flag must be set before Init starts, or Init's wait loop would pass before the loading
    // scene has begun.
    App.isLoadingAnim = true;
    CameraUtility.instance.SceneTrans("LoadingScene");
    StartCoroutine(Init());
  }

  /// <summary>
  /// Skips the whole frame while offline. Touch is enabled only once no tutorial is holding the
  /// frame.
  /// </summary>
  void Update()
  {
    //ネットに繋がってないなら処理しない
    if (Application.internetReachability == NetworkReachability.NotReachable)
      return;
    //ゲームの初期化を兼ねたまたはゲーム終了していないなら処理しない
    if (!App.isInit || App.isFinish || !isGameStarted || App.isLoadingAnim)
      return;
    //チュートリアル中だったら処理しない
    if (TutorialPopups())
      return;

    //タップ可能にする
    App.isTouchAble = true;
    //更新
    UpdateProdSpeed();
    //ブースト更新
    UpdateBoost();
    //必殺技クールタイム更新
    UpdateCoolTime();
    //次ステージ開始するアニメーション中なら処理しない
    if (App.isNextStageAnim || App.isRetryStageAnim || App.isStoryModeAnim)
      return;

    //ステージクリアのエフェクト開始
    if (App.isClearAnim)
    {
      // The phases are checked in priority order and only one runs per frame: clear, then game
      // over, then stage start, then effect.
      ClearAnimation();
    }
    //ゲームオーバーのアニメーション開始
    else if (App.isGameOverAnim)
    {
      GameOverAnimation();
    }
    //ステージ開始のアニメーション
    else if (App.isStageStartAnim)
    {
      StageStartAnimation();
    }
    //エフェクトのアニメーション
    else if (App.isEffectAnim)
    {
      EffectAnimation();
    }
  }

  /// <summary>
  /// クリア時のアニメーション
  /// </summary>
  void ClearAnimation()
  {
    // The coin-get flag stays on for the whole one-second wait before the clear finishes.
    if (!App.isCoinGetAnim)
    {
      App.isCoinGetAnim = true;
    }

    // Once more than a second has passed, the clear finishes in one frame: flags reset, ads and
    // tracking run, the review prompt may show, story unlocks are applied, the stage advances and
    // the game is saved.
    timerClear += Time.deltaTime;

    //次のステージを設定
    if (timerClear > 1f)
    {
      timerClear = 0;
      //コインの取得をもとに戻す
      App.isCoinGetAnim = false;
      //クリア演出を終了
      App.isClearAnim = false;
      //エフェクトを終了
      App.isEffectAnim = false;

      //広告を表示
      if (Server.GetBind("admode_inter") == "1")
      {
        // For each range that contains the current floor, the count goes up, and reaching the max
        // resets it to 0 and shows an ad. For example, with range 1-50 and max 3, three clears
        // inside it give counts 1, 2 and 3, and the ad shows on the third.
        for (int counter = 0; counter < floorCnt.Length; counter++)
        {
          Debug.Log(string.Format("floor_range_inter:{0} <= {1} <= {2}", floorRange[counter * 2], App.floor, floorRange[counter * 2 + 1]));
          if (floorRange[counter * 2] <= App.floor && App.floor <= floorRange[counter * 2 + 1])
          {
            //広告表示数をカウント
            floorCnt[counter]++;
            //広告表示
            Debug.Log(string.Format("floor_range_cnt:{0} >= {1}", floorCnt[counter], floorCntMAX[counter]));
            if (floorCnt[counter] >= floorCntMAX[counter])
            {
              floorCnt[counter] = 0;
              if (AdManager.ins != null)
              {
                AdManager.ins.ShowInterstitial("floor_inter");
              }
            }
            // The count is written on every matching clear, not only when an ad shows.
            PlayerPrefs.SetInt("floor_cnt_" + counter, floorCnt[counter]);
          }
        }

        //撃破数ごとにインタースティシャルを出すようにする
        int interval = 10;
        // The default of 10 does not survive a failed parse, because TryParse writes 0, and
        // interval > 0 then turns this ad off. With 10, ads show at winCnt 0, 10, 20 and so on.
        int.TryParse(Server.GetBind("destroy_interval_interstitial_cnt"), out interval);
        if (interval > 0 && App.winCnt % interval == 0 && AdManager.ins != null)
        {
          AdManager.ins.ShowInterstitial("destroy_inter");
        }
      }

      //IGAWorksの処理
      if (Server.GetBind("is_careward_cpa") == "1" && int.Parse(Server.GetBind("careward_stage")) == App.stage)
      {
        // Compared with the stage that was just cleared, before it is advanced below, and reported
        // with tracking ID 1.
        AD_IGAWorks.instance.FirstTimeExperience("NotifyPid");
        IDManager.instance.EndTracking(1, string.Empty + App.stage);
      }

      //Tapjoyの処理
      if (Server.GetBind("is_tapjoy_cpe") == "1" && int.Parse(Server.GetBind("tapjoy_stage_cpe")) == App.stage)
      {
        // Same check for the Tapjoy stage, reported with tracking ID 2.
        TapjoyLib.instance.NotifyPid(Server.GetBind("tapjoy_stage_cpe_id"));
        IDManager.instance.EndTracking(2, string.Empty + App.stage);
      }

      //レビューポップアップの指定
      if (Server.GetBind("is_review_popup_disp") == "1")
      {
        // The key is set as soon as the dialog is shown, whatever the answer, so the prompt
        // appears once per install. Only a yes starts LateReview.
        if (!PlayerPrefs.HasKey("tutorial_review_popup"))
        {
          DialogManager.instance.SetLabel(App.GetLang("review_popup_button_mes_yes"), App.GetLang("review_popup_button_mes_no"), App.GetLang("review_popup_button_mes_submit"));
          DialogManager.instance.ShowSelectDialog(Server.GetBind("reviewPointMes"), (result) =>
          {
            if (result == true)
            {
              StartCoroutine(ReviewManager.instance.LateReview());
            }
          });
          PlayerPrefs.SetInt("tutorial_review_popup", 1);
        }
      }

      //ステージクリアした判定
      ReviewManager.instance.CheckPoint_Stage((int)App.stage);

      // App.stage is 1-based, so its row is stage - 1. A NEXT value other than "-" selects that
      // story and unlocks it, and "-" selects 0.
      string nextStoryID = App.stagedata[App.stage - 1][(int)App.STAGE_ELEMENT.NEXT];
      string inStoryID = App.stagedata[App.stage - 1][(int)App.STAGE_ELEMENT.IN_STORY_ID];
      if (nextStoryID != "-")
      {
        int intValue = 0;
        int.TryParse(nextStoryID, out intValue);
        App.selectStoryID = intValue;
        if (App.cntLookedStory[intValue] < 0)
        {
          App.cntLookedStory[intValue] = 0;
        }
      }
      else
      {
        App.selectStoryID = 0;
      }
      // On the last row, when the stage advances below, it wraps to 0 and the loop count rises;
      // the +1 below then makes it stage 1.
      if (App.stage >= App.stagedata.GetLength(0) && inStoryID == "-" && !App.isNegativeFeedBack)
      {
        Debug.Log("Loop");
        App.stage = 0;
        App.loopcnt++;
      }
      //次のステージ
      if (inStoryID != "-")
      {
        // When the stage has an in-stage story, stage and floor are not advanced here. The flag
        // stops Update's phase handlers while NextStagePopup is shown on the home scene, after any
        // open popup and tutorial popup are removed.
        App.isNextStageAnim = true;
        if (App.sceneName != "HomeScene")
        {
          CameraUtility.instance.SceneTrans("HomeScene");
        }
        if (App.nowPopupObj != null)
          Destroy(App.nowPopupObj);
        GameObject tutorialPopup = GameObject.Find("TutorialPopup");
        if (tutorialPopup != null)
          Destroy(tutorialPopup);
        Util.CreatePopup("Prefab/Popup/NextStagePopup", "NextStagePopup");
      }
      else
      {
        //ネガティブフィードバックの時は階が上がらない
        if (!App.isNegativeFeedBack)
        {
          // Stage and floor rise together. After a loop, stage goes from 0 to 1 while floor keeps
          // climbing.
          App.stage += 1;
          App.floor += 1;

        }
        //ネガティブフィードバックでも出す階層の情報は更新する
        App.LoadFloorData();
      }

      //セーブ
      UserDataManager.instance.Save();
    }
  }

  /// <summary>
  /// ゲームオーバー時のアニメーション
  /// </summary>
  void GameOverAnimation()
  {
    // Asks for the home scene on every frame until App.sceneName reports it.
    if (App.sceneName != "HomeScene")
    {
      CameraUtility.instance.SceneTrans("HomeScene");
    }

    // After more than 2 seconds, the retry phase starts and replaces any open popup with
    // GameOverPopup.
    timerGameOver += Time.deltaTime;

    if (timerGameOver > 2f)
    {
      timerGameOver = 0;
      App.isRetryStageAnim = true;
      //ゲームオーバーのアニメーション終了
      App.isGameOverAnim = false;
      //ゲームオーバーのポップアップ
      if (App.nowPopupObj != null)
        Destroy(App.nowPopupObj);
      GameObject tutorialPopup = GameObject.Find("TutorialPopup");
      if (tutorialPopup != null)
        Destroy(tutorialPopup);
      Util.CreatePopup("Prefab/Popup/GameOverPopup", "GameOverPopup");

      // A failed parse writes 0 and turns this ad off. With 10, a game over on floor 30 shows the
      // ad and one on floor 31 does not.
      int interval = 10;
      int.TryParse(Server.GetBind("floor_interval_interstitial_cnt"), out interval);

      if (interval > 0 && App.floor % interval == 0 && AdManager.ins != null)
      {
        AdManager.ins.ShowInterstitial("floor_inter");
      }
    }
  }

  /// <summary>
  /// ステージ開始時のアニメーション
  /// </summary>
  void StageStartAnimation()
  {
    // Set on every frame of this phase, which lasts just over 0.2 seconds.
    App.stopFloor = App.floor + 1;
    stageStartTimer += Time.deltaTime;
    if (stageStartTimer > 0.2f)
    {
      stageStartTimer = 0;
      //ステージ開始を終了
      App.isStageStartAnim = false;
    }
  }

  /// <summary>
  /// エフェクト時のアニメーション
  /// </summary>
  void EffectAnimation()
  {
    // The effect phase ends after just over 2 seconds.
    timerEffect += Time.deltaTime;

    if (timerEffect > 2f)
    {
      timerEffect = 0;
      App.isEffectAnim = false;
    }
  }

  /// <summary>
  /// クールタイムのゲージ更新
  /// </summary>
  void UpdateCoolTime()
  {
    // The cool time is paused while the menu is open and clamps at 0.
    if (App.isMenuOpen)
      return;
    App.spAttackTimer -= Time.deltaTime;
    if (App.spAttackTimer < 0)
    {
      App.spAttackTimer = 0;
    }
  }

  /// <summary>
  /// Update calls UpdateProdSpeed before this, so a boost that has just ended lowers production
  /// speed on the next frame.
  /// </summary>
  void UpdateBoost()
  {
    if (App.isMenuOpen)
      return;
    if (App.boostTimer > 0f)
    {
      App.boostTimer -= Time.deltaTime;
    }
    // Once the boost has run out, this runs on every frame, so the multiplier stays at 1 and the
    // speed is recomputed each frame.
    if (App.boostTimer <= 0f)
    {
      App.isUpdatedCharaSpeed = false;

      App.prodBoostSpeed = 1;
    }
  }

  /// <summary>
  /// The value is cached until isUpdatedCharaSpeed is cleared. For example, with charaSpeed {hp,
  /// tap, 3, -1, 5} and a boost of 2, the result is (3+5)*2 = 16. Negative entries are skipped.
  /// </summary>
  void UpdateProdSpeed()
  {
    if (App.isUpdatedCharaSpeed)
      return;
    double tempSpeed = 0;
    for (int counter = 2; counter < App.charaSpeed.Length; counter++)
    {
      if (App.charaSpeed[counter] < 0)
        continue;
      tempSpeed += App.charaSpeed[counter];
    }

    App.prodSpeed = tempSpeed * App.prodBoostSpeed;
    App.isUpdatedCharaSpeed = true;
  }

  /// <summary>
  /// Shows pages 1 to 4 of "backfloor_popup" one after another. Each page waits until
  /// App.nowPopupObj is null and then pauses 0.05 seconds before the next.
  /// </summary>
  IEnumerator BackFloorTutorial()
  {
    int counter = 1;
    while (counter <= 4)
    {
      TutorialController.instance.PopupChange(counter, "backfloor_popup");
      while (App.nowPopupObj != null)
      {
        yield return null;
      }
      yield return new WaitForSeconds(0.05f);
      counter++;
    }
    // Marking the group done and clearing naviID stops TutorialPopups from starting this tutorial
    // again. Clearing the looked flag lets Update go on.
    App.isTutorial[(int)TUTORIAL_GROUP.BACK_FLOOR] = true;
    lookedBackFloorTutorial = false;
    App.isTutorialPopupAnim = false;
    App.naviID = 0;
  }

  /// <summary>
  /// Same pattern as the back-floor tutorial, with 2 pages of "boss_popup".
  /// </summary>
  IEnumerator BossTutorial()
  {
    int counter = 1;
    while (counter <= 2)
    {
      TutorialController.instance.PopupChange(counter, "boss_popup");
      while (App.nowPopupObj != null)
      {
        yield return null;
      }
      yield return new WaitForSeconds(0.05f);
      counter++;
    }
    App.isTutorial[(int)TUTORIAL_GROUP.BOSS] = true;
    lookedBossTutorial = false;
    App.isTutorialPopupAnim = false;
    App.naviID = 0;
  }

  /// <summary>
  /// Same pattern, with 5 pages of "shop_popup".
  /// </summary>
  IEnumerator ShopTutorial()
  {
    int counter = 1;
    while (counter <= 5)
    {
      TutorialController.instance.PopupChange(counter, "shop_popup");
      while (App.nowPopupObj != null)
      {
        yield return null;
      }
      yield return new WaitForSeconds(0.05f);
      counter++;
    }
    App.isTutorial[(int)TUTORIAL_GROUP.SHOP] = true;
    lookedShopTutorial = false;
    App.isTutorialPopupAnim = false;
    App.naviID = 0;
  }

  /// <summary>
  /// Same pattern, with a single page of "story_popup".
  /// </summary>
  IEnumerator StoryTutorial()
  {
    int counter = 1;
    while (counter <= 1)
    {
      TutorialController.instance.PopupChange(counter, "story_popup");
      while (App.nowPopupObj != null)
      {
        yield return null;
      }
      yield return new WaitForSeconds(0.05f);
      counter++;
    }
    App.isTutorial[(int)TUTORIAL_GROUP.STORY] = true;
    lookedStoryTutorial = false;
    App.isTutorialPopupAnim = false;
    App.naviID = 0;
  }

  IEnumerator ShareTutorial()
  {
    // Unlike the others, the group is marked done before its page is shown. The gap after the page
    // is 1 second, and a screenshot is taken at the end.
    App.isTutorial[(int)TUTORIAL_GROUP.SHARE] = true;
    int counter = 1;
    while (counter <= 1)
    {
      TutorialController.instance.PopupChange(counter, "share_popup");
      while (App.nowPopupObj != null)
      {
        yield return null;
      }
      yield return new WaitForSeconds(1f);
      counter++;
    }
    lookedShareTutorial = false;
    App.isTutorialPopupAnim = false;
    App.naviID = 0;
    CaptureScreenShotManager.instance.CaptureScreenShot();
  }

  /// <summary>
  /// Same pattern, with 5 pages of "gameover_popup".
  /// </summary>
  IEnumerator GameOverTutorial()
  {
    int counter = 1;
    while (counter <= 5)
    {
      TutorialController.instance.PopupChange(counter, "gameover_popup");
      while (App.nowPopupObj != null)
      {
        yield return null;
      }
      yield return new WaitForSeconds(0.05f);
      counter++;
    }
    App.isTutorial[(int)TUTORIAL_GROUP.GAME_OVER] = true;
    lookedGameOverTutorial = false;
    App.isTutorialPopupAnim = false;
    App.naviID = 0;
  }

  /// <summary>
  /// Returns true, so Update skips the frame, while a tutorial started on an earlier frame is still
  /// running. The frame that starts a tutorial returns false unless a later check returns true.
  /// </summary>
  bool TutorialPopups()
  {
    // 0 means no floor is recorded yet, so the current floor is captured.
    if (oldFloor == 0)
    {
      oldFloor = App.floor;
    }
    else if (App.floor != oldFloor)
    {
      // While the back-floor tutorial is not done, oldFloor is not updated in this branch, so the
      // drop is seen again on every frame. The looked flag then holds the frame until the
      // coroutine ends and marks the group done, after which the else branch records the new
      // floor.
      if (App.floor < oldFloor && App.isTutorial[(int)TUTORIAL_GROUP.BACK_FLOOR] == false)
      {
        if (lookedBackFloorTutorial)
        {
          return true;
        }
        lookedBackFloorTutorial = true;
        App.isTutorialPopupAnim = true;
        StartCoroutine(BackFloorTutorial());
      }
      else
      {
        oldFloor = App.floor;
      }
    }

    // Starts on any floor that is a multiple of 10, such as 10 or 20, until the boss group is
    // done.
    if (App.floor % 10 == 0 && App.isTutorial[(int)TUTORIAL_GROUP.BOSS] == false)
    {
      if (lookedBossTutorial)
      {
        return true;
      }
      lookedBossTutorial = true;
      App.isTutorialPopupAnim = true;
      StartCoroutine(BossTutorial());
    }

    if (App.isGameOverAnim && App.isTutorial[(int)TUTORIAL_GROUP.GAME_OVER] == false)
    {
      if (lookedGameOverTutorial)
      {
        return true;
      }
      lookedGameOverTutorial = true;
      App.isTutorialPopupAnim = true;
      StartCoroutine(GameOverTutorial());
    }

    // NaviPopup sets naviID to 1 or 2. The back-floor choice shares lookedBackFloorTutorial with
    // the floor-drop trigger above.
    if (App.naviID == 1)
    {
      if (lookedBackFloorTutorial)
      {
        return true;
      }
      lookedBackFloorTutorial = true;
      App.isTutorialPopupAnim = true;
      StartCoroutine(BackFloorTutorial());
    }
    else if (App.naviID == 2)
    {
      if (lookedShopTutorial)
      {
        return true;
      }
      lookedShopTutorial = true;
      App.isTutorialPopupAnim = true;
      StartCoroutine(ShopTutorial());
    }
    else if (App.naviID == 3)
    {
      if (lookedStoryTutorial)
      {
        return true;
      }
      lookedStoryTutorial = true;
      App.isTutorialPopupAnim = true;
      StartCoroutine(StoryTutorial());
    }
    else if (App.naviID == 4)
    {
      if (lookedShareTutorial)
      {
        return true;
      }
      lookedShareTutorial = true;
      App.isTutorialPopupAnim = true;
      StartCoroutine(ShareTutorial());
    }

    return false;
  }
}
