using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;
using SylaRiaFramework;
using OnePF;
using Xunit;

public class PurchaseTests
{
  static InAppBillingManager B => InAppBillingManager.instance;
  static GameObject Ind => IndicatorManager.instance.indicator;
  static bool Ready => World.Logged("Successed Did App Received") && !Ind.activeSelf;
  static void Title() { World.Fresh(); World.Load("Title", () => Ready && GameObject.Find("Bt_Item_4")); }
  static void Send(string m, string a = null) => Host.Send("IABPopup", m, a);
  static void Arrays() { App.charaNum = new int[App.chara.Length]; App.charaSpeed = new double[App.chara.Length]; App.itemNum = new int[App.item.Length]; }
  static void Pay(System.Action buy) { Host.Log.Clear(); OpenIAB.testPays = true; buy(); World.Until(() => Ready); }
  static void Buy(string id) => Pay(() => B.OnBuy(id));
  static void Granted(double sp) => Assert.Equal((1, sp, 1, 4, true), (App.charaNum[^1], App.charaSpeed[^1], App.itemNum[4], App.spAttackID, App.enableSPAutoProd));

  [Fact] // Billing start: the server's enabled items mapped, inventory queried, receipts verified; a new device keeps ikinari mode.
  public void BillingStartLoadsItemsAndVerifiesReceipts()
  {
    Title();
    Assert.Equal("coin100 pass30 sppack bonus10", string.Join(" ", B.itemInfo.Keys));
    Assert.Equal("2", B.itemInfo["pass30"].paymentType);
    Assert.True(B.ikinariIABMode && World.Logged("queryInventorySucceededEvent") && Time.timeScale == 1);
  }

  [Fact] // A paid purchase is posted, consumed and verified; chips and the code are granted and ikinari mode ends.
  public void PaidPurchaseGrantsRewards()
  {
    Title(); Buy("coin100");
    World.Until(() => User.chip == 100);
    Assert.True(World.Logged("consumePurchaseSucceededEvent: coin100") && World.Logged("FirstTimeExperience coin100"));
    Assert.False(B.ikinariIABMode);
  }

  [Fact] // Nothing is bought before billing is ready (the start then goes on), unpaid, or for a Noah item with no Noah id; the indicator goes.
  public void BuyingStopsWhenNotReadyUnpaidOrNoNoahId()
  {
    World.Fresh(); World.Load("Title", () => Server.bind != null);
    B.OnBuy("coin100");
    Assert.True(World.Logged("初期化が完了していません") && !IndicatorManager.instance.ContainsObj(B.gameObject));
    World.Until(() => Ready);
    B.OnBuy("coin100");
    Assert.True(World.Logged("purchaseFailedEvent: 6") && !Ind.activeSelf && Time.timeScale == 1);
    OpenIAB.testPays = true; B.OnBuy("bonus10");
    Assert.Equal(Server.GetBind("noah_id_delay_dialog"), GameObject.Find("Dialog").FindDeep("Message", true).GetComponent<Text>().text);
    Assert.True(!World.Logged("purchaseSucceeded") && !Ind.activeSelf);
    AD_NoahManager.instance.noahID = "N1"; Buy("bonus10");
    World.Until(() => User.chip == 10);
    Assert.Equal("N1", B.noahID);
  }

  [Fact] // The special pack lands the next frame; on a relaunch the server's payments end ikinari and only RewardType2 comes again.
  public void RewardType1OnceAndRewardType2EachLaunch()
  {
    Title(); Arrays(); Buy("pass30"); Buy("sppack"); Host.Frame();
    Granted(100);
    Assert.True(AdManager.instance.noAD && App.expUP == 2 && App.tapUP == 2 && App.autoTap && App.enableSPAbility);
    World.Relaunch(); World.Load("Title", () => Ready); Arrays(); Host.Frame();
    Assert.False(B.ikinariIABMode);
    Assert.True(AdManager.instance.noAD && App.expUP == 2 && App.enableSPAbility && App.charaNum[^1] == 0);
  }

  [Fact] // The indicator shows while any requester waits, pausing time outside ManagerManager; a destroyed requester is dropped.
  public void IndicatorPausesUntilLastRequesterIsDone()
  {
    Title();
    var im = IndicatorManager.instance; GameObject a = new GameObject("a"), b = new GameObject("b");
    Animator an = a.AddComponent<Animator>(), kept = im.gameObject.AddComponent<Animator>();
    im.Show(a); im.Show(b);
    Assert.True(Ind.activeSelf && Time.timeScale == 0 && an.speed == 0 && kept.speed == 1);
    im.Hide(a); Host.Frame();
    Assert.True(Ind.activeSelf && Time.timeScale == 0);
    Object.Destroy(b); Host.Frames(2);
    Assert.True(!Ind.activeSelf && Time.timeScale == 1 && an.speed == 1);
  }

  [Fact] // The window: config texts, item rows, usage, detail, the select popup and buying from it, then its history row.
  public void PurchaseWindowBuysFromSelectPopupAndShowsHistory()
  {
    Title();
    Assert.Equal(("History", "480 yen/month", null), (World.TextOf("Bt_History/Text"), World.TextOf("Contents_Menu/Bt_Item_2/Text_Cost"), World.TextOf("Contents_Menu/Bt_Item_5/Text_Cost")));
    Send("Action_OpenUsageStatus");
    Assert.Equal("No active rewards\n", World.TextOf("Item_Detail_Popup/Text_Detail"));
    Send("Action_OpenItemDetail", "Bt_Item_3/Bt_Detail");
    Assert.Equal("Special Pack", World.TextOf("Item_Detail_Popup/Text_Title"));
    Send("Action_OpenSelectPopup", "Bt_Item_2/Bt_Buy");
    Assert.Equal("Charged to your store account.\nPasses renew monthly.", World.TextOf("SelectPopup/Text_Annotation"));
    Pay(() => Send("Action_Buy", "SelectPopup/Bt_Item_2"));
    Send("Action_OpenUsageStatus");
    Assert.Equal("No ads\nEXP x2\nTap x2\nAuto tap\n", World.TextOf("Item_Detail_Popup/Text_Detail"));
    Send("Action_OpenHistory");
    World.Until(() => World.TextOf("Contents_History/Bt_Item_1/Text_Title") == "Monthly Pass");
    Assert.Matches(@"^継続中\n\d{4}-\d\d-\d\d\n\d\d:\d\d:\d\d$", World.TextOf("Contents_History/Bt_Item_1/Text_Status"));
  }

  [Fact] // History status by history_level 0 and 2, the disp pages, close giving back the window before, ikinari change plus a tap.
  public void WindowHistoryLevelsPagesCloseAndIkinariTap()
  {
    Title(); Buy("coin100");
    var cfg = (Dictionary<string, string>)typeof(IABPopup).GetField("config", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Object.FindObjectsOfType<IABPopup>()[0]);
    foreach (var (lv, st) in new[] { ("0", ""), ("2", "20000") })
    {
      cfg["history_level"] = lv; Send("Action_OpenHistory");
      World.Until(() => World.TextOf("Contents_History/Bt_Item_1/Text_Status") == st);
    }
    var wv = Object.FindObjectsOfType<WebViewUtil>()[0];
    foreach (var (m, u) in new[] { ("Action_Disp1", "disp_menu"), ("Action_Disp2", "disp_2"), ("Action_Disp3", "disp_3") })
    {
      Send(m); Assert.Contains("/api/" + u + ".php?data=", wv.url);
    }
    Assert.True(wv.visible && GameObject.Find("Contents_Disp") && !GameObject.Find("Contents_Menu"));
    var w = new GameObject("w"); App.nowWindowObj = w;
    var p = Object.Instantiate(Resources.Load<GameObject>("Prefab/IABPopup")); Host.Frame();
    Assert.Equal(p, App.nowWindowObj);
    p.SendMessage("Action_Close"); Host.Frame();
    Assert.True(App.nowWindowObj == w && !p);
    B.ikinariIABMode = true; Host.Tap(0, 0);
    Assert.Equal("Title", Application.loadedLevelName);
    B.ikinariIABMode = false; Host.Tap(0, 0);
    Assert.Equal("Main", Application.loadedLevelName);
  }

  [Fact] // IABConfig.RewardType1 and RewardType2 grant a reward dictionary's chips, code, special unlocks, no ads and multipliers.
  public void IABConfigRewardsGrantTheSame()
  {
    World.Fresh(); World.Load("Title", () => Server.bind != null); Arrays();
    var c = new IABConfig();
    c.RewardType1(new() { ["chip"] = 7, ["code"] = "x7", ["enable_sp_autoprod"] = 1, ["enable_sp_ability"] = 1 });
    Granted(100);
    c.RewardType2(new() { ["no_ad"] = 1, ["exp_up"] = "1.5", ["tap_up"] = 3L, ["auto_tap"] = 1 });
    Assert.True(AdManager.instance.noAD && App.expUP == 1.5 && App.tapUP == 3 && App.autoTap);
    World.Until(() => User.chip == 7);
    Assert.True(World.Logged("FirstTimeExperience x7"));
  }
}
