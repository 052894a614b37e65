/*
 * Applies purchase rewards to the shared App and AdManager state, and builds a text summary of the
 * rewards currently in effect. RewardType1 grants items, chips and codes, and gives the special
 * character its count and speed. RewardType2 sets flags and multipliers. GetTextUsage reads those
 * same fields, so it shows whatever the reward methods set before it ran.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Text;
using SylaRiaFramework;

public class IABConfig {

  /// <summary>
  /// Each line's text comes from a config key. A missing key throws only when its branch runs.
  /// Multipliers appear only above 1: expUP 2 is listed, expUP 1 is not.
  /// </summary>
  public string GetTextUsage(Dictionary<string, string> config) {

    StringBuilder sb = new StringBuilder();

    if (AdManager.instance.noAD) {
      sb.AppendLine(config["reward_text_no_ad"]);
    }
    if (1 < App.expUP) {
      sb.AppendLine(string.Format(config["reward_text_exp_up"], App.expUP));
    }
    if (1 < App.tapUP) {
      sb.AppendLine(string.Format(config["reward_text_tap_up"], App.tapUP));
    }
    if (App.autoTap) {
      sb.AppendLine(config["reward_text_auto_tap"]);
    }
    if (App.enableSPAutoProd) {
      sb.AppendLine(config["reward_text_sp_autoprod"]);
    }
    if (App.enableSPAbility) {
      sb.AppendLine(config["reward_text_sp_ability"]);
    }

    // The config's "none" text is used when no reward line was added.
    if (sb.ToString() == string.Empty) {
      sb.AppendLine(config["reward_text_none"]);
    }

    return sb.ToString();
  }

  public void RewardType1(Dictionary<string, object> dic) {

    if (dic.ContainsKey("chip")) {
      int coin;
      // A failed parse leaves coin at 0, and ChipAPI is still called with that value.
      int.TryParse(dic["chip"].ToString(), out coin);
      ServerManager.instance.ChipAPI("iab", coin, (bool res) => { });
    }

    if (dic.ContainsKey("code")) {
      Debug.Log(dic["code"].ToString());
      AD_IGAWorks.instance.FirstTimeExperience(dic["code"].ToString());
    }

    if (dic.ContainsKey("enable_sp_autoprod")) {
      App.enableSPAutoProd = true;
      // The special auto-production character is the last entry; its count becomes 1 and its speed
      // is rebuilt from the SPEED column of its row.
      int charaIndex = App.charaNum.Length - 1;
      App.charaNum[charaIndex] = 1;
      double speed = 0.0d;
      double.TryParse(App.chara[charaIndex][(int)CHARA_CSV.SPEED], out speed);
      App.charaSpeed[charaIndex] = Calc.GetCharaDamage(charaIndex, App.charaNum[charaIndex], speed);
      App.isUpdatedCharaSpeed = false;
    }
    if (dic.ContainsKey("enable_sp_ability")) {
      App.enableSPAbility = true;
      App.itemNum[(int)ItemKind.SPAttack] = 1;
      App.spAttackID = (int)ItemKind.SPAttack;
      App.spAttackTimer = 0f;
    }
  }

  public void RewardType2(Dictionary<string, object> dic) {
    if (dic.ContainsKey("no_ad") && AdManager.instance != null) {
      AdManager.instance.noAD = true;
    }

    // TryParse sets dbl to 0 on failure, so an unparsable exp_up or tap_up sets that multiplier to
    // 0.
    double dbl = 0.0;
    if (dic.ContainsKey("exp_up")) {
      double.TryParse(dic["exp_up"].ToString(), out dbl);
      App.expUP = dbl;
    }

    if (dic.ContainsKey("tap_up")) {
      double.TryParse(dic["tap_up"].ToString(), out dbl);
      App.tapUP = dbl;
    }

    if (dic.ContainsKey("auto_tap")) {
      App.autoTap = true;
    }

    // Only the flags are set here. RewardType1 also sets the character count, speed and item
    // state.
    if (dic.ContainsKey("enable_sp_autoprod")) {
      App.enableSPAutoProd = true;
    }
    if (dic.ContainsKey("enable_sp_ability")) {
      App.enableSPAbility = true;
    }
  }
}
