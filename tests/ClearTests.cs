/*
 * Drives the stage clear, game over and scene transition flow and checks the ad counts, tracking
 * keys, review prompt, stage and floor progress and camera state that follow. Play loads Title and
 * then Main, and waits for the story scene on a new game or the home scene on a saved one. Clear
 * raises isClearAnim and returns once the flag drops, so every assertion after it sees the settled
 * result. Each test starts from World.Fresh, and the relaunch test continues through Play(saved:
 * true).
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using SylaRiaFramework;
using Xunit;
using S = MainController.MainController_STATUS;

public class ClearTests
{
  // Title's managers load the bind and finish the store's requests (they pause time and block ads), then Main.
  static void Play(bool saved = false)
  {
    World.Load("Title", () => World.Logged("Successed Did App Received"));
    World.Load("Main", () => !App.isLoadingAnim && App.sceneName == (saved ? "HomeScene" : "StoryModeScene"));
    if (!saved) { StoryController.instance.StoryEnd(); Array.Fill(App.isTutorial, true); }
    Host.Frames(25);
  }
  static void Clear() { App.isClearAnim = true; World.Until(() => !App.isClearAnim); }
  /// <summary>
  /// Counts exact matches over the whole Host.Log, so the totals add up across every clear in a
  /// test.
  /// </summary>
  static int Ads(string tag) => Host.Log.Count(l => l == "ShowInterstitial " + tag);
  /// <summary>
  /// Uses Unity's object truth test, so a destroyed popup reads as null just like a missing one.
  /// </summary>
  static string Popup => App.nowPopupObj ? App.nowPopupObj.name : null;
  static T Get<T>(string path) => GameObject.Find(path).GetComponent<T>();

  [Fact]
  public void StageClearShowsAdsTracksReviewsUnlocksStoryAndMovesOn()
  {
    // With winCnt 1, the first clear shows no interstitial of either tag but opens the review
    // dialog, checked against the bound message text.
    World.Fresh(); Play(); App.winCnt = 1;
    Clear();
    Assert.Equal(0, Ads("floor_inter") + Ads("destroy_inter"));
    Assert.Equal(Server.GetBind("reviewPointMes"), Get<Text>("Dialog/Message").text);
    // The review is declined here so that the second clear can finish.
    DialogManager.instance.OnNo();
    Clear();
    Assert.True(World.Logged("FirstTimeExperience NotifyPid"));
    Assert.Equal("2", PlayerPrefs.GetString("end_tracking_1"));
    // Raising winCnt to 5 and returning to the story scene makes the third clear show exactly one
    // floor and one destroy interstitial.
    App.winCnt = 5; CameraUtility.instance.SceneTrans("StoryModeScene");
    Clear();
    Assert.Equal((1, 1), (Ads("floor_inter"), Ads("destroy_inter")));
    Assert.True(World.Logged("NotifyPid tj3"));
    Assert.Equal("3", PlayerPrefs.GetString("end_tracking_2"));
    Assert.Equal(3, PlayerPrefs.GetInt("review_checkpoint_stage"));
    Assert.Equal((0, 2), (App.cntLookedStory[2], App.selectStoryID));
    // After three clears, stage and floor have both reached 4, the review checkpoint holds stage
    // 3, and EnemyMAXHP is 200.
    Assert.Equal((4L, 4L, 200.0), (App.stage, App.floor, App.EnemyMAXHP));
    Assert.Null(GameObject.Find("Dialog"));
    // Stage 4 still has its story here, so this clear stops at NextStagePopup in HomeScene and
    // leaves stage, floor and loopcnt as they were.
    Clear();
    Assert.Equal(("NextStagePopup", "HomeScene", true), (Popup, App.sceneName, App.isNextStageAnim));
    Assert.Equal((4L, 4L, 0), (App.stage, App.floor, App.loopcnt));
  }

  // Stage 4's story is taken out so its clear moves straight on; on the last stage negative feedback or a story keeps it.
  [Fact]
  public void NextToLastStageGoesOnToLastAndLastWrapsToStageOne()
  {
    World.Fresh(); Play();
    App.stagedata[3][(int)App.STAGE_ELEMENT.IN_STORY_ID] = "-";
    // Trace: stage 4 floor 7 goes to stage 5 floor 8 with HP 1000. The next clear wraps the stage
    // to 1 while the floor goes on to 9, loopcnt becomes 1 and HP becomes 10.
    App.stage = 4; App.floor = 7;
    Clear();
    Assert.Equal((5L, 8L, 0, 1000.0), (App.stage, App.floor, App.loopcnt, App.EnemyMAXHP));
    Clear();
    Assert.Equal((1L, 9L, 1, 10.0), (App.stage, App.floor, App.loopcnt, App.EnemyMAXHP));
    App.stage = 5; App.isNegativeFeedBack = true;
    Clear();
    // The negative-feedback clear keeps both stage and floor, yet HP is set to stage 5's 1000
    // again.
    Assert.Equal((5L, 9L, 1, 1000.0), (App.stage, App.floor, App.loopcnt, App.EnemyMAXHP));
    App.isNegativeFeedBack = false; App.stagedata[4][(int)App.STAGE_ELEMENT.IN_STORY_ID] = "7";
    Clear();
    Assert.Equal((5L, 9L, 1, "NextStagePopup"), (App.stage, App.floor, App.loopcnt, Popup));
    // Checks that no log line anywhere in the run equals "Exception".
    Assert.False(World.Logged("Exception"));
  }

  [Fact]
  public void GameOverGoesHomeThenRetryPopupAndFloorInterstitial()
  {
    World.Fresh(); Play();
    CameraUtility.instance.SceneTrans("StoryModeScene");
    App.floor = 5; App.isGameOverAnim = true;
    // The frame counts are tight. At 39 frames the home scene is up with no popup yet, and two
    // frames later GameOverPopup, the retry flag and one floor interstitial appear.
    Host.Frames(39);
    Assert.Equal(("HomeScene", null, false), (App.sceneName, Popup, App.isRetryStageAnim));
    Host.Frames(2);
    Assert.Equal(("GameOverPopup", true, false), (Popup, App.isRetryStageAnim, App.isGameOverAnim));
    Assert.Equal(1, Ads("floor_inter"));
  }

  [Fact]
  public void ControllersFollowTransitionFlagsAndMainCamera()
  {
    World.Fresh(); Play();
    var main = Get<MainController>("GameRoot/MainController");
    var cam = Get<Camera>("GameRoot/ThreeDCamera");
    var sub = Get<SubCameraController>("GameRoot/SubCamera");
    // The sub camera is given the main camera explicitly before any transition runs.
    sub.mainCamera = Camera.main.gameObject;
    Assert.Equal((S.MAIN, true), (main.status, cam.enabled));
    // One frame after either animation flag rises, the controller drops to NONE and the 3D camera
    // turns off.
    App.isClearAnim = true; Host.Frame();
    Assert.Equal((S.NONE, false), (main.status, cam.enabled));
    World.Until(() => !App.isClearAnim); Host.Frame();
    Assert.Equal((S.MAIN, true), (main.status, cam.enabled));
    App.isGameOverAnim = true; Host.Frame();
    Assert.Equal((S.NONE, false), (main.status, cam.enabled));
    App.isGameOverAnim = false; App.isStoryModeAnim = true;
    CameraUtility.instance.SceneTrans("StoryModeScene"); Host.Frame();
    // Entering the story scene during a story animation brings the controller back to MAIN but
    // keeps the 3D camera off, and the sub camera is moved to x 10000.
    Assert.Equal((S.MAIN, false, 10000f), (main.status, cam.enabled, sub.transform.position.x));
  }

  // Ad counters, the review prompt and progress outlast a relaunch; negative feedback holds the floor.
  [Fact]
  public void CountersReviewAndProgressOutlastRelaunchNegativeFeedbackHoldsFloor()
  {
    World.Fresh(); Play(); App.winCnt = 1;
    // From a fresh game with winCnt 1, two clears bring stage and floor to 3, as checked after the
    // relaunch.
    Clear(); Clear();
    DialogManager.instance.OnNo();
    World.Relaunch(); Play(saved: true); App.winCnt = 1;
    Assert.Equal((3L, 3L), (App.stage, App.floor));
    Clear();
    Assert.Equal(1, Ads("floor_inter"));
    Assert.Null(GameObject.Find("Dialog"));
    // EnemyMAXHP is zeroed to show it gets recomputed. At stage 2 with negative feedback, the
    // stage stays at 2, the floor goes from 3 to 4 and HP becomes 30.
    App.isNegativeFeedBack = true; App.stage = 2; App.EnemyMAXHP = 0;
    Clear();
    Assert.Equal((2L, 4L, 30.0), (App.stage, App.floor, App.EnemyMAXHP));
  }
}
