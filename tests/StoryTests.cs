/*
 * These xUnit tests drive the story, tutorial and popup code through the running game. Each test
 * starts from World.Fresh, loads the game's scenes or builds objects by hand, then runs frames
 * with World.Until until a condition holds. Input arrives as Host.Send messages to named objects,
 * so a step's effect can depend on the frames run before it. Checks read the on-screen text,
 * sprite names, App's static fields, PlayerPrefs and files under the data folder.
 */
using System;
using System.IO;
using UnityEngine;
using UnityEngine.UI;
using SylaRiaFramework;
using Xunit;

public class StoryTests
{
  /// <summary>
  /// Assumes StoryModeScene/Text exists; a missing object throws instead of returning null.
  /// </summary>
  static string Line => GameObject.Find("StoryModeScene/Text").GetComponent<Text>().text;
  /// <summary>
  /// Prefers a SpriteRenderer's sprite over a UI Image's and gives null when the object or both
  /// sprites are missing.
  /// </summary>
  static string Art(string path) { var g = GameObject.Find(path); return g == null ? null : (g.GetComponent<SpriteRenderer>()?.sprite ?? g.GetComponent<Image>()?.sprite)?.name; }
  static void Tap() => Host.Send("MainController", "OnReceive", "Tap");
  /// <summary>
  /// Waiting for the input flag to drop after the tap keeps the next step from acting on the line
  /// that was just dismissed.
  /// </summary>
  static void Next() { World.Until(() => App.isInputWait); Tap(); World.Until(() => !App.isInputWait); }
  static void Play(int id) { StoryController.instance.StoryInit(id); CameraUtility.instance.SceneTrans("StoryModeScene"); }
  static bool Ended => !App.isStoryModeAnim && App.sceneName == "HomeScene";
  static string Shot => Path.Combine(World.Data, "screenshot.png");

  /// <summary>
  /// Title must finish init and bind the server before Main loads. Main then opens straight into
  /// the story scene, and endOpening ends that opening story so the test starts from home.
  /// </summary>
  static void Begin(bool endOpening)
  {
    World.Fresh();
    World.Load("Title", () => App.isInit && Server.bind != null);
    World.Load("Main", () => !App.isLoadingAnim && App.sceneName == "StoryModeScene" && GameObject.Find("MainController") != null);
    if (endOpening) StoryController.instance.StoryEnd();
  }

  /// <summary>
  /// With name "shop_popup" and n 5, this waits for the sprites shop_popup1 to shop_popup5 in turn.
  /// It closes each one and runs onFirst only while page 1 is showing.
  /// </summary>
  static void Pages(string name, int n, Action onFirst = null)
  {
    for (int p = 1; p <= n; p++)
    {
      World.Until(() => Art("TutorialPopup/Image") == "Image/tutorial/tutorial_popup_en/" + name + p);
      if (p == 1) onFirst?.Invoke();
      Host.Send("TutorialPopup", "OnClose");
    }
    World.Until(() => !App.isTutorialPopupAnim && App.naviID == 0);
  }

  // The opening story types, skips, waits on [l], runs its commands and ends through MainController's taps.
  [Fact]
  public void OpeningStoryPlaysThroughTaps()
  {
    Begin(false);
    // The first typed character shows that text appears one letter at a time.
    World.Until(() => Line != "");
    Assert.Equal("W", Line);
    Assert.Equal("Image/bg_home", Art("StoryModeScene/bg_stage"));
    Assert.Equal("Image/chara/hero", Art("StoryModeScene/hero"));
    // A tap during typing completes the whole line at once.
    Tap();
    World.Until(() => Line.Length > 1);
    Assert.Equal("Welcome to the tower, Hero.", Line);
    // The unchanged line after 20 frames shows the story holds on [l] until the next tap.
    Host.Frames(20);
    Assert.Equal("Welcome to the tower, Hero.", Line);
    Next();
    World.Until(() => Line == "M");
    Next(); Next();
    World.Until(() => Ended);
    Assert.Empty(GameObject.FindGameObjectsWithTag("StoryImage"));
    // A tap after the story ends must not register as a message-box click.
    Tap();
    Assert.False(App.isMesBoxClick);
  }

  // No script ends at once, id 0 plays stage1, 6 leads to 7, a download error falls back to the bundled copy.
  [Fact]
  public void StoryChoiceAndFallbacks()
  {
    Begin(true);
    Play(3);
    // World.Until repeats 100-frame runs for up to 30 s of real time, so this bounds only each
    // run.
    World.Until(() => Ended, 100);
    Assert.True(World.Logged("Not Found Text : StoryController : stage3.txt"));
    Play(0);
    World.Until(() => Line == "W");
    Assert.Equal(1, App.cntLookedStory[0]);
    StoryController.instance.StoryEnd();
    Play(6);
    Next(); Next();
    World.Until(() => Line == "B");
    Assert.True(App.selectStoryID == 7 && App.isStoryModeAnim && App.sceneName == "StoryModeScene");
    Next(); Next();
    World.Until(() => Ended);
    Environment.SetEnvironmentVariable("GAME_SERVER", "http://127.0.0.1:1");
    Play(1);
    World.Until(() => Line.StartsWith("(bundled) Hero wakes"));
  }

  // [image] makes and then updates a named image, a bad key shows nothing, [wait]|s holds the next line.
  [Fact]
  public void ImageCommandsAndWait()
  {
    Begin(true);
    var dir = Path.Combine(World.Data, "res/la_en/storytext");
    Directory.CreateDirectory(dir);
    // The script mixes \r\n and \n endings. The second [image] reuses name n, so it should update
    // that image and not make a new one.
    File.WriteAllText(dir + "/stage2.txt", "[bg]|bg_x\r\n[image]|storage=a|name=n|pos=1,2,0\n[image]|name=n|pos=3,0,0|scale=2,2,2|color=1,0,0,1\n[image]|name=m|bad=1\n[wait]|1\nHi[l]\n[imageclear]\n[exit]");
    Environment.SetEnvironmentVariable("GAME_RESOURCES", Path.Combine(World.Data, "res"));
    try
    {
      Play(2);
      World.Until(() => Art("StoryModeScene/bg_stage") == "Image/bg_x");
      var n = GameObject.Find("StoryModeScene/n");
      var sr = n.GetComponent<SpriteRenderer>();
      Assert.True(sr.sprite.name == "Image/a" && sr.color.r == 1 && sr.color.g == 0 && n.transform.localScale.x == 2);
      // Checks the updated pos, not the first one.
      Assert.Equal(GameObject.Find("StoryModeScene").transform.position.x + 323, n.transform.position.x);
      // A single tagged image means the bad-key line made nothing and n was not duplicated.
      Assert.Single(GameObject.FindGameObjectsWithTag("StoryImage"));
      // [wait]|1 keeps the line empty for these 15 frames; the text must then show within the next
      // runs.
      Host.Frames(15);
      Assert.Equal("", Line);
      World.Until(() => Line == "Hi", 15);
      Next();
      World.Until(() => Ended);
      Assert.Null(GameObject.Find("StoryModeScene/n"));
    }
    finally { Environment.SetEnvironmentVariable("GAME_RESOURCES", null); }
  }

  // Passing StoryPageMAX ends the story animation and the camera goes back.
  [Fact]
  public void StoryManagerEndsPastLastPage()
  {
    World.Fresh();
    // Builds only the camera and the two scene prefabs, with no scene load, so StoryManager runs
    // on its own.
    foreach (var p in new[] { "MainCamera", "HomeScene", "StoryModeScene" }) Util.CreateGameObject("Prefab/" + p, p, null);
    new GameObject("StoryManager").AddComponent<StoryManager>();
    Host.Frame();
    // Moving to home and then to the story scene gives the camera a place to return to.
    CameraUtility.instance.SceneTrans("HomeScene");
    CameraUtility.instance.SceneTrans("StoryModeScene");
    App.isStoryModeAnim = true;
    // At StoryPageMAX the animation still runs; only one page past it ends the story.
    App.storyPage = App.StoryPageMAX;
    Host.Frame();
    Assert.True(App.isStoryModeAnim);
    App.storyPage++;
    Host.Frame();
    Assert.True(Ended);
  }

  // Each tutorial pages through its popups once, NaviPopup's buttons start 1 and 2, the game waits meanwhile.
  [Fact]
  public void TutorialsPageThroughOnce()
  {
    Begin(true);
    // One frame on floor 2 is enough to start the back-floor tutorial.
    App.floor = 2; Host.Frame(); App.floor = 1;
    // An unchanged spAttackTimer over five frames shows the game waits while a popup is open.
    Pages("backfloor_popup", 4, () => { var t = App.spAttackTimer; Host.Frames(5); Assert.Equal(t, App.spAttackTimer); });
    // Changing floors again must not show the tutorial a second time.
    App.floor = 3; Host.Frames(2); App.floor = 2; Host.Frames(5);
    Assert.Null(GameObject.Find("TutorialPopup"));
    App.floor = 10;
    Pages("boss_popup", 2);
    Host.Frames(5);
    Assert.Null(GameObject.Find("TutorialPopup"));
    UnityEngine.Object.Instantiate(Resources.Load<GameObject>("Prefab/Popup/NaviPopup"));
    Host.Frame();
    Assert.Equal("Image/tutorial/tutorial_popup_en/bt_tutorial2", Art("NaviPopup(Clone)/Button_2"));
    Host.Send("NaviPopup(Clone)", "OnClickExplain01");
    Pages("backfloor_popup", 4);
    Host.Send("NaviPopup(Clone)", "OnClickExplain02");
    Pages("shop_popup", 5);
    Host.Send("NaviPopup(Clone)", "OnClose");
    App.naviID = 3;
    Pages("story_popup", 1);
    App.naviID = 4;
    Pages("share_popup", 1);
    // The screenshot from the share popup may finish after the popup closes.
    World.Until(() => File.Exists(Shot), 30);
    App.isGameOverAnim = true;
    Pages("gameover_popup", 5);
    Assert.Null(GameObject.Find("NaviPopup(Clone)"));
    foreach (var g in new[] { TUTORIAL_GROUP.BACK_FLOOR, TUTORIAL_GROUP.BOSS, TUTORIAL_GROUP.SHOP, TUTORIAL_GROUP.STORY, TUTORIAL_GROUP.SHARE, TUTORIAL_GROUP.GAME_OVER })
      Assert.True(App.isTutorial[(int)g], g.ToString());
  }

  // The images follow the language and admode_wall "0" hides Button_2.
  [Fact]
  public void NaviPopupForLanguageAndWall()
  {
    World.Fresh();
    Server.bind = new() { ["admode_wall"] = "0" };
    Environment.SetEnvironmentVariable("GAME_LANGUAGE", "Japanese");
    UnityEngine.Object.Instantiate(Resources.Load<GameObject>("Prefab/Popup/NaviPopup"));
    Host.Frame();
    // The variable is cleared after one frame, since the popup has already read it.
    Environment.SetEnvironmentVariable("GAME_LANGUAGE", null);
    Assert.Equal("Image/tutorial/tutorial_popup_ja/bt_tutorial1", Art("NaviPopup(Clone)/Button_1"));
    Assert.Equal("Image/tutorial/tutorial_popup_ja/re_explain_popup01", Art("NaviPopup(Clone)/bg_popup"));
    Assert.Null(GameObject.Find("NaviPopup(Clone)/Button_2"));
  }

  // Closing takes the one-time screenshot and ends a playing story.
  [Fact]
  public void TutorialPopupCloseShotAndStoryEnd()
  {
    Begin(false);
    // The screenshot is taken when this flag is 1; afterwards it becomes 2, so the second close
    // takes none.
    PlayerPrefs.SetInt("looked_tutorial_share_popup_complete", 1);
    TutorialController.instance.PopupChange(1, "story_popup");
    Host.Send("TutorialPopup", "OnClose");
    // Checked with no frame run, so the close handler does this before returning.
    Assert.True(File.Exists(Shot) && Ended);
    Assert.Equal(2, PlayerPrefs.GetInt("looked_tutorial_share_popup_complete"));
    Host.Frame();
    Assert.Null(GameObject.Find("TutorialPopup"));
    File.Delete(Shot);
    TutorialController.instance.PopupChange(1, "story_popup");
    Host.Send("TutorialPopup", "OnClose");
    Assert.False(File.Exists(Shot));
  }

  // NotBuyAnim plays the NotBuy state.
  [Fact]
  public void PopupAnimPlaysNotBuy()
  {
    World.Fresh();
    var g = new GameObject("Popup");
    var a = g.AddComponent<Animator>();
    g.AddComponent<PopupAnim>();
    // The frame lets PopupAnim start before it gets the message.
    Host.Frame();
    Host.Send("Popup", "NotBuyAnim");
    Assert.True(a.GetCurrentAnimatorStateInfo(0).IsName("NotBuy"));
  }
}
