/*
 * Round-trips progress through UserDataManager: fields are set and saved to savedata.txt, then
 * overwritten, the in-memory savedata is cleared and Load restores the saved values.
 */
using System.IO;
using UnityEngine;
using SylaRiaFramework;
using Xunit;

public class SaveTests
{
  [Fact]
  public void ProgressWrittenBySaveComesBackByLoad()
  {
    World.Fresh();
    var game = Object.Instantiate(Resources.Load<GameObject>("Prefab/UserDataManager")).GetComponent<UserDataManager>();
    App.floor = 12; App.prod = 3.5; App.firstTimePlay = "2026/12/14 10:00:00"; App.isNegativeFeedBack = true;
    App.charaNum = new[] { 1, 2 }; App.charaSpeed = new[] { 0.5, 2 }; App.isTutorial = new[] { true, false };
    // itemNum is null when saved, and after Load it still holds the {9} set in between, so a null
    // array does not overwrite the current value.
    App.itemNum = null;
    game.Save();
    Assert.True(File.Exists(Path.Combine(World.Data, "savedata.txt")));

    App.floor = 0; App.prod = 0; App.firstTimePlay = ""; App.isNegativeFeedBack = false;
    App.charaNum = null; App.charaSpeed = null; App.isTutorial = null; App.itemNum = new[] { 9 };
    // With the in-memory dictionary cleared, the restored values below must come back from the
    // file.
    User.savedata.Clear();
    game.Load();
    Assert.Equal(12, App.floor);
    Assert.Equal(3.5, App.prod);
    Assert.Equal("2026/12/14 10:00:00", App.firstTimePlay);
    Assert.True(App.isNegativeFeedBack);
    Assert.Equal(new[] { 1, 2 }, App.charaNum);
    Assert.Equal(new[] { 0.5, 2 }, App.charaSpeed);
    Assert.Equal(new[] { true, false }, App.isTutorial);
    Assert.Equal(new[] { 9 }, App.itemNum);
  }
}
