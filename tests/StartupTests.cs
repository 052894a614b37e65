/*
 * Covers launch and early play: the save check key kept in PlayerPrefs, login and register
 * requests, refusal of bad saves, the server-down dialog, zip downloads, new-game defaults, saving
 * on quit and main-loop timers. Requests redirects Console output into a StringWriter, and Count
 * regex-counts the request lines in it. Title waits for the server bind and for a check_data entry
 * in the save. Checked waits until SaveDataCheckManager is gone and a log line reads ID3 to ID6.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.UI;
using SylaRiaFramework;
using Xunit;

public class StartupTests
{
  static string Save => Path.Combine(World.Data, "savedata.txt");
  static bool Shown(string path) => GameObject.Find(path) != null;
  static StringWriter Requests() { var w = new StringWriter(); Console.SetOut(w); return w; }
  static int Count(StringWriter w, string pattern) => Regex.Matches(w.ToString(), pattern).Count;
  static void Title() => World.Load("Title", () => Server.bind != null && User.savedata.ContainsKey("check_data"));
  static void Play(Func<bool> done) { Title(); World.Load("Main", done); }
  static bool Home(string scene) => !App.isLoadingAnim && App.sceneName == scene;
  /// <summary>
  /// Reads the manager's private pass field through reflection.
  /// </summary>
  static string Pass() => (string)typeof(SaveDataCheckManager).GetField("pass", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(SaveDataCheckManager.instance);
  static bool Checked() => !SaveDataCheckManager.instance && Host.Log.Any(l => Regex.IsMatch(l, "^ID[3-6]$"));

  [Fact]
  public void FirstLaunchKeepsTimeAndWritesSaveThenLoginRegistersAnUnknownDeviceOnce()
  {
    var log = Requests();
    World.Fresh();
    Title();
    Assert.True(long.TryParse(PlayerPrefs.GetString("gp"), out _));
    // The first save holds check_data alone, and no login happens on that launch.
    Assert.Equal("{\"check_data\":\"1\"}", File.ReadAllText(Save));
    Assert.Equal(0, Count(log, "login.php"));
    var pass = Pass();
    // Over two relaunches, the login count equals the launch number, register stays at 1, no
    // dialog shows and the password never changes.
    for (int launch = 1; launch <= 2; launch++)
    {
      World.Relaunch();
      World.Load("Title", Checked);
      Assert.Equal(pass, Pass());
      Assert.Equal(launch, Count(log, "POST /sylaria/login.php 200"));
      Assert.Equal(1, Count(log, "POST /sylaria/register.php 200"));
      Assert.False(Shown("Dialog"));
    }

    // Another install on the same device logs in with a password of its own.
    var id = SystemInfo.deviceUniqueIdentifier;
    World.Fresh();
    // A fresh install given the same device id through the environment variable ends up with a
    // different password.
    Environment.SetEnvironmentVariable("GAME_DEVICE_ID", id);
    Title();
    Assert.NotEqual(pass, Pass());
  }

  [Fact]
  public void SaveWithoutItsKeyIsRefusedAndEitherButtonQuits()
  {
    foreach (var button in new[] { "OnClose", "OnNo" })
    {
      World.Fresh();
      Title();
      // Removing the gp key makes the next launch refuse the save. The dialog has neither yes nor
      // no, and both OnClose and OnNo quit.
      PlayerPrefs.DeleteKey("gp");
      World.Relaunch();
      World.Load("Title", () => Shown("ManagerManager/DialogManager/Dialog"));
      Assert.StartsWith("\nInvalid save data", World.TextOf("Dialog/Message"));
      Assert.False(Shown("Dialog/Button_Yes") || Shown("Dialog/Button_No"));
      Host.Send("DialogManager", button);
      Assert.True(Host.quit);
    }
  }

  [Fact]
  public void OldSaveIsRefusedWhileItsKeyIsKeptAndMigratedWithoutItUnreadableIsRefused()
  {
    // There are three cases. An old save whose key is kept is refused. An old save without its key
    // is migrated, with check_data appended. An unreadable "{" is refused even though its key is
    // kept.
    foreach (var (text, dropKey, refused) in new[] { ("{\"floor\":\"3\"}", false, true), ("{\"floor\":\"3\"}", true, false), ("{", false, true) })
    {
      World.Fresh();
      Title();
      File.WriteAllText(Save, text);
      if (dropKey) PlayerPrefs.DeleteKey("gp");
      World.Relaunch();
      World.Load("Title", Checked);
      Assert.Equal(refused, Shown("Dialog"));
      if (!refused) Assert.Equal("{\"floor\":\"3\",\"check_data\":\"1\"}", File.ReadAllText(Save));
    }
  }

  [Fact]
  public void ServerDownShowsServerErrorAndWritesNoSave()
  {
    World.Fresh();
    // No server answers on port 9, so after 20 frames the connection message is shown and no save
    // file exists.
    Environment.SetEnvironmentVariable("GAME_SERVER", "http://127.0.0.1:9");
    World.Load("Title", () => Shown("Dialog"));
    Host.Frames(20);
    Assert.Equal("Could not connect to the server.", World.TextOf("Dialog/Message"));
    Assert.False(File.Exists(Save));
  }

  [Fact]
  public void DownloadJoinsAndUnzipsPartsOnceAndEndsWithoutSlice()
  {
    var log = Requests();
    World.Fresh();
    Play(() => Home("StoryModeScene"));
    foreach (var zip in new[] { "se", "icon", "item_popup" })
      Assert.True(File.Exists($"{World.Data}/{zip}/{zip}.txt"));
    // The three zips together take nine numbered part requests, and each one unpacks to its own
    // txt file.
    Assert.Equal(9, Count(log, @"zip\.\d 200"));
    Assert.Equal("3/3", World.TextOf("ShowDownloadZIP"));

    World.Relaunch();
    log.GetStringBuilder().Clear();
    Play(() => Home("HomeScene"));
    // On a relaunch, three slice.txt fetches happen and no part requests, and the download counter
    // is left empty.
    Assert.Equal(3, Count(log, "slice.txt 200"));
    Assert.Equal(0, Count(log, @"zip\.\d"));
    Assert.Equal("", World.TextOf("ShowDownloadZIP"));

    App.isLoadingAnim = true;
    ServerManager.instance.progress = .5f;
    LoadingScene.instance.StartCoroutine(LoadingScene.instance.LoadProcess(new[] { "nozip" }));
    World.Until(() => !App.isLoadingAnim && !Shown("LoadingRoot"));
    Assert.Equal(0, Count(log, @"nozip\.zip"));
    // Worked example: progress 0.5 across eight hearts enables 4 renderers. The name "nozip"
    // triggers no zip request.
    Assert.Equal(4, Enumerable.Range(1, 8).Count(i => GameObject.Find("load_gageheart" + i).GetComponent<Renderer>().enabled));
  }

  [Fact]
  public void NewGameStartsFromTablesQuitSavesAndNextLaunchContinues()
  {
    World.Fresh();
    Play(() => Home("StoryModeScene"));
    // New-game defaults for characters, HP, items and production come from the tables, with a
    // timestamped first play and story 1.
    Assert.Equal(new[] { 1, 1, 0, 0, 0 }, App.charaNum);
    Assert.Equal(new double[] { 100, 1, 0, 0, 0 }, App.charaSpeed);
    Assert.Equal(100, App.playerHP);
    Assert.Equal(new[] { 0, 1, 0, 0, 0 }, App.itemNum);
    Assert.Equal(100, App.prod);
    Assert.Matches(@"^\d{4}/\d\d/\d\d \d\d:\d\d:\d\d$", App.firstTimePlay);
    Assert.Equal(1, App.selectStoryID);
    var first = App.firstTimePlay;
    App.floor = 7;
    App.prod = 555;
    App.isTutorial[(int)TUTORIAL_GROUP.TAP] = true;
    Application.Quit();

    World.Relaunch();
    // This run quits at floor 9 while isLoadingAnim is still true. The next launch shows floor 7,
    // so that quit saved nothing.
    Play(() => App.floor == 7 && App.isLoadingAnim);
    App.floor = 9;
    Application.Quit();

    World.Relaunch();
    Play(() => Home("HomeScene"));
    Assert.Equal(7, App.floor);
    Assert.Equal(555, App.prod);
    Assert.Equal(first, App.firstTimePlay);
    Assert.False(App.isStoryModeAnim);
    // A continued game skips the story animation, resets selectStoryID to 0 and keeps the first
    // firstTimePlay.
    Assert.Equal(0, App.selectStoryID);
  }

  [Fact]
  public void MainLoopSumsSpeedEndsBoostCoolsDownAndEndsAnimations()
  {
    World.Fresh();
    Play(() => Home("StoryModeScene"));
    App.isStoryModeAnim = false;
    // The expected prodSpeed of 10 matches (1+2+3−1)×2 from the entries after the first. Once the
    // boost falls back to 1, it becomes 5.
    App.charaSpeed = new double[] { 100, 1, 2, 3, -1 };
    App.prodBoostSpeed = 2;
    App.boostTimer = .1f;
    App.isUpdatedCharaSpeed = false;
    App.spAttackTimer = .2f;
    App.isStageStartAnim = App.isEffectAnim = true;
    Host.Frame();
    Assert.Equal(10, App.prodSpeed);
    World.Until(() => App.prodBoostSpeed == 1 && App.prodSpeed == 5, 5);
    World.Until(() => App.spAttackTimer == 0 && !App.isStageStartAnim, 10);
    // When the special-attack timer runs out, stopFloor is set one above the current floor.
    Assert.Equal(App.floor + 1, App.stopFloor);
    Host.Frames(30);
    Assert.True(App.isEffectAnim);
    World.Until(() => !App.isEffectAnim, 20);

    // Each halting condition freezes spAttackTimer at 5 for three frames, and each is undone
    // before the next one is tried.
    foreach (Action<bool> halt in new Action<bool>[] { b => App.isInit = !b, b => App.isFinish = b, b => App.isLoadingAnim = b })
    {
      halt(true);
      App.spAttackTimer = 5;
      Host.Frames(3);
      Assert.Equal(5f, App.spAttackTimer);
      halt(false);
    }
  }
}
