using System.IO;
using UnityEngine;
using UnityEngine.UI;
using SylaRiaFramework;
using Xunit;

public class StartTests
{
  static string TextOf(string path) => GameObject.Find(path).GetComponent<Text>().text;

  [Fact]
  public void NewPlayerSeesPurchaseWindowThenMainDownloadsAndPlaysOpening()
  {
    World.Fresh();
    World.Load("Title", () => GameObject.Find("IABPopup/Contents_Menu/Bt_Item_4") != null);
    Assert.Equal("Coins 0", TextOf("IABPopup/uiText_Coin"));
    Assert.Equal("100 Coins", TextOf("IABPopup/Contents_Menu/Bt_Item_1/Text_Title"));

    Host.Send("IABPopup", "Action_SkipClose");
    World.Until(() => Application.loadedLevelName == "Main" && App.sceneName == "LoadingScene");
    World.Until(() => TextOf("LoadingScene/ShowDownloadZIP") == "3/3");
    World.Until(() => !App.isLoadingAnim && App.sceneName == "StoryModeScene");
    Assert.True(File.Exists(Path.Combine(World.Data, "item_popup/item_popup.txt")));
    World.Until(() => TextOf("StoryModeScene/Text").StartsWith("Welcome"));
  }
}
