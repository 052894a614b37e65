/*
 * Follows a new install: Title shows the purchase window with 0 coins, skipping it loads Main's
 * loading scene, all three zips download, and StoryModeScene opens with the welcome text.
 */
using System.IO;
using UnityEngine;
using UnityEngine.UI;
using SylaRiaFramework;
using Xunit;

public class StartTests
{
  [Fact]
  public void NewPlayerSeesPurchaseWindowThenMainDownloadsAndPlaysOpening()
  {
    World.Fresh();
    World.Load("Title", () => GameObject.Find("IABPopup/Contents_Menu/Bt_Item_4") != null);
    Assert.Equal("Coins 0", World.TextOf("IABPopup/uiText_Coin"));
    Assert.Equal("100 Coins", World.TextOf("IABPopup/Contents_Menu/Bt_Item_1/Text_Title"));

    Host.Send("IABPopup", "Action_SkipClose");
    World.Until(() => Application.loadedLevelName == "Main" && App.sceneName == "LoadingScene");
    // The counter reads "3/3" once all three zips are downloaded, and only then does the story
    // scene follow.
    World.Until(() => World.TextOf("LoadingScene/ShowDownloadZIP") == "3/3");
    World.Until(() => !App.isLoadingAnim && App.sceneName == "StoryModeScene");
    Assert.True(File.Exists(Path.Combine(World.Data, "item_popup/item_popup.txt")));
    World.Until(() => World.TextOf("StoryModeScene/Text").StartsWith("Welcome"));
  }
}
